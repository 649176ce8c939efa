/*
 * Implements a text box on a rectangle model, storing text, font, alignment, direction and two
 * colours. Every setter calls NotifyChange(null) unconditionally. Whether rotation is allowed is a
 * per-instance value, copied from a static default that all instances share. The copy is taken at
 * construction, so later changes to the default do not affect existing boxes. Hit testing accepts
 * the whole interior of the bounding rectangle, not just what the base rectangle test accepts.
 */
using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
	/// <summary>
	/// Summary description for StringModel.
	/// </summary>
	public class GfxTextBoxModel : GfxRectangleModel, IGfxStringModel
	{
		#region Private instance members
		public virtual string Text { get { return text;} set { text = value; NotifyChange(null); } }
		public virtual Font Font { get { return font;} set { font = value; NotifyChange(null); } }
		public virtual ContentAlignment Alignment { get { return alignment;} set {alignment = value; NotifyChange(null); } }
        public TextDirection TextDirection { get { return textDirection; } set { textDirection = value; NotifyChange(null); } }

        public Color TextBackColor { get {return textBackColor;} set{textBackColor = value; NotifyChange(null);} }  
		public Color TextShadowColor { get {return textShadowColor;} set{textShadowColor = value; NotifyChange(null);} }
		
		/// <summary>
		/// This is read only by the constructors; changing it affects only boxes created
		/// afterwards.
		/// </summary>
		public static bool AllowRotationByDefault {get {return allowRotationByDefault;} set{ allowRotationByDefault = value;} }
		public virtual bool AllowRotation {get; set;}

        
        private static bool allowRotationByDefault = true;

		string text;
		Font font;
		ContentAlignment alignment;
        TextDirection textDirection;

		Color textBackColor = Color.Empty;
		Color textShadowColor = Color.Empty;
		#endregion

		#region IGfx realization
        /// <summary>
        /// The result is false when the box is not selectable or has no coordinates. Otherwise it
        /// is true when either the base hit test with tolerance succeeds or the bounding rectangle
        /// of Coords contains the point. The tolerance is not applied to the Contains check.
        /// </summary>
        public override bool IsTarget(PointF point, SizeF tolerance)
        {
            if (!Selectable) 
            { 
                return false; 
            }

            if (Coords != null)
            {
                RectangleF rect = GetBoundingRect(Coords);

                if (base.IsTarget(point, tolerance) || rect.Contains(point.X, point.Y)) 
                { 
                    return true; 
                }
            }

            return false;
        }
		#endregion

		#region Constructors
		/// <summary>
		/// Corners not yet placed; the form GfxHandler creates from the GfxDialog's choice.
		/// </summary>
		public GfxTextBoxModel()
		{
			// Only the font and rotation are set here; alignment and text direction keep their
			// enum defaults.
			font = FontFactory.PreferredFont;
			AllowRotation = AllowRotationByDefault;
		}
		/// <summary>
		/// The base constructor places the corners; the rest matches the default constructor.
		/// </summary>
		public GfxTextBoxModel(PointF topLeft, PointF bottumRight):base(topLeft, bottumRight)
		{
			font = FontFactory.PreferredFont;

			AllowRotation = AllowRotationByDefault;			
		}
		#endregion
	}
}
