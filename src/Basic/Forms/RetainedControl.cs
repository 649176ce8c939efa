namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;

using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

/// <summary>
/// Control hardware.
/// </summary>
public class RetainedControl : BasicControl
{
    public static bool AllowDoubleBuffer
    {
        get { return allowDoubleBuffer; }
        set { allowDoubleBuffer = value; }
    }

    public static bool ForceDoubleBufferring
    {
        get { return forceDoubleBufferring; }
        set { forceDoubleBufferring = value; }
    }

    /// <summary> RetainedImage.   </summary>
    private IRetainedImage retainedImage = null;

    /// <summary>
    /// Flag to let us know we need to recompose the image.
    /// </summary>
    private bool retainedImageIsValid = false;

    /// <summary>
    /// An object used to sync multithreaded access to a bitmap.
    /// This object is lazily created by the <see cref="RetainedImageLock"/>
    /// property.
    /// </summary>
    private Object retainedImageLock = null;

    /// <summary>
    /// Set while the retained image is being composed, so a paint made by the
    /// composition itself does not request the retained image again.
    /// </summary>
    private bool composingRetainedImage = false;

    /// <summary>
    /// Graphics used for off line drawing. This object is lazily created
    /// by the <see cref="OfflineGraphics"/> property.
    /// </summary>
    private System.Drawing.Graphics offlineGraphics;

    /// <summary>
    /// A lazy property to initialize the retainedImageLock object.
    /// </summary>
    private Object RetainedImageLock
    {
        get
        {
            if (retainedImageLock == null)
            {
                retainedImageLock = new Object();
            }
            return retainedImageLock;
        }
    }

    /// <summary>
    /// Retain the backing store image. May be null.
    /// </summary>
    private IRetainedImage RetainedImage
    {
        get
        {
            lock (RetainedImageLock)
            {
                // The image is rebuilt when it has been explicitly invalidated or when it no
                // longer matches the control size.
                if (!this.retainedImageIsValid || !IsValid(this.retainedImage))
                {
                    // The flag is set before composing, so an InvalidateRetainedImage call made
                    // during composition still forces another rebuild.
                    retainedImageIsValid = true;
                    IRetainedImage newImage;
                    composingRetainedImage = true;
                    try
                    {
                        newImage = this.ComposeRetainedImage(this.retainedImage);
                    }
                    finally
                    {
                        composingRetainedImage = false;
                    }
                    // CreateRetainedImage may return the same object when the size is unchanged,
                    // so only a replaced image is disposed.
                    if (newImage != this.retainedImage && this.retainedImage != null)
                    {
                        this.retainedImage.Dispose();
                    }
                    this.retainedImage = newImage;
                }
                return retainedImage;
            }
        }
    }

    private ViewMode  viewMode = ViewMode.Software;

    protected virtual ViewMode ViewMode
    {
        get
        {
            // If no device exists for this node, Software mode is reported with the same
            // double-buffer setting, without changing the stored mode.
            if (viewMode.IsDirect3D)
            {
                DxDevice device = DxDevice.GetDevice(this.NodeId);
                if (device == null)
                {
                    ViewMode mode = ViewMode.Software;
                    mode.DoubleBufferred = viewMode.DoubleBufferred;
                    return mode;
                }
            }
            return viewMode;
        }
        set
        {
            if (! viewMode.Equals(value))
            {
                viewMode = value;
                DoubleBufferred = viewMode.DoubleBufferred;
            }
        }
    }

    internal bool DoubleBufferred
    {
        get { return viewMode.DoubleBufferred; }
        set
        {
            viewMode.DoubleBufferred = value;
            // ForceDoubleBufferring overrides both the requested value and AllowDoubleBuffer.
            bool newOptimizedDoubleBuffer = ForceDoubleBufferring || (value && AllowDoubleBuffer);

            if (viewMode.IsDirect3D)
            {
                // Direct3D presents through a swap chain, so WinForms double buffering is always
                // off in that mode.
                newOptimizedDoubleBuffer = false;
            }
            // Styles are updated only when the value actually changes.
            if (newOptimizedDoubleBuffer != GetStyle(ControlStyles.OptimizedDoubleBuffer))
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer, newOptimizedDoubleBuffer);
                UpdateStyles();
            }
        }
    }

    public RetainedControl(ViewMode mode)
        : base()
    {
        ViewMode = mode;
    }

    public virtual void ReBuild()
    {
        InvalidateRetainedImage();
        Invalidate(true);
    }

    public virtual void InvalidateRetainedImage()
    {
        retainedImageIsValid = false;
    }

    protected override void OnHandleDestroyed(EventArgs e)
    {
        if (ViewMode.IsDirect3D)
        {
            DxDevice device = DxDevice.GetDevice(this.NodeId);
            device.Release(this.Handle);
        }

        base.OnHandleDestroyed(e);
    }

    protected override void Dispose(bool disposing)
    {
        lock (RetainedImageLock)
        {
            if (retainedImage != null)
            {
                retainedImage.Dispose();
                retainedImage = null;
            }
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Keep track of resizing
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
        InvalidateRetainedImage();
        base.OnResize(e);
    }

    /// <summary> Avoid drawing the background. </summary>
    protected override void OnPaintBackground(PaintEventArgs ev)
    {
    }

    protected override void OnBackColorChanged(EventArgs ev)
    {}

    /// <summary>
    /// To keep things simple we will just redraw the retained image.
    /// </summary>
    /// <param name="ev"></param>
    protected override void OnPaint(PaintEventArgs ev)
    {
        if (!this.Visible || ev.ClipRectangle.Size.IsEmpty)
            return;

        /* Repaint the retained image. */
        RenderEventArgs reva = CreateRenderEventArgs(ev);
        if (reva != null)
        {
            PaintRetainedImage(reva);
        }
    }

    /// <summary>
    /// Lazy property for handle so we can use off line drawing.
    /// </summary>
    private IntPtr OfflineHandle
    {
        get
        {
            if (offlineHandle == IntPtr.Zero)
            {
                // The handle can be read only on the UI thread. From another thread the read is
                // queued, so this call returns Zero and a later call picks up the value.
                if (!IsDisposed && this.InvokeRequired)
                {
                    MethodInvoker dlg = delegate
                    {
                        offlineHandle = Handle;
                    };
                    this.BeginInvoke(dlg);
                }
                else
                {
                    offlineHandle = Handle;
                }
            }
            return offlineHandle;
        }
    }

    /// <summary>
    /// Lazy property for graphics so we can use off line drawing.
    /// </summary>
    private System.Drawing.Graphics OfflineGraphics
    {
        get
        {
            if (offlineGraphics == null)
            {
                // This uses the same marshalling as OfflineHandle, and returns null until the
                // queued CreateGraphics has run.
                if (!IsDisposed && this.InvokeRequired)
                {
                    MethodInvoker dlg = delegate
                    {
                        offlineGraphics = this.CreateGraphics();
                    };
                    this.BeginInvoke(dlg);
                }
                else
                {
                    offlineGraphics = this.CreateGraphics();
                }
            }
            return offlineGraphics;
        }
    }

    /// <summary>
    /// Caution device transparent.
    /// </summary>
    protected RenderEventArgs CreateRenderEventArgs(PaintEventArgs ev)
    {
        try
        {
            IntPtr handle;
            System.Drawing.Graphics graphics;

            // A null ev means offline rendering, which uses the lazily created handle and
            // Graphics.
            if (ev == null)
            {
                handle = OfflineHandle;
                graphics = OfflineGraphics;
            }
            else
            {
                handle = Handle;
                graphics  = ev.Graphics;
            }
            RenderEventArgs evx = null;

            if (handle != IntPtr.Zero && graphics != null)
            {
                // The clip always covers the whole control, whatever ev.ClipRectangle was.
                Rectangle clipRect = new Rectangle(Point.Empty, this.Size);

                ViewMode mode = ViewMode;
                if (mode.IsDirect3D)
                {
                    DxDevice device = DxDevice.GetDevice(NodeId);
                    if (device != null)
                    {
                        // Recovery is attempted before each use, since the swap chain comes from
                        // this device.
                        device.AttemptRecovery();

                        evx = new RenderEventArgs(device.GetSwapChain(handle, Width, Height), graphics, clipRect);
                        // A null swap chain returns null, so the caller skips painting this frame.
                        if (evx.SwapChain == null)
                        {
                            return null;
                        }
                    }
                }
                else
                {
                    evx = new RenderEventArgs(graphics, clipRect, mode);
                }
            }
            return evx;
        }
        catch (Exception ex)
        {
            JLog.Error = ex;
            return null;
        }
    }
    
    /// <summary>
    /// Peforms a screen copy of the retained image to the Graphics context
    /// provided in the ev argument
    /// </summary>
    protected void PaintRetainedImage(RenderEventArgs ev)
    {
        // The lock is shared with the RetainedImage getter and Dispose, so the image cannot be
        // replaced or disposed while it is copied.
        lock (RetainedImageLock)
        {
            // A paint issued while composing on this thread draws nothing from the retained image.
            if (composingRetainedImage)
            {
                return;
            }

            // Will create the localRetainedImage if not defined
            IRetainedImage localRetainedImage = RetainedImage;

            if (localRetainedImage != null)
            {
                /* Prepare the graphics for fast drawing ops; our images will
                 * always be ready */
                Graphics graphics = ev.Graphics;
                // SourceCopy overwrites pixels without blending, because the retained image covers
                // the whole control.
                graphics.CompositingMode = CompositingMode.SourceCopy;
                graphics.CompositingQuality = CompositingQuality.HighSpeed;
                graphics.PageScale = 1;
                graphics.PageUnit = GraphicsUnit.Pixel;
                graphics.PixelOffsetMode = PixelOffsetMode.None;
                graphics.TextContrast = 0;

                Size size = this.Size;
                int width = localRetainedImage.Width;
                int height = localRetainedImage.Height;

                // A size mismatch is only logged, and the image is still painted unscaled.
                if (size.Width != width || size.Height != height)
                {
                    string msg = string.Format("retainedImage incorrect size:({0}, {1}) must be: {2}",
                        width, height, size);
                    JLog.Info = msg;
                }

                localRetainedImage.PaintUnscaled(ev);
            }
            else
            {
                // When there is no image (zero-size control), the area is filled with BackColor
                // instead.
                if (ViewMode.IsDirect3D)
                {
                    DxDevice device = DxDevice.GetDevice(this.NodeId);
                    if (device != null)
                    {
                        DxUtils.Clear(ev, device, this.BackColor);
                    }
                }
                else
                {
                    GraphicsUtil.Clear(ev, this.BackColor);
                }
            }
        }
    }

    protected virtual Guid NodeId
    {
        get
        {
            if (viewMode.IsDirect3D)
            {
                return DxDevice.GetNodeId(this);
            }
            return Guid.Empty;
        }
    }

    /// <summary>
    /// Determines whether the Retained Image is still Valid.  Return false to
    /// recompose when needed.  The default implementation simply checks that
    /// the image size is the current size of the device.
    /// </summary>
    protected virtual bool IsValid (IRetainedImage aRetainedImage)
    {
        if (aRetainedImage == null)
            return false;
        Size size = this.Size;
        return (size.Width == aRetainedImage.Width && size.Height == aRetainedImage.Height);
    }

    /// <summary>
    /// Allows the RetainedImage to use a custom Bitmap class.
    /// </summary>
    /// <param name="recycle"></param>
    private IRetainedImage CreateRetainedImage (IRetainedImage recycle)
    {
        Size size = this.Size;

        // Re-use the old bitmap if possible
        if (recycle != null
            && size.Width == recycle.Width
            && size.Height == recycle.Height)
        {
            return recycle;
        }

        // A zero or negative dimension gives no image, and callers treat null as nothing to paint.
        if (size.Width > 0 && size.Height > 0)
        {
            return new RetainedImage(CreateXRGBBitmap(size));
        }
        return null;
    }

    public static Bitmap CreateXRGBBitmap(Size size)
    {
        // This uses a 32-bit premultiplied ARGB format.
        Bitmap result = new Bitmap(size.Width, size.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
        return result;
    }

    protected virtual IRetainedImage ComposeRetainedImage (IRetainedImage recycle)
    {
        IRetainedImage localRetainedImage = CreateRetainedImage(recycle);

        if (localRetainedImage != null)
        {
            // Create a graphics context suitable for double buffering
            Graphics localGraphics = System.Drawing.Graphics.FromImage (localRetainedImage.ImageResource as System.Drawing.Image);
            try
            {
                /* Use a black surface to avoid artifacts around corners */
                GdiGraphicsUtil.FillRectangle (localGraphics, Brushes.Black, 0f, 0f, Size.Width, Size.Height);
                PaintEventArgs ev = new PaintEventArgs (localGraphics,
                    new Rectangle (0, 0, Size.Width, Size.Height));
                // OnPaint is invoked with a bitmap Graphics, so subclasses draw into the retained
                // image rather than the screen.
                this.InvokePaint (this, ev);
            }
            finally
            {
                localGraphics.Dispose();
            }
        }
        return localRetainedImage;
    }

    private static bool allowDoubleBuffer = true;
    private static bool forceDoubleBufferring = true;

    ///<summary>platform dependency, not good.</summary>
    private IntPtr offlineHandle = IntPtr.Zero;
}
}
