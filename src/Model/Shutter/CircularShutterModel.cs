/*
 * Tags the circle graphic model as a shutter through IShutter; the constructors pass straight to
 * GfxCircleModel, the second one with a center and a point on the circle.
 */
#region Using Directives

using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion Using Directives


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Shutter
{
	public class CircularShutterModel : GfxCircleModel, IShutter
	{
		public CircularShutterModel() : base()
		{
		}
		
		public CircularShutterModel(PointF center, PointF pointOn) : base(center, pointOn)
		{
		}
	}
}
