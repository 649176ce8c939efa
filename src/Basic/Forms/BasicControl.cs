/*
 * A Control that counts nested freeze requests and switches window redrawing with WM_SETREDRAW
 * messages sent through PlatformUSER32. The first freeze turns redraw off. The last unfreeze turns
 * it back on and repaints with children; if that last unfreeze arrives while the control is
 * hidden, the redraw-on waits for OnVisibleChanged. Invalidations are also passed to
 * TransparentLayer.InvalidateCovering, so overlay layers above repaint where they paint what lies
 * beneath them.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;


#region Documentation tags
//	<summary>This control can freeze the drawing.</summary>
#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    public class BasicControl : Control, IFreeze, IPrint {

        /// <summary>
        /// Constructor for the BasicControl
        /// </summary>
        public BasicControl() {
            this.Font = FontFactory.PreferredFont;
            this.Cursor = Cursors.Default;
            this.BackColor = Color.Black;
        }

        /// <summary>
        /// True only when the top-level control is a Form and both it and this control are visible.
        /// </summary>
        protected Boolean IsOnScreen() {
            Control c = this.TopLevelControl;
            return c != null && c is Form && this.Visible && c.Visible;
        }

        protected override void Dispose(Boolean disposing) {
            if (disposing) {
                // The native handle is destroyed before the base dispose runs.
                this.DestroyHandle();
            }
            base.Dispose(disposing);
        }

        protected override void OnInvalidated(InvalidateEventArgs e) {
            TransparentLayer.InvalidateCovering(this, e.InvalidRect);
            base.OnInvalidated(e);
        }

        /// <summary>
        /// Renders into another Graphics by calling this control's own paint handler with the
        /// render clip.
        /// </summary>
        public virtual void Print(RenderEventArgs ev, Color background) {
            this.InvokePaint(this, new PaintEventArgs(ev.Graphics, ev.ClipRectangle));
        }

        private Int32 freezeCount;

        /// <summary>
        /// Set when the last unfreeze came while hidden, until the control is shown.
        /// </summary>
        private Boolean redrawPending;

        protected override void OnVisibleChanged(EventArgs e) {
            // Sends the deferred redraw-on once the control is visible and has a handle, clearing
            // the flag first.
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
                // Ignored without a handle, or a freeze while hidden, so the count is not changed then.
                if (!this.IsHandleCreated || (!this.Visible && value)) {
                    return;
                }
                // A call from another thread re-enters the setter on the UI thread through Invoke
                // and blocks until it is done.
                if (this.InvokeRequired) {
                    if (invoker == null) {
                        invoker = delegate() { this.Freeze = value; };
                    }
                    this.Invoke(invoker);
                    return;
                }
                if (value) {
                    // Example: freeze, freeze, unfreeze leaves the count at 1 and redraw off; a
                    // second unfreeze sends redraw-on and repaints children.
                    if (this.freezeCount++ == 0) {
                        PlatformUSER32.SendMessage(this.Handle, 11, (IntPtr)0, (IntPtr)0);	// WM_SETREDRAW
                    }
                }
                else {
                    // Extra unfreezes are ignored, so the count never goes below zero.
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
