namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Collections.Generic;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;

using Surface = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Surface;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

/// <summary>
/// This class represents a special purpose Panel with the characteristics:
///    - Opaque, so the default parent is the Form.
///    - It has a Controls collection, so any visually overlappable widget
///      (or Panel) container can be plugged in.
///    - The ZIndex of each control serves as layer allowing the overlay of
///      any visible control on top of the other. The ZIndex is equivalent to
///      the level of each control in the layer hierarchy.
/// The idea behind it is to facilitate the creation of overlay graphics such
/// as dialogs, popups, tooltips, menus, etc which are shown on top of the background.
/// </summary>
public class LayeredPane : BasicPanel
{
    /// <summary>
    /// Levels span the full Int16 range, from -32768 to 32767, so LEVELS is 65536 distinct values.
    /// </summary>
    public const int BOTTOM_LEVEL  =  -32768;
    public const int TOP_LEVEL     =  32767;

    public const int LEVELS         =  65536;

    /// <summary>
    /// The image layer sits at the very bottom, so every other layer is blended over it.
    /// </summary>
    public const int IMAGE_LEVEL    = -32768;
    public const int SHUTTER_LEVEL  = 0;

    public const int VVC_GFX_LEVEL    = 8192;
    public const int GFX_LEVEL      = 16384;
    public const int PLUGIN_LEVEL   = 24576;
    /// <summary>
    /// UI_LEVEL equals TOP_LEVEL, so UI layers sort above every other level.
    /// </summary>
    public const int UI_LEVEL       = 32767;

    private Surface backBuffer;
    private DxTexture systemTexture;
    private Graphics bgGraphics;

    static LayeredPane()
    {
        // Offline blending is switched on only when the OS major version is above 5. On older
        // versions bgGraphics comes straight from the back buffer.
        if (Environment.OSVersion.Version.Major > 5)
        {
            DxBlendOffline = true;
        }
    }

    /// <summary>
    /// When false, EndBlendLayer flushes bgGraphics after every layer instead of once in
    /// FinishAllBlending.
    /// </summary>
    private static bool retainGraphics = true;

    public static bool RetainGraphics
    {
        get { return retainGraphics; }
        set { retainGraphics = value; }
    }

    public static bool DxBlendOffline { get; set; }

    /// <summary>
    /// Constructs a new LayeredPane. The container is usually
    /// the form used as the root of the MIP Canvas.
    /// </summary>
    public LayeredPane()
    {
        // avoid default painting of borders
        SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
    }

    /// <summary>
    /// We override this event so to arrange each control to be a child of
    /// TheCanvas ensuring that the control ZIndex is equal as that of its
    /// Controls collection regardless of their different classification.
    /// </summary>
    /// <param name="ev"></param>
    protected override void OnControlAdded(ControlEventArgs ev)
    {
        Control control = ev.Control;
        // Each child's Tag must be a boxed Int32 holding its level. GetLayer, GetAllLayers and
        // this method's sort all cast Tag to int, so any other Tag type would throw there.
        Object tagLevel = control.Tag;

        string emsg;

        if (tagLevel == null)
        {
            emsg = string.Format("Layer:{0} has no tag", Utils.Id(control));
            throw new ArgumentException (emsg);
        }
        // An exact type check, so a boxed Int16 or long level is rejected even though it would
        // fit.
        if (tagLevel.GetType() != typeof(Int32))
        {
            emsg = string.Format("Layer:{0} has invalid tag. Must be Int32", Utils.Id(control));
            throw new ArgumentException(emsg);
        }

        // The control is normally already in the collection by the time this event fires. A
        // negative index leaves it unsorted.
        int offset = this.Controls.IndexOf(control);
        if (offset >= 0)
        {
            int level = (int)tagLevel;
            control.Dock = DockStyle.Fill;

            // rearrange zorder
            int count = this.Controls.Count;
            // The loop scans from the end toward index 0, so offset ends at the lowest index whose
            // level is at or below the new one. The new control then goes in front of all siblings
            // with an equal or lower level. For example, with levels [100, 0, -32768] and a new
            // level of 0, offset becomes 1 and the newcomer goes before the existing 0. Lower
            // indices are higher in the z-order.
            for (int jj = count - 1; jj >= 0; jj--)
            {
                Control kk = this.Controls[jj];
                if (Object.ReferenceEquals(kk, control))
                    continue;

                // This assumes every sibling already passed the Tag check above.
                int jjLevel = (int)kk.Tag;
                if (jjLevel <= level)
                {
                    offset = jj;
                }
            }
            if (offset != this.Controls.IndexOf(control))
            {
                this.Controls.SetChildIndex(control, offset);
            }
        }
    }

    /// <summary>
    /// Gets the first Control in the <see cref="ControlCollection"/> that
    /// matches the specified level.
    /// </summary>
    /// <param name="level">Specifies the level in the hierarchy</param>
    public Control GetLayer(int level)
    {
        int count = this.Controls.Count;
        for (int ii = 0; ii < count; ii++)
        {
            Control cc = this.Controls[ii];
            if ((int)cc.Tag == level)
                return cc;
        }
        return null;
    }

    public Control [] GetAllLayers(int level)
    {
        List<Control> list = new List<Control>();
        int count = this.Controls.Count;
        for (int ii = 0; ii < count; ii++)
        {
            Control cc = this.Controls[ii];
            if ((int)cc.Tag == level)
            {
                list.Add(cc);
            }
        }
        // This returns null instead of an empty array when no layer matches, so callers must check
        // for null.
        if (list.Count == 0)
            return null;
        return list.ToArray();
    }

    /// <summary>
    /// Gets the first Control in the <see cref="ControlCollection"/> that
    /// implements the type passed as argument.
    /// </summary>
    /// <param name="type">Specifies the type of the layer</param>
    public Control GetTopLayer(Type type)
    {
        int count = this.Controls.Count;
        for (int ii = 0; ii < count; ii++)
        {
            // Index 0 is the top of the z-order, so the first match is the uppermost layer.
            Control cc = this.Controls[ii];
            if (type.IsAssignableFrom(cc.GetType()))
                return cc;
        }
        return null;
    }

    /// <summary>
    /// Gets the last Control in the <see cref="ControlCollection"/> that
    /// implements the type passed as argument.
    /// </summary>
    /// <param name="type">Specifies the type of the layer</param>
    public Control GetBottomLayer(Type type)
    {
        int count = this.Controls.Count;
        // The scan runs from the last index, which is the bottom of the z-order.
        for (int ii = count - 1; ii >= 0; ii--)
        {
            Control cc = this.Controls[ii];
            if (type.IsAssignableFrom(cc.GetType()))
                return cc;
        }
        return null;
    }

    /// <summary>
    /// The background of a LayeredControl is drawn by the first rendered
    /// layer depending on the level,, so painting must be inhibited
    /// to avoid overdrawn of uppermost layers by the background
    /// in the parent. Notice that there is no OnPaint in Control as in
    /// its subclasses.
    /// </summary>
    /// <param name="ev">Parameter not used.</param>
    protected override void OnPaint(PaintEventArgs ev)
    {
        // Please do not paint
    }

    /// <summary>
    /// Purposely disable background drawing
    /// </summary>
    /// <param name="ev">Parameter not used.</param>
    protected override void OnBackColorChanged(EventArgs ev)
    {
        // Please do not paint
    }

    /// <summary> Avoid drawing the background. </summary>
    protected override void OnPaintBackground(PaintEventArgs ev)
    {
    }

    /// <summary>
    /// Draws children from lower to upper.
    /// </summary>
    /// <param name="ev">A PaintEventArgs that contains the event data.</param>
    internal void BlendLayers(RenderEventArgs ev, Type drawType, Control exclude)
    {
        // Subclasses can override HasBlendableLayers to skip blending entirely, and that also
        // skips the recursion into parents.
        if (!HasBlendableLayers)
            return;

        ev.Graphics.CompositingMode = CompositingMode.SourceOver;

        Rectangle rc = ev.ClipRectangle;
        // A snapshot is taken so that layers which add or remove controls while printing do not
        // disturb the iteration.
        Control[] controls = new Control[this.Controls.Count];
        this.Controls.CopyTo(controls, 0);

        // The loop runs from the last index toward 0, which paints bottom layers first and leaves
        // upper layers on top.
        for (int ii = controls.Length - 1; ii >= 0; ii--)
        {
            Control cc = controls[ii];
            // exclude is the child pane that is asking for this blend, which keeps it from being
            // painted into itself during recursion.
            if ((cc == null) || (object.ReferenceEquals(cc, exclude))) continue;

            if (!drawType.IsAssignableFrom(cc.GetType()))
                continue;

            IPrintInfo info = cc as IPrintInfo;
            // Layers that report nothing to render are skipped before any back-buffer work is
            // done.
            if ((info != null) && (!info.NeedsRendering))
                continue;

            try
            {
                RenderEventArgs evx = BeginBlendLayer(ev, cc);

                IPrint print = cc as IPrint;
                if (print != null)
                {
                    print.Print(evx, Color.Empty);
                }
                else
                {
                    Type type = cc.GetType();
                    // For controls that do not implement IPrint, a public Print(RenderEventArgs,
                    // Color) is looked up by reflection. If none is found, the control's normal
                    // paint is used.
                    MethodInfo method = type.GetMethod("Print",
                        new Type[] { typeof(RenderEventArgs), typeof(Color) });

                    if (method != null)
                    {
                        method.Invoke(cc, new Object[] { evx, Color.Empty });
                    }
                    else
                    {
                        this.InvokePaint(cc, new PaintEventArgs(evx.Graphics, rc));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failing layer is logged so that the remaining layers still get blended.
                JLog.Error = ex;
            }
            finally
            {
                // This runs even after an exception, so the lock from BeginBlendLayer is released
                // per layer when RetainGraphics is off.
                EndBlendLayer();
            }            
        }

        // Pending drawing must be copied to the back buffer and the surface released before the
        // parent pane blends into the same target.
        FinishAllBlending();

        // The enclosing pane's layers are blended into the same Graphics. The transform is shifted
        // by this pane's origin so parent coordinates line up, and the clip is limited to this
        // pane's bounds.
        LayeredPane parent = this.ParentLayeredPane;
        if (parent != null && parent.HasBlendableLayers)
        {
            GraphicsState save = ev.Graphics.Save();

            Point origin = FormUtil.PointToParent(Point.Empty, this, parent);
            ev.Graphics.Clip = new Region(new Rectangle(Point.Empty, this.Size));
            Graphics graphics = ev.Graphics;
            graphics.TranslateTransform(-origin.X, -origin.Y);

            RenderEventArgs ev2 = new RenderEventArgs(ev);

            // The clip rectangle is moved into parent coordinates. For example, a pane at (10,20)
            // turns a clip at (0,0) into (10,20).
            rc.Location += (Size)origin;

            ev2.ClipRectangle = rc;

            // Passing this pane as exclude stops the parent from drawing this pane again.
            parent.BlendLayers(ev2, drawType, this);

            // The Graphics state is restored so the caller's transform and clip are unchanged
            // afterward.
            ev.Graphics.Restore(save);
        }
    }

    private RenderEventArgs BeginBlendLayer(RenderEventArgs ev, Control layer)
    {
        // In GDI+ mode, layers draw directly onto the caller's Graphics.
        if (!ev.ViewMode.IsDirect3D)
        {
            return ev;
        }

        IPrintInfo info = layer as IPrintInfo;
        // Only need to print back-buffer
        if (info != null && !info.NeedsGraphics)
        {
            // A layer that draws without GDI+ needs any pending GDI+ drawing flushed to the back
            // buffer first, so its output lands on top of earlier layers.
            SynchronizeToBackBuffer();
            return ev;
        }

        if (backBuffer == null)
        {
            backBuffer = DxUtils.GetBackBuffer(ev);
        }

        // bgGraphics is created once and reused across layers until it is synchronized.
        if (backBuffer != null && bgGraphics == null)
        {
            if (DxBlendOffline)
            {
                // In offline mode the back buffer is copied into a system-memory texture of the
                // pane's size. GDI+ draws into that texture, and the result is copied back in
                // SynchronizeToBackBuffer.
                systemTexture = new DxTexture(DxDevice.GetNodeId(this), DxTexture.PreferredUsage,
                    Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Pool.SystemMemory,
                    Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Format.X8R8G8B8, this.Width, this.Height);
                systemTexture.CopyFromBackBuffer(backBuffer);
                bgGraphics = systemTexture.LockGraphics(true, false);
                bgGraphics.CompositingMode = CompositingMode.SourceOver;
            }
            else
            {
                bgGraphics = backBuffer.GetGraphics();
                bgGraphics.CompositingMode = ev.Graphics.CompositingMode;
            }
            bgGraphics.TextRenderingHint = ev.Graphics.TextRenderingHint;
            bgGraphics.SmoothingMode = ev.Graphics.SmoothingMode;
            bgGraphics.CompositingQuality = ev.Graphics.CompositingQuality;
            bgGraphics.InterpolationMode = ev.Graphics.InterpolationMode;
            // The caller's rendering settings and transform are copied so layers look the same as
            // they would on ev.Graphics.
            bgGraphics.Transform = ev.Graphics.Transform;
        }

        return new RenderEventArgs(ev.SwapChain, bgGraphics, ev.ClipRectangle);
    }

    private void EndBlendLayer()
    {
        if (!LayeredPane.RetainGraphics)
        {
            SynchronizeToBackBuffer();
        }
    }

    private void FinishAllBlending()
    {
        // Pending GDI+ drawing has to be flushed before the back buffer is disposed.
        this.SynchronizeToBackBuffer();

        if (backBuffer != null)
        {
            backBuffer.Dispose();
            this.backBuffer = null;
        }
    }

    private void SynchronizeToBackBuffer()
    {
        if (bgGraphics != null)
        {
            // In offline mode the texture is unlocked, written back and released, so the next
            // layer locks a fresh copy.
            if (DxBlendOffline)
            {
                if (systemTexture != null)
                {
                    systemTexture.UnlockGraphics();
                    systemTexture.CopyToBackBuffer(backBuffer);
                    systemTexture.Dispose();
                    this.systemTexture = null;
                }
            }
            else if (backBuffer != null)
            {
                backBuffer.ReleaseGraphics();
            }

            // NOTE: The disposal of the graphics object is performed by the backBuffer ReleaseGraphics is
            //       not an appropriate place. This is caused by multiple layers blending, because it will
            //       release the tripple buffering one by one. We have to move it to the top level caller
            //       to prevent it from using a released graphics object. Do not forget the lock methods.
            bgGraphics.Dispose();
            // Clearing the field lets BeginBlendLayer create a new Graphics for the next layer.
            bgGraphics = null;
        }
    }

    /// <summary>
    /// Override to adjust parent for blend layers invocation.
    /// </summary>
    protected virtual LayeredPane ParentLayeredPane
    {
        get
        {
            return FormUtil.FindParent(this, typeof(LayeredPane)) as LayeredPane;
        }
    }
    /// <summary>
    /// Override to say false if no layers can be blended
    /// </summary>
    protected virtual bool HasBlendableLayers { get { return true; } }
}
}
