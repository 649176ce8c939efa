using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View {
    /// <summary>
    /// ImageArea does use an underlying SpriteSurface as BackBuffer if bitmap plugins 
    /// are present. Thereby transparency and pixel shading will be correctly mixed. 
    /// Active bitmap plugins can override IDPipeline.
    /// </summary>
    public class BlendArea : ImageArea, IPrintInfo {

        protected override CreateParams CreateParams {
            get { 
                CreateParams p = base.CreateParams;
                // The transparent style lets content beneath show through; each pixmap is then
                // drawn with alpha, one paint per layer above.
                p.ExStyle |= 0x20 /* WS_EX_TRANSPARENT */;	// since WS_EX_TRANSPARENT does not work for WS_EX_LAYERED..., so we draw on-the-fly each pixmap with alpha, only one paint per successor in the foreground..
                return p;
            }
        }

        /// <summary>
        /// This layer never needs graphics but always needs rendering, so it prints only its
        /// pixels.
        /// </summary>
        public bool NeedsGraphics { get { return false; } }
        public bool NeedsRendering { get { return true; } }

        public BlendArea() : this(ViewMode.Software) {}
        public BlendArea(ViewMode viewMode) : base(viewMode) {}
    }
}
