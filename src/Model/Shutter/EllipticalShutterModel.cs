/*
 * Tags the ellipse graphic model as a shutter through IShutter, adding no members; the four
 * points, two for each axis, go unchanged to GfxEllipseModel.
 */
#region Using Directives

using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion Using Directives


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Shutter
{
	public class EllipticalShutterModel : GfxEllipseModel, IShutter
	{
		public EllipticalShutterModel() : base()
		{
		}
		
		public EllipticalShutterModel(PointF major1, PointF major2, PointF minor1, PointF minor2) : base(major1, major2, minor1, minor2)
		{
		}
	}
}
