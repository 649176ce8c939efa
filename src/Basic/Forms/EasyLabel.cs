/*
 * A label that can draw its text vertically, top-down or bottom-up, as well as in the normal
 * horizontal mode. TextDirection affects both the default size and the painting. In the vertical
 * modes the default size swaps width and height. Horizontal text is left to the base Label, while
 * vertical text is measured, offset and drawn through GDI+ transforms. Print paints background and
 * text into a supplied graphics.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

    /// <summary>
    /// </summary>
    public class EasyLabel : Label, IPrint
    {
        /// <summary>
        /// This defaults to Horizontal, the first enum member, so a new label paints like a plain
        /// Label.
        /// </summary>
        private EasyLabel.Direction direction;

        /// <summary>
        /// </summary>
        public EasyLabel.Direction TextDirection
        {
            get { return this.direction; }
            set { this.direction = value; }
        }

        /// <summary>
        /// </summary>
        /// <param name="text"></param>
        public EasyLabel(string text)
            : this(text, ContentAlignment.MiddleLeft)
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="text"></param>
        /// <param name="textAlign"></param>
        public EasyLabel(string text, ContentAlignment textAlign)
        {
            this.Text = text;
            this.TextAlign = textAlign;
            // The image alignment follows the text alignment given here.
            this.ImageAlign = textAlign;
            this.InitLabel();
        }

        private void InitLabel()
        {
            this.ForeColor = MIPColors.BUTTON_FOREGROUND;
            this.Font = FontFactory.Create(FontFactory.PreferredFontName, FontFactory.PreferredFontSize,
                FontStyle.Bold);
        }

        /// <summary>
        /// </summary>
        protected override Size DefaultSize
        {
            get
            {
                var size = base.DefaultSize;

                // Vertical labels swap width and height; the base Label size of 100x23 becomes
                // 23x100 before scaling.
                if (this.TextDirection != Direction.Horizontal)
                {
                    var swap = new Size(size.Height, size.Width);
                    return Resources.Scale(swap);
                }

                return Resources.Scale(size);
            }
        }

        /// <summary>
        /// </summary>
        /// <param name="ev"></param>
        protected override void OnPaint(PaintEventArgs ev)
        {
            if (this.TextDirection == Direction.Horizontal)
            {
                base.OnPaint(ev);
                return;
            }

            // DirectionVertical lays the text out along the vertical axis. The switch maps the
            // top, middle and bottom rows of TextAlign onto its near, centre and far ends.
            var format = new StringFormat(StringFormatFlags.DirectionVertical);
            format.Trimming = StringTrimming.None;

            // Auto Align Text Here
            switch (this.TextAlign)
            {
                case ContentAlignment.TopLeft:
                case ContentAlignment.TopCenter:
                case ContentAlignment.TopRight:
                    // Bottom-up text is drawn turned by 180 degrees, so near and far swap to keep
                    // the text at the visual top.
                    if (this.TextDirection == Direction.VerticalBottomUp)
                    {
                        format.Alignment = StringAlignment.Far;
                    }
                    else
                    {
                        format.Alignment = StringAlignment.Near;
                    }

                    break;

                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    format.Alignment = StringAlignment.Center;
                    break;

                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:

                    if (this.TextDirection == Direction.VerticalBottomUp)
                    {
                        format.Alignment = StringAlignment.Near;
                    }
                    else
                    {
                        format.Alignment = StringAlignment.Far;
                    }

                    break;
            }

            // Painting...
            Brush brush = new SolidBrush(this.ForeColor);

            // The whole text is measured as one range. Its bounds give the width the text takes
            // across the label, and r2 adds 2 pixels to that.
            CharacterRange[] range = { new CharacterRange(0, this.Text.Length) };
            format.SetMeasurableCharacterRanges(range);

            Rectangle r = this.ClientRectangle;
            var rectF = new RectangleF(r.X, this.ClientRectangle.Y,
                this.ClientRectangle.Width, this.ClientRectangle.Height);
            var g = ev.Graphics;
            var regions = g.MeasureCharacterRanges(this.Text, this.Font, rectF, format);
            var r2 = regions[0].GetBounds(g).Right + 2;

            float x = 0;
            // This sets the sideways offset. With a width of 40 and r2 of 18, x is 11 for the
            // centre alignments, 22 for left and 0 for right.
            switch (this.TextAlign)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    x = (rectF.Width - r2) / 2;
                    break;
                case ContentAlignment.TopLeft:
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.BottomLeft:
                    x = rectF.Width - r2;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x = 0;
                    break;
            }

            var transform = g.Transform;
            
            // For bottom-up, the 180-degree turn plus the shift by the full width and height map
            // the drawing rectangle back onto the client area. The later x shift acts in the
            // turned space, so it moves the text the opposite way on screen.
            if (this.TextDirection == Direction.VerticalBottomUp)
            {
                g.RotateTransform(180);
                g.TranslateTransform(-rectF.Width, -rectF.Height);
            }
            g.TranslateTransform(x, 0);
            GdiGraphicsUtil.DrawString(g, brush, this.Font, this.Text, rectF, format, Color.Empty);

            // The saved transform is restored, so later painting gets the Graphics back unchanged.
            g.Transform = transform;
        }

        /// <summary>
        /// </summary>
        public enum Direction
        {
            /// <summary>
            /// </summary>
            Horizontal,

            /// <summary>
            /// </summary>
            VerticalTopDown,

            /// <summary>
            /// </summary>
            VerticalBottomUp
        }

        #region IPrint Members

        /// <summary>
        /// </summary>
        /// <param name="ev"></param>
        /// <param name="background"></param>
        public virtual void Print(RenderEventArgs ev, Color background)
        {
            var argsPE = new PaintEventArgs(ev.Graphics, ev.ClipRectangle);
            Color color = this.BackColor;

            // A transparent label skips its own background and paints only the text over what was
            // already drawn.
            if (color != Color.Transparent)
            {
                this.InvokePaintBackground(this, argsPE);
            }

            this.InvokePaint(this, argsPE);
        }
        #endregion IPrint Members

        #region Dispose

        /// <summary>
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // JLog.Finalize receives "Dispose " or "Finalize " with Utils.Id(this) before the base
            // Label disposal.
            JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);
            base.Dispose(disposing);
        }
        #endregion Dispose
    }
}
