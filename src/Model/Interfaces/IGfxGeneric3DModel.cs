/*
 * A 3D graphic made of points under a view geometry. It can be translated in three axes and
 * projected onto an image plane.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IGfxGeneric3DModel.
	/// </summary>
	public interface IGfxGeneric3DModel : IGfxGenericModel
	{
		IViewGeometry	ViewGeometry {set;get;}
		
		Point3F[]		Coords {set;get;}	
	
		Point3F			this[int index] {set;get;}
	
		void			AddCoord(Point3F coord);
		void			Translate(float dX, float dY, float dZ);

		/// <summary>
		/// Returns an array, so a single 3D graphic may yield several 2D models.
		/// </summary>
		IGfxGeneric2DModel[] ProjectNormalizedOn(IImagePlane projectionPlane);
	}
}
