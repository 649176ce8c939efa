/*
 * A borderless, top-most form that borrows an existing control, shows it across a whole screen and
 * gives it back on dispose. The constructor puts a BlackPanel placeholder in the control's place
 * in its parent, hosts the control itself, sizes the form to the chosen screen or to the screen
 * under the control's center, and shows the form. OnShown applies the bounds again and stretches
 * the control over them. Dispose reverses the swap, returning the control to the placeholder's
 * slot.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    /// <summary>
    /// FullScreenForm is intended to wrap the viewing controls with a containing form without a border
    /// </summary>
    public sealed class FullScreenForm : EasyForm {
        /// <summary>
        /// The borrowed control; while this form hosts it, blackPanel holds its original place in
        /// its old parent.
        /// </summary>
        private readonly Control fullScreenControl;
        private BlackPanel blackPanel;
        /// <summary>
        /// Stays empty when no screen could be found, and in that case the form is centered on
        /// screen instead.
        /// </summary>
        private Rectangle screenBounds;

        public FullScreenForm(Control ctrl) : this(null, ctrl) {}

        /// <summary>
        /// InitializeScreenBounds must run before InitControl, because InitControl takes the
        /// control out of its old parent, after which its original screen position can no longer be
        /// read.
        /// </summary>
        public FullScreenForm(Screen screen, Control ctrl) {
            try {
                this.fullScreenControl = ctrl;
                if (fullScreenControl != null) {
                    this.Owner = FormUtil.GetTopOwner(fullScreenControl);
                }

                InitializeScreenBounds(screen);

                InitControl();

                TopLevel = true;
                TopMost = true;
                
                if (!this.screenBounds.IsEmpty) {
                    this.Bounds = this.screenBounds;
                }
                else {
                    StartPosition = FormStartPosition.CenterScreen;
                }
                
                Show();
            }
            catch (Exception ex) {
                JLog.Error = ex;
            }
        }

        private void InitControl() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
            
            DockPadding.All = 0;
            ShowIcon = false;
            AutoValidate = AutoValidate.Disable;
            AutoScaleBaseSize = Size.Empty;
            Margin = new Padding(0, 0, 0, 0);
            Font = FontFactory.PreferredFont;
            AutoScaleMode = AutoScaleMode.None;
            AutoScroll = false;
            AutoSize = false;
            MinimizeBox = false;
            MaximizeBox = false;
            ControlBox = false;
            SizeGripStyle = SizeGripStyle.Hide;
            FormBorderStyle = FormBorderStyle.None;
            
            // Replace gives the BlackPanel the control's bounds and place in its parent, removing
            // the control from there so it can be added to this form.
            if (fullScreenControl != null) {
                blackPanel = new BlackPanel();
                FormUtil.Replace(fullScreenControl, blackPanel);
                this.Controls.Add(fullScreenControl);
            }
        }

        /// <summary>
        /// With no screen given, the screen containing the control's center is chosen; e.g. an
        /// 800x600 control at screen (1920,100) has its center at (2320,400). If no screen contains
        /// that point, screenBounds stays empty.
        /// </summary>
        private void InitializeScreenBounds(Screen target) {
            this.screenBounds = Rectangle.Empty;
            if (target != null) {
                this.screenBounds = target.Bounds;
            }
            else {
                if (this.fullScreenControl != null) {
                    Point p = FormUtil.PointToScreen(Point.Empty, this.fullScreenControl);
                    p.X += this.fullScreenControl.Width/2;
                    p.Y += this.fullScreenControl.Height/2;
                    Screen[] screens = Screen.AllScreens;
                    foreach (Screen s in screens) {
                        if (s.Bounds.Contains(p)) {
                            this.screenBounds = s.Bounds;
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing) {
            if (IsDisposed == false) {
                if (disposing) {
                    // The control is removed before base disposal would dispose it along with the
                    // form's children, then put back in the placeholder's slot; if that leaves it
                    // with no parent, because blackPanel had none, it is disposed here.
                    if (fullScreenControl != null) {
                        this.Controls.Remove(fullScreenControl);
                        FormUtil.Replace(blackPanel, fullScreenControl);
                        if (fullScreenControl.Parent == null) {
                            fullScreenControl.Dispose();
                        }
                    }
                }
            }

            base.Dispose(disposing);
        }

        // Use OnShown instead of OnLoad or OnResize event to keep it active before last user request.
        protected override void OnShown(EventArgs e) {
            // When a screen was resolved, bounds are applied again once the form is shown, and the
            // control fills the whole screen from the form's origin.
            if (!screenBounds.IsEmpty) {
                this.Bounds = screenBounds;
                if (fullScreenControl != null) {
                    fullScreenControl.Bounds = new Rectangle(Point.Empty, screenBounds.Size);
                }
            }
            base.OnShown(e);
        }

        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs ev) {
            // do nothing
        }

        protected override void OnPaint(PaintEventArgs ev) {
            // do nothing
        }
    }
}
