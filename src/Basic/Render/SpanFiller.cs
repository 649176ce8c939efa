/*
 * Fills an index range [dstBegin, dstEnd) of a pixel array with one value. The Array overload
 * dispatches on element type to typed overloads. Each typed overload writes up to 32 elements one
 * by one, then repeatedly doubles the filled prefix with Array.Copy. FillRGB8 instead writes three
 * bytes per pixel. FillRGB24 packs the colour into one uint and uses the same doubling.
 */
using System;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	/// <summary>
	/// fast fill algorithm for byte, ushort and uint arrays
	/// </summary>
	public static class SpanFiller
	{
		/// <summary>
		/// This is the number of elements written individually before bulk copying takes over.
		/// </summary>
		private const int ArrayCopyThreshold = 32;

		public static void Fill(uint val, Array dst, int dstBegin, int dstEnd)
		{
			Type dstType = dst.GetType();
			if (dstType == typeof(System.Byte[]))
				Fill(val, (byte[])dst, dstBegin, dstEnd);
			else
			if (dstType == typeof(System.UInt16[]))
				Fill(val, (ushort[])dst, dstBegin, dstEnd);
			else
			if (dstType == typeof(System.UInt32[]))
				Fill(val, (uint[])dst, dstBegin, dstEnd);
			else
				throw new NotImplementedException(dst.GetType().Name);
		}

		/// <summary>
		/// val is cast to byte, so only its low 8 bits are stored.
		/// </summary>
		internal static void Fill(uint val, Byte[] dst, int dstBegin, int dstEnd)
		{
			int length = dstEnd - dstBegin;
			// dstEnd is exclusive, so an empty or inverted range writes nothing.
			if (length <= 0)
				return;
			
			// set first values and copy after that
			var valByte = (byte)val;
			int start = 0;
			int threshold = Math.Min(length, ArrayCopyThreshold);
			while (start < threshold)
				dst[dstBegin + start++] = valByte;
			
			// Each pass copies the already-filled prefix right after itself, and the source and
			// target do not overlap. Example: length 100 fills 32, copies 32 to reach 64, then
			// copies min(36, 64) = 36 to reach 100.
			for (; start < length; start += start)
				Array.Copy(dst, dstBegin, dst, dstBegin + start,
					length - start < start ? length - start : start);
		}

		/// <summary>
		/// val is cast to ushort, keeping its low 16 bits.
		/// </summary>
		internal static void Fill(uint val, UInt16[] dst, int dstBegin, int dstEnd)
		{
			int length = dstEnd - dstBegin;
			if (length <= 0)
				return;
			
			// set first values and copy after that
			var valUShort = (ushort)val;
			int start = 0;
			int threshold = Math.Min(length, ArrayCopyThreshold);
			while (start < threshold)
				dst[dstBegin + start++] = valUShort;
			
			for (; start < length; start += start)
				Array.Copy(dst, dstBegin, dst, dstBegin + start,
					length - start < start ? length - start : start);
		}
		/// <summary>
		/// The uint overload stores val unchanged.
		/// </summary>
		internal static void Fill(uint val, UInt32[] dst, int dstBegin, int dstEnd)
		{
			int length = dstEnd - dstBegin;
			if (length <= 0)
				return;
			
			// set first values and copy after that
			int start = 0;
			int threshold = Math.Min(length, ArrayCopyThreshold);
			while (start < threshold)
				dst[dstBegin + start++] = val;
			
			for (; start < length; start += start)
				Array.Copy(dst, dstBegin, dst, dstBegin + start,
					length - start < start ? length - start : start);
		}

		#region -- RGB specific -------------------------------------------------------
		/// <summary>
		/// fast fill algorithm for RGB/Palette arrays
		/// </summary>
		internal static void FillRGB8(Color val, Byte[] dst, int dstBegin, int dstEnd)
		{
			// each pixel occupies 3 elements in byte[] (RGB)
			dstBegin *= 3;	
			// The arguments are pixel indices, so multiplying by 3 gives byte offsets. For
			// example, pixel 2 starts at byte 6, stored in R, G, B order.
			dstEnd *= 3;
			
			var valR = val.R;
			var valG = val.G;
			var valB = val.B;
			// There is no separate empty check; an empty or inverted range skips this loop.
			while (dstBegin < dstEnd)
			{
				dst[dstBegin++] = valR;
				dst[dstBegin++] = valG;
				dst[dstBegin++] = valB;
			}
		}

		/// <summary>
		/// fast fill algorithm for RGB/Palette arrays
		/// </summary>
		internal static void FillRGB24(Color val, UInt32[] dst, int dstBegin, int dstEnd)
		{
			int length = dstEnd - dstBegin;
			if (length <= 0)
				return;
			
			// set first values and copy after that
			uint value = ((uint) val.R << 16) | ((uint) val.G << 8) | val.B;
			// The packed value holds R in bits 16–23, G in 8–15 and B in 0–7, with the top byte
			// zero. For example, R=1, G=2, B=3 gives 0x010203.
			int start = 0;
			int threshold = Math.Min(length, ArrayCopyThreshold);
			while (start < threshold)
				dst[dstBegin + start++] = value;
			
			for (; start < length; start += start)
				Array.Copy(dst, dstBegin, dst, dstBegin + start,
					length - start < start ? length - start : start);
		}
		#endregion
	}
}
