/*
 * Blends one pixel buffer over another into a destination buffer, and writes stencil masks onto
 * images, for gray and packed or byte-wise RGB layouts. The Merge overloads funnel into one
 * IntPtr-based method that checks that the buffers match, asks Tiler for tiles and runs MergeMt on
 * each tile. Every tile except the last runs through an asynchronous delegate call, and the last
 * runs on the calling thread before all are joined. MergeMt first tries
 * Render.Ipp.PixelMerger.Merge and falls back to the Blend* loops when that returns false. The
 * Stencil overloads either dispatch each row to SpanMerger by source and destination type, or
 * split a mask array into chunks handled in parallel by StencilMt.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;

	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

	/// <summary>
	/// Pixel Merger
	/// </summary>
	public static class PixelMerger
	{

		#region Merge
		/// <summary>
		/// Plain copy-style overload: the destination doubles as the underlying image, and
		/// Color.Empty with a NaN alpha selects the per-pixel alpha blend in MergeMt.
		/// </summary>
		public static void Merge(ImageType srcImageType, Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, ImageType dstImageType, Array dstPixels, Size dstExtent, int dstDepth, Point dstPos)
		{
			Merge(srcImageType, srcPixels, srcExtent, srcDepth, srcRect, dstImageType, dstPixels, dstExtent, dstDepth, dstImageType, dstPixels, dstExtent, dstDepth, dstPos, Color.Empty, float.NaN);
		}

		/// <summary>
		/// Same as the overload above but with an explicit key and alpha; the destination buffer is
		/// also read as the underlying image, so each pixel is blended with its own previous value.
		/// </summary>
		public static void Merge(ImageType srcImageType, Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, ImageType dstImageType, Array dstPixels, Size dstExtent, int dstDepth, Point dstPos, Color colorKey, float alpha)
		{
			Merge(srcImageType, srcPixels, srcExtent, srcDepth, srcRect, dstImageType, dstPixels, dstExtent, dstDepth, dstImageType, dstPixels, dstExtent, dstDepth, dstPos, colorKey, alpha);
		}

		/// <summary>
		/// The three arrays are pinned so their addresses stay fixed while the native or unsafe
		/// code runs, including the asynchronous tile workers, which are all joined before the call
		/// returns.
		/// </summary>
		public static void Merge(ImageType superImageType, Array superPixels, Size superExtent, int superDepth, Rectangle srcRect , ImageType underImageType, Array underPixels, Size underExtent, int underDepth, ImageType dstImageType, Array dstPixels, Size dstExtent, int dstDepth, Point dstPos, Color colorKey, float alpha)
        {
            // If a later Alloc throws, handles allocated earlier are never freed, because the try
            // block starts only after all three succeed.
            GCHandle superHandle = GCHandle.Alloc(superPixels, GCHandleType.Pinned);
            GCHandle underHandle = GCHandle.Alloc(underPixels, GCHandleType.Pinned);
            GCHandle dstHandle = GCHandle.Alloc(dstPixels, GCHandleType.Pinned);
            try
			{
                IntPtr superPtr = superHandle.AddrOfPinnedObject();
                IntPtr underPtr = underHandle.AddrOfPinnedObject();
                IntPtr dstPtr = dstHandle.AddrOfPinnedObject();
				// Every worker is joined inside this call, so the pins are released only after all
				// tiles are done.
				Merge(superImageType, superPtr, superExtent, superDepth, srcRect, underImageType, underPtr, underExtent, underDepth, dstImageType, dstPtr, dstExtent, dstDepth, dstPos, colorKey, alpha);
            }
            finally
            {
                // Free the handle so the garbage collector can pick it up
                if (superHandle.IsAllocated)
                    superHandle.Free();
                // IsAllocated guards each Free, so a handle is never freed twice.
                if (underHandle.IsAllocated)
                    underHandle.Free();
                if (dstHandle.IsAllocated)
                    dstHandle.Free();
            }
		}

		/// <summary>
		/// Pointer version of the two-buffer form; dstPixels serves as both underlying image and
		/// output.
		/// </summary>
		public static void Merge(ImageType srcImageType, IntPtr srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, ImageType dstImageType, IntPtr dstPixels, Size dstExtent, int dstDepth, Point dstPos, Color colorKey, float alpha)
		{
			Merge(srcImageType, srcPixels, srcExtent, srcDepth, srcRect, dstImageType, dstPixels, dstExtent, dstDepth, dstImageType, dstPixels, dstExtent, dstDepth, dstPos, colorKey, alpha);
		}

		/// <summary>
		/// Callers must keep the memory behind the three pointers valid and fixed for the whole
		/// call, as the array overload does by pinning.
		/// </summary>
		public static void Merge(ImageType superImageType, IntPtr superPixels, Size superExtent, int superDepth, Rectangle srcRect, ImageType underImageType, IntPtr underPixels, Size underExtent, int underDepth, ImageType dstImageType, IntPtr dstPixels, Size dstExtent, int dstDepth, Point dstPos, Color colorKey, float alpha)
		{
			// Extents of super and under must be equal. If any depth is 16 or less, all three
			// depths must also be equal: 8/8/32 throws, while 32/32/24 passes because no depth is
			// 16 or less. The destination extent is not compared.
			if (superExtent != underExtent || (superDepth <= 16 || underDepth <= 16 || dstDepth <= 16) && (superDepth != underDepth || superDepth != dstDepth))
			{
				throw new ArgumentException("Incompatible underlying and superimposed PixMaps");
			}

			Rectangle[] clips;
			Point[] dstPoss;
			// Tiler returns a tile count with matching clip rectangles and destination positions;
			// a count of zero leaves the destination untouched.
			int tileCount = Tiler.Tile(srcRect, dstPos, out clips, out dstPoss);
			if (tileCount > 0)
			{
				// One tile is kept back for the calling thread, so only tileCount - 1 delegates
				// are started.
				int thCount = tileCount - 1;
				MergeDelegate[] mds = new MergeDelegate[thCount];
				IAsyncResult[] ars = new IAsyncResult[thCount];
				for (int thi = 0; thi < thCount; thi++)
				{
					mds[thi] = new MergeDelegate(MergeMt);
					// Each call gets its own delegate so its IAsyncResult can be passed back to
					// the same instance in EndInvoke.
					ars[thi] = mds[thi].BeginInvoke(superImageType, superPixels, superExtent, superDepth, clips[thi], underImageType, underPixels, underExtent, underDepth, dstImageType, dstPixels, dstExtent, dstDepth, dstPoss[thi], colorKey, alpha, null, null);
				}
				// The last tile runs synchronously while the others proceed in parallel.
				MergeMt(superImageType, superPixels, superExtent, superDepth, clips[thCount], underImageType, underPixels, underExtent, underDepth, dstImageType, dstPixels, dstExtent, dstDepth, dstPoss[thCount], colorKey, alpha);
				// EndInvoke blocks until each worker finishes and rethrows any exception it
				// raised, so this call returns only when every tile is written.
				for (int i = 0; i < thCount; i++)
				{
					mds[i].EndInvoke(ars[i]);
				}
			}
		}

		/// <summary>
		/// Merge Mt
		/// </summary>
		private static unsafe void MergeMt(ImageType superImageType, IntPtr superPixels, Size superExtent, int superDepth, Rectangle srcRect, ImageType underImageType, IntPtr underPixels, Size underExtent, int underDepth, ImageType dstImageType, IntPtr dstPixels, Size dstExtent, int dstDepth, Point dstPos, Color colorKey, float alpha)
		{
            // Converts the pinned addresses to raw pointers for one tile; srcRect and dstPos here
            // are the tile's own clip and position.
            void* underPtr = underPixels.ToPointer();
            void* superPtr = superPixels.ToPointer();
            void* dstPtr = dstPixels.ToPointer();

            // A false result from the Ipp merge means it did not handle this case, so the managed
            // loops below do the work; a true result skips them.
            if (!Render.Ipp.PixelMerger.Merge(superImageType, superPtr, superExtent, superDepth, srcRect, underImageType, underPtr, underExtent, underDepth, dstImageType, dstPtr, dstExtent, dstDepth, dstPos, colorKey, alpha))
			{
				// The fallback chooses a loop by the underlying image type only; any type not
				// tested here leaves the tile unwritten.
				if (underImageType == ImageType.IntRGB || underImageType == ImageType.IntARGB)
				{
					// NaN alpha means per-pixel alpha taken from the fourth byte of each super
					// pixel; otherwise alpha is a constant weight for the super image.
					if (float.IsNaN(alpha))
					{
						BlendARGB((uint*)superPtr, superExtent, srcRect, (uint*)underPtr, underExtent, (uint*)dstPtr, dstExtent, dstPos);
					}
					else if (!colorKey.IsEmpty)
					{
						// Color.ToArgb packs the key as 0xAARRGGBB; only its low three bytes are
						// compared below.
						BlendXRGB((uint*)superPtr, superExtent, srcRect, (uint*)underPtr, underExtent, (uint*)dstPtr, dstExtent, dstPos, (uint)colorKey.ToArgb(), alpha);
					}
					else
					{
                        // Constant-alpha blend with no key, so every pixel of the rectangle is
                        // written.
                        BlendXRGB((uint*)superPtr, superExtent, srcRect, (uint*)underPtr, underExtent, (uint*)dstPtr, dstExtent, dstPos, alpha);
					}
				}
				// Gray fallbacks use alpha 1 for NaN, so super fully replaces under.
				if (underImageType == ImageType.ByteGray)
				{
                    // The IntPtr arguments are cast straight to byte pointers, which gives the
                    // same addresses as the void pointers above.
                    Blend8((byte*)superPixels, superExtent, srcRect, (byte*)underPixels, underExtent, (byte*)dstPixels, dstExtent, dstPos, float.IsNaN(alpha) ? 1f : alpha);
				}
				if (underImageType == ImageType.ShortGray)
				{
                    // As the 8-bit branch but with 16-bit samples, so row strides count ushorts,
                    // not bytes.
                    Blend16((ushort*)superPixels, superExtent, srcRect, (ushort*)underPixels, underExtent, (ushort*)dstPixels, dstExtent, dstPos, float.IsNaN(alpha) ? 1f : alpha);
				}
			}
		}

		/// <summary>
		/// BlendXRGB
		/// </summary>
		private static unsafe void BlendXRGB(uint* super, Size superExtent, Rectangle srcRect, uint* under, Size underExtent, uint* dst, Size dstExtent, Point dstPos, uint colorKey, float alpha)
		{
			// dst = super + invAlpha * (under - super), the same as alpha * super + (1 - alpha) *
			// under. With alpha 0.25, super 200 and under 100: 0.75 * (100 - 200) + 200 = 125. The
			// cast truncates the result.
			float invAlpha = 1 - alpha;

			// Splits the key into its low three bytes; colorKey0 is the lowest byte and is
			// compared with byte 0 of each pixel in memory, which matches on a little-endian
			// machine.
			byte colorKey2 = (byte)((colorKey >> 16) & 0xff);
			byte colorKey1 = (byte)((colorKey >> 8) & 0xff);
			byte colorKey0 = (byte)(colorKey & 0xff);

			// Offsets count whole uint pixels, because they are added to uint pointers before the
			// byte cast. Strides are in bytes because they are added to byte pointers.
			int superOffset = srcRect.Y * superExtent.Width + srcRect.X;
			int superRowStride = superExtent.Width * 4;
			// The under image is addressed with srcRect like the super image, relying on the equal
			// extents checked in Merge.
			int underOffset = srcRect.Y * underExtent.Width + srcRect.X;
			int underRowStride = underExtent.Width * 4;
			int dstOffset = dstPos.Y * dstExtent.Width + dstPos.X;
			int dstRowStride = dstExtent.Width * 4;

			int width = srcRect.Width;
			int height = srcRect.Height;
			// Rows are reached by adding y * stride to these base pointers, so the inner loop's
			// pointer increments never carry from one row into the next.
			byte* superPtr = (byte*)(super + superOffset);
			byte* underPtr = (byte*)(under + underOffset);
			byte* dstPtr = (byte*)(dst + dstOffset);

			for (int y = 0; y < height; y++)
			{
				byte* superPixel = superPtr + y * superRowStride;
				byte* underPixel = underPtr + y * underRowStride;
				byte* dstPixel = dstPtr + y * dstRowStride;
				for (int x = 0; x < width; x++)
				{
					byte super0 = *superPixel++;
					byte super1 = *superPixel++;
					byte super2 = *superPixel++;
					// A pixel is keyed only when all three colour bytes equal the key; a match
					// leaves the destination pixel exactly as it was.
					if (super2 != colorKey2 || super1 != colorKey1 || super0 != colorKey0)
					{
						*dstPixel++ = (byte)(invAlpha * (*underPixel++ - super0) + super0);
						*dstPixel++ = (byte)(invAlpha * (*underPixel++ - super1) + super1);
						*dstPixel++ = (byte)(invAlpha * (*underPixel++ - super2) + super2);
						// The fourth destination byte is stepped over and keeps its old value.
						dstPixel++;
					}
					else
					{
						// Skips a whole destination pixel and the three colour bytes of under; the
						// shared increments below step past the fourth byte of under and super.
						dstPixel += 4;
						underPixel += 3;
					}
					// These two increments run for both branches, to step over the fourth byte of
					// under and super.
					underPixel++;
					superPixel++;
				}
			}
		}

		/// <summary>
		/// BlendXRGB
		/// </summary>
		private static unsafe void BlendXRGB(uint* super, Size superExtent, Rectangle srcRect, uint* under, Size underExtent, uint* dst, Size dstExtent, Point dstPos, float alpha)
		{
			// Same formula as the keyed version but every pixel is blended. The fourth destination
			// byte is never written, and the fourth super and under bytes are skipped.
			float invAlpha = 1 - alpha;

			int superOffset = srcRect.Y * superExtent.Width + srcRect.X;
			int superRowStride = superExtent.Width * 4;
			int underOffset = srcRect.Y * underExtent.Width + srcRect.X;
			int underRowStride = underExtent.Width * 4;
			int dstOffset = dstPos.Y * dstExtent.Width + dstPos.X;
			int dstRowStride = dstExtent.Width * 4;

			int width = srcRect.Width;
			int height = srcRect.Height;
			byte* superPtr = (byte*)(super + superOffset);
			byte* underPtr = (byte*)(under + underOffset);
			byte* dstPtr = (byte*)(dst + dstOffset);

			for (int y = 0; y < height; y++)
			{
				byte* superPixel = superPtr + y * superRowStride;
				byte* underPixel = underPtr + y * underRowStride;
				byte* dstPixel = dstPtr + y * dstRowStride;
				for (int x = 0; x < width; x++)
				{
					*dstPixel++ = (byte)(invAlpha * (*underPixel++ - *superPixel) + *superPixel++);
					*dstPixel++ = (byte)(invAlpha * (*underPixel++ - *superPixel) + *superPixel++);
					*dstPixel++ = (byte)(invAlpha * (*underPixel++ - *superPixel) + *superPixel++);
					dstPixel++;
					superPixel++;
					underPixel++;
				}
			}
		}

		/// <summary>
		/// Blend8
		/// </summary>
		private static unsafe void Blend8(byte* super, Size superExtent, Rectangle srcRect, byte* under, Size underExtent, byte* dst, Size dstExtent, Point dstPos, float alpha)
		{
			// Single-byte samples, so offsets and strides are in bytes. NaN alpha arrives here as
			// 1 from MergeMt, which makes invAlpha 0 and copies super.
			float invAlpha = 1 - alpha;

			int superOffset = srcRect.Y * superExtent.Width + srcRect.X;
			int superRowStride = superExtent.Width;
			int underOffset = srcRect.Y * underExtent.Width + srcRect.X;
			int underRowStride = underExtent.Width;
			int dstOffset = dstPos.Y * dstExtent.Width + dstPos.X;
			int dstRowStride = dstExtent.Width;

			int width = srcRect.Width;
			int height = srcRect.Height;
			byte* superPtr = super + superOffset;
			byte* underPtr = under + underOffset;
			byte* dstPtr = dst + dstOffset;

			for (int y = 0; y < height; y++)
			{
				byte* superPixel = superPtr + y * superRowStride;
				byte* underPixel = underPtr + y * underRowStride;
				byte* dstPixel = dstPtr + y * dstRowStride;
				for (int x = 0; x < width; x++)
				{
					*dstPixel++ = (byte)(invAlpha * (*underPixel++ - *superPixel) + *superPixel);
					superPixel++;
				}
			}
		}

		/// <summary>
		/// Blend16
		/// </summary>
		private static unsafe void Blend16(ushort* super, Size superExtent, Rectangle srcRect, ushort* under, Size underExtent, ushort* dst, Size dstExtent, Point dstPos, float alpha)
		{
			// Same as Blend8 with 16-bit samples. The difference under - super is computed as int,
			// so a negative value is handled before the cast back to ushort.
			float invAlpha = 1 - alpha;

			int superOffset = srcRect.Y * superExtent.Width + srcRect.X;
			int superRowStride = superExtent.Width;
			int underOffset = srcRect.Y * underExtent.Width + srcRect.X;
			int underRowStride = underExtent.Width;
			int dstOffset = dstPos.Y * dstExtent.Width + dstPos.X;
			int dstRowStride = dstExtent.Width;

			int width = srcRect.Width;
			int height = srcRect.Height;
			ushort* superPtr = super + superOffset;
			ushort* underPtr = under + underOffset;
			ushort* dstPtr = dst + dstOffset;

			for (int y = 0; y < height; y++)
			{
				ushort* superPixel = superPtr + y * superRowStride;
				ushort* underPixel = underPtr + y * underRowStride;
				ushort* dstPixel = dstPtr + y * dstRowStride;
				for (int x = 0; x < width; x++)
				{
					*dstPixel++ = (ushort)(invAlpha * (*underPixel++ - *superPixel) + *superPixel);
					superPixel++;
				}
			}
		}

		/// <summary>
		/// BlendARGB
		/// </summary>
		private static unsafe void BlendARGB(uint* super, Size superExtent, Rectangle srcRect, uint* under, Size underExtent, uint* dst, Size dstExtent, Point dstPos)
		{
			// Per-pixel alpha blend. Byte 3 of each super pixel is its weight, and the output
			// alpha byte is always set to 0xff.
			int superOffset = srcRect.Y * superExtent.Width + srcRect.X;
			int superRowStride = superExtent.Width * 4;
			int underOffset = srcRect.Y * underExtent.Width + srcRect.X;
			int underRowStride = underExtent.Width * 4;
			int dstOffset = dstPos.Y * dstExtent.Width + dstPos.X;
			int dstRowStride = dstExtent.Width * 4;

			int width = srcRect.Width;
			int height = srcRect.Height;
			byte* superPtr = (byte*)(super + superOffset);
			byte* underPtr = (byte*)(under + underOffset);
			byte* dstPtr = (byte*)(dst + dstOffset);

			for (int y = 0; y < height; y++)
			{
				byte* superPixel = superPtr + y * superRowStride;
				byte* underPixel = underPtr + y * underRowStride;
				byte* dstPixel = dstPtr + y * dstRowStride;
				for (int x = 0; x < width; x++)
				{
					// AARRGGBB
					byte super0 = *superPixel++;
					byte super1 = *superPixel++;
					byte super2 = *superPixel++;
					byte super3 = *superPixel++;
					byte under0 = *underPixel++;
					byte under1 = *underPixel++;
					byte under2 = *underPixel++;
					// Skips the alpha byte of under; its value never affects the result.
					underPixel++;

					// Fully transparent and fully opaque pixels copy one side directly, skipping
					// the float math.
					if (super3 == 0)
					{
						*dstPixel++ = under0;
						*dstPixel++ = under1;
						*dstPixel++ = under2;
						*dstPixel++ = 0xff;
					}
					else if (super3 == 0xff)
					{
						*dstPixel++ = super0;
						*dstPixel++ = super1;
						*dstPixel++ = super2;
						*dstPixel++ = 0xff;
					}
					else
					{
						// Example: super3 128 gives 128/255, about 0.502. With under 0 and super
						// 200 that is 0 + 0.502 * 200 = 100.4, truncated to 100.
						float alpha = Alpha(super3);
						*dstPixel++ = (byte)(under0 + alpha * (super0 - under0));
						*dstPixel++ = (byte)(under1 + alpha * (super1 - under1));
						*dstPixel++ = (byte)(under2 + alpha * (super2 - under2));
						*dstPixel++ = 0xff;
					}
				}
			}
		}

		/// <summary>
		/// Maps a byte alpha 0..255 to alpha / 255 through a table filled on first use. Any value
		/// outside 0..255 throws IndexOutOfRangeException.
		/// </summary>
		private static float Alpha(int alpha)
		{
			if (alphaTable == null)
			{
				alphaTable = new float[TableLength];
				for (int i = 0; i < TableLength; i++)
				{
					alphaTable[i] = i / 255f;
				}
			}
			return alphaTable[alpha];
		}

		#endregion

		#region Stencil

		/// <summary>
		/// Stencil
		/// </summary>
		public static void Stencil(ImageType srcImageType, Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, ImageType dstImageType, Array dstPixels, Size dstExtent, int dstDepth, Point dstPos, AbstractPixel stencilValue)
		{
			// An Undefined source type is inferred from its depth: 8 bits or less is ByteGray, up
			// to 16 is ShortGray. Anything deeper stays Undefined and throws in the row dispatch
			// below.
			if (srcImageType == ImageType.Undefined)
			{
				if (srcDepth <= 8)
				{
					srcImageType = ImageType.ByteGray;
				}
				else if (srcDepth <= 16)
				{
					srcImageType = ImageType.ShortGray;
				}
			}

			// srcRect and dstPos are passed by reference, so the emptiness test and the offsets
			// below use the values returned here.
			Geom.ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);

			// Null buffers or an empty clipped rectangle make the call a no-op instead of an
			// error.
			if (srcPixels == null || dstPixels == null || srcRect.Width <= 0 || srcRect.Height <= 0)
			{
				return;
			}

			// offsetSrc is the first pixel of the current row and limitX its exclusive end, both
			// as flat indexes. limitY is the first index past the last row. Example: source width
			// 100 and srcRect (10, 5, 20, 3) give 510, 530 and 810, so rows start at 510, 610 and
			// 710.
			int offsetSrc = srcRect.Y * srcExtent.Width + srcRect.X;
			int limitX = offsetSrc + srcRect.Width;
			int limitY = offsetSrc + srcRect.Height * srcExtent.Width;
			int offsetDst = dstPos.Y * dstExtent.Width + dstPos.X;

			while (offsetSrc < limitY)
			{
				// The type pair is checked again for every row. An unsupported pair throws on the
				// first row before SpanMerger writes anything, and an array whose element type
				// does not match its image type makes the cast throw InvalidCastException.
				if (srcImageType == ImageType.ByteGray)
				{
					if (dstImageType == ImageType.ByteGray)
					{
						SpanMerger.Stencil8((byte[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.ShortGray)
					{
						SpanMerger.Stencil8To16((byte[])srcPixels, offsetSrc, limitX, srcDepth, (ushort[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntGray)
					{
						SpanMerger.Stencil8To32((byte[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBPi)
					{
						SpanMerger.Stencil8ToRGB8PI((byte[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBBi)
					{
						SpanMerger.Stencil8ToRGB8BI((byte[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
					{
						SpanMerger.Stencil8ToXRGB((byte[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntBGR)
					{
						SpanMerger.Stencil8ToXBGR((byte[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else
					{
						InvalidImageType(dstImageType);
					}
				}
				else if (srcImageType == ImageType.ShortGray)
				{
					if (dstImageType == ImageType.ByteGray)
					{
						SpanMerger.Stencil16To8((ushort[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.ShortGray)
					{
						SpanMerger.Stencil16((ushort[])srcPixels, offsetSrc, limitX, srcDepth, (ushort[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntGray)
					{
						SpanMerger.Stencil16To32((ushort[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBPi)
					{
						SpanMerger.Stencil16ToRGB8PI((ushort[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBBi)
					{
						SpanMerger.Stencil16ToRGB8BI((ushort[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
					{
						SpanMerger.Stencil16ToXRGB((ushort[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntBGR)
					{
						SpanMerger.Stencil16ToXBGR((ushort[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else
					{
						InvalidImageType(dstImageType);
					}
				}
				else if (srcImageType == ImageType.IntGray)
				{
					if (dstImageType == ImageType.ByteGray)
					{
						SpanMerger.Stencil32To8((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.ShortGray)
					{
						SpanMerger.Stencil32To16((uint[])srcPixels, offsetSrc, limitX, srcDepth, (ushort[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntGray)
					{
						SpanMerger.Stencil32((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBPi)
					{
						SpanMerger.Stencil32ToRGB8PI((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBBi)
					{
						SpanMerger.Stencil32ToRGB8BI((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
					{
						SpanMerger.Stencil32ToXRGB((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntBGR)
					{
						SpanMerger.Stencil32ToXBGR((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else
					{
						InvalidImageType(dstImageType);
					}
				}
				else if (srcImageType == ImageType.Byte3RGBPi)
				{
					if (dstImageType == ImageType.ByteGray)
					{
						SpanMerger.StencilRGB8PITo8((byte[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.ShortGray)
					{
						SpanMerger.StencilRGB8PITo16((byte[])srcPixels, offsetSrc, limitX, srcDepth, (ushort[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntGray)
					{
						SpanMerger.StencilRGB8PITo32((byte[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBPi)
					{
						SpanMerger.StencilRGB8PI((byte[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBBi)
					{
						SpanMerger.StencilRGB8PIToRGB8BI((byte[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
					{
						SpanMerger.StencilRGB8PIToXRGB((byte[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntBGR)
					{
						SpanMerger.StencilRGB8PIToXBGR((byte[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else
					{
						InvalidImageType(dstImageType);
					}
				}
				else if (srcImageType == ImageType.IntRGB || srcImageType == ImageType.IntARGB)
				{
					if (dstImageType == ImageType.ByteGray)
					{
						SpanMerger.StencilXRGBTo8((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.ShortGray)
					{
						SpanMerger.StencilXRGBTo16((uint[])srcPixels, offsetSrc, limitX, srcDepth, (ushort[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntGray)
					{
						SpanMerger.StencilXRGBTo32((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBPi)
					{
						SpanMerger.StencilXRGBToRGB8PI((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBBi)
					{
						// The Byte3RGBBi targets from packed RGB sources also receive the total
						// destination pixel count, which SpanMerger gets for no other pair.
						SpanMerger.StencilXRGBToRGB8BI((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue , dstExtent.Width * dstExtent.Height);
					}
					else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
					{
						SpanMerger.StencilXRGB((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntBGR)
					{
						SpanMerger.StencilXRGBToXBGR((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else
					{
						InvalidImageType(dstImageType);
					}
				}
				else if (srcImageType == ImageType.IntBGR)
				{
					if (dstImageType == ImageType.ByteGray)
					{
						SpanMerger.StencilXBGRTo8((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.ShortGray)
					{
						SpanMerger.StencilXBGRTo16((uint[])srcPixels, offsetSrc, limitX, srcDepth, (ushort[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntGray)
					{
						SpanMerger.StencilXBGRTo32((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBPi)
					{
						SpanMerger.StencilXBGRToRGB8PI((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.Byte3RGBBi)
					{
						SpanMerger.StencilXBGRToRGB8BI((uint[])srcPixels, offsetSrc, limitX, srcDepth, (byte[])dstPixels, offsetDst, dstDepth, stencilValue,  dstExtent.Width * dstExtent.Height);
					}
					else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
					{
						SpanMerger.StencilXBGRToXRGB((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else if (dstImageType == ImageType.IntBGR)
					{
						SpanMerger.StencilXBGR((uint[])srcPixels, offsetSrc, limitX, srcDepth, (uint[])dstPixels, offsetDst, dstDepth, stencilValue);
					}
					else
					{
						InvalidImageType(dstImageType);
					}
				}
				else
				{
					InvalidImageType(srcImageType);
				}

				// All three indexes move down one row together, so the row span keeps its width
				// and the destination column stays aligned.
				offsetSrc += srcExtent.Width;
				limitX += srcExtent.Width;
				offsetDst += dstExtent.Width;
			}
		}

		#endregion
		#region StencilMt

		/// <summary>
		/// Stencil
		/// </summary>
		public static void Stencil(ImageType imageType, int depth, Array pixels, uint[] rgbMask, bool applyAlpha)
		{
			// The mask holds one uint per image pixel, so its length sets how many pixels are
			// processed; pixels is indexed with the same indexes.
			int pixelCount = rgbMask.Length;
			// A tile count of zero or less means no work is done at all.
			int threadCount = Tiler.MaxTileCount;
			if (threadCount <= 0)
			{
				return;
			}
			// :CAUTION: Each thread reads/write 1024 consecutive elements; ensures elements of write don't match
			int stride = pixelCount / threadCount;
			// Drops threads until each chunk has at least 1024 pixels or only one thread is left.
			// Example: 5000 pixels and 8 threads give strides of 625, 714, 833, 1000 and then 1250
			// with 4 threads.
			while (stride < 1024 && threadCount > 1)
			{
				--threadCount;
				stride = pixelCount / threadCount;
			}

			int[] offsets = new int[threadCount];
			int[] lengths = new int[threadCount];
			int o = 0;
			int thi;
			for (thi = 0; thi < threadCount; thi++)
			{
				offsets[thi] = o;
				// Math.Min only matters if stride * threadCount could exceed pixelCount; with
				// integer division it never does, so every chunk gets stride pixels.
				lengths[thi] = Math.Min(stride, pixelCount - o);
				o += lengths[thi];
			}
			// The remainder of the division goes to the last chunk. Example: 5003 pixels over 4
			// threads leaves 3, so the last chunk grows from 1250 to 1253.
			if (o < pixelCount)
			{
				lengths[threadCount - 1] += pixelCount - o;
			}

			int thCount = threadCount - 1;
			StencilDelegate[] mds = new StencilDelegate[thCount];
			IAsyncResult[] ars = new IAsyncResult[thCount];
			for (int i = 0; i < thCount; i++)
			{// :CAUTION: stride sets the start not start+length
				mds[i] = new StencilDelegate(StencilMt);
				ars[i] = mds[i].BeginInvoke(imageType, depth, pixels, rgbMask, offsets[i], lengths[i], applyAlpha, null, null);
			}
			// The last chunk runs on the calling thread; EndInvoke then waits for the others and
			// passes on any exception they threw.
			StencilMt(imageType, depth, pixels, rgbMask, offsets[thCount], lengths[thCount], applyAlpha);
			for (int i = 0; i < thCount; i++)
			{
				mds[i].EndInvoke(ars[i]);
			}
		}

		/// <summary>
		/// StencilMt
		/// </summary>
		private static unsafe void StencilMt(ImageType imageType, int depth, Array pixels, uint[] maskPixels, int offset, int length, bool applyAlpha)
		{
			// offset and length select a range of the mask that no other chunk touches. The same
			// indexes address the image, except in the RGB layouts, which map them to byte
			// positions.
			int limit = offset + length;
			int pixelCount = maskPixels.Length;
			switch (imageType)
			{
				// The mask is read byte by byte through a pinned pointer, with c0 as the lowest
				// byte and a as the highest on a little-endian machine.
				case ImageType.ByteGray:
					{
						byte[] imagePixels = (byte[])pixels;
						fixed (uint* bytePixels = &maskPixels[offset])
						{
							byte* pixelPtr = (byte*)bytePixels;
							for (int i = offset; i < limit; i++)
							{
								byte c0 = *pixelPtr++;
								byte c1 = *pixelPtr++;
								byte c2 = *pixelPtr++;
								byte a = *pixelPtr++;
								// An all-zero mask pixel means "leave the image alone"; any
								// non-zero byte, even the alpha alone, counts as set.
								if (a != 0 || c2 != 0 || c1 != 0 || c0 != 0)
								{
									byte mask;
									// Equal channels are used as they are. Otherwise a luminance
									// mix with weight 0.299 on c2, 0.587 on c1 and 0.114 on c0 is
									// truncated to a byte.
									if (c0 == c1 && c1 == c2)
									{
										mask = c2;
									}
									else
									{
										mask = (byte)(0.299f * c2 + 0.587f * c1 + 0.114f * c0);
									}
									if (applyAlpha)
									{
										// Integer blend on a 0..255 scale. Example: mask 200, a
										// 128 and old value 50 give (25600 + 6350) / 255 = 125.
										imagePixels[i] = (byte)((mask * a + (255 - a) * imagePixels[i]) / 255);
									}
									else
									{
										imagePixels[i] = mask;
									}
								}
							}
						}
					}
					break;
				case ImageType.ShortGray:
					{
						ushort[] imagePixels = (ushort[])pixels;
						for (int i = offset; i < limit; i++)
						{
							// Unlike the byte path, only the whole uint is tested against zero.
							uint maskPixel = maskPixels[i];
							if (maskPixel != 0)
							{
								// GetGray scales the 8-bit luminance to the image depth before it
								// is blended or stored.
								ushort mask = (ushort)GetGray(maskPixel, depth);
								if (applyAlpha)
								{
									// Alpha comes from the top byte and the blend keeps the 0..255
									// scale even though the samples are wider.
									uint a = maskPixel >> 24;
									imagePixels[i] = (ushort)((mask * a + (255 - a) * imagePixels[i]) / 255);
								}
								else
								{
									imagePixels[i] = mask;
								}
							}
						}
					}
					break;
				case ImageType.IntRGB:
					{
						// Non-zero mask values are copied into the image as whole packed pixels.
						uint[] imagePixels = (uint[])pixels;
						for (int i = offset; i < limit; i++)
						{
							if (maskPixels[i] != 0)
							{
								if (applyAlpha)
								{
									// The exception is raised on the first non-zero mask pixel,
									// before that pixel is written, so a chunk that needs alpha
									// writes nothing.
									throw new NotImplementedException("applyAlpha");
								}
								imagePixels[i] = maskPixels[i];
							}
						}
					}
					break;
				case ImageType.Byte3RGBBi:
					{
						// Planar layout: red at i, green at i + N and blue at i + 2N, where N is
						// the mask length, so the image must hold 3N bytes.
						byte[] imagePixels = (byte[])pixels;
						int offset1 = pixelCount;
						int offset2 = 2 * pixelCount;
						for (int i = offset; i < limit; i++)
						{
							if (maskPixels[i] != 0)
							{
								if (applyAlpha)
								{
									throw new NotImplementedException("applyAlpha");
								}
								imagePixels[i] = (byte)((maskPixels[i] >> 16) & 0xff);
								imagePixels[i + offset1] = (byte)((maskPixels[i] >> 8) & 0xff);
								imagePixels[i + offset2] = (byte)(maskPixels[i] & 0xff);
							}
						}
					}
					break;
				case ImageType.Byte3RGBPi:
					{
						byte[] imagePixels = (byte[])pixels;
						for (int i = offset; i < limit; i++)
						{
							if (maskPixels[i] != 0)
							{
								// Interleaved layout: three bytes per pixel starting at i * 3, in
								// red, green, blue order.
								int offset3 = i * 3;
								if (applyAlpha)
								{
									throw new NotImplementedException("applyAlpha");
								}
								imagePixels[offset3] = (byte)((maskPixels[i] >> 16) & 0xff);
								imagePixels[offset3 + 1] = (byte)((maskPixels[i] >> 8) & 0xff);
								imagePixels[offset3 + 2] = (byte)(maskPixels[i] & 0xff);
							}
						}
					}
					break;
				default:
					// Every other type throws here, including IntARGB, which the row-based Stencil
					// accepts.
					InvalidImageType(imageType);
					break;
			}
		}

		/// <summary>
		/// InvalidImageType
		/// </summary>
		private static void InvalidImageType(ImageType imageType)
		{
			// Shared by both Stencil paths, so any unsupported type ends in an ArgumentException
			// that names the value.
			throw new ArgumentException("invalid imageType:" + imageType);
		}

		/// <summary>
		/// Returns the pixel value as a gray-scale value
		/// </summary>
		/// <param name="xrgb">The Xrgb.</param>
		/// <param name="bits">bits</param>
		/// <returns>Value as a gray-scale value</returns>
		private static int GetGray(uint xrgb, int bits)
		{
			// Luminance from the red, green and blue bytes, truncated, then shifted to the
			// requested bit depth. Example: 0x00FF0000 gives 76, which becomes 1216 at 12 bits and
			// 19 at 6 bits.
			int gray = (int)(0.299f * ((xrgb >> 16) & 0xff) + 0.587f * ((xrgb >> 8) & 0xff) + 0.114f * (xrgb & 0xff));
			if (bits > 8)
			{
				gray <<= (bits - 8);
			}
			else if (bits < 8)
			{
				gray >>= (8 - bits);
			}

			return gray;
		}

		#endregion

		#region Fields
 
		/// <summary>
		/// 256 entries cover every possible byte alpha passed to Alpha.
		/// </summary>
		private const int TableLength = 256;

		/// <summary>
		/// Created on first use and shared by all threads that run BlendARGB.
		/// </summary>
		private static float[] alphaTable;
        /// <summary>
        /// Matches StencilMt so the chunks in Stencil can be run with BeginInvoke and EndInvoke.
        /// </summary>
        private delegate void StencilDelegate(ImageType imageType, int depth, Array pixels, uint[] maskPixels, int offset, int length, bool applyAlpha);
        /// <summary>
        /// Matches MergeMt so the tiles in Merge can be run with BeginInvoke and EndInvoke.
        /// </summary>
        public delegate void MergeDelegate(ImageType superImageType, IntPtr superPixels, Size superExtent, int superDepth, Rectangle srcRect, ImageType underImageType, IntPtr underPixels, Size underExtent, int underDepth, ImageType dstImageType, IntPtr dstPixels, Size dstExtent, int dstDepth, Point dstPos, Color colorKey, float alpha);
        #endregion
	}
}
