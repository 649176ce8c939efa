/*
 * Tags the rectangle graphic model as a shutter through IShutter; the top-left and bottom-right
 * corners go unchanged to GfxRectangleModel.
 */
#region Using Directives

using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion Using Directives


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Shutter
{
	public class RectangularShutterModel : GfxRectangleModel, IShutter
	{
		public RectangularShutterModel() : base()
		{
		}
		
		public RectangularShutterModel(PointF topLeft, PointF bottomRight) : base(topLeft, bottomRight)
		{
		}
	}
}
