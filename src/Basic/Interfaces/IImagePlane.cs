/*
 * Extends a 2D grid with its placement in 3D space: a thickness, an origin point and the
 * directions of its two in-plane axes.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IImagePlane.
	/// </summary>
	public interface IImagePlane : IGrid
	{
		float		Thickness	{get;}
		Point3F		Origin		{get;}
		Point3F		AxisX		{get;}
		Point3F		AxisY		{get;}
	}
}
