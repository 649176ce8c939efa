/*
 * Copies a range of array elements, either in order through Array.Copy or reversed element by
 * element. Both methods take the source range as begin inclusive and end exclusive.
 */
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	public class SpanCopy
	{
		/// <summary>
		/// The private constructor prevents instances; the class only holds static helpers.
		/// </summary>
		private SpanCopy()
		{ }

		protected internal static void Copy(Array src, Array dst,
				int srcBegin, int srcEnd, int dstBegin)
		{
			// The element count is srcEnd − srcBegin.
			Array.Copy ( src, srcBegin, dst, dstBegin, srcEnd - srcBegin );
		}

		#region -- Copy reversed ------------------------------------------------------
		/// <summary>
		///   copies in reverse order
		/// </summary>
		protected internal static void CopyReverse(Array src, Array dst, 
				int srcBegin, int srcEnd, int dstBegin)
		{
			// The branch is chosen from the source type only. A destination of a different element
			// type fails at its cast.
			if (src.GetType() == typeof(System.SByte[]))
			{
				sbyte[] srcPixels = (sbyte[]) src;
				sbyte[] dstPixels = (sbyte[]) dst;
				while (srcBegin < srcEnd)
					dstPixels[--dstBegin] = srcPixels[srcBegin++];
			}
			else if (src.GetType() == typeof(System.Byte[]))
			{
				byte[] srcPixels = (byte[]) src;
				byte[] dstPixels = (byte[]) dst;
				while (srcBegin < srcEnd)
					dstPixels[--dstBegin] = srcPixels[srcBegin++];
			}
			else if (src.GetType() == typeof(System.Int16[]))
			{
				short[] srcPixels = (short[]) src;
				short[] dstPixels = (short[]) dst;
				while (srcBegin < srcEnd)
					dstPixels[--dstBegin] = srcPixels[srcBegin++];
			}
			else if (src.GetType() == typeof(System.UInt16[]))
			{
				ushort[] srcPixels = (ushort[]) src;
				ushort[] dstPixels = (ushort[]) dst;
				while (srcBegin < srcEnd)
					dstPixels[--dstBegin] = srcPixels[srcBegin++];
			}
			else if (src.GetType() == typeof(System.Int32[]))
			{
				int[] srcPixels = (int[]) src;
				int[] dstPixels = (int[]) dst;
				while (srcBegin < srcEnd)
					dstPixels[--dstBegin] = srcPixels[srcBegin++];
			}
			else if (src.GetType() == typeof(System.UInt32[]))
			{
				uint[] srcPixels = (uint[]) src;
				uint[] dstPixels = (uint[]) dst;
				while (srcBegin < srcEnd)
					dstPixels[--dstBegin] = srcPixels[srcBegin++];
			}
			else
				throw new ArgumentException("invalid pixelType");

		}
		#endregion
	}
}
