/*
 * A 2D graphic built from a list of points, optionally relative to the image, with a scale and a
 * transformation matrix that can only be read.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IGfxGeneric2DModel.
	/// </summary>
	public interface IGfxGeneric2DModel : IGfxGenericModel
	{
		PointF[]		Coords {set;get;}	
		bool			ImageRelative {set;get;}
		SizeF			Scale { get; set; }

		Matrix2D		Transformation {get;}
	
		PointF			this[int index] {set;get;}
	
		void			AddCoord(PointF coord);
		void			Translate(float dX, float dY);
		/// <summary>
		/// These two members find the coordinate nearest to a point and give a pick accuracy for a
		/// point.
		/// </summary>
		int				GetNearestCoordIndex(PointF to);
		float			GetPickAccuracy(PointF pick);
	}
}
