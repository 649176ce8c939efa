using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    /// <summary>
    /// GlassPan to replace compound-form
    /// To prevent complex extra form, some prositioning glass-pane will do the job
    /// </summary>
    public class GlassPane : TransparentLayer {
        #region Terminal control routine

        /// <summary>
        /// Current position of cursor in client, Read-Only
        /// </summary>
        public Point CursorPosition {
            get { return PointToClient(MousePosition); }
        }

        private Control dragged;

        /// <summary>
        /// The control need to be dragged on TransparentLayer
        /// </summary>
        public virtual Control Dragged {
            get { return dragged; }
            set { dragged = value; }
        }

        #endregion

        /// <summary>
        /// Get the pane containing the Dragged control and cursor
        /// </summary>
        public Control ContentPane {
            get {
                RootPane p = Parent as RootPane;
                return (p != null) ? p.ContentPane : null;
            }
        }

        /// <summary>
        /// The dragged control wins; otherwise the content pane's child under the cursor is used,
        /// or null when the parent is not a RootPane.
        /// </summary>
        public Control Underlying {
            get {
                return (Dragged != null)
                           ? Dragged
                           : ((ContentPane != null) ? ContentPane.GetChildAtPoint(CursorPosition) : null);
            }
        }

        protected void PaintOutline(PaintEventArgs ev) {
            Rectangle bounds = Bounds;
            try {
                if (bounds.Size.IsEmpty == false) {
                    var gc = ev.Graphics;
                    var pen = DrawUtil.CreatePen(Color.FromArgb(85, Color.Blue), 7);
                    // A 7-pixel pen inset by 4 keeps the stroke inside the bounds; e.g. a 100x50
                    // pane gives a 92x42 rectangle at offset 4,4.
                    GdiGraphicsUtil.DrawRectangle(gc, pen, bounds.X + 4, bounds.Y + 4, bounds.Width - 8, bounds.Height - 8);
                }
            }
            catch (Exception ex) {
                JLog.Error = ex;
            }
        }
    }
}
