/*
 * Renders a string into a new bitmap of fixed size. It sets up a wrapping TextArea with the stored
 * colors and margin and draws it onto the bitmap's Graphics. Colors and margin can be changed
 * between reads of Bitmap, while the constructor fixes the text and size.
 */
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Generates an image filled with a text.
    /// </summary>
    public class TextImageGenerator
    {
        #region Data Definition

        private readonly string text;
        private Size size;
        /// <summary>
        /// Defaults used by the two-argument constructor: beige text on black.
        /// </summary>
        private Color background = Color.Black;
        private Color foreground = Color.Beige;

        #endregion

        public virtual Color Background
        {
            set
            {
                background = value;
            }
        }

        public virtual Color Foreground
        {
            set
            {
                foreground = value;
            }
        }

        /// <summary>
        /// A zero Size until set; it is passed to the TextArea on each read of Bitmap.
        /// </summary>
        public Size TextMargin
        {
            get;
            set;
        }

        /// <summary>
        /// Generates an image with the text on the backround.
        /// </summary>
        public virtual Bitmap Bitmap
        {
            // Each read builds a new Bitmap, so the caller owns every returned image; only the
            // Graphics used for drawing is disposed here.
            get
            {
                var area = new TextArea(text, null);
                // The area covers the whole image from its top-left corner, so the text is laid
                // out within size.
                area.Bounds = new RectangleF(Point.Empty, size);
                area.TextMargin = TextMargin;
                area.Wrap = true;
                area.ForeColor = foreground;
                area.BackColor = background;

                // A zero or negative width or height makes the Bitmap constructor throw.
                var image = new Bitmap(size.Width, size.Height);
                using (Graphics g = Graphics.FromImage(image))
                {
                    area.Draw(g);
                }

                return image;
            }
        }


        public TextImageGenerator(string aText, Size aSize)
        {
            this.text = aText;
            this.size = aSize;
        }

        public TextImageGenerator(string aText, Size aSize, Color fgColor, Color bgColor)
        {
            this.background = bgColor;
            this.foreground = fgColor;
            this.text = aText;
            this.size = aSize;
        }
    }
}
