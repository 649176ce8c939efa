/*
 * Scales a floating-point window of a source pixel array into a rectangle of a destination pixel
 * array, for five pixel layouts and four interpolation methods (replicate, linear, cubic, Berry).
 * Interpolate splits the job into tile pairs. It runs all but the last tile on the thread pool and
 * the last one on the calling thread, waits for the others, and merges the rectangles each tile
 * reports as holding image data. Each tile first tries the Ipp implementation and otherwise falls
 * back to managed code. The managed path clips the window, walks destination rows with 16.16
 * fixed-point source coordinates, caches horizontally interpolated source rows in rotating float
 * scanline buffers, and then fills the rest of the destination rectangle with the background
 * value. Per-column source offsets and weights are computed once per tile, and pooled arrays go
 * back to ArrayFactory when a tile finishes.
 */
using System;
using System.Drawing;
using System.Threading;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	/// <summary>
	/// Holds only constants. The data shared between threads are the caller's pixel arrays plus the
	/// results array and countdown captured inside Interpolate.
	/// </summary>
	public static class PixelInterpolator
	{
		/// <summary>
		/// Milliseconds Interpolate waits for the queued tiles after finishing its own tile. When
		/// the time runs out it logs "Timeout" and merges whatever results are already in place.
		/// </summary>
		private const int Timeout = 5000;

		// converts the 16 bit fraction part of a fixed point value to float
		private const float FracToFloat = 1.0f / 65536;

		// shift from the 16 bit fraction part to the coefficients table index
		private const int CoefficientShift = 6;

		/// <summary>
		/// Entry point. srcRects[i] and dstRects[i] from Tiler.Tile form one tile job each. On
		/// return, imageDataRect is the destination region the tiles reported as holding
		/// interpolated image data, not the background around it. An exception in a worker tile is
		/// logged and swallowed, while one thrown by the caller's own tile leaves this method.
		/// </summary>
		public static void Interpolate(ImageType imageType, InterpolationMethod interpolationMethod,
		                               Array srcPixels, Size srcExtent, int srcPixelDepth,
		                               RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect,
		                               uint backgroundValue,
		                               out Rectangle imageDataRect)
		{

			RectangleF[] srcRects;
			Rectangle[] dstRects;
			// A count of zero or less means there is nothing to draw, so dstPixels is left
			// untouched and an empty rectangle is reported.
			int tiles = Tiler.Tile(srcWindow, dstRect, out srcRects, out dstRects);
			if (tiles <= 0)
			{
				imageDataRect = Rectangle.Empty;
				return;
			}

			// The last tile index is kept for the calling thread. With tiles = 4, tiles 0 to 2 are
			// queued and tile 3 runs here. With tiles = 1, nothing is queued and no wait happens.
			int remainingTileCount = tiles - 1;
			// One slot per queued tile. default(Rectangle) equals Rectangle.Empty, and a slot
			// keeps that value if its tile threw.
			var results = new Rectangle[remainingTileCount];
			bool success = false;
			using (var mre = new ManualResetEvent(false)) {
				// Countdown shared by every worker through the closure. Interlocked.Decrement
				// makes exactly one worker, the last to finish, observe zero and signal the event.
				int remaining = remainingTileCount;
				// Starts true and is ANDed with each queue result. If any queuing call returns
				// false, that tile never runs, the countdown can never reach zero, and the wait
				// below is skipped instead of stalling for the whole timeout.
				success = true;
				for (int i = 0; i < remainingTileCount; i++)
				{
					// Copies the loop variable, because a C# for-loop variable is a single
					// variable shared by all iterations. Without this copy, closures run later
					// would see a different index, usually remainingTileCount, which is out of
					// range of results.
					int index = i;
					// UnsafeQueueUserWorkItem does not flow the execution context to the pool
					// thread. The state argument is null and the lambda ignores it.
					success &= ThreadPool.UnsafeQueueUserWorkItem(a =>
					{
						try
						{
							results[index] = InterpolateMt(
								imageType, interpolationMethod,
								srcPixels, srcExtent, srcPixelDepth,
								srcRects[index], dstPixels, dstExtent, dstRects[index],
								backgroundValue);
						}
						catch (Exception ex)
						{
							// The exception is logged rather than rethrown, so the finally block
							// still counts this tile down and the caller is not left waiting for
							// it.
							JLog.Error = ex;
						}
						finally
						{
							// Runs in finally so that every queued tile decrements exactly once,
							// whether its interpolation returned or threw.
							if (Interlocked.Decrement(ref remaining) == 0)
							{
								// An exception escaping a thread-pool callback would end the
								// process, so a failure of Set is logged instead.
								try
								{
									mre.Set();
								}
								catch (Exception ex)
								{
									JLog.Error = ex;
								}
							}
						}
					}, null);
				}

				// The caller interpolates the last tile while the workers handle theirs. Its
				// result is stored directly in imageDataRect and is the first rectangle merged
				// below.
				imageDataRect = InterpolateMt(
					imageType, interpolationMethod,
					srcPixels, srcExtent, srcPixelDepth,
					srcRects[remainingTileCount], dstPixels, dstExtent, dstRects[remainingTileCount],
					backgroundValue);

				// Waits only when something was queued and every queuing call succeeded. Otherwise
				// the event might never be set.
				if (success && remainingTileCount > 0)
				{
					// WaitOne returns false when the timeout expires before the last worker sets
					// the event.
					if (!mre.WaitOne(Timeout))
					{
						JLog.Error = "Timeout";
					}
				}
			}

			// determine the actual modified region
			var imageRects = new RectangleList();
			// The caller's tile goes into the list first, then each worker slot in tile order. How
			// many entries the list ends up with decides below how the region is reported.
			imageRects.AddRectWithoutOverlap(imageDataRect);
			

			for (int i = 0; i < remainingTileCount; i++)
			{
				imageRects.AddRectWithoutOverlap(results[i]);
			}

			// One entry means the tiles describe a single rectangle, which is returned as is. Zero
			// entries report an empty result. More entries mean the tiles do not form one
			// rectangle.
			switch (imageRects.Count)
			{
				case 0:
					imageDataRect = Rectangle.Empty;
					return;
				case 1:
					imageDataRect = imageRects[0];
					return;
				default:
					// Logs the split and falls back to the bounding box of all entries, which can
					// include pixels no tile wrote.
					JLog.Error = "Interpolated tiles are not connected";

					// imageDataRect still holds the caller's tile, so the union starts from it.
					// For example, (0,0,10,5) and (0,10,10,5) give (0,0,10,15), which takes in the
					// unwritten rows 5 to 9.
					foreach (Rectangle r in imageRects) {
						imageDataRect = Rectangle.Union(imageDataRect, r);
					}
					break;
			}
		}

		/// <summary>
		/// Interpolates one tile. If the Ipp call returns true, its rectangle is returned directly.
		/// Otherwise the method flags are tested in the fixed order replicate, linear, cubic,
		/// Berry, and the first true flag picks the managed routine. Each managed routine also
		/// fills the background. No matching flag throws ArgumentException, which in a worker is
		/// logged by Interpolate.
		/// </summary>
		private static Rectangle InterpolateMt(
			ImageType imageType, InterpolationMethod interpolationMethod,
			Array srcPixels, Size srcExtent, int srcPixelDepth,
			RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect,
			uint backgroundValue)
		{
			Rectangle imageDataRect;

			// try to call IPP library
			if (Ipp.PixelInterpolator.Interpolate(imageType, interpolationMethod,
				srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect,
				backgroundValue,
				out imageDataRect))
			{
				return imageDataRect;
			}

			// IPP library does not have the requested method or data type
			if (interpolationMethod.IsBiReplicate)
			{
				Replicate(imageType, srcPixels, srcExtent, srcWindow, dstPixels, dstExtent, dstRect, backgroundValue, out imageDataRect);
			}
			else if (interpolationMethod.IsBiLinear)
			{
				InterpolateLinear(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, backgroundValue, out imageDataRect);
			}
			else if (interpolationMethod.IsBiCubic)
			{
				InterpolateCubic(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, backgroundValue, out imageDataRect);
			}
			else if (interpolationMethod.IsBiBerry)
			{
				InterpolateBerry(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, backgroundValue, out imageDataRect);
			}
			else
			{
				throw new ArgumentException("invalid interpolationMethod");
			}
			return imageDataRect;
		}

		/// <summary>
		/// The actual destination image area has to be filled with background color.
		/// There are three cases:
		/// 1) the interpolation target is outside of srcImage
		/// 2) the interpolation target partially overlaps the srcImage
		/// 3) the srcImage is smaller than interpolation target area. 
		///    srcImage has to be filled with background color before interpolation.
		///    srcImage will then be interpolated inside the background filled area.
		///    This can be used when the srcImage, e.g. a bullseye-image or header data for diagnostics, 
		///    shall be displayed as a whole.
		/// 
		/// The first two cases are fall back cases in case the rectangle of the interpolation target
		/// is outside or partially overlaps the actual image. In this case this method will be called
		/// at the end of interpolation process.
		/// 
		/// In the third case everything needed is already done through the clipping method,
		/// because the interpolationWindow has been clipped inside the srcImage rectangle
		/// during the call to the clipping method. This means that the back and the destination region are
		/// identical and there is nothing to do here. In this case the clippedDstRect and the dstRect are identical.
		/// </summary>
		public static void FillInterpolationBackground(
			  ImageType imageType,
			  uint backgroundValue,
			  Array dstPixels, Size dstExtent, Rectangle dstRect, Rectangle clippedDstRect)
		{

			// Each branch casts dstPixels to the element type its filler expects, so a dstPixels
			// array of the wrong type for imageType throws InvalidCastException.
			if (imageType == ImageType.Byte3RGBPi)
			{
				// Only the low byte of backgroundValue is used, as a gray level for all three
				// channels. For example, 0x1234 becomes (byte)0x34 = 52, giving Color(52, 52, 52).
				var color = Color.FromArgb((byte)backgroundValue, (byte)backgroundValue, (byte)backgroundValue);
				if (clippedDstRect.Width <= 0 || clippedDstRect.Height <= 0)
				{
					// clipping did not yield a visible image area. So just fill the whole destination area to background color
					PixelFiller.FillRGB8(color, (byte[])dstPixels, dstExtent, dstRect);
				}
				else if (!dstRect.Equals(clippedDstRect))
				{
					// clipping did yield a visible image area but this area is smaller then the destination area.
					// We need to fill the outer area around the inner region with background color.
					PixelFiller.FillBackgroundRGB8(color, (byte[])dstPixels, dstExtent, dstRect, clippedDstRect);
				}
			}
			else if (imageType == ImageType.IntRGB)
			{
				// Same gray conversion as the byte RGB case, but the destination holds one uint
				// per pixel.
				var color = Color.FromArgb((byte)backgroundValue, (byte)backgroundValue, (byte)backgroundValue);
				if (clippedDstRect.Width <= 0 || clippedDstRect.Height <= 0)
				{
					// clipping did not yield a visible image area. So just fill the whole destination area to background color
					PixelFiller.FillRGB24(color, (uint[])dstPixels, dstExtent, dstRect);
				}
				else if (!dstRect.Equals(clippedDstRect))
				{
					// clipping did yield a visible image area but this area is smaller then the destination area.
					// We need to fill the outer area around the inner region with background color.
					PixelFiller.FillBackgroundRGB24(color, (uint[])dstPixels, dstExtent, dstRect, clippedDstRect);
				}
			}
			else
			{
				// Gray images pass the full backgroundValue and the untyped array, so the
				// conversion to the pixel type is left to PixelFiller. If clippedDstRect equals
				// dstRect, nothing is filled.
				if (clippedDstRect.Width <= 0 || clippedDstRect.Height <= 0)
				{
					// clipping did not yield a visible image area. So just fill the whole destination area to background color
					PixelFiller.Fill(backgroundValue, dstPixels, dstExtent, dstRect);
				}
				else if (!dstRect.Equals(clippedDstRect))
				{
					// clipping did yield a visible image area but this area is smaller then the destination area.
					// We need to fill the outer area around the inner region with background color.
					PixelFiller.FillBackground(backgroundValue, dstPixels, dstExtent, dstRect, clippedDstRect);
				}
			}
		}

		/// <summary>
		/// Nearest-source-pixel sampling without the background. imageDataRect comes back as the
		/// clipped destination rectangle actually written, and the rest of dstRect is left as it
		/// was for the background step in Replicate.
		/// </summary>
		private static void ReplicateNoBackground(
			  ImageType imageType,
			  Array srcPixels, Size srcExtent, RectangleF srcWindow,
			  Array dstPixels, Size dstExtent, Rectangle dstRect,
			  out Rectangle imageDataRect)
		{

			// 1x1 is passed here where linear and Berry pass 2x2 and cubic passes 4x4. This
			// matches how many source pixels per axis each method reads around a sample.
			var interpolationDstExtent = new Size(1, 1);

			RectangleD interpolationSrcWindow;
			ClipUtil.ClipInterpolationWindowToRectangle(interpolationDstExtent, srcExtent, srcWindow,
				out interpolationSrcWindow, dstExtent, dstRect, out imageDataRect);

			// An empty clip result writes nothing. The background step then sees an empty clipped
			// rectangle and fills all of dstRect.
			if (imageDataRect.Width <= 0 || imageDataRect.Height <= 0)
			{
				imageDataRect = Rectangle.Empty;
				return;
			}

			int srcWidth = srcExtent.Width;
			int dstWidth = dstExtent.Width;

			// Destination indices are row-major pixel indices. With dstWidth 640 and imageDataRect
			// (10,20,100,50), the first span runs from 12810 up to 12910 (exclusive), and the loop
			// stops when spanStartIndex reaches 12810 + 50 * 640 = 44810, after exactly 50 rows.
			int spanStartIndex = imageDataRect.Y * dstWidth + imageDataRect.X;
			int startEndIndex = spanStartIndex + imageDataRect.Width;
			int endIndex = spanStartIndex + imageDataRect.Height * dstWidth;

			// Source pixels per destination pixel. A value below 1 magnifies, so a 50-pixel-wide
			// window drawn into 100 pixels gives 0.5.
			var srcZoom = new SizeF(
				(float)(interpolationSrcWindow.Width / imageDataRect.Width),
				(float)(interpolationSrcWindow.Height / imageDataRect.Height));

			// Starts at the source position of the centre of the first destination pixel, in the
			// 16.16 format that the >> 16 shifts and FracToFloat here assume. For X = 10 and zoom
			// 0.5, the start is 10.25 (671744) and the step is 0.5 (32768).
			int xFrac = Frac.FromFloat((float)(interpolationSrcWindow.X + 0.5 * srcZoom.Width));
			int stepX = Frac.FromFloat(srcZoom.Width);
			int yFrac = Frac.FromFloat((float)(interpolationSrcWindow.Y + 0.5 * srcZoom.Height));
			int stepY = Frac.FromFloat(srcZoom.Height);

			// Sentinel that no non-negative row offset can equal, so the first destination row is
			// always sampled and never copied from the row above.
			int lastRowSrcIndex = -srcWidth;

			// adjust starting point for rounding of image content
			yFrac += 0x8001;

			// yFrac was raised by 0x8001 just above, slightly more than half a pixel (0x8000).
			// Taking the integer part of each row position therefore picks the nearest source row:
			// 3.5 becomes about 4.00002 and selects row 4, while 3.4 selects row 3.
			switch (imageType)
			{
				case ImageType.ByteGray:
					while (spanStartIndex < endIndex)
					{
						// Offset of the chosen source row's first pixel in the source array.
						int srcIndex = Frac.Integer(yFrac) * srcWidth;
						// When magnifying, consecutive destination rows often map to the same
						// source row. Because the column mapping is the same for every row,
						// copying the previous destination span gives the same pixels as sampling
						// again.
						if (srcIndex == lastRowSrcIndex)
						{
							// Copies within dstPixels from the span one row up to the current span
							// start.
							SpanCopy.Copy(dstPixels, dstPixels, spanStartIndex - dstWidth, startEndIndex - dstWidth, spanStartIndex);
						}
						else
						{
							// Samples one row using the shared xFrac/stepX column mapping. Only a
							// freshly sampled row updates lastRowSrcIndex, so copied rows keep
							// pointing at the row they duplicate.
							SpanInterpolator.Replicate8((byte[])srcPixels, (byte[])dstPixels, srcIndex, xFrac, stepX, spanStartIndex, startEndIndex);
							lastRowSrcIndex = srcIndex;
						}
						// Advances one destination row: the source position moves by stepY, and
						// both span bounds move by one destination row.
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Same row walk for 16-bit gray data in ushort arrays.
				case ImageType.ShortGray:
					while (spanStartIndex < endIndex)
					{
						int srcIndex = Frac.Integer(yFrac) * srcWidth;
						if (srcIndex == lastRowSrcIndex)
						{
							SpanCopy.Copy(dstPixels, dstPixels, spanStartIndex - dstWidth, startEndIndex - dstWidth, spanStartIndex);
						}
						else
						{
							SpanInterpolator.Replicate16((ushort[])srcPixels, (ushort[])dstPixels, srcIndex, xFrac, stepX, spanStartIndex, startEndIndex);
							lastRowSrcIndex = srcIndex;
						}
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Same row walk for 32-bit gray data in uint arrays.
				case ImageType.IntGray:
					while (spanStartIndex < endIndex)
					{
						int srcIndex = Frac.Integer(yFrac) * srcWidth;
						if (srcIndex == lastRowSrcIndex)
						{
							SpanCopy.Copy(dstPixels, dstPixels, spanStartIndex - dstWidth, startEndIndex - dstWidth, spanStartIndex);
						}
						else
						{
							SpanInterpolator.Replicate32((uint[])srcPixels, (uint[])dstPixels, srcIndex, xFrac, stepX, spanStartIndex, startEndIndex);
							lastRowSrcIndex = srcIndex;
						}
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Three bytes per pixel. The sampling call receives pixel indices, while the copy
				// below works on array elements.
				case ImageType.Byte3RGBPi:
					while (spanStartIndex < endIndex)
					{
						int srcIndex = Frac.Integer(yFrac) * srcWidth;
						if (srcIndex == lastRowSrcIndex)
						{
							// The copy indices are multiplied by 3 because SpanCopy works on raw
							// byte elements. Pixel index 12810 becomes byte 38430.
							SpanCopy.Copy(dstPixels, dstPixels, (spanStartIndex - dstWidth) * 3, (startEndIndex - dstWidth) * 3, spanStartIndex * 3);
						}
						else
						{
							SpanInterpolator.ReplicateRGB8((byte[])srcPixels, (byte[])dstPixels, srcIndex, xFrac, stepX, spanStartIndex, startEndIndex);
							lastRowSrcIndex = srcIndex;
						}
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// IntRGB stores one uint per pixel, so the copy needs no scaling.
				case ImageType.IntRGB:
					while (spanStartIndex < endIndex)
					{
						int srcIndex = Frac.Integer(yFrac) * srcWidth;
						if (srcIndex == lastRowSrcIndex)
						{
							// Copies the previous destination row's uint span unchanged.
							SpanCopy.Copy(dstPixels, dstPixels, spanStartIndex - dstWidth, startEndIndex - dstWidth, spanStartIndex);
						}
						else
						{
							SpanInterpolator.ReplicateRGB24((uint[])srcPixels, (uint[])dstPixels, srcIndex, xFrac, stepX, spanStartIndex, startEndIndex);
							lastRowSrcIndex = srcIndex;
						}
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Any other pixel layout is rejected here, after clipping but before anything is
				// written to the destination.
				default:
					throw new ArgumentException("invalid imageType");
			}
		}

		/// <summary>
		/// The order matters: the background fill needs the imageDataRect produced by sampling, and
		/// it paints only around that rectangle, so the sampled pixels survive.
		/// </summary>
		private static void Replicate(
			ImageType imageType,
			Array srcPixels, Size srcExtent, RectangleF srcWindow,
			Array dstPixels, Size dstExtent, Rectangle dstRect, uint backgroundValue,
			out Rectangle imageDataRect)
		{

			ReplicateNoBackground(imageType, srcPixels, srcExtent, srcWindow, dstPixels, dstExtent, dstRect, out imageDataRect);
			FillInterpolationBackground(imageType, backgroundValue, dstPixels, dstExtent, dstRect, imageDataRect);
		}

		/// <summary>
		/// Bilinear interpolation in two passes. Each needed source row is first interpolated
		/// horizontally into a float scanline buffer. Then each destination row is blended from two
		/// adjacent buffers, rows Y and Y + 1, by the vertical fraction.
		/// </summary>
		private static void InterpolateLinearNoBackground(
			ImageType imageType,
			Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow,
			Array dstPixels, Size dstExtent, Rectangle dstRect,
			out Rectangle imageDataRect)
		{

			float[] scanlineBuffer0;
			float[] scanlineBuffer1;
			float[] scanlineBufferTmp;

			// 2x2 because each sample reads two neighbouring pixels per axis.
			var interpolationDstExtent = new Size(2, 2);

			RectangleD interpolationSrcWindow;
			ClipUtil.ClipInterpolationWindowToRectangle(interpolationDstExtent, srcExtent, srcWindow,
				out interpolationSrcWindow, dstExtent, dstRect, out imageDataRect);

			// Nothing is written and the background step fills all of dstRect.
			if (imageDataRect.Width <= 0 || imageDataRect.Height <= 0)
			{
				imageDataRect = Rectangle.Empty;
				return;
			}

			int srcWidth = srcExtent.Width;
			int dstWidth = dstExtent.Width;

			int spanStartIndex = imageDataRect.Y * dstWidth + imageDataRect.X;
			// Also the length of every per-column table and of each gray scanline buffer.
			int imageDataWidth = imageDataRect.Width;

			int startEndIndex = spanStartIndex + imageDataWidth;
			int endIndex = spanStartIndex + imageDataRect.Height * dstWidth;

			// Source pixels per destination pixel along each axis, derived from the clipped
			// window.
			var srcZoom = new SizeF(
				(float)(interpolationSrcWindow.Width / imageDataRect.Width),
				(float)(interpolationSrcWindow.Height / imageDataRect.Height));

			// Centre of the first destination pixel in source coordinates, as 16.16 fixed point.
			// Unlike the replicate path, no 0x8001 rounding is added, so the fraction stays
			// available as the blend weight.
			int xFrac = Frac.FromFloat((float)(interpolationSrcWindow.X + 0.5 * srcZoom.Width));
			int stepX = Frac.FromFloat(srcZoom.Width);
			int yFrac = Frac.FromFloat((float)(interpolationSrcWindow.Y + 0.5 * srcZoom.Height));
			int stepY = Frac.FromFloat(srcZoom.Height);

			// Source row of the first destination row. It seeds the lastRowY sentinel below.
			int srcYIndex = Frac.Integer(yFrac);
			// Total number of source pixels. A row offset at or beyond it lies past the bottom of
			// the image. With width 100 and height 50 it is 5000, so row 49's next row (offset
			// 5000) is never read.
			int srcMaxIndex = srcExtent.Width * srcExtent.Height;

			// Both tables come from the ArrayFactory pool and are handed back at the end. They
			// hold one entry per destination column.
			var xOffsets = (short[])ArrayFactory.Create(typeof(short), imageDataWidth);
			var xFracs = (float[])ArrayFactory.Create(typeof(float), imageDataWidth);

			// The column mapping is the same for every row, so integer offsets and blend fractions
			// are computed once here and reused by every horizontal pass.
			FillInLinearOffsetsAndFractions(xFrac, stepX, xOffsets, xFracs, imageDataWidth);

			// RGB layouts keep three float channels per pixel in each scanline buffer.
			if (imageType == ImageType.Byte3RGBPi || imageType == ImageType.IntRGB)
			{
				scanlineBuffer0 = (float[])ArrayFactory.Create(typeof(float), imageDataWidth * 3);
				scanlineBuffer1 = (float[])ArrayFactory.Create(typeof(float), imageDataWidth * 3);
			}
			else
			{
				scanlineBuffer0 = (float[])ArrayFactory.Create(typeof(float), imageDataWidth);
				scanlineBuffer1 = (float[])ArrayFactory.Create(typeof(float), imageDataWidth);
			}

			//Sets first value of scanlineBuffer0
			int lastRowY = srcYIndex - 2;

			// Carries the offset of row Y + 1 from the most recent load across iterations. The
			// end-of-image test before each blend therefore also stays correct for rows served
			// from the cache.
			int srcOffsetY = 0;
			// Offset of source row Y, the row held in scanlineBuffer0.
			int ySkip = 0;
			float yFraction0 = 0.0f;
			float[] scanLineBufferLocal;

			// lastRowY starts two rows before the first row, so the first pass sees deltaY == 2
			// and loads both buffers instead of rotating buffers that hold nothing yet.
			switch (imageType)
			{
				case ImageType.ByteGray:
					while (spanStartIndex < endIndex)
					{
						// Source row for this destination row. It changes only when the
						// accumulated position crosses a whole row.
						srcYIndex = Frac.Integer(yFrac);

						// YI_LINEAR_8U_LINEAR_32F:
						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// A step of exactly one row reuses work: old row Y + 1 is already in
							// scanlineBuffer1 and becomes the new row Y by swapping. Adding
							// srcWidth keeps ySkip equal to the new row's offset, and only the new
							// Y + 1 needs loading.
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								// Any other jump, such as the first pass or a downscale that skips
								// rows, reloads row Y from scratch at an offset computed from the
								// row number.
								ySkip = srcYIndex * srcWidth;
								SpanInterpolator.Linear8((byte[])srcPixels, scanlineBuffer0, ySkip, xOffsets, xFracs,
									0, imageDataWidth, srcPixelDepth);
							}

							// The next row is loaded only when it lies inside the source.
							// Otherwise scanlineBuffer1 keeps stale data, which the blend then
							// avoids.
							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.Linear8((byte[])srcPixels, scanlineBuffer1, srcOffsetY, xOffsets, xFracs, 0, imageDataWidth,
									srcPixelDepth);
							}

							// Records the row now cached, so the following destination rows that
							// map to the same source row skip all horizontal work.
							lastRowY = srcYIndex;
						}

						// Weight of row Y + 1, in [0, 1). A position of 5.25 gives row 5 and
						// fraction 16384, so the blend takes 75 % of row 5 and 25 % of row 6.
						yFraction0 = Frac.Fraction(yFrac) * FracToFloat;
						// We hide some bookkeeping in here (using srcOffsetY) rather than incur
						// the expense of if/then/else
						scanLineBufferLocal = scanlineBuffer1;
						// With both inputs equal to scanlineBuffer0, the blend returns row Y
						// whatever the fraction, which clamps the last source row.
						if (srcOffsetY >= srcMaxIndex)
						{
							// if we went past the end of data, then we have 1 pointer for both scanlines
							scanLineBufferLocal = scanlineBuffer0;
						}

						// Writes the blended span straight into the destination row at
						// spanStartIndex.
						SpanInterpolator.Linear8(scanlineBuffer0, scanLineBufferLocal, yFraction0, (byte[])dstPixels, spanStartIndex, startEndIndex);

						// Advance source pixel index
						yFrac += stepY;
						// Span bounds move one destination row down, in step with yFrac.
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Same two-row scheme for ushort gray data.
				case ImageType.ShortGray:
					while (spanStartIndex < endIndex)
					{
						// Source row for the current destination row in the ushort case.
						srcYIndex = Frac.Integer(yFrac);

						// YI_LINEAR_8U_LINEAR_32F:
						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// A one-row step swaps the buffers and loads only the new next row,
							// exactly as in the byte case.
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;
								SpanInterpolator.Linear16((ushort[])srcPixels, scanlineBuffer0, ySkip, xOffsets, xFracs,
									0, imageDataWidth, srcPixelDepth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.Linear16((ushort[])srcPixels, scanlineBuffer1, srcOffsetY, xOffsets, xFracs, 0, imageDataWidth,
									srcPixelDepth);
							}

							lastRowY = srcYIndex;
						}
						yFraction0 = Frac.Fraction(yFrac) * FracToFloat;
						// We hide some bookkeeping in here (using srcOffsetY) rather than incur
						// the expense of if/then/else
						scanLineBufferLocal = scanlineBuffer1;
						if (srcOffsetY >= srcMaxIndex)
						{
							// if we went past the end of data, then we have 1 pointer for both scanlines
							scanLineBufferLocal = scanlineBuffer0;
						}

						// Vertical blend into the ushort destination row.
						SpanInterpolator.Linear16(scanlineBuffer0, scanLineBufferLocal, yFraction0, (ushort[])dstPixels, spanStartIndex, startEndIndex);

						// Advance source pixel index
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;

				// Same two-row scheme for uint gray data.
				case ImageType.IntGray:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						// YI_LINEAR_8U_LINEAR_32F:
						if (srcYIndex != lastRowY)// not interpolation cache
						{
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;
								SpanInterpolator.Linear32((uint[])srcPixels, scanlineBuffer0, ySkip, xOffsets, xFracs,
									0, imageDataWidth, srcPixelDepth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.Linear32((uint[])srcPixels, scanlineBuffer1, srcOffsetY, xOffsets, xFracs, 0, imageDataWidth,
									srcPixelDepth);
							}

							lastRowY = srcYIndex;
						}

						yFraction0 = Frac.Fraction(yFrac) * FracToFloat;
						// We hide some bookkeeping in here (using srcOffsetY) rather than incur
						// the expense of if/then/else
						scanLineBufferLocal = scanlineBuffer1;
						if (srcOffsetY >= srcMaxIndex)
						{
							// if we went past the end of data, then we have 1 pointer for both scanlines
							scanLineBufferLocal = scanlineBuffer0;
						}

						// Vertical blend into the uint destination row.
						SpanInterpolator.Linear32(scanlineBuffer0, scanLineBufferLocal, yFraction0, (uint[])dstPixels, spanStartIndex, startEndIndex);

						// Advance source pixel index
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}

					break;
				// Byte RGB: the scanline buffers hold three floats per pixel, while the
				// destination span is still given in pixel indices.
				case ImageType.Byte3RGBPi:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						// YI_LINEAR_8U_LINEAR_32F:
						if (srcYIndex != lastRowY)// not interpolation cache
						{
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;
								SpanInterpolator.LinearRGB8((byte[])srcPixels, scanlineBuffer0, ySkip, xOffsets, xFracs,
									0, imageDataWidth, srcPixelDepth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.LinearRGB8((byte[])srcPixels, scanlineBuffer1, srcOffsetY, xOffsets, xFracs, 0, imageDataWidth,
									srcPixelDepth);
							}

							lastRowY = srcYIndex;
						}

						yFraction0 = Frac.Fraction(yFrac) * FracToFloat;
						// We hide some bookkeeping in here (using srcOffsetY) rather than incur
						// the expense of if/then/else
						scanLineBufferLocal = scanlineBuffer1;
						if (srcOffsetY >= srcMaxIndex)
						{
							// if we went past the end of data, then we have 1 pointer for both scanlines
							scanLineBufferLocal = scanlineBuffer0;
						}

						// Pixel indices are passed here, unlike the byte-scaled indices used by
						// the replicate copy.
						SpanInterpolator.LinearRGB8(scanlineBuffer0, scanLineBufferLocal, yFraction0, (byte[])dstPixels, spanStartIndex, startEndIndex);

						// Advance source pixel index
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// IntRGB: unlike the other layouts, its horizontal and vertical calls take no
				// srcPixelDepth argument.
				case ImageType.IntRGB:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						// YI_LINEAR_8U_LINEAR_32F:
						if (srcYIndex != lastRowY)// not interpolation cache
						{
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;
								// Fresh load of row Y into scanlineBuffer0 for uint RGB pixels.
								SpanInterpolator.LinearRGB24((uint[])srcPixels, scanlineBuffer0, ySkip, xOffsets, xFracs,
									0, imageDataWidth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.LinearRGB24((uint[])srcPixels, scanlineBuffer1, srcOffsetY, xOffsets, xFracs, 0, imageDataWidth);
							}

							lastRowY = srcYIndex;
						}

						yFraction0 = Frac.Fraction(yFrac) * FracToFloat;
						// We hide some bookkeeping in here (using srcOffsetY) rather than incur
						// the expense of if/then/else
						scanLineBufferLocal = scanlineBuffer1;
						if (srcOffsetY >= srcMaxIndex)
						{
							// if we went past the end of data, then we have 1 pointer for both scanlines
							scanLineBufferLocal = scanlineBuffer0;
						}

						// Vertical blend into the uint RGB destination row.
						SpanInterpolator.LinearRGB24(scanlineBuffer0, scanLineBufferLocal, yFraction0, (uint[])dstPixels, spanStartIndex, startEndIndex);

						// Advance source pixel index
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Unsupported layouts throw here. This happens before the pooled arrays are handed
				// back below.
				default:
					throw new ArgumentException("invalid imageType");
			}

			// Returns the pooled tables and buffers to ArrayFactory for later calls. Nothing in
			// this method uses them afterwards.
			ArrayFactory.ReUse(xOffsets);
			ArrayFactory.ReUse(xFracs);

			ArrayFactory.ReUse(scanlineBuffer0);
			ArrayFactory.ReUse(scanlineBuffer1);
		}

		/// <summary>
		/// The background fill runs after the interpolation because it needs the written rectangle.
		/// </summary>
		private static void InterpolateLinear(
			   ImageType imageType,
			   Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow,
			   Array dstPixels, Size dstExtent, Rectangle dstRect, uint backgroundValue,
			   out Rectangle imageDataRect)
		{

			InterpolateLinearNoBackground(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, out imageDataRect);
			FillInterpolationBackground(imageType, backgroundValue, dstPixels, dstExtent, dstRect, imageDataRect);
		}

		/// <summary>
		/// Bicubic interpolation in two passes. Four scanline buffers hold horizontally
		/// interpolated source rows Y - 1, Y, Y + 1 and Y + 2. When the source row advances by one
		/// to three rows, still-valid buffers are rotated into place and only the missing rows are
		/// reloaded.
		/// </summary>
		private static void InterpolateCubicNoBackground(
			ImageType imageType,
			Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow,
			Array dstPixels, Size dstExtent, Rectangle dstRect,
			out Rectangle imageDataRect)
		{

			float[] scanlineBuffer0;
			float[] scanlineBuffer1;
			float[] scanlineBuffer2;
			float[] scanlineBuffer3;

			// 4x4 because each cubic sample reads four neighbouring pixels per axis.
			var interpolationDstExtent = new Size(4, 4);
			RectangleD interpolationSrcWindow;

			ClipUtil.ClipInterpolationWindowToRectangle(interpolationDstExtent, srcExtent, srcWindow,
				out interpolationSrcWindow, dstExtent, dstRect, out imageDataRect);

			// Nothing is written and the background step fills all of dstRect.
			if (imageDataRect.Width <= 0 || imageDataRect.Height <= 0)
			{
				imageDataRect = Rectangle.Empty;
				return;
			}

			// bufferWidth is the same as imageDataWidth. It sizes the offset table and the
			// scanline buffers.
			int imageDataWidth = imageDataRect.Width;
			int bufferWidth = imageDataWidth;
			int srcWidth = srcExtent.Width;
			int dstWidth = dstExtent.Width;

			// First pixel of the first destination span, as a row-major index.
			int spanStartIndex = imageDataRect.Y * dstWidth + imageDataRect.X;
			int startEndIndex = spanStartIndex + imageDataWidth;
			int endIndex = spanStartIndex + imageDataRect.Height * dstWidth;

			// Source pixels per destination pixel along each axis.
			var srcZoom = new SizeF(
				(float)(interpolationSrcWindow.Width / imageDataRect.Width),
				(float)(interpolationSrcWindow.Height / imageDataRect.Height));

			// Centre of the first destination pixel in 16.16 source coordinates.
			int xFrac = Frac.FromFloat((float)(interpolationSrcWindow.X + 0.5 * srcZoom.Width));
			int stepX = Frac.FromFloat(srcZoom.Width);
			int yFrac = Frac.FromFloat((float)(interpolationSrcWindow.Y + 0.5 * srcZoom.Height));
			int stepY = Frac.FromFloat(srcZoom.Height);

			// Its value minus 4 seeds lastRowY below.
			int srcYIndex = Frac.Integer(yFrac);

			// Per-column horizontal weights. Unlike xOffsets, this array is created with new
			// rather than taken from the pool.
			var cubicCoefficients = new SpanCubicCoefficients[imageDataWidth];
			var xOffsets = (short[])ArrayFactory.Create(typeof(short), bufferWidth);

			// Fills one offset and one table entry per destination column, shared by every
			// horizontal pass.
			FillInCubicOffsetsAndCoefficients(xFrac, stepX, xOffsets, cubicCoefficients, imageDataWidth);

			// RGB layouts need three float channels per pixel in each of the four buffers.
			if (imageType == ImageType.Byte3RGBPi || imageType == ImageType.IntRGB)
			{
				scanlineBuffer0 = (float[])ArrayFactory.Create(typeof(float), bufferWidth * 3);
				scanlineBuffer1 = (float[])ArrayFactory.Create(typeof(float), bufferWidth * 3);
				scanlineBuffer2 = (float[])ArrayFactory.Create(typeof(float), bufferWidth * 3);
				scanlineBuffer3 = (float[])ArrayFactory.Create(typeof(float), bufferWidth * 3);
			}
			else
			{
				scanlineBuffer0 = (float[])ArrayFactory.Create(typeof(float), bufferWidth);
				scanlineBuffer1 = (float[])ArrayFactory.Create(typeof(float), bufferWidth);
				scanlineBuffer2 = (float[])ArrayFactory.Create(typeof(float), bufferWidth);
				scanlineBuffer3 = (float[])ArrayFactory.Create(typeof(float), bufferWidth);
			}

			// Starting four rows back makes the first deltaY equal 4, which takes the full-reload
			// branch and loads all four buffers.
			int lastRowY = srcYIndex - 4;
			// Vertical weights, indexed by the row fraction shifted down by CoefficientShift.
			SpanCubicCoefficients[] coefficientsTable = SpanCubicCoefficients.CoefficientsTable;
			// This placeholder never reaches a pixel read, because the first pass takes the
			// full-reload branch, which assigns ySkip from scratch.
			int ySkip = 77777777; // whatever is outside the clipping range

			switch (imageType)
			{

				// Rows are produced top to bottom. Horizontal passes run only when the source row
				// changes.
				case ImageType.ByteGray:
					while (spanStartIndex < endIndex)
					{
						// Integer part of the current source position.
						srcYIndex = Frac.Integer(yFrac);

						// An unchanged source row reuses all four buffers as they are.
						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_CUBIC_8U_CUBIC_32F:
							int deltaY = srcYIndex - lastRowY;

							// ySkip tracks the offset of row Y (buffer 1). It advances one row
							// here and once more per further step below, so for deltaY 1 to 3 it
							// ends at the new row. With width 100, going from row 7 (700) by
							// deltaY 2 gives 900.
							ySkip += srcWidth;
							// Old rows Y, Y + 1 and Y + 2 become the new Y - 1, Y and Y + 1. The
							// freed buffer goes to slot 3 and is refilled with the new Y + 2 after
							// this block.
							if (deltaY == 1)
							{
								float[] swapTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBuffer2;
								scanlineBuffer2 = scanlineBuffer3;
								scanlineBuffer3 = swapTmp;
							}
							else
							{
								ySkip += srcWidth;
								// Old rows Y + 1 and Y + 2 become the new Y - 1 and Y. Slots 2 and
								// 3 are then reloaded.
								if (deltaY == 2)
								{
									float[] swapTmp = scanlineBuffer0;
									scanlineBuffer0 = scanlineBuffer2;
									scanlineBuffer2 = swapTmp;
									swapTmp = scanlineBuffer1;
									scanlineBuffer1 = scanlineBuffer3;
									scanlineBuffer3 = swapTmp;
								}
								else
								{
									ySkip += srcWidth;
									// Old row Y + 2 becomes the new Y - 1. Slots 1, 2 and 3 are
									// then reloaded.
									if (deltaY == 3)
									{
										float[] swapTmp = scanlineBuffer0;
										scanlineBuffer0 = scanlineBuffer3;
										scanlineBuffer3 = swapTmp;
									}
									else
									{
										// this implicitly accounts for the case that reduction == 1
										ySkip = srcYIndex * srcWidth;
										// Larger jumps, a zero or negative delta, and the first
										// pass reset ySkip from the row number and load all four
										// rows, starting with Y - 1 one row above ySkip.
										SpanInterpolator.Cubic8((byte[])srcPixels, scanlineBuffer0, ySkip - srcWidth, xOffsets,
											cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
									}
									// Loads row Y for the full-reload and three-row cases.
									SpanInterpolator.Cubic8((byte[])srcPixels, scanlineBuffer1, ySkip, xOffsets, cubicCoefficients,
										0, imageDataWidth, srcPixelDepth);
								}

								// Loads row Y + 1 for every case except a one-row step.
								SpanInterpolator.Cubic8((byte[])srcPixels, scanlineBuffer2, ySkip + srcWidth, xOffsets,
									cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
							}
							// Row Y + 2 is loaded on every cache miss, since no rotation can
							// supply it.
							SpanInterpolator.Cubic8((byte[])srcPixels, scanlineBuffer3, ySkip + srcWidth + srcWidth, xOffsets,
								cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
							lastRowY = srcYIndex;
						}
						// Index = 16-bit fraction >> 6, giving 0 to 1023. A fraction of 0.5
						// (0x8000) selects entry 512.
						SpanInterpolator.Cubic8(scanlineBuffer0, scanlineBuffer1, scanlineBuffer2, scanlineBuffer3,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(byte[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						// Advances the source row position and both span bounds by one destination
						// row.
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;

				// Same four-buffer rotation for ushort gray data.
				case ImageType.ShortGray:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_CUBIC_8U_CUBIC_32F:
							int deltaY = srcYIndex - lastRowY;

							ySkip += srcWidth;
							if (deltaY == 1)
							{
								float[] swapTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBuffer2;
								scanlineBuffer2 = scanlineBuffer3;
								scanlineBuffer3 = swapTmp;
							}
							else
							{
								ySkip += srcWidth;
								if (deltaY == 2)
								{
									float[] swapTmp = scanlineBuffer0;
									scanlineBuffer0 = scanlineBuffer2;
									scanlineBuffer2 = swapTmp;
									swapTmp = scanlineBuffer1;
									scanlineBuffer1 = scanlineBuffer3;
									scanlineBuffer3 = swapTmp;
								}
								else
								{
									ySkip += srcWidth;
									if (deltaY == 3)
									{
										float[] swapTmp = scanlineBuffer0;
										scanlineBuffer0 = scanlineBuffer3;
										scanlineBuffer3 = swapTmp;
									}
									else
									{
										// this implicitly accounts for the case that reduction == 1
										ySkip = srcYIndex * srcWidth;
										SpanInterpolator.Cubic16((ushort[])srcPixels, scanlineBuffer0, ySkip - srcWidth, xOffsets,
											cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
									}
									SpanInterpolator.Cubic16((ushort[])srcPixels, scanlineBuffer1, ySkip, xOffsets, cubicCoefficients,
										0, imageDataWidth, srcPixelDepth);
								}
								SpanInterpolator.Cubic16((ushort[])srcPixels, scanlineBuffer2, ySkip + srcWidth, xOffsets,
									cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
							}
							// Row Y + 2 for ushort data, loaded on every cache miss.
							SpanInterpolator.Cubic16((ushort[])srcPixels, scanlineBuffer3, ySkip + srcWidth + srcWidth, xOffsets,
								cubicCoefficients, 0, imageDataWidth, srcPixelDepth);

							lastRowY = srcYIndex;
						}

						// Vertical cubic combine into the ushort destination row.
						SpanInterpolator.Cubic16(scanlineBuffer0, scanlineBuffer1, scanlineBuffer2, scanlineBuffer3,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(ushort[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;

				// Same four-buffer rotation for uint gray data.
				case ImageType.IntGray:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_CUBIC_8U_CUBIC_32F:
							int deltaY = srcYIndex - lastRowY;

							ySkip += srcWidth;
							if (deltaY == 1)
							{
								float[] swapTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBuffer2;
								scanlineBuffer2 = scanlineBuffer3;
								scanlineBuffer3 = swapTmp;
							}
							else
							{
								ySkip += srcWidth;
								if (deltaY == 2)
								{
									float[] swapTmp = scanlineBuffer0;
									scanlineBuffer0 = scanlineBuffer2;
									scanlineBuffer2 = swapTmp;
									swapTmp = scanlineBuffer1;
									scanlineBuffer1 = scanlineBuffer3;
									scanlineBuffer3 = swapTmp;
								}
								else
								{
									ySkip += srcWidth;
									if (deltaY == 3)
									{
										float[] swapTmp = scanlineBuffer0;
										scanlineBuffer0 = scanlineBuffer3;
										scanlineBuffer3 = swapTmp;
									}
									else
									{
										// this implicitly accounts for the case that reduction == 1
										ySkip = srcYIndex * srcWidth;
										SpanInterpolator.Cubic32((uint[])srcPixels, scanlineBuffer0, ySkip - srcWidth, xOffsets,
											cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
									}
									SpanInterpolator.Cubic32((uint[])srcPixels, scanlineBuffer1, ySkip, xOffsets, cubicCoefficients,
										0, imageDataWidth, srcPixelDepth);
								}
								SpanInterpolator.Cubic32((uint[])srcPixels, scanlineBuffer2, ySkip + srcWidth, xOffsets,
									cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
							}
							SpanInterpolator.Cubic32((uint[])srcPixels, scanlineBuffer3, ySkip + srcWidth + srcWidth, xOffsets,
								cubicCoefficients, 0, imageDataWidth, srcPixelDepth);

							lastRowY = srcYIndex;
						}

						// Vertical cubic combine into the uint destination row.
						SpanInterpolator.Cubic32(scanlineBuffer0, scanlineBuffer1, scanlineBuffer2, scanlineBuffer3,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(uint[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Byte RGB: three floats per pixel in each buffer, with destination spans given in
				// pixel indices.
				case ImageType.Byte3RGBPi:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_CUBIC_8U_CUBIC_32F:
							int deltaY = srcYIndex - lastRowY;

							ySkip += srcWidth;
							if (deltaY == 1)
							{
								float[] swapTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBuffer2;
								scanlineBuffer2 = scanlineBuffer3;
								scanlineBuffer3 = swapTmp;
							}
							else
							{
								ySkip += srcWidth;
								if (deltaY == 2)
								{
									float[] swapTmp = scanlineBuffer0;
									scanlineBuffer0 = scanlineBuffer2;
									scanlineBuffer2 = swapTmp;
									swapTmp = scanlineBuffer1;
									scanlineBuffer1 = scanlineBuffer3;
									scanlineBuffer3 = swapTmp;
								}
								else
								{
									ySkip += srcWidth;
									if (deltaY == 3)
									{
										float[] swapTmp = scanlineBuffer0;
										scanlineBuffer0 = scanlineBuffer3;
										scanlineBuffer3 = swapTmp;
									}
									else
									{
										// this implicitly accounts for the case that reduction == 1
										ySkip = srcYIndex * srcWidth;
										SpanInterpolator.CubicRGB8((byte[])srcPixels, scanlineBuffer0, ySkip - srcWidth, xOffsets,
											cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
									}
									SpanInterpolator.CubicRGB8((byte[])srcPixels, scanlineBuffer1, ySkip, xOffsets, cubicCoefficients,
										0, imageDataWidth, srcPixelDepth);
								}
								SpanInterpolator.CubicRGB8((byte[])srcPixels, scanlineBuffer2, ySkip + srcWidth, xOffsets,
									cubicCoefficients, 0, imageDataWidth, srcPixelDepth);
							}
							SpanInterpolator.CubicRGB8((byte[])srcPixels, scanlineBuffer3, ySkip + srcWidth + srcWidth, xOffsets,
								cubicCoefficients, 0, imageDataWidth, srcPixelDepth);

							lastRowY = srcYIndex;
						}

						// Vertical combine for three-channel byte pixels.
						SpanInterpolator.CubicRGB8(scanlineBuffer0, scanlineBuffer1, scanlineBuffer2, scanlineBuffer3,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(byte[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// IntRGB: horizontal and vertical calls take no srcPixelDepth argument.
				case ImageType.IntRGB:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_CUBIC_8U_CUBIC_32F:
							int deltaY = srcYIndex - lastRowY;

							ySkip += srcWidth;
							if (deltaY == 1)
							{
								float[] swapTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBuffer2;
								scanlineBuffer2 = scanlineBuffer3;
								scanlineBuffer3 = swapTmp;
							}
							else
							{
								ySkip += srcWidth;
								if (deltaY == 2)
								{
									float[] swapTmp = scanlineBuffer0;
									scanlineBuffer0 = scanlineBuffer2;
									scanlineBuffer2 = swapTmp;
									swapTmp = scanlineBuffer1;
									scanlineBuffer1 = scanlineBuffer3;
									scanlineBuffer3 = swapTmp;
								}
								else
								{
									ySkip += srcWidth;
									if (deltaY == 3)
									{
										float[] swapTmp = scanlineBuffer0;
										scanlineBuffer0 = scanlineBuffer3;
										scanlineBuffer3 = swapTmp;
									}
									else
									{
										// this implicitly accounts for the case that reduction == 1
										ySkip = srcYIndex * srcWidth;
										SpanInterpolator.CubicRGB24((uint[])srcPixels, scanlineBuffer0, ySkip - srcWidth, xOffsets,
											cubicCoefficients, 0, imageDataWidth);
									}
									SpanInterpolator.CubicRGB24((uint[])srcPixels, scanlineBuffer1, ySkip, xOffsets, cubicCoefficients,
										0, imageDataWidth);
								}
								SpanInterpolator.CubicRGB24((uint[])srcPixels, scanlineBuffer2, ySkip + srcWidth, xOffsets,
									cubicCoefficients, 0, imageDataWidth);
							}
							SpanInterpolator.CubicRGB24((uint[])srcPixels, scanlineBuffer3, ySkip + srcWidth + srcWidth, xOffsets,
								cubicCoefficients, 0, imageDataWidth);

							lastRowY = srcYIndex;
						}

						// Vertical combine into the uint RGB destination row.
						SpanInterpolator.CubicRGB24(scanlineBuffer0, scanlineBuffer1, scanlineBuffer2, scanlineBuffer3,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(uint[])dstPixels, spanStartIndex, startEndIndex);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Unsupported layouts throw before the pooled arrays are returned.
				default:
					throw new ArgumentException("invalid imageType");
			}

			// Only the pooled arrays are handed back. cubicCoefficients was allocated with new and
			// is left to the garbage collector.
			ArrayFactory.ReUse(xOffsets);

			ArrayFactory.ReUse(scanlineBuffer0);
			ArrayFactory.ReUse(scanlineBuffer1);
			ArrayFactory.ReUse(scanlineBuffer2);
			ArrayFactory.ReUse(scanlineBuffer3);
		}


		/// <summary>
		/// Cubic sampling first, then the background around the written rectangle.
		/// </summary>
		private static void InterpolateCubic(
			ImageType imageType,
			Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow,
			Array dstPixels, Size dstExtent, Rectangle dstRect, uint backgroundValue,
			out Rectangle imageDataRect)
		{

			InterpolateCubicNoBackground(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, out imageDataRect);
			FillInterpolationBackground(imageType, backgroundValue, dstPixels, dstExtent, dstRect, imageDataRect);
		}

		/// <summary>
		/// Same two-row cache as the linear path, but both the horizontal and vertical weights come
		/// from the SpanBerryCoefficients table instead of plain float fractions.
		/// </summary>
		private static void InterpolateBerryNoBackground(
			  ImageType imageType,
			  Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow,
			  Array dstPixels, Size dstExtent, Rectangle dstRect,
			  out Rectangle imageDataRect)
		{

			float[] scanlineBuffer0;
			float[] scanlineBuffer1;
			float[] scanlineBufferTmp;

			// 2x2, as for linear, because two rows are combined per destination row.
			var interpolationDstExtent = new Size(2, 2);

			RectangleD interpolationSrcWindow;
			ClipUtil.ClipInterpolationWindowToRectangle(interpolationDstExtent, srcExtent, srcWindow,
				out interpolationSrcWindow, dstExtent, dstRect, out imageDataRect);

			if (imageDataRect.Width <= 0 || imageDataRect.Height <= 0)
			{
				imageDataRect = Rectangle.Empty;
				return;
			}

			// Width of the written area, which sizes the tables and buffers.
			int imageDataWidth = imageDataRect.Width;
			int bufferWidth = imageDataWidth;

			int srcWidth = srcExtent.Width;
			int dstWidth = dstExtent.Width;

			int spanStartIndex = imageDataRect.Y * dstWidth + imageDataRect.X;
			int startEndIndex = spanStartIndex + imageDataWidth;
			int endIndex = spanStartIndex + imageDataRect.Height * dstWidth;

			// Source pixels per destination pixel along each axis.
			var srcZoom = new SizeF(
				(float)(interpolationSrcWindow.Width / imageDataRect.Width),
				(float)(interpolationSrcWindow.Height / imageDataRect.Height));

			// Centre of the first destination pixel in 16.16 source coordinates.
			int xFrac = Frac.FromFloat((float)(interpolationSrcWindow.X + 0.5 * srcZoom.Width));
			int stepX = Frac.FromFloat(srcZoom.Width);
			int yFrac = Frac.FromFloat((float)(interpolationSrcWindow.Y + 0.5 * srcZoom.Height));
			int stepY = Frac.FromFloat(srcZoom.Height);

			int srcYIndex = Frac.Integer(yFrac);
			// A next-row offset at or beyond this value means row Y is the last source row.
			int srcMaxIndex = srcExtent.Width * srcExtent.Height;

			var xOffsets = (short[])ArrayFactory.Create(typeof(short), bufferWidth);
			// Per-column Berry weights, created with new and not pooled.
			var berryCoefficients = new SpanBerryCoefficients[imageDataWidth];

			// Column offsets and weights are computed once for all rows of the tile.
			FillInBerryOffsetsAndCoefficients(xFrac, stepX, xOffsets, berryCoefficients, imageDataWidth);

			// RGB layouts need three floats per pixel in each buffer.
			if (imageType == ImageType.Byte3RGBPi || imageType == ImageType.IntRGB)
			{
				scanlineBuffer0 = (float[])ArrayFactory.Create(typeof(float), bufferWidth * 3);
				scanlineBuffer1 = (float[])ArrayFactory.Create(typeof(float), bufferWidth * 3);
			}
			else
			{
				scanlineBuffer0 = (float[])ArrayFactory.Create(typeof(float), bufferWidth);
				scanlineBuffer1 = (float[])ArrayFactory.Create(typeof(float), bufferWidth);
			}

			// Two rows back gives deltaY == 2 on the first pass, forcing both buffers to load.
			int lastRowY = srcYIndex - 2; // this is to initialize the stuff
			SpanBerryCoefficients[] coefficientsTable = SpanBerryCoefficients.CoefficientsTable;
			// ySkip holds row Y's offset and srcOffsetY holds row Y + 1's offset, both kept from
			// the last load.
			int ySkip = 0;
			int srcOffsetY = 0;

			switch (imageType)
			{
				// Same row walk as the linear path, with table-based weights.
				case ImageType.ByteGray:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_BERRY_FP_BERRY:
							int deltaY = srcYIndex - lastRowY;
							// A one-row step promotes the cached next row to row Y and loads only
							// the new next row.
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								// Any other jump reloads row Y from its row number.
								ySkip = srcYIndex * srcWidth;

								SpanInterpolator.Berry8((byte[])srcPixels, scanlineBuffer0, ySkip,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							// The next row is loaded only when inside the source. Past the end,
							// scanlineBuffer1 is stale and is not used.
							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.Berry8((byte[])srcPixels, scanlineBuffer1, srcOffsetY,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							lastRowY = srcYIndex;
						}

						// When the next row is past the end of the image, row Y is passed twice,
						// which clamps the last row. The vertical weight is picked from the
						// fraction, as in the cubic path.
						SpanInterpolator.Berry8(scanlineBuffer0, srcOffsetY < srcMaxIndex ? scanlineBuffer1 : scanlineBuffer0,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(byte[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						// Advances one destination row.
						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Same scheme for ushort gray data.
				case ImageType.ShortGray:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_BERRY_FP_BERRY:
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;

								SpanInterpolator.Berry16((ushort[])srcPixels, scanlineBuffer0, ySkip,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.Berry16((ushort[])srcPixels, scanlineBuffer1, srcOffsetY,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							lastRowY = srcYIndex;
						}
						// Vertical Berry combine into the ushort destination row, clamping at the
						// last row.
						SpanInterpolator.Berry16(scanlineBuffer0, srcOffsetY < srcMaxIndex ? scanlineBuffer1 : scanlineBuffer0,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(ushort[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Same scheme for uint gray data. The vertical step here calls BerrySpans32.
				case ImageType.IntGray:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_BERRY_FP_BERRY:
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;

								SpanInterpolator.Berry32((uint[])srcPixels, scanlineBuffer0, ySkip,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.Berry32((uint[])srcPixels, scanlineBuffer1, srcOffsetY,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							lastRowY = srcYIndex;
						}
						// Vertical combine into the uint destination row.
						SpanInterpolator.BerrySpans32(scanlineBuffer0, srcOffsetY < srcMaxIndex ? scanlineBuffer1 : scanlineBuffer0,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(uint[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Byte RGB: three floats per pixel in each buffer.
				case ImageType.Byte3RGBPi:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_BERRY_FP_BERRY:
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;

								SpanInterpolator.BerryRGB8((byte[])srcPixels, scanlineBuffer0, ySkip,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.BerryRGB8((byte[])srcPixels, scanlineBuffer1, srcOffsetY,
									xOffsets, berryCoefficients, 0, imageDataWidth, srcPixelDepth);
							}

							lastRowY = srcYIndex;
						}
						// Vertical combine for three-channel byte pixels.
						SpanInterpolator.BerryRGB8(scanlineBuffer0, srcOffsetY < srcMaxIndex ? scanlineBuffer1 : scanlineBuffer0,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(byte[])dstPixels, spanStartIndex, startEndIndex, srcPixelDepth);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// IntRGB: no srcPixelDepth argument on either pass.
				case ImageType.IntRGB:
					while (spanStartIndex < endIndex)
					{
						srcYIndex = Frac.Integer(yFrac);

						if (srcYIndex != lastRowY)// not interpolation cache
						{
							// YI_BERRY_FP_BERRY:
							int deltaY = srcYIndex - lastRowY;
							if (deltaY == 1)
							{
								ySkip += srcWidth;
								scanlineBufferTmp = scanlineBuffer0;
								scanlineBuffer0 = scanlineBuffer1;
								scanlineBuffer1 = scanlineBufferTmp;
							}
							else
							{
								ySkip = srcYIndex * srcWidth;

								SpanInterpolator.BerryRGB24((uint[])srcPixels, scanlineBuffer0, ySkip,
									xOffsets, berryCoefficients, 0, imageDataWidth);
							}

							srcOffsetY = ySkip + srcWidth;
							if (srcOffsetY < srcMaxIndex)
							{
								SpanInterpolator.BerryRGB24((uint[])srcPixels, scanlineBuffer1, srcOffsetY,
									xOffsets, berryCoefficients, 0, imageDataWidth);
							}

							lastRowY = srcYIndex;
						}

						// Vertical combine into the uint RGB destination row.
						SpanInterpolator.BerryRGB24(scanlineBuffer0, srcOffsetY < srcMaxIndex ? scanlineBuffer1 : scanlineBuffer0,
							coefficientsTable[Frac.Fraction(yFrac) >> CoefficientShift],
							(uint[])dstPixels, spanStartIndex, startEndIndex);

						yFrac += stepY;
						spanStartIndex += dstWidth;
						startEndIndex += dstWidth;
					}
					break;
				// Unsupported layouts throw before the pooled arrays are returned.
				default:
					throw new ArgumentException("invalid imageType");
			}

			// berryCoefficients was not taken from the pool, so only xOffsets and the two buffers
			// go back.
			ArrayFactory.ReUse(xOffsets);

			ArrayFactory.ReUse(scanlineBuffer0);
			ArrayFactory.ReUse(scanlineBuffer1);
		}

		/// <summary>
		/// Berry sampling first, then the background around the written rectangle.
		/// </summary>
		private static void InterpolateBerry(
			  ImageType imageType,
			  Array srcPixels,
			  Size srcExtent, int srcPixelDepth,
			  RectangleF srcWindow,
			  Array dstPixels,
			  Size dstExtent, Rectangle dstRect, uint backgroundValue,
			  out Rectangle imageDataRect)
		{

			InterpolateBerryNoBackground(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, out imageDataRect);
			FillInterpolationBackground(imageType, backgroundValue, dstPixels, dstExtent, dstRect, imageDataRect);
		}

		/// <summary>
		/// Walks the 16.16 source x position once per destination column, storing the integer
		/// column and the table entry for its fraction. Starting at 10.25 (671744) with step 0.5
		/// (32768): column 0 gets offset 10 and fraction 16384 &gt;&gt; 6 = entry 256, and column 1
		/// (10.75) gets offset 10 and entry 768.
		/// </summary>
		private static void FillInCubicOffsetsAndCoefficients(
			  int srcXFrac, int srcStepX,
			  short[] srcOffsets, SpanCubicCoefficients[] srcCoeffs,
			  int dstSize)
		{
			SpanCubicCoefficients[] coefficientsTable = SpanCubicCoefficients.CoefficientsTable;

			for (int i = 0; i < dstSize; i++)
			{
				// offset to local area
				int srcOffsetInt = srcXFrac >> 16;
				// Integer parts are stored as short, so the offsets cover source columns up to
				// 32767.
				srcOffsets[i] = (short)(srcOffsetInt);
				// Keeps the top 10 of the 16 fraction bits, giving a table index from 0 to 1023.
				int srcFractExtract = (srcXFrac & 0xFFFF) >> CoefficientShift;


				srcCoeffs[i] = coefficientsTable[srcFractExtract];


				// Advances to the next destination column's source position.
				srcXFrac += srcStepX;
			}
		}

		/// <summary>
		/// Same walk as the cubic version, but filling Berry table entries. The index math is
		/// identical, so 10.25 selects offset 10 and entry 256.
		/// </summary>
		private static void FillInBerryOffsetsAndCoefficients(
							  int srcXFrac, int srcStepX,
							  short[] srcOffsets, SpanBerryCoefficients[] srcCoeffs,
							  int dstSize)
		{
			SpanBerryCoefficients[] coefficientsTable = SpanBerryCoefficients.CoefficientsTable;

			for (int i = 0; i < dstSize; i++)
			{
				// offset to local area
				int srcOffsetInt = srcXFrac >> 16;
				// Integer source column, stored as short.
				srcOffsets[i] = (short)srcOffsetInt;
				int srcFractExtract = (srcXFrac & 0xFFFF) >> CoefficientShift;

				// Entry chosen by the top 10 fraction bits.
				srcCoeffs[i] = coefficientsTable[srcFractExtract];

				srcXFrac += srcStepX;
			}
		}

		/// <summary>
		/// Same walk, but keeps the fraction itself as a float weight: 10.25 gives offset 10 and
		/// weight 16384 / 65536 = 0.25, and 10.75 gives offset 10 and weight 0.75.
		/// </summary>
		private static void FillInLinearOffsetsAndFractions(
			  int srcXFrac, int srcStepX,
			  short[] srcOffsets, float[] srcFracs,
			  int dstSize)
		{
			for (int i = 0; i < dstSize; i++)
			{
				// offset to local area
				srcOffsets[i] = (short)(srcXFrac >> 16);
				// Converts the 16 fraction bits to a float in [0, 1).
				srcFracs[i] = (srcXFrac & 0xFFFF) * FracToFloat;
				srcXFrac += srcStepX;
			}
		}
	}
}
