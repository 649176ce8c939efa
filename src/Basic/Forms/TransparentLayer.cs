using System;
using System.Drawing;
using System.Drawing.Drawing2D;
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
        /// <summary>
        /// True where sibling windows do not show through a window (X11 under Mono).
        /// </summary>
        internal static readonly Boolean PaintsBeneath = Environment.OSVersion.Platform == PlatformID.Unix;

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
            if (PaintsBeneath && this.Parent != null) {
                Control parent = this.Parent;
                for (int i = parent.Controls.Count - 1; i > parent.Controls.GetChildIndex(this); i--) {
                    this.PaintTree(parent.Controls[i], ev.Graphics, parent.Controls[i].Location - (Size)this.Location);
                }
            }
        }

        /// <summary>
        /// Where a window hides its siblings beneath it (X11 under Mono), a layer paints the
        /// controls beneath it itself, layers excepted, each at its offset.
        /// </summary>
        private void PaintTree(Control c, Graphics g, Point at) {
            if (!c.Visible || c is TransparentLayer) {
                return;
            }
            GraphicsState state = g.Save();
            g.TranslateTransform(at.X, at.Y);
            g.IntersectClip(new Rectangle(Point.Empty, c.Size));
            PaintEventArgs pea = new PaintEventArgs(g, new Rectangle(Point.Empty, c.Size));
            this.InvokePaintBackground(c, pea);
            this.InvokePaint(c, pea);
            g.Restore(state);
            for (int i = c.Controls.Count - 1; i >= 0; i--) {
                this.PaintTree(c.Controls[i], g, at + (Size)c.Controls[i].Location);
            }
        }

        /// <summary>
        /// Where layers paint what lies beneath them, an invalidation of c is passed on to the
        /// outermost visible layer above it.
        /// </summary>
        internal static void InvalidateCovering(Control c, Rectangle rect) {
            if (!PaintsBeneath || c is TransparentLayer || !c.IsHandleCreated) {
                return;
            }
            Control layer = null;
            for (Control p = c; p.Parent != null; p = p.Parent) {
                for (int i = p.Parent.Controls.GetChildIndex(p) - 1; i >= 0; i--) {
                    Control l = p.Parent.Controls[i];
                    if (l is TransparentLayer && l.Visible && l.IsHandleCreated && l.Bounds.IntersectsWith(p.Bounds)) {
                        layer = l;
                    }
                }
            }
            if (layer != null) {
                layer.Invalidate(layer.RectangleToClient(c.RectangleToScreen(rect)));
            }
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
