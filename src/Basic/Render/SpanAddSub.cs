using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	///--------------------------------------------------------------------------------
	/// <summary>
	///   Used to create a sum or difference of two spans (which are referenced by
	///   an array).
	/// </summary>
	public static class SpanAddSub
	{
		#region -- public Add ---------------------------------------------------------
		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add two spans.
		/// </summary>
		/// <param name="srcPixels">
		///   An array of source values.
		/// </param>
		/// <param name="dstPixels">
		///   An array of destination values.
		/// </param>
		/// <param name="srcStart">
		///   Start index into srcPixels.
		/// </param>
		/// <param name="dstStart">
		///   Start index into dstPixels.
		/// </param>
		/// <param name="length">
		///   Number of values to add.
		/// </param>
		public static void Add(System.Array srcPixels, System.Array dstPixels,
				int srcStart, int dstStart, int length)
		{
			// The element type of srcPixels picks the overload, and dstPixels must be an array of
			// the same type or the cast throws InvalidCastException.
			if (srcPixels.GetType() == typeof(byte[]))
				Add((byte[])srcPixels, (byte[])dstPixels, srcStart, dstStart, length);
			else if (srcPixels.GetType() == typeof(ushort[]))
				Add((ushort[])srcPixels, (ushort[])dstPixels, srcStart, dstStart, length);
			else if (srcPixels.GetType() == typeof(uint[]))
				Add((uint[])srcPixels, (uint[])dstPixels, srcStart, dstStart, length);
			else
				throw new NotImplementedException(srcPixels.GetType().Name);
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add values from one byte[] array to another.
		/// </summary>
		private static void Add(byte[] srcPixels, byte[] dstPixels,
				int srcStart, int dstStart, int length)
		{
			// A length of zero or less writes nothing. Source and destination advance together
			// from their own start indexes.
			int dstStop = dstStart + length;
			while (dstStart < dstStop)
			{
				// The sum is computed as int and the cast keeps only the low byte, so sums wrap
				// instead of saturating: 200 + 100 gives 44.
				dstPixels[dstStart] = (byte)(dstPixels[dstStart] + srcPixels[srcStart++]);
				dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add values from one ushort[] array to another.
		/// </summary>
		private static void Add(ushort[] srcPixels, ushort[] dstPixels,
				int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart + length;
			while (dstStart < dstStop)
			{
				// This wraps modulo 65536 on overflow, so 60000 + 10000 gives 4464.
				dstPixels[dstStart] = (ushort)(dstPixels[dstStart] + srcPixels[srcStart++]);
				dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add values from one uint[] array to another.
		/// </summary>
		private static void Add(uint[] srcPixels, uint[] dstPixels,
				int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart + length;
			while (dstStart < dstStop)
			{
				// uint addition wraps modulo 2^32. The cast does not clamp.
				dstPixels[dstStart] = (uint)(dstPixels[dstStart] + srcPixels[srcStart++]);
				dstStart++;
			}
		}
		#endregion

		#region -- public AddSubtract -------------------------------------------------
		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add one span and subtract another from it.
		/// </summary>
		public static void AddSubtract(System.Array srcAddPixels, System.Array srcSubPixels,
				System.Array dstPixels, int srcStart, int dstStart, int length)
		{
			// Here the destination type picks the overload, and both sources must have that same
			// element type.
			if (dstPixels.GetType() == typeof(byte[]))
				AddSubtract((byte[])srcAddPixels, (byte[])srcSubPixels,
						(byte[])dstPixels, srcStart, dstStart, length);
			else if (dstPixels.GetType() == typeof(ushort[]))
				AddSubtract((ushort[])srcAddPixels, (ushort[])srcSubPixels,
						(ushort[])dstPixels, srcStart, dstStart, length);
			else if (dstPixels.GetType() == typeof(uint[]))
				AddSubtract((uint[])srcAddPixels, (uint[])srcSubPixels,
						(uint[])dstPixels, srcStart, dstStart, length);
			else
				throw new NotImplementedException(dstPixels.GetType().Name);
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add one byte[] span and subtract another from it.
		/// </summary>
		private static void AddSubtract(byte[] srcAddPixels, byte[] srcSubPixels,
				byte[] dstPixels, int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart + length;
			while (dstStart < dstStop)
			{
				// A single index reads both sources at the same position. srcStart is incremented
				// only on the second read, so both operands see the same index. The result wraps
				// like Add, so 10 + 5 - 20 stores 251 in a byte.
				dstPixels[dstStart] = (byte)
						(dstPixels[dstStart] + srcAddPixels[srcStart] - srcSubPixels[srcStart++]);
				dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add one ushort[] span and subtract another from it.
		/// </summary>
		private static void AddSubtract(ushort[] srcAddPixels, ushort[] srcSubPixels,
				ushort[] dstPixels, int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart + length;
			while (dstStart < dstStop)
			{
				// The result wraps modulo 65536 when it goes negative or too large.
				dstPixels[dstStart] = (ushort)
						(dstPixels[dstStart] + srcAddPixels[srcStart] - srcSubPixels[srcStart++]);
				dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///   Add one uint[] span and subtract another from it.
		/// </summary>
		private static void AddSubtract(uint[] srcAddPixels, uint[] srcSubPixels,
				uint[] dstPixels, int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart + length;
			while (dstStart < dstStop)
			{
				dstPixels[dstStart] = (uint)
						(dstPixels[dstStart] + srcAddPixels[srcStart] - srcSubPixels[srcStart++]);
				dstStart++;
			}
		}

		#endregion

		#region -- public AddSubtract with factors ------------------------------------
		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one span and subtracts another from it with multiply factors.
		/// </summary>
		public static void AddSubtract(System.Array add, System.Array sub,
				System.Array dst, float addFactor, float subFactor,
				uint offset, uint max, int srcStart, int dstStart, int length)
		{
			// An unmatched destination type falls through and does nothing, unlike the throwing
			// overloads. offset and max are cast to the element type, so values above its range
			// keep only the low bits.
			if (dst.GetType() == typeof(byte[]))
				AddSubtract((byte[])add, (byte[])sub, (byte[])dst, addFactor, subFactor,
					(byte)offset, (byte)max, srcStart, dstStart, length);
			else if (dst.GetType() == typeof(ushort[]))
				AddSubtract((ushort[])add, (ushort[])sub, (ushort[])dst, addFactor, subFactor,
					(ushort)offset, (ushort)max, srcStart, dstStart, length);
			else if (dst.GetType() == typeof(uint[]))
				AddSubtract((uint[])add, (uint[])sub, (uint[])dst, addFactor, subFactor,
					offset, max, srcStart, dstStart, length);
		}
		#endregion

		#region -- AddSubtract with Gain LUT ------------------------------------------
		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one span and subtracts another from it	and enhances the sum 
		///		with a gain LUT.
		/// </summary>
		public static void AddSubtractWithGainLut(System.Array image,
				System.Array add, System.Array sub, System.Array dst,
				float rescale, float landmark, 
				uint offset, uint max, int srcStart, int dstStart, int length, System.Array gainLut)
		{
			// As above, an unmatched destination type does nothing, and offset and max are
			// truncated to the element type.
			if (dst.GetType() == typeof(byte[]))
				AddSubtractWithGainLut ((byte[])image, (byte[])add, (byte[])sub,
					(byte[])dst, rescale, landmark, (byte)offset, (byte)max,
					srcStart, dstStart, length, (byte[])gainLut);
			else if (dst.GetType() == typeof(ushort[]))
				AddSubtractWithGainLut((ushort[])image, (ushort[])add, (ushort[])sub,
					(ushort[])dst, rescale, landmark, (ushort)offset, (ushort)max,
					srcStart, dstStart, length, (ushort[])gainLut);
			else if (dst.GetType() == typeof(uint[]))
				AddSubtractWithGainLut((uint[])image, (uint[])add, (uint[])sub,
					(uint[])dst, rescale, landmark, offset, max,
					srcStart, dstStart, length, (uint[])gainLut);
		}
		#endregion

		#region -- private AddSubtract with factors -----------------------------------
		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one byte[] span and subtracts another from it	
		///		with multiply factors.
		/// </summary>
		private static void AddSubtract(byte[] add, byte[] sub,
			byte[] dst, float ADDFACTOR, float SUBTRACTFACTOR, 
			byte OFFSET, byte MAX, int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart+length;
			int value;
			while (dstStart < dstStop)
			{
				// The float result is truncated toward zero. With factors 1.5 and 0.5, add 100,
				// sub 40 and offset 10, the value is 150 - 20 + 10 = 140.
				value = (int)(add[srcStart]*ADDFACTOR - sub[srcStart]* SUBTRACTFACTOR + (float)OFFSET);
				// The result is clamped to [0, MAX] before the cast, so unlike the unscaled
				// overloads it saturates rather than wraps.
				dst[dstStart]=(byte)(value<0?0:value>MAX?MAX:value);
				srcStart++;dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one ushort[] span and subtracts another from it
		///		with multiply factors.
		/// </summary>
		private static void AddSubtract(ushort[] add, ushort[] sub,
			ushort[] dst, float ADDFACTOR, float SUBTRACTFACTOR, 
			ushort OFFSET, ushort MAX, int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart+length;
			int value;
			while (dstStart < dstStop)
			{
				value = (int)(add[srcStart]*ADDFACTOR - sub[srcStart]* SUBTRACTFACTOR + (float)OFFSET);
				dst[dstStart]=(ushort) (value<0?0:value>MAX?MAX:value);
				srcStart++;dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one uint[] span and subtracts another from it
		///		with multiply factors.
		/// </summary>
		private static void AddSubtract(uint[] add, uint[] sub,
			uint[] dst, float ADDFACTOR, float SUBTRACTFACTOR, 
			uint OFFSET, uint MAX, int srcStart, int dstStart, int length)
		{
			int dstStop = dstStart+length;
			int value;
			while (dstStart < dstStop)
			{
				value = (int)(add[srcStart]*ADDFACTOR - sub[srcStart]* SUBTRACTFACTOR + (float)OFFSET);
				// MAX is cast to int for the comparison. A MAX above int.MaxValue would become
				// negative.
				dst[dstStart]=(uint) (value<0?0:value>MAX?(int)MAX:value);
				srcStart++;dstStart++;
			}
		}

		#endregion

		#region -- private AddSubtract with Gain LUT ----------------------------------
		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one byte[] span and subtracts another from it and enhances
		///		the sum with a gain LUT.
		/// </summary>
		private static void AddSubtractWithGainLut(byte[] image, 
			byte[] add, byte[] sub, byte[] dst,
			float rescale, float landmark,
			byte OFFSET, byte MAX, int srcStart, int dstStart, int length, byte[] gainLut)
		{
			int dstStop = dstStart+length;
			int value;
			// landmark blends the LUT output with the original image: a weight of (1 - landmark)
			// on the LUT value and landmark on the image.
			float gain = 1.0f - landmark;
			while (dstStart < dstStop)
			{
				// The scaled difference plus OFFSET becomes the LUT index. Negative differences
				// are kept as int before scaling, so they clamp to entry 0 in LookUpPixel instead
				// of wrapping. With diff 30, rescale 2 and OFFSET 5, the index is 65.
				value = (int)(LookUpPixel(gainLut, (add[srcStart]-sub[srcStart])*rescale+OFFSET)*gain
						+image[srcStart]*landmark);
				dst[dstStart]=(byte)(value<0?0:value>MAX?MAX:value);
				srcStart++;dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one ushort[] span and subtracts another from it and enhances
		///		the sum with a gain LUT.
		/// </summary>
		private static void AddSubtractWithGainLut(ushort[] image, 
			ushort[] add, ushort[] sub, ushort[] dst,
			float rescale, float landmark,
			ushort OFFSET, ushort MAX, int srcStart, int dstStart, int length, ushort[] gainLut)
		{
			int dstStop = dstStart+length;
			int value;
			float gain = 1.0f - landmark;
			while (dstStart < dstStop)
			{
				value = (int)(LookUpPixel(gainLut,  (add[srcStart]-sub[srcStart])*rescale +OFFSET)*gain
						+image[srcStart]*landmark);
				dst[dstStart]=(ushort)(value<0?0:value>MAX?MAX:value);
				srcStart++;dstStart++;
			}
		}

		///--------------------------------------------------------------------------------
		/// <summary>
		///	    Adds one uint[] span and subtracts another from it and enhances
		///		the sum with a gain LUT.
		/// </summary>
		private static void AddSubtractWithGainLut(uint[] image, 
			uint[] add, uint[] sub, uint[] dst,
			float rescale, float landmark,
			uint OFFSET, uint MAX, int srcStart, int dstStart, int length, uint[] gainLut)
		{
			int dstStop = dstStart+length;
			int value;
			float gain = 1.0f - landmark;
			while (dstStart < dstStop)
			{
				// The difference is taken as long before the float conversion, so add < sub gives
				// a negative index that clamps to entry 0 like the other overloads.
				value = (int)(LookUpPixel(gainLut, 
						(float)((long)add[srcStart]-sub[srcStart])*rescale+OFFSET)*gain
						+(float)(image[srcStart]*landmark));
				dst[dstStart]=(uint)(value<0?0:value>MAX?(int)MAX:value);
				srcStart++;dstStart++;
			}
		}
		#endregion

		#region -- private Gain LUT Lookup --------------------------------------------
		/// <summary>
		///   Looks up a source pixel in a LUT.
		/// </summary>
		private static float LookUpPixel(byte[] gainLut, float srcPixel)
		{
			// An empty LUT gives lastElem -1 and the lookup throws IndexOutOfRangeException.
			int lastElem = gainLut.Length - 1;
			// The index is clamped to [0, lastElem] and fractional values are truncated, so 3.9
			// reads entry 3.
			int srcIndex = srcPixel < 0 ? 0 : srcPixel > lastElem ? lastElem : (int) srcPixel;

			return gainLut[srcIndex];
		}

		/// <summary>
		///   Looks up a source pixel in a LUT.
		/// </summary>
		private static float LookUpPixel(ushort[] gainLut, float srcPixel)
		{
			int lastElem = gainLut.Length - 1;
			int srcIndex = srcPixel < 0 ? 0 : srcPixel > lastElem ? lastElem : (int) srcPixel;

			return gainLut[srcIndex];
		}

		/// <summary>
		///   Looks up a source pixel in a LUT.
		/// </summary>
		private static float LookUpPixel(uint[] gainLut, float srcPixel)
		{
			int lastElem = gainLut.Length - 1;
			int srcIndex = srcPixel < 0 ? 0 : srcPixel > lastElem ? lastElem : (int) srcPixel;

			return (float) gainLut[srcIndex];
		}
		#endregion
	}
}
