using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Windows.Forms;


#region Documentation tags
//	<summary>Paints transparently. Enables drawing on top of an existing context</summary>
#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    /// <summary>
    /// A layer that paints nothing, so the controls beneath it show through.
    /// </summary>
    public class TransparentLayer : BasicControl {
        #region Properties
        protected override CreateParams CreateParams {
            get {
                CreateParams p = base.CreateParams;
                // Paints after its siblings so what lies below is drawn first.
                p.ExStyle |= 32;	// WS_EX_TRANSPARENT
                return p;
            }
        }

        public Control BottomLayer {
            get {
                LayeredPane lp = this.Parent as LayeredPane;
                if (lp != null) {
                    // The lowest and highest levels stand for the bottom and top layers of the
                    // pane.
                    return lp.GetLayer(Int16.MinValue);
                }
                return null;
            }
        }

        public Control TopLayer {
            get {
                LayeredPane lp = this.Parent as LayeredPane;
                if (lp != null) {
                    return lp.GetLayer(Int16.MaxValue);
                }
                return null;
            }
        }

        public virtual Int32 Level {
            get {
                if (this.Tag == null) {
                    // An untagged layer counts as the bottom level.
                    return Int16.MinValue;
                }
                // Tag must hold a boxed Int32, otherwise the cast throws.
                return (Int32)this.Tag;
            }
            set { this.Tag = value; }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Constructor for the TransparentLayer
        /// </summary>
        public TransparentLayer() {
            this.InitControl();
        }

        private void InitControl() {
            this.SuspendLayout();
            // Opaque together with empty paint handlers stops Windows Forms from erasing the
            // background.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
            this.Name = "TransparentLayer";
            this.BackColor = Color.Transparent;
            this.ResumeLayout(false);
        }
        #endregion

        #region Events
        protected override void OnPaint(PaintEventArgs ev) {
            // do not draw to get transparancy
        }

        /// <summary>
        /// Left empty so that setting the back color does not raise the base change notifications.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs ev) {
            // to get transparency
        }

        protected override void OnPaintBackground(PaintEventArgs ev) {
            // do not draw to get transparancy
        }
        #endregion
    }
}
