/*
 * Gives an arrow model a text label. Every IGfxStringModel member forwards to a GfxStringModel
 * child reached through the private GfxString property. That property returns the first string
 * child it finds; if there is none, it creates one, configures it and adds it to the arrow. Even a
 * getter can therefore add a child on first use. Two setters do extra work: Text calls
 * Constrain(-1) after storing the value, and Alignment also moves the label's anchor to the
 * matching point of the unit square.
 */
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
	/// <summary>
	/// Summary description for TextArrow.
	/// </summary>
	public class GfxTextArrowModel : GfxArrowModel, IGfxStringModel
	{
		#region Private instance variables
        /// <summary>
        /// Reading Text on an arrow with no label yet creates and adds the label child.
        /// </summary>
        public virtual string Text
        { 
            get 
            {
                return GfxString.Text;
            } 
            set
            {
                GfxString.Text = value;
                // This is the only forwarding setter that calls Constrain, and it does so after
                // every text change.
                Constrain(-1);
            }
        }
        
        public virtual Font Font 
        {
            get 
            {
                return GfxString.Font;
            } 
            set
            {
               GfxString.Font = value;
            }
        } 

        public Color TextBackColor 
        {
            get 
            {
                return GfxString.TextBackColor;
            } 
            set
            {
                GfxString.TextBackColor = value;
            }
        }  

        public Color TextShadowColor 
        {
            get 
            {
                return GfxString.TextShadowColor;
            } 
            set
            {
                GfxString.TextShadowColor = value;
            }
        }

        public virtual ContentAlignment Alignment 
        {
            get 
            {
                return GfxString.Alignment;
            } 

            set
            {
                // The alignment is stored on the label before its anchor is moved.
                GfxString.Alignment = value;
                // Left, Center and Right map to x = 0, 0.5 and 1, while Top, Middle and Bottom map
                // to y = 0, 0.5 and 1. For example, BottomCenter gives (0.5, 1.0). Any other value
                // leaves the anchor unchanged.
                switch (value)
                {
                    case ContentAlignment.TopLeft:
                        GfxString[0] = new PointF(0.0f, 0.0f);
                        break;
                    case ContentAlignment.TopCenter:
                        GfxString[0] = new PointF(0.5f, 0.0f);
                        break;
                    case ContentAlignment.TopRight:
                        GfxString[0] = new PointF(1.0f, 0.0f);
                        break;
                    case ContentAlignment.MiddleLeft:
                        GfxString[0] = new PointF(0.0f, 0.5f);
                        break;
                    case ContentAlignment.MiddleCenter:
                        GfxString[0] = new PointF(0.5f, 0.5f);
                        break;
                    case ContentAlignment.MiddleRight:
                        GfxString[0] = new PointF(1.0f, 0.5f);
                        break;
                    case ContentAlignment.BottomLeft:
                        GfxString[0] = new PointF(0.0f, 1.0f);
                        break;
                    case ContentAlignment.BottomCenter:
                        GfxString[0] = new PointF(0.5f, 1.0f);
                        break;
                    case ContentAlignment.BottomRight:
                        GfxString[0] = new PointF(1.0f, 1.0f);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion

        #region Properties

        private GfxStringModel GfxString
        {
            get 
            {
                GfxStringModel gfxString = null;

                // Null Children is treated the same as having no label child.
                if (Children != null) 
                {
                    foreach (IGfxGenericModel gfx in Children)
                    {
                        // The first child that is a GfxStringModel, including any subclass,
                        // becomes the label. Later string children are ignored.
                        if (gfx is GfxStringModel)
                        {
                            gfxString = (GfxStringModel) gfx;
                            break;
                        }
                    }
                }

                if (gfxString == null)
                {
                    // A new label is anchored at (1.1, 0.0), just past x = 1. It is given no
                    // markers, made selectable, centred, and set to font size 16.
                    gfxString =  new GfxStringModel(new PointF(1.1f, 0.0f));

                    gfxString.BeginPointStyle = Basic.Constants.Marker.None;
                    gfxString.EndPointStyle 	= Basic.Constants.Marker.None;
    			    gfxString.ControlMarker 	= Basic.Constants.Marker.None;

                    gfxString.Selectable = true;
                    gfxString.Alignment = ContentAlignment.MiddleCenter;
                    gfxString.Font = Basic.FontFactory.Create(Basic.FontFactory.PreferredFontName, 
                        16,
                        Basic.FontFactory.PreferredFontStyle);

                    // Adding the new label as a child lets the next lookup find it, so only one
                    // label is ever created.
                    AddChild(gfxString);
                }
                return gfxString;
            }
        }
        #endregion

		#region Constructors
		public GfxTextArrowModel():base() 
        { 
        }
		public GfxTextArrowModel(PointF begin, PointF end):base(begin, end) 
        {
        }
		#endregion
	}
}
