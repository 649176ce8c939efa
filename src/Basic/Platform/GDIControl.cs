using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
    /// <summary>
    /// Snapshots of controls: the pixels as they are on screen, copied from the screen.
    /// </summary>
    public static class GDIControl
    {
        /// <summary>
        /// The whole form, frame included; null if it has no area.
        /// </summary>
        public static Bitmap Capture(Form form)
        {
            // Lets the form repaint what a menu that just closed had covered (under X11 it is
            // still on screen when the menu item's click runs).
            Application.DoEvents();
            return CaptureScreen(form.Parent == null ? form.Bounds : form.Parent.RectangleToScreen(form.Bounds));
        }

        /// <summary>
        /// The client area of the control; null if it has no area.
        /// </summary>
        public static Bitmap CaptureBitBlt(Control control)
        {
            return CaptureScreen(control.RectangleToScreen(control.ClientRectangle));
        }

        private static Bitmap CaptureScreen(Rectangle bounds)
        {
            if (bounds.Width <= 0 || bounds.Height <= 0)
            {
                return null;
            }
            Bitmap bitmap = new Bitmap(bounds.Width, bounds.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            return bitmap;
        }
    }
}
