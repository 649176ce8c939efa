/*
 * Holds a text label for the 3D model tree and exposes it through IGfxStringModel, with the 2D
 * projection type given as GfxStringModel. The model keeps exactly one coordinate, its anchor,
 * which stays Point3F.Undefined until a constructor supplies one. The constructors chain: the
 * anchored ones first run the default one, which sets alignment, font and marker styles on the
 * fields directly, and then replace the anchor and, optionally, the text.
 */
using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
	/// <summary>
	/// Summary description for StringModel.
	/// </summary>
	public class GfxString3DModel : GfxGeneric3DModel, IGfxStringModel	{

		#region Private instance members
		/// <summary>
		/// Text calls NotifyChange only when the value differs. The other setters notify on every
		/// assignment, even when the value is unchanged.
		/// </summary>
		public virtual string Text { get { return text;} set { if(text!=value){text = value; NotifyChange(null); } } }
		public virtual Font Font { get { return font;} set { font = value; NotifyChange(null); } }
		public virtual ContentAlignment Alignment { get { return alignment;} set {alignment = value; NotifyChange(null); } }

		public Color TextBackColor { get {return textBackColor;} set{textBackColor = value; NotifyChange(null);} }  
		public Color TextShadowColor { get {return textShadowColor;} set{textShadowColor = value; NotifyChange(null);} }

		string text;
		Font font;
		ContentAlignment alignment;
		Color textBackColor = Color.Empty;
		Color textShadowColor = Color.Empty;
		#endregion


		#region GfxString3DModel realization
		protected override Type ProjectionType { get { return typeof(GfxStringModel); } }	
		#endregion

	
		#region Constructors
		public GfxString3DModel():base()
		{
			alignment = ContentAlignment.TopLeft;
			
			// A single undefined placeholder keeps Coords at exactly one entry before any anchor
			// is known.
			Coords = new Point3F[] {Point3F.Undefined};
			font = FontFactory.Create(FontFactory.PreferredFontName, FontFactory.GetPreferredFontSize(5), FontFactory.PreferredFontStyle);

			// All three marker styles are set to None, so the label carries no begin, end or
			// control marker.
			BeginPointStyle = Basic.Constants.Marker.None;
			EndPointStyle 	= Basic.Constants.Marker.None;
			ControlMarker 	= Basic.Constants.Marker.None;
		}
		public GfxString3DModel(Point3F anchor):this()
		{
			Coords = new Point3F[] {anchor};
		}
		public GfxString3DModel(Point3F anchor, string s):this(anchor)
		{
			// This goes through the property, so NotifyChange fires, unlike the direct field
			// writes in the default constructor. Passing null leaves text unchanged and sends no
			// notification.
			Text = s;
		}

		#endregion
	}
}
