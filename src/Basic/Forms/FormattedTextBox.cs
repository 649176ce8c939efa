/*
 * A text control that hands layout and drawing to a private TextArea. Each property setter
 * forwards its value to that TextArea and invalidates only when the value actually changes.
 * OnPaint copies the control's current bounds, colors, font and text into it before every draw.
 * The control is set up to paint itself with a transparent background and without double
 * buffering, and its default size grows with the number of text lines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms {
    public class FormattedTextBox : BasicControl {
        /// <summary>
        /// Holds the formatting settings; the properties read and write through it, and OnPaint
        /// fills in everything else before each draw.
        /// </summary>
        private readonly TextArea textArea = new TextArea();
        /// <summary>
        /// The only formatting value kept on the control itself; it is turned into a shadow color
        /// at paint time.
        /// </summary>
        private bool shadow;

        protected override CreateParams CreateParams {
            get {
                var cp = base.CreateParams;
                cp.ExStyle |= 0x00000020; // WS_EX_TRANSPARENT
                return cp;
            }
        }

        public TextDirection TextDirection {
            get { return textArea.TextDirection; }
            set {
                if (!Equals(textArea.TextDirection, value)) {
                    textArea.TextDirection = value;
                    Invalidate();
                }
            }
        }

        public StringAlignment TextAlign {
            get { return textArea.StringAlignment; }
            set {
                if (!textArea.StringAlignment.Equals(value)) {
                    textArea.StringAlignment = value;
                    Invalidate();
                }
            }
        }

        public bool Wrap {
            get { return textArea.Wrap; }
            set {
                if (!textArea.Wrap.Equals(value)) {
                    textArea.Wrap = value;
                    Invalidate();
                }
            }
        }

        public bool Shadow {
            get { return shadow; }
            set {
                if (shadow != value) {
                    shadow = value;
                    Invalidate();
                }
            }
        }

        public Size TextMargin {
            get { return textArea.TextMargin; }
            set {
                if (textArea.TextMargin != value) {
                    textArea.TextMargin = value;
                    Invalidate();
                }
            }
        }

        public ContentAlignment ContentAlignment {
            get { return textArea.ContentAlignment; }
            set {
                if (textArea.ContentAlignment != value) {
                    textArea.ContentAlignment = value;
                    Invalidate();
                }
            }
        }

        public bool AutoFontSize {
            get { return textArea.AutoFontSize; }
            set {
                if (textArea.AutoFontSize != value) {
                    textArea.AutoFontSize = value;
                    Invalidate();
                }
            }
        }

        public bool TrimBackground {
            get { return textArea.TrimBackground; }
            set {
                if (textArea.TrimBackground != value) {
                    textArea.TrimBackground = value;
                    Invalidate();
                }
            }
        }

        public FormattedTextBox() : this("", StringAlignment.Near) {}

        public FormattedTextBox(string text) : this(text, StringAlignment.Near) {}

        /// <summary>
        /// Text and alignment are set before InitControl applies the paint styles and default
        /// colors.
        /// </summary>
        public FormattedTextBox(string text, StringAlignment textAlign) {
            Text = text;
            TextAlign = textAlign;
            TextDirection = TextDirection.Horizontal;
            InitControl();
        }

        private void InitControl() {
            ForeColor = Color.Black;
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            // Opaque stops WinForms from painting a background first, so everything visible comes
            // from OnPaint; with double buffering off, drawing goes straight to the screen.
            SetStyle(ControlStyles.Opaque, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, false);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            BackColor = Color.Transparent;
        }

        protected override Size DefaultSize {
            get {
                // Adds 20 units per text line, with at least one line: height grows for horizontal
                // text and width for vertical text, e.g. three lines give 20x60 or 60x20 before
                // Resources.Scale is applied.
                var cnt = Math.Max(1, StringUtils.LineCount(Text));
                if (Equals(TextDirection, TextDirection.Horizontal)) {
                    Size s = new Size(20, 20*cnt);
                    return Resources.Scale(s);
                }
                else {
                    Size s = new Size(20*cnt, 20);
                    return Resources.Scale(s);
                }
            }
        }

        /// <summary>
        /// Tab stops are kept in textArea and OnPaint does not reset them, so they apply to every
        /// later paint.
        /// </summary>
        public void SetTabStops(float theFirstTabOffset, float[] theTabStops) {
            textArea.SetTabStops(theFirstTabOffset, theTabStops);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs ev) {
            // Bounds, colors, font and text are copied on every paint, so values changed through
            // the base Control properties take effect without extra overrides.
            textArea.Bounds = ClientRectangle;
            textArea.ForeColor = ForeColor;
            textArea.BackColor = BackColor;
            textArea.Font = Font;
            textArea.Clip = true;
            textArea.Text = Text;
            // Color.Empty is passed when Shadow is off.
            textArea.ShadowColor = Shadow ? ColorUtils.CreateShadowColor(ForeColor) : Color.Empty;
            textArea.Draw(new RenderEventArgs(ev));
        }
    }
}
