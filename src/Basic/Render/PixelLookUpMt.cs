/*
 * Maps the pixels of a source rectangle through a lookup table into a destination at a given
 * position, converting between gray and colour pixel types along the way. Both entry points first
 * offer the whole job to IPP.LookUp and stop if it reports success. Otherwise they clip the
 * rectangle and position to both extents with ClipUtil and drop empty or null input. Then they
 * walk the rows and pick a SpanLookUp routine for each source and destination type pair. LookUpMt
 * writes into a managed array through LookUpSpan, while LookUpUnsafe writes into raw memory with a
 * byte pitch and pins the source and lut arrays while it runs.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using IPP = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp.PixelLookUp;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	public static partial class PixelLookUp
	{
		/// <summary>
		/// Looks up one tile. The accelerated library is tried first; otherwise the tile is clipped
		/// to both buffers and looked up row by row with SpanLookUp.
		/// </summary>
		private static void LookUpMt
			(
				ImageType srcImageType,
				Array srcPixels,
				Size srcExtent,
				int srcDepth,
				Rectangle srcRect,
				ImageType dstImageType,
				Array dstPixels,
				Size dstExtent,
				Point dstPos,
				Array lut
			)
		{
			// IPP.LookUp receives the unclipped rectangle and position. When it returns true, the
			// managed path below never runs, so no row is written twice.
			if (IPP.LookUp(srcImageType, srcPixels, srcExtent, srcDepth, srcRect, dstImageType, dstPixels, dstExtent, dstPos, lut))
				return;

			// srcRect and dstPos are passed by ref and may change here, so every offset below is
			// computed from the clipped values.
			ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);
			// Null buffers and a rectangle with no width or height after clipping end the call
			// silently, without an exception. The null test comes after the IPP.LookUp attempt.
			if (srcPixels == null || dstPixels == null || srcRect.Width <= 0 || srcRect.Height <= 0)
				return;

			// Band-interleaved destinations keep each colour band one plane further on.
			int bandOffset = dstExtent.Width * dstExtent.Height;
			// Offsets are row-major element indices, not bytes. For example, with a source 100
			// wide and srcRect (10,5,20,3): offsetSrc = 5*100+10 = 510 and limitX = 530.
			int offsetSrc = srcRect.Y * srcExtent.Width + srcRect.X;
			int limitX = offsetSrc + srcRect.Width;
			// limitY is the start of the first row past the rectangle, so the loop runs exactly
			// srcRect.Height times. In the example, limitY = 510+3*100 = 810, and the rows start
			// at 510, 610 and 710.
			int limitY = offsetSrc + srcRect.Height * srcExtent.Width;
			// The destination start uses the destination's own width. For example, with dstExtent
			// width 50 and dstPos (4,2), offsetDst = 2*50+4 = 104.
			int offsetDst = dstPos.Y * dstExtent.Width + dstPos.X;
			while (offsetSrc < limitY)
			{
				// limitX is the exclusive end of the current source row. bandOffset is passed on
				// every call, but only the Byte3RGBBi routines take it.
				LookUpSpan(srcImageType, srcPixels, offsetSrc, limitX, srcDepth, dstImageType, dstPixels, offsetDst, bandOffset, lut);
				// Source and destination each advance by their own row width, so the two buffers
				// may have different widths.
				offsetSrc += srcExtent.Width;
				limitX += srcExtent.Width;
				offsetDst += dstExtent.Width;
			}
		}

		/// <summary>
		/// Looks up one row span; the lut is byte[], ushort[] or uint[] to match the destination
		/// (uint[] XRGB entries for colour destinations and colour sources).
		/// </summary>
		private static void LookUpSpan(ImageType srcImageType, Array src, int srcBegin, int srcEnd, int srcDepth,
			ImageType dstImageType, Array dst, int dstBegin, int bandOffset, Array lut)
		{
			// IntRGB and IntARGB destinations share the same XRGB routines, so alpha gets no path
			// of its own here.
			bool dstXRGB = dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB;
			// Each case casts src, lut and dst to the array types its routine expects. An array of
			// another element type makes the cast throw InvalidCastException before any pixel is
			// written.
			switch (srcImageType)
			{
				case ImageType.ByteGray:
					// A ByteGray source supports seven destination types. The lut is byte[] for
					// ByteGray, ushort[] for ShortGray and uint[] for every other destination,
					// including the byte RGB types.
					if (dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUp8((byte[])src, srcBegin, srcEnd, srcDepth, (byte[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.ShortGray)
						SpanLookUp.LookUp8To16((byte[])src, srcBegin, srcEnd, srcDepth, (ushort[])lut, (ushort[])dst, dstBegin);
					else if (dstImageType == ImageType.IntGray)
						SpanLookUp.LookUp8To32((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBPi)
						SpanLookUp.LookUp8ToRGB8PI((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBBi)
						SpanLookUp.LookUp8ToRGB8BI((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin, bandOffset);
					else if (dstXRGB)
						SpanLookUp.LookUp8ToXRGB((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.IntBGR)
						SpanLookUp.LookUp8ToXBGR((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else
						InvalidImageType(dstImageType);
					break;
				// A ShortGray source has the same seven destinations and lut types as ByteGray,
				// using the 16-bit source routines.
				case ImageType.ShortGray:
					if (dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUp16To8((ushort[])src, srcBegin, srcEnd, srcDepth, (byte[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.ShortGray)
						SpanLookUp.LookUp16((ushort[])src, srcBegin, srcEnd, srcDepth, (ushort[])lut, (ushort[])dst, dstBegin);
					else if (dstImageType == ImageType.IntGray)
						SpanLookUp.LookUp16To32((ushort[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBPi)
						SpanLookUp.LookUp16ToRGB8PI((ushort[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBBi)
						SpanLookUp.LookUp16ToRGB8BI((ushort[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin, bandOffset);
					else if (dstXRGB)
						SpanLookUp.LookUp16ToXRGB((ushort[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.IntBGR)
						SpanLookUp.LookUp16ToXBGR((ushort[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else
						InvalidImageType(dstImageType);
					break;
				// An IntGray source reaches only the three gray types and Byte3RGBPi. Byte3RGBBi,
				// XRGB and IntBGR destinations go to InvalidImageType.
				case ImageType.IntGray:
					if (dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUp32To8((uint[])src, srcBegin, srcEnd, srcDepth, (byte[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.ShortGray)
						SpanLookUp.LookUp32To16((uint[])src, srcBegin, srcEnd, srcDepth, (ushort[])lut, (ushort[])dst, dstBegin);
					else if (dstImageType == ImageType.IntGray)
						SpanLookUp.LookUp32((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBPi)
						SpanLookUp.LookUp32ToRGB8PI((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin);
					else
						InvalidImageType(dstImageType);
					break;
				// A Byte3RGBPi source has no IntGray destination. For gray destinations the lut is
				// byte[] or ushort[], as with gray sources.
				case ImageType.Byte3RGBPi:
					if (dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUpRGB8PITo8((byte[])src, srcBegin, srcEnd, srcDepth, (byte[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.ShortGray)
						SpanLookUp.LookUpRGB8PITo16((byte[])src, srcBegin, srcEnd, srcDepth, (ushort[])lut, (ushort[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBPi)
						SpanLookUp.LookUpRGB8PI((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBBi)
						SpanLookUp.LookUpRGB8PIToRGB8BI((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin, bandOffset);
					else if (dstXRGB)
						SpanLookUp.LookUpRGB8PIToXRGB((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.IntBGR)
						SpanLookUp.LookUpRGB8PIToXBGR((byte[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else
						InvalidImageType(dstImageType);
					break;
				// IntRGB and IntARGB sources fall through to one shared branch and are handled
				// identically. Neither IntGray nor Byte3RGBBi is a destination here.
				case ImageType.IntRGB:
				case ImageType.IntARGB:
					if (dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUpXRGBTo8((uint[])src, srcBegin, srcEnd, srcDepth, (byte[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.ShortGray)
						SpanLookUp.LookUpXRGBTo16((uint[])src, srcBegin, srcEnd, srcDepth, (ushort[])lut, (ushort[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBPi)
						SpanLookUp.LookUpXRGBToRGB8PI((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin);
					else if (dstXRGB)
						SpanLookUp.LookUpXRGB((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.IntBGR)
						SpanLookUp.LookUpXRGBToXBGR((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else
						InvalidImageType(dstImageType);
					break;
				// An IntBGR source supports the same destinations as the XRGB sources, using the
				// XBGR routines.
				case ImageType.IntBGR:
					if (dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUpXBGRTo8((uint[])src, srcBegin, srcEnd, srcDepth, (byte[])lut, (byte[])dst, dstBegin);
					else if (dstImageType == ImageType.ShortGray)
						SpanLookUp.LookUpXBGRTo16((uint[])src, srcBegin, srcEnd, srcDepth, (ushort[])lut, (ushort[])dst, dstBegin);
					else if (dstImageType == ImageType.Byte3RGBPi)
						SpanLookUp.LookUpXBGRToRGB8PI((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (byte[])dst, dstBegin);
					else if (dstXRGB)
						SpanLookUp.LookUpXBGRToXRGB((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else if (dstImageType == ImageType.IntBGR)
						SpanLookUp.LookUpXBGR((uint[])src, srcBegin, srcEnd, srcDepth, (uint[])lut, (uint[])dst, dstBegin);
					else
						InvalidImageType(dstImageType);
					break;
				default:
					// An unknown source type goes to InvalidImageType, just as an unknown
					// destination does in each case above.
					InvalidImageType(srcImageType);
					break;
			}
		}

		/// <summary>
		/// Looks up into raw memory with rows pitchInBytes apart (for example a locked bitmap);
		/// dstExtent is the size of that memory in pixels. The accelerated library is tried first.
		/// </summary>
		public static unsafe void LookUpUnsafe(ImageType srcImageType, Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect,
			ImageType dstImageType, void* dstPtr, Size dstExtent, int pitchInBytes, Point dstPos, Array lut)
		{
			// The destination pointer is passed to IPP.LookUp as uint* together with the pitch. A
			// true result ends the call before anything is pinned.
			if (IPP.LookUp(srcImageType, srcPixels, srcExtent, srcDepth, srcRect, dstImageType, (uint*)dstPtr, dstExtent, pitchInBytes, dstPos, lut))
				return;

			// Clipping uses dstExtent in pixels, so the caller's extent must describe the memory
			// behind dstPtr. The pitch only places rows.
			ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);
			if (srcPixels == null || dstPtr == null || srcRect.Width <= 0 || srcRect.Height <= 0)
				return;

			bool dstXRGB = dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB;
			// The size is 1 byte for ByteGray and 4 bytes for every other type. This matches the
			// dispatch below, whose destinations are ByteGray or 32-bit types.
			int dstPixelBytes = dstImageType == ImageType.ByteGray ? 1 : 4;
			// Pinning stops the garbage collector from moving the array while raw pointers into it
			// are used. The finally block must free the handle, or the array stays pinned.
			GCHandle srcHandle = GCHandle.Alloc(srcPixels, GCHandleType.Pinned);
			// A null lut gets a default handle, whose IsAllocated is false, and the routines then
			// receive a null lut pointer.
			GCHandle lutHandle = lut != null ? GCHandle.Alloc(lut, GCHandleType.Pinned) : new GCHandle();
			try
			{
				// srcBegin and srcEnd stay element indices. The 16-bit routines get this pointer
				// recast as ushort* so that they step by element.
				byte* src = (byte*)srcHandle.AddrOfPinnedObject();
				byte* lutPtr = lut != null ? (byte*)lutHandle.AddrOfPinnedObject() : null;
				for (int row = 0; row < srcRect.Height; row++)
				{
					// With a source 100 wide and srcRect (10,5,20,3), row 1 spans indices 610 to
					// 630.
					int srcBegin = (srcRect.Y + row) * srcExtent.Width + srcRect.X;
					int srcEnd = srcBegin + srcRect.Width;
					// The destination offset is in bytes from pitchInBytes, so padded rows work.
					// For example, with a pitch of 400, dstPos (4,2) and a 32-bit destination, row
					// 1 starts at 3*400+4*4 = 1216.
					int dstBeginInBytes = (dstPos.Y + row) * pitchInBytes + dstPos.X * dstPixelBytes;
					// Only seven type pairs are supported. Any other pair throws ArgumentException
					// on the first row, inside the try block, so both handles are still freed.
					if (srcImageType == ImageType.ByteGray && dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUp8Unsafe(src, srcBegin, srcEnd, srcDepth, lutPtr, (byte*)dstPtr, dstBeginInBytes);
					else if (srcImageType == ImageType.ByteGray && dstXRGB)
						SpanLookUp.LookUp8ToXRGBUnsafe(src, srcBegin, srcEnd, srcDepth, (uint*)lutPtr, (uint*)dstPtr, dstBeginInBytes);
					else if (srcImageType == ImageType.ShortGray && dstImageType == ImageType.ByteGray)
						SpanLookUp.LookUp16To8Unsafe((ushort*)src, srcBegin, srcEnd, srcDepth, lutPtr, (byte*)dstPtr, dstBeginInBytes);
					else if (srcImageType == ImageType.ShortGray && dstXRGB)
						SpanLookUp.LookUp16ToXRGBUnsafe((ushort*)src, srcBegin, srcEnd, srcDepth, (uint*)lutPtr, (uint*)dstPtr, dstBeginInBytes);
					else if (srcImageType == ImageType.Byte3RGBPi && dstXRGB)
						SpanLookUp.LookUpRGB8PIToXRGBUnsafe(src, srcBegin, srcEnd, srcDepth, (uint*)lutPtr, (uint*)dstPtr, dstBeginInBytes);
					else if ((srcImageType == ImageType.IntRGB || srcImageType == ImageType.IntARGB) && dstXRGB)
						SpanLookUp.LookUpXRGBUnsafe(src, srcBegin, srcEnd, srcDepth, (uint*)lutPtr, (uint*)dstPtr, dstBeginInBytes);
					else if ((srcImageType == ImageType.IntRGB || srcImageType == ImageType.IntARGB) && dstImageType == ImageType.IntBGR)
						SpanLookUp.LookUpXRGBToXBGRUnsafe(src, srcBegin, srcEnd, srcDepth, (uint*)lutPtr, (uint*)dstPtr, dstBeginInBytes);
					else
						throw new ArgumentException("invalid imageTypes:" + srcImageType + " to " + dstImageType);
				}
			}
			finally
			{
				// This runs on success and on the ArgumentException alike. srcHandle is always
				// allocated here because srcPixels passed the null test.
				srcHandle.Free();
				// The default handle made for a null lut is not allocated and must not be freed.
				if (lutHandle.IsAllocated)
					lutHandle.Free();
			}
		}
	}
}
