using System.Linq;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// base string model; a string belongs to a specific image view.
    /// coordinates are interpreted in image relative normalized coordinates
    /// A string can be moved but will alway belong to its original view.
    /// </summary>
    public class GfxStringModel : GfxGeneric2DModel, IGfxStringModel
    {
        /// <summary>
        /// the text to render
        /// </summary>
        protected internal string text;
        /// <summary>
        /// the font to use
        /// </summary>
        protected internal Font font;
        private ContentAlignment alignment;
        private Color textBackColor = Color.Empty;
        private Color textShadowColor = Color.Empty;

        ///<summary>
        /// the text to set
        ///</summary>
        public virtual string Text
        {
            get { return text; }
            set
            {
                // Setting the same text again raises no change notification. The other setters
                // here always notify.
                if (text != value)
                {
                    text = value;
                    NotifyChange();
                }
            }
        }
        ///<summary>
        /// the font to set
        ///</summary>
        public virtual Font Font
        {
            get { return font; }
            set
            {
                font = value;
                NotifyChange();
            }
        }
        ///<summary>
        /// the alignment of the text relative to its anchor point
        ///</summary>
        public virtual ContentAlignment Alignment
        {
            get { return alignment; }
            set
            {
                alignment = value;
                NotifyChange();
            }
        }

        public Color TextBackColor
        {
            get { return textBackColor; }
            set
            {
                textBackColor = value;
                NotifyChange();
            }
        }
        public Color TextShadowColor
        {
            get { return textShadowColor; }
            set
            {
                textShadowColor = value;
                NotifyChange();
            }
        }

        /// <summary>
        /// default constructor for a string annotation
        /// </summary>
        public GfxStringModel()
        {
            alignment = ContentAlignment.TopLeft;
            // A single NaN anchor means the label counts as not yet placed until a real point is
            // set.
            Coords = Util2D.CreateNaNPointF(1);
            font = FontFactory.Create(FontFactory.PreferredFontName, FontFactory.GetPreferredFontSize(5), FontFactory.PreferredFontStyle);
            BeginPointStyle = Marker.None;
            EndPointStyle = Marker.None;
            // Text draws no line-end or control markers of its own.
            ControlMarker = Marker.None;
        }
        /// <summary>
        /// constructs a string from a specific anchor point
        /// </summary>
        /// <param name="anchor"></param>
        public GfxStringModel(PointF anchor)
            : this()
        {
            Coords = new PointF[] { anchor };
        }
        /// <summary>
        /// constructs a string from a specific anchor point and passes the string
        /// </summary>
        /// <param name="anchor"></param>
        /// <param name="s"></param>
        public GfxStringModel(PointF anchor, string s)
            : this(anchor)
        {
            Text = s;
        }
    }
}
