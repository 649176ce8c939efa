/*
 * Applies a lookup table to pixel data in parallel by splitting the work into pieces, queuing all
 * but the last on the thread pool, running the last on the calling thread, then waiting up to five
 * seconds for the queued ones. LookUp splits a rectangle into tiles through Tiler.Tile and passes
 * each tile to LookUpMt. LookUp8ToXRGB splits a flat byte array into contiguous ranges and maps
 * each byte to a 32-bit value. Exceptions in workers are logged through JLog, not rethrown.
 */
using System;
using System.Drawing;
using System.Threading;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using IPP = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp.PixelLookUp;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	public static partial class PixelLookUp
	{
		public static void LookUp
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
			Rectangle[] srcRects;
			Point[] dstPositions;
			int count = Tiler.Tile
				(
					srcRect,
					dstPos,
					out srcRects,
					out dstPositions
				);

			// With no tiles there is nothing to copy.
			if (count <= 0)
				return;
			int last = count - 1;

			const int Timeout = 5000;
			bool queueSucceeded;
			using (ManualResetEvent mre = new ManualResetEvent(false))
			{
				// Starts at the number of queued pieces. For example, with four tiles three are
				// queued, and the worker that brings this to zero sets the event.
				int remaining = last;

				queueSucceeded = true;
				for (int k = 0; k < last; k++)
				{
					// Copied so that each delegate captures its own index rather than the shared
					// loop variable k.
					int index = k;
					queueSucceeded &= ThreadPool.UnsafeQueueUserWorkItem
						(
							delegate (Object state)
							{
								try
								{
									LookUpMt
										(
											srcImageType,
											srcPixels,
											srcExtent,
											srcDepth,
											srcRects[index],
											dstImageType,
											dstPixels,
											dstExtent,
											dstPositions[index],
											lut
										);
								}
								catch (Exception e)
								{
									JLog.Error = e;
								}
								finally
								{
									if (Interlocked.Decrement(ref remaining) == 0)
									{
										try
										{
											mre.Set();
										}
										catch (Exception e)
										{
											JLog.Error = e;
										}
									}
								}
							},
							null
						);
				}

				LookUpMt
					(
						srcImageType,
						srcPixels,
						srcExtent,
						srcDepth,
						srcRects[last],
						dstImageType,
						dstPixels,
						dstExtent,
						dstPositions[last],
						lut
					);

				// The wait is skipped when nothing was queued, because remaining would already be
				// zero and no worker would set the event. It is also skipped if any queue call
				// returned false.
				if (queueSucceeded && (last > 0) && (!mre.WaitOne(Timeout)))
					JLog.Error = "Timeout";
			}
		}

		public static void LookUp8ToXRGB
			(byte[] srcPixels, uint[] dstPixels, uint[] xrgbLut)
		{
			int length = srcPixels.Length;

			int n = Tiler.MaxTileCount;
			if (n <= 0)
				return;

			// Shrinks n until each range holds at least 16384 bytes or one range is left. With
			// length 40000 and eight tiles, n falls to 2 with binSize 20000.
			int binSize = length / n;
			while ((binSize < (1 << 14)) && (n > 1))
			{
				n--;
				binSize = length / n;
			}

			int[] offsets = new int[n], lengths = new int[n];

			int offset = 0;
			for (int k = 0; k < n; k++)
			{
				offsets[k] = offset;
				lengths[k] = Math.Min(binSize, length - offset);
				offset += lengths[k];
			}
			// Integer division leaves a remainder, which goes to the last range. Length 40001
			// split two ways gives 20000 and 20001.
			if (offset < length)
				lengths[n - 1] += length - offset;

			int last = n - 1;

			const int Timeout = 5000;
			bool queueSucceeded;
			using (ManualResetEvent mre = new ManualResetEvent(false))
			{
				int remaining = last;

				queueSucceeded = true;
				for (int k = 0; k < last; k++)
				{
					int index = k;
					queueSucceeded &= ThreadPool.UnsafeQueueUserWorkItem
						(
							delegate (Object state)
							{
								try
								{
									LookUp8ToXRGBMt
										(
											srcPixels,
											dstPixels,
											xrgbLut,
											offsets[index],
											lengths[index]
										);
								}
								catch (Exception e)
								{
									JLog.Error = e;
								}
								finally
								{
									if (Interlocked.Decrement(ref remaining) == 0)
									{
										try
										{
											mre.Set();
										}
										catch (Exception e)
										{
											JLog.Error = e;
										}
									}
								}
							},
							null
						);
				}

				LookUp8ToXRGBMt
					(
						srcPixels,
						dstPixels,
						xrgbLut,
						offsets[last],
						lengths[last]
					);

				if (queueSucceeded && (last > 0) && (!mre.WaitOne(Timeout)))
					JLog.Error = "Timeout";
			}
		}

		private static void LookUp8ToXRGBMt
			(
				byte[] srcPixels,
				uint[] dstPixels,
				uint[] xrgbLut,
				int offset,
				int length
			)
		{
			// When the IPP call returns true the range counts as done. Otherwise each source byte
			// indexes the table, so xrgbLut needs an entry for every byte value present.
			if (IPP.LookUp8ToXRGB(srcPixels, dstPixels, xrgbLut, offset, length))
				return;
			for (int end = offset + length, k = offset; k < end; k++)
				dstPixels[k] = xrgbLut[srcPixels[k]];
		}

		private static void InvalidImageType(ImageType imageType)
		{
			// The message includes the rejected image type.
			throw new ArgumentException("invalid imageType:" + imageType);
		}
	}
}
