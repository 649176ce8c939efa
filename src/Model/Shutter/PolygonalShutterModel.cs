/*
 * Tags the polygon graphic model as a shutter through IShutter; the coordinate count goes
 * unchanged to GfxPolygonModel.
 */
#region Using Directives

using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion Using Directives


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Shutter
{
	public class PolygonalShutterModel : GfxPolygonModel, IShutter
	{
		public PolygonalShutterModel() : base()
		{
		}
		
		public PolygonalShutterModel(int nrOfCoords) : base(nrOfCoords)
		{
		}
	}
}
