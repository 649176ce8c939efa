/*
 * Lays out and paints one block of text inside a rectangle through GDI+, and can shrink or grow
 * the font to fit. Draw takes Bounds minus TextMargin and builds a StringFormat from the wrap,
 * clip, alignment and tab settings. When AutoFontSize is on, it first picks a size by line height
 * through GetScaledFont, then, for wrapped text, bisects against the measured height. It then
 * offsets the area by ContentAlignment, fills the background, rotates bottom-up text and paints.
 * Sizes fitted by GetScaledFont are cached in a static dictionary that every instance shares under
 * a lock.
 */
using System;
using System.Drawing;
using Drawing = System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;


#region Documentation tags
// <summary>
//	Draws text in the given area with the given color following the given
//  parameters.
//  TextArea can calculate the appropriate fontSize to fit in the given
//  area.</summary>

// <threadsafety static="true" instance="false" />
#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
    /// <summary>
    /// Draws text in the given area with the given color following the given
    ///  parameters.
    ///  TextArea can calculate the appropriate fontSize to fit in the given
    ///  area.</summary>
    /// <threadsafety static="true" instance="false" />
    public sealed class TextArea : ICloneable
    {
        /// <summary>
        /// Tab stop offsets for StringFormat.SetTabStops; Draw uses them only together with a
        /// firstTabOffset of zero or more.
        /// </summary>
        private float[] tabStops;
        private Font font;
        /// <summary>
        /// Brushes for text, background and shadow. Each is null when its color was set with zero
        /// alpha; the color getters then report Color.Empty, and DrawBackground skips filling when
        /// backBrush is null.
        /// </summary>
        private SolidBrush foreBrush;
        private SolidBrush backBrush;
        private SolidBrush shadowBrush;

        #region Properties
        /// <summary>
        /// Contains the text that will be drawn in the given text area
        /// </summary>
        public String Text { get; set; }

        /// <summary>
        /// Contains the direction in which the text will be printed
        /// </summary>
        public TextDirection TextDirection { get; set; }

        /// <summary>
        /// Contains how the text will be aligned
        /// </summary>
        public StringAlignment StringAlignment { get; set; }

        /// <summary>
        /// When false, Draw adds NoWrap and measures for alignment against an unlimited extent.
        /// When true together with AutoFontSize, Draw also runs the height bisection.
        /// </summary>
        public Boolean Wrap { get; set; }

        /// <summary>
        /// The color is kept only as a brush. A color with alpha 0, such as Color.Transparent,
        /// clears the brush, so reading it back gives Color.Empty rather than the assigned value;
        /// ForeColor and BackColor behave the same.
        /// </summary>
        public Color ShadowColor
        {
            get
            {
                if (this.shadowBrush != null)
                {
                    return this.shadowBrush.Color;
                }
                return Color.Empty;
            }
            set { shadowBrush = value.A > 0 ? DrawUtil.CreateBrush(value) : null; }
        }

        /// <summary>
        /// Inset taken off each side of Bounds, so the width shrinks by twice Width and the height
        /// by twice Height; Draw paints nothing when no positive area is left.
        /// </summary>
        public Size TextMargin { get; set; }

        public ContentAlignment ContentAlignment { get; set; }

        public Boolean AutoFontSize { get; set; }

        public Int32 MinimumFontSize { get; set; }

        /// <summary>
        /// With AutoFontSize, the smaller side of the area is divided by the line count instead of
        /// the height. Alignment is then kept only when the text area is no wider than it is tall.
        /// </summary>
        public Boolean UseMinimumDimensionForAutoFont { get; set; }

        /// <summary>
        /// When true, only the aligned text box is filled; otherwise the whole Bounds is filled,
        /// margins included.
        /// </summary>
        public Boolean TrimBackground { get; set; }

        public Color ForeColor
        {
            get
            {
                if (this.foreBrush != null)
                {
                    return this.foreBrush.Color;
                }
                return Color.Empty;
            }
            set { foreBrush = value.A > 0 ? DrawUtil.CreateBrush(value) : null; }
        }

        /// <summary>
        /// When false, the format gets NoClip, so glyphs may paint outside the layout rectangle.
        /// </summary>
        public Boolean Clip { get; set; }

        public Color BackColor
        {
            get
            {
                if (this.backBrush != null)
                {
                    return this.backBrush.Color;
                }
                return Color.Empty;
            }
            set { backBrush = value.A > 0 ? DrawUtil.CreateBrush(value) : null; }
        }

        public RectangleF Bounds { get; set; }

        /// <summary>
        /// Smallest integer rectangle that covers Bounds: the origin is floored and the size grows
        /// by the fraction dropped. Example: X 1.5 and Width 2.2 give X 1 and Width ceiling(2.7) =
        /// 3, covering 1 to 4.
        /// </summary>
        public Rectangle IntBounds
        {
            get
            {
                RectangleF bounds = this.Bounds;
                Point p = new Point((Int32)Math.Floor(bounds.X), (Int32)Math.Floor(bounds.Y));
                float ox = bounds.X - p.X;
                float oy = bounds.Y - p.Y;
                Size s = new Size((Int32)Math.Ceiling(bounds.Width + ox), (Int32)Math.Ceiling(bounds.Height + oy));
                return new Rectangle(p, s);
            }
        }

        public SizeF Size
        {
            get
            {
                return this.Bounds.Size;
            }
            set
            {
                this.Bounds = new RectangleF(this.Bounds.Location, value);
            }
        }

        public float X
        {
            get
            {
                return this.Bounds.X;
            }
            set
            {
                // Bounds is a struct returned by a property, so the setters copy it, change one
                // field and assign it back; assigning to this.Bounds.X directly would not compile.
                RectangleF result = this.Bounds;
                result.X = value;
                this.Bounds = result;
            }
        }

        public float Y
        {
            get
            {
                return this.Bounds.Y;
            }
            set
            {
                RectangleF result = this.Bounds;
                result.Y = value;
                this.Bounds = result;
            }
        }

        public float Left
        {
            get
            {
                return this.Bounds.X;
            }
        }

        public float Top
        {
            get
            {
                return this.Bounds.Y;
            }
        }

        public float Right
        {
            get
            {
                RectangleF bounds = this.Bounds;
                return bounds.X + this.Bounds.Width;
            }
        }

        public float Bottom
        {
            get
            {
                RectangleF bounds = this.Bounds;
                return bounds.Y + this.Bounds.Height;
            }
        }

        public float Width
        {
            get
            {
                return this.Bounds.Width;
            }
            set
            {
                RectangleF result = this.Bounds;
                result.Width = value;
                this.Bounds = result;
            }
        }

        public float Height
        {
            get
            {
                return this.Bounds.Height;
            }
            set
            {
                RectangleF result = this.Bounds;
                result.Height = value;
                this.Bounds = result;
            }
        }

        /// <summary>
        /// Reading falls back to FontFactory.PreferredFont and stores it, so a null font passed to
        /// the constructor becomes the preferred font on the first read.
        /// </summary>
        public Font Font
        {
            get
            {
                if (font == null)
                {
                    font = FontFactory.PreferredFont;
                }
                return this.font;
            }
            set { this.font = value; }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Constructor for initialization
        /// </summary>
        public TextArea()
            : this("", null)
        {
        }

        /// <summary>
        /// The default of -1 means tab stops were never set, and Draw then leaves the format's tabs
        /// untouched.
        /// </summary>
        private float firstTabOffset = -1.0f;

        /// <summary>
        /// Constructor for the TextArea
        /// </summary>
        /// <param name="text">The text to Draw</param>
        /// <param name="font">The font to use for the drawing</param>
        public TextArea(String text, Font font)
        {
            this.Text = text;
            this.Font = font;
            this.ForeColor = Color.Black;
            // Color.Transparent has alpha 0, so this leaves backBrush null, and no background is
            // painted until another BackColor is set.
            this.BackColor = Color.Transparent;
            this.TextDirection = TextDirection.Horizontal;
            this.StringAlignment = StringAlignment.Near;
            // Auto sizing starts on, with 3 as the floor for the fitted font size.
            this.AutoFontSize = true;
            this.MinimumFontSize = 3;
            this.ContentAlignment = ContentAlignment.TopLeft;
        }

        /// <summary>
        /// method to initialize the firs tab offset and tab stops array 
        /// </summary>
        /// <param name="theFirstTabOffset">offset for the first element in a document</param>
        /// <param name="theTabStops">array containing the offsets of the tab stops</param>
        public void SetTabStops(float theFirstTabOffset, float[] theTabStops)
        {
            this.firstTabOffset = theFirstTabOffset;
            this.tabStops = theTabStops;
        }

        #endregion

        #region Drawing
        /// <summary>
        /// Paints onto the render event's Graphics through the Graphics overload.
        /// </summary>
        public void Draw(RenderEventArgs ev)
        {
            this.Draw(ev.Graphics);
        }

        public void Draw(Graphics g)
        {
            // Works on a copy of Bounds reduced by the margin. Example: Bounds 0,0,100,40 with
            // TextMargin 5,4 gives 5,4,90,32.
            RectangleF area = this.Bounds;
            area.X += this.TextMargin.Width;
            area.Y += this.TextMargin.Height;
            area.Width -= this.TextMargin.Width * 2;
            area.Height -= this.TextMargin.Height * 2;
            if (area.Width <= 0.0f || area.Height <= 0.0f)
            {
                return;
            }
            String text = this.Text;
            // Null or empty text still fills the background, over the margin-reduced area whatever
            // TrimBackground says.
            if (String.IsNullOrEmpty(text))
            {
                this.DrawBackground(g, area);
                return;
            }

            // The transform is saved because bottom-up text rotates the Graphics; it is restored
            // after painting.
            Matrix saveTransform = g.Transform;
            StringFormat format = new StringFormat();
            format.Trimming = StringTrimming.None;
            format.Alignment = this.StringAlignment;
            if (!this.Wrap)
            {
                format.FormatFlags |= StringFormatFlags.NoWrap;
            }
            if (!this.Clip)
            {
                format.FormatFlags |= StringFormatFlags.NoClip;
            }
            if (this.firstTabOffset >= 0.0f && this.tabStops != null)
            {
                format.SetTabStops(this.firstTabOffset, this.tabStops);
            }
            Font f = this.Font;
            CharacterRange[] characterRanges = { new CharacterRange(0, text.Length) };
            format.SetMeasurableCharacterRanges(characterRanges);

            // Auto-sized text is normally drawn into the full area without ContentAlignment
            // offsets, and skipAlignment records that.
            Boolean skipAlignment = this.AutoFontSize;
            if (this.AutoFontSize)
            {
                SizeF size;
                // Vertical text runs along the area's height, so width and height are swapped
                // before fitting.
                if (this.TextDirection == TextDirection.Horizontal)
                {
                    size = area.Size;
                }
                else
                {
                    size = new SizeF(area.Height, area.Width);
                }
                // Example: a height of 60 with three lines gives a line spacing of 20, and
                // GetScaledFont then looks for the font whose height fits 20.
                Int32 lines = StringUtils.LineCount(text);
                float lineSpacing;
                if (this.UseMinimumDimensionForAutoFont)
                {
                    skipAlignment = size.Width > size.Height;
                    lineSpacing = (float)Math.Min(size.Width, size.Height) / (float)lines;
                }
                else
                {
                    lineSpacing = (float)size.Height / (float)lines;
                }
                f = GetScaledFont(lineSpacing);
                // With wrapping, the font found from line spacing is refined by bisection between
                // MinimumFontSize and that size, measuring at 96 percent of the available width.
                if (this.Wrap)
                {
                    float high = f.Size;
                    float maxFontSize = high;
                    float minFontSize = this.MinimumFontSize;
                    int i = 0;
                    do
                    {
                        f = FontFactory.CreatePixel(this.Font.Name, high, this.Font.Style);
                        float heightLeft = g.MeasureString(text, f, (Int32)(size.Width * 0.96), format).Height;
                        // A result that is too tall lowers the upper bound to the size tried;
                        // otherwise the lower bound rises to it. Example: min 3 and a try of 20
                        // that is too tall give 20 - 17/2 = 11.5 as the next try.
                        if (heightLeft > size.Height)
                        {
                            maxFontSize = high;
                            high = high - (maxFontSize - minFontSize) / 2;
                        }
                        else
                        {
                            minFontSize = high;
                            high = high + (maxFontSize - minFontSize) / 2;
                        }
                        ++i;
                    }
                    while (i < 100 && Compare.Floats(maxFontSize, minFontSize, 1.0f) > 0);
                    // The result is clamped to MinimumFontSize even when text at that size is
                    // taller than the area.
                    if (high < this.MinimumFontSize)
                    {
                        high = this.MinimumFontSize;
                    }
                    f = FontFactory.CreatePixel(this.Font.Name, high, this.Font.Style);
                }
            }
            // Vertical text uses GDI+ vertical layout together with the right-to-left flag;
            // VerticalBottomUp is also rotated by 180 degrees further down.
            if (this.TextDirection != TextDirection.Horizontal)
            {
                format.FormatFlags |= StringFormatFlags.DirectionVertical;
                format.FormatFlags |= StringFormatFlags.DirectionRightToLeft;
            }
            // Measures the text to offset the area by ContentAlignment. Without Wrap the limit is
            // Int32.MaxValue, so the measured size is the text's natural extent.
            if (!skipAlignment)
            {
                // calculate X,Y referred to ContentAlignment
                SizeF size;
                if (this.TextDirection == TextDirection.Horizontal)
                {
                    Int32 width = (Int32)area.Width;
                    if (!this.Wrap)
                    {
                        width = Int32.MaxValue;
                    }
                    size = g.MeasureString(text, f, width, format);
                }
                else
                {
                    // Vertical text runs along the height, so the height is the layout limit
                    // passed to MeasureString.
                    Int32 height = (Int32)area.Height;
                    if (!this.Wrap)
                    {
                        height = Int32.MaxValue;
                    }
                    size = g.MeasureString(text, f, height, format);
                }
                // Example MiddleCenter: an area of 90 by 32 and text of 60 by 20 shift the area by
                // 15 and 6. The area is then shrunk to the text size, so the text and a trimmed
                // background sit exactly there.
                if (!size.IsEmpty)
                {
                    switch (this.ContentAlignment)
                    {
                        case ContentAlignment.TopLeft:
                            break;
                        case ContentAlignment.TopCenter:
                            area.X += ((area.Width - size.Width) / 2);
                            break;
                        case ContentAlignment.TopRight:
                            area.X += (area.Width - size.Width);
                            break;
                        case ContentAlignment.MiddleLeft:
                            area.Y += ((area.Height - size.Height) / 2);
                            break;
                        case ContentAlignment.MiddleCenter:
                            area.X += ((area.Width - size.Width) / 2);
                            area.Y += ((area.Height - size.Height) / 2);
                            break;
                        case ContentAlignment.MiddleRight:
                            area.X += (area.Width - size.Width);
                            area.Y += ((area.Height - size.Height) / 2);
                            break;
                        case ContentAlignment.BottomLeft:
                            area.Y += (area.Height - size.Height);
                            break;
                        case ContentAlignment.BottomCenter:
                            area.X += ((area.Width - size.Width) / 2);
                            area.Y += (area.Height - size.Height);
                            break;
                        case ContentAlignment.BottomRight:
                            area.X += (area.Width - size.Width);
                            area.Y += (area.Height - size.Height);
                            break;
                    }
                    area.Size = size;
                }
            }
            // The background goes down before the text, so the text lies on top of it.
            RectangleF bgarea = this.TrimBackground ? area : this.Bounds;
            this.DrawBackground(g, bgarea);
            // Rotates 180 degrees about the area's center: the origin moves to the center and the
            // area is re-expressed around 0,0. Example: a 40 by 100 area becomes -20,-50 to 20,50.
            if (this.TextDirection == TextDirection.VerticalBottomUp)
            {
                g.TranslateTransform(area.X + area.Width / 2, area.Y + area.Height / 2);
                g.RotateTransform(180.0f);
                area.X = -area.Width / 2;
                area.Y = -area.Height / 2;
            }
            // Paints the text with the optional shadow brush through GdiGraphicsUtil; afterwards
            // the transform is restored and the format disposed.
            GdiGraphicsUtil.DrawString(g, this.foreBrush, f, text, area, format, this.shadowBrush, null);
            g.Transform = saveTransform;
            format.Dispose();
        }

        /// <summary>
        /// Fills the area with backBrush; skipped when there is no brush or the area has no
        /// positive size.
        /// </summary>
        private void DrawBackground(Graphics g, RectangleF area)
        {
            // fill background
            if (this.backBrush != null && area.Width > 0.0f && area.Height > 0.0f)
            {
                GdiGraphicsUtil.FillRectangle(g, this.backBrush, area.X, area.Y, area.Width, area.Height);
            }
        }

        /// <summary>
        /// Finds the pixel font size whose Font.Height fits lineSpacing by bisecting between
        /// lineSpacing and MinimumFontSize, and caches the size per font name, style and spacing.
        /// </summary>
        private Font GetScaledFont(float lineSpacing)
        {
            // Spacing enters the key in hundredths, truncated: 20.456 becomes 2045, so spacings
            // that agree to two decimals share one entry.
            Int32 spaceAsInt = (int)(lineSpacing * 100);
            String cacheKey = this.Font.Name + "|" + (Int32)this.Font.Style + "|" + spaceAsInt;
            float cachedSize;
            Boolean found;
            // The dictionary is static and shared by every instance, so each access is locked.
            lock (lineSpace2FontSize)
            {
                found = lineSpace2FontSize.TryGetValue(cacheKey, out cachedSize);
            }
            if (found)
            {
                // The cache is static and keyed by font name, style and spacing.
                return FontFactory.CreatePixel(this.Font.Name, cachedSize, this.Font.Style);
            }

            // begin with the unknows Font.Height, so we get unscaled size to high estimate
            Font font;
            // The first try uses lineSpacing itself as the size, because the font height for a
            // size is not known beforehand. A result that is too tall moves the try halfway toward
            // the lower bound.
            float high = lineSpacing;
            float minFontSize = this.MinimumFontSize;
            float fontAim = high;
            Int32 i = 0;
            do
            {
                font = FontFactory.CreatePixel(this.Font.Name, fontAim, this.Font.Style);
                if (font.Height > lineSpacing)
                {
                    high = fontAim;
                    fontAim = fontAim - (high - minFontSize) / 2;
                }
                else
                {
                    minFontSize = fontAim;
                    fontAim = fontAim + (high - minFontSize) / 2;
                }
                ++i;
            }
            while (i < 100 && Compare.Floats(high, minFontSize, 1.0f) > 0);
            // The cache receives fontAim clamped to MinimumFontSize, while the method returns the
            // font built in the last loop pass.
            if (fontAim < this.MinimumFontSize)
            {
                fontAim = this.MinimumFontSize;
            }
            lock (lineSpace2FontSize)
            {
                lineSpace2FontSize[cacheKey] = fontAim;
            }
            return font;
        }

        /// <summary>
        /// Maps name|style|spacing keys to fitted sizes; this class only adds entries and never
        /// removes them.
        /// </summary>
        private static readonly Dictionary<String, float> lineSpace2FontSize = new Dictionary<String, float>();

        /// <summary>
        /// Shallow copy: the font, the brushes and the tab stop array are shared with the original.
        /// </summary>
        public Object Clone()
        {
            return this.MemberwiseClone();
        }
         #endregion
    }
}
