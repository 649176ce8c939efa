/*
 * Tags the triangle graphic model as a shutter through IShutter; it has only a default constructor
 * and no members of its own.
 */
#region Using Directives

using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion Using Directives


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Shutter
{
	public class TriangularShutterModel : GfxTriangleModel, IShutter
	{
		public TriangularShutterModel() : base()
		{
		}
	}
}
