/*
 * Paints a retained image whose resource is a DxTexture by drawing the texture directly onto the
 * Direct3D back buffer instead of through an ImagePainter. Width and Height fall back to the
 * texture's size when the base reports a negative value.
 */
#region Using Directives

using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
    public class DxRetainedImage : RetainedImage
    {
        #region Properties

        public override int Width
        {
            get
            {
                int result = base.Width;
                // A negative base width falls back to the texture. For example, -1 with a 512-wide
                // texture gives 512, while a resource that is not a DxTexture keeps -1.
                if (result < 0)
                {
                    DxTexture tex = ImageResource as DxTexture;
                    if (tex != null)
                    {
                        return tex.Width;
                    }
                }
                return result;
            }
        }

        public override int Height
        {
            get
            {
                int result = base.Height;
                if (result < 0)
                {
                    DxTexture tex = ImageResource as DxTexture;
                    if (tex != null)
                    {
                        return tex.Height;
                    }
                }
                return result;
            }
        }

        protected override ImagePainter Painter
        {
            get
            {
                // No painter is supplied; drawing happens in PaintUnscaled.
                return null;
            }
        }

        #endregion

        #region Constructors & Destructor
        public DxRetainedImage(object aResource)
            : base(aResource)
        {
        }
        #endregion Constructors


        public override void PaintUnscaled(Basic.RenderEventArgs ev)
        {
            DxTexture texture = ImageResource as DxTexture;
            // An unaccessed texture is skipped, since nothing holds a reference to its content.
            if (texture == null || texture.IsAccessed() == false)
            {
                return;
            }

            DxDevice device = texture.DxDevice;
            if (device == null)
            {
                JLog.Error = "No device";
                return;
            }

            if (device.InvokeRequired)
            {
                // Re-runs the same call on the device's thread, then returns so the drawing is not
                // repeated on this thread.
                device.Invoke((MethodInvoker)(() => { this.PaintUnscaled(ev); }));
                return;
            }

            Surface back = DxUtils.GetBackBuffer(ev);
            if (back != null)
            {
                Device graphics = device.Device;
                // Recovery is attempted before BeginScene so the scene starts on a usable device.
                // If no back buffer is found, nothing is drawn.
                device.AttemptRecovery();
                
                device.BeginScene(back);
                try
                {
                    // With blending off, the texture overwrites the back buffer contents instead
                    // of mixing with them.
                    graphics.RenderState.AlphaBlendEnable = false;
                    
                    // A zero-sized image draws nothing, but the scene is still begun and ended.
                    if (this.Width > 0 && this.Height > 0)
                    {
                        new TexturePainter(texture).RenderOnTarget();
                    }
                }
                catch (System.Exception e)
                {
                    // Errors are logged rather than thrown. The finally block always ends the
                    // scene before the back buffer surface is released.
                    JLog.Error = e;
                }
                finally
                {
                    device.EndScene();
                }
                back.Dispose();
            }

        }
    }
}
