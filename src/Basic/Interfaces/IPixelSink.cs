/*
 * Receives a rectangle of pixels, given by its origin and size, from a source array with a start
 * index and a scan size.
 */
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IPixelSink.
	/// </summary>
	public interface IPixelSink
	{
		void Push(	int srcX,
					int srcY,
					int srcWidth,
					int srcHeight,
					Array srcPixels,
					int startIndex,
					int scanSize);
	}
}
