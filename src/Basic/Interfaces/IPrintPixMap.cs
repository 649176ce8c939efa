/*
 * Extends printing so that a pixel map of a given image type can be drawn, clipped to a rectangle
 * and placed at a point over a background.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IPrintPixMap.
	/// </summary>
	public interface IPrintPixMap : IPrint
	{
		void Print(IPixMap pixmap, ImageType imageType, Rectangle clip, Point dst, Color background);
	}
}
