/*
 * A Panel with the same counted freezing as BasicControl. Nested freezes share one redraw-off
 * message, the final unfreeze sends redraw-on and invalidates with children, and a final unfreeze
 * while hidden is deferred to OnVisibleChanged. It also sets the preferred font, the default
 * cursor, the panel background color and no border, and can print itself into a render Graphics.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;


#region Documentation tags
//	<summary>This control can freeze the drawing.</summary>
#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    public class BasicPanel : Panel, IFreeze, IPrint {

        /// <summary>
        /// Initializes a new instance of the BasicPanel class.
        /// </summary>
        public BasicPanel() {
            this.Font = FontFactory.PreferredFont;
            this.Cursor = Cursors.Default;
            this.BackColor = MIPColors.PANEL_BACKGROUND;
            this.BorderStyle = BorderStyle.None;
        }

        /// <summary>
        /// True only if the top-level control is a visible Form and this panel is visible too.
        /// </summary>
        protected Boolean IsOnScreen() {
            Control c = this.TopLevelControl;
            return c != null && c is Form && this.Visible && c.Visible;
        }

        protected override void Dispose(Boolean disposing) {
            if (disposing) {
                // Destroys the native handle when disposing, ahead of the base cleanup.
                this.DestroyHandle();
            }
            base.Dispose(disposing);
        }

        public virtual void Print(RenderEventArgs ev, Color background) {
            this.InvokePaint(this, new PaintEventArgs(ev.Graphics, ev.ClipRectangle));
        }

        private Int32 freezeCount;

        /// <summary>
        /// Set when the last unfreeze came while hidden, until the control is shown.
        /// </summary>
        private Boolean redrawPending;

        protected override void OnVisibleChanged(EventArgs e) {
            // Sends the deferred redraw-on once the panel is shown with a handle, clearing the
            // flag first.
            if (this.redrawPending && this.Visible && this.IsHandleCreated) {
                this.redrawPending = false;
                PlatformUSER32.SendMessage(this.Handle, 11, (IntPtr)1, (IntPtr)0);	// WM_SETREDRAW
                this.Invalidate(true);
            }
            base.OnVisibleChanged(e);
        }

        public Boolean Freeze {
            get {
                return this.freezeCount > 0;
            }
            set {
                MethodInvoker invoker = null;
                // Without a handle nothing is counted. Freezing a hidden panel is ignored as well,
                // but unfreezing it is not.
                if (!this.IsHandleCreated || (value && !this.Visible)) {
                    return;
                }
                // Calls from another thread are marshaled to the panel's thread and run there
                // again.
                if (this.InvokeRequired) {
                    if (invoker == null) {
                        invoker = delegate() { this.Freeze = value; };
                    }
                    this.Invoke(invoker);
                    return;
                }
                if (value) {
                    if (this.freezeCount++ == 0) {
                        PlatformUSER32.SendMessage(this.Handle, 11, (IntPtr)0, (IntPtr)0);	// WM_SETREDRAW
                    }
                }
                else {
                    // Unfreezing at a count of zero does nothing.
                    if (this.freezeCount == 0) {
                        return;
                    }
                    if (--this.freezeCount == 0) {
                        // WM_SETREDRAW would show a hidden window, so a hidden control turns
                        // redrawing back on when it is shown again.
                        if (!this.Visible) {
                            this.redrawPending = true;
                            return;
                        }
                        PlatformUSER32.SendMessage(this.Handle, 11, (IntPtr)1, (IntPtr)0);	// WM_SETREDRAW
                        this.Invalidate(true);
                    }
                }
            }
        }
    }
}
