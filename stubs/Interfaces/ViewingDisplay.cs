// Stand-in for the platform assembly Zentevik.EvvaVex.Private.Interfaces.Viewing.Display:
// the codec, encoder, UID and access interfaces the display component implements and calls.
using System;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Interfaces.Viewing.Display
{
	/// <summary>
	/// Counted use of pixels: every Access() is balanced by one DeAccess().
	/// </summary>
	public interface IAccess
	{
		void Access();
		void DeAccess();
		bool IsAccessed();
	}

	/// <summary>
	/// Anything with a unique identifier.
	/// </summary>
	public interface IUID
	{
		string UID { get; }
	}

	/// <summary>
	/// Decodes the pixels and pixel format of an image resource.
	/// </summary>
	public interface ICodec
	{
		bool Ok { get; set; }
		object Resource { get; }
		Size Size { get; }
		int BitsAllocated { get; }
		int BitsStored { get; }
		int SamplesPerPixel { get; }
		double PixelAspectRatio { get; }
		bool BandInterleaved { get; }
		double[] Spacing { get; }
		Array GetPixels(int frame);
		Array Pixels { get; }
	}

	/// <summary>
	/// Marks a codec that also writes image streams (AbstractCodec's Write...Stream methods).
	/// </summary>
	public interface IEncoder
	{
	}
}
