using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    public static class PixelAddSub
    {
        private delegate void AddSubDelegate(ImageType imageType,
                                             float addFactor, float subFactor, uint offset,
                                             Array addPixels, Array subPixels, int srcRowLength, Size srcExtent, int srcPixelDepth, Rectangle srcRect,
                                             Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos);

        private delegate void AddSubWithGainLutDelegate(ImageType imageType, double rescale, float landmark,
                                                        uint offset,
                                                        Array imagePixels, Array addPixels, Array subPixels, int srcRowLength, Size srcExtent,
                                                        int srcPixelDepth, Rectangle srcRect,
                                                        Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos, Array gainLut);


        public static void AddSub(ImageType imageType,
                                  float addFactor, float subFactor, uint offset,
                                  Array addPixels, Array subPixels, int srcRowLength, Size srcExtent, int srcPixelDepth,
                                  Rectangle srcRect,
                                  Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos)
        {
            Rectangle[] tiles;
            Point[] positions;
            // Splits srcRect into tiles, each with a matching destination position, so rows can be
            // processed in parallel.
            int tileCount = Tiler.Tile(srcRect, dstPos, out tiles, out positions);
            if (tileCount <= 0)
            {
                // An empty or fully degenerate region gives no tiles and leaves the destination
                // untouched.
                return; // nothing to do
            }
            // All tiles except the last run on thread-pool threads; the last runs on the calling
            // thread so it does useful work while waiting.
            int asyncTileCount = tileCount - 1;

            AddSubDelegate[] subDelegateArray = new AddSubDelegate[asyncTileCount];
            IAsyncResult[] syncResultArray = new IAsyncResult[asyncTileCount];

            for (int i = 0; i < asyncTileCount; i++)
            {
                subDelegateArray[i] = AddSubMt;
                // Asynchronous delegate invocation uses BeginInvoke/EndInvoke, which .NET
                // Framework supports; the buffers are shared, so tiles must not overlap in the
                // destination.
                syncResultArray[i] = subDelegateArray[i].BeginInvoke(
                    imageType,
                    addFactor,subFactor, offset,
                    addPixels, subPixels, srcRowLength, srcExtent,srcPixelDepth, tiles[i],
                    dstPixels, dstRowLength,dstExtent, positions[i],
                    null, null);
            }
            // sync area, not done async for performance reasons
            AddSubMt(imageType, addFactor,subFactor,offset, addPixels, subPixels, srcRowLength, srcExtent, srcPixelDepth, tiles[asyncTileCount],dstPixels, dstRowLength, dstExtent, positions[asyncTileCount]);

            // wait for completion of async tasks
            for (int i = 0; i < asyncTileCount; i++)
            {
                // EndInvoke both waits for each tile and rethrows any exception raised on its
                // worker thread.
                subDelegateArray[i].EndInvoke(syncResultArray[i]);
            }
        }

        /// <summary>
        /// Copy pixel values from image pixels to destination.
        /// Add an addition and a subtraction pixel to each source-pixel with <see cref="Constants.LandmarkKinds"/>.AddLandmark
        /// and <see cref="Constants.LandmarkKinds"/>.SubLandmark.
        /// If the image has modality LUTs: addPixels and subPixels are added to the original source-pixel values. The result is mapped with the modality-LUTs.
        /// If the image doesn't have modality LUTs: the source pixels are mapped with the gainLut (windowing). The result is addeded with the values of addPixels and subPixels.
        /// </summary>
        /// <param name="imageType">type (format) of source pixels</param>
        /// <param name="rescale">rescale value of the image (set to 1 if image has modality-LUTs)</param>
        /// <param name="landmark">source image landmark (<see cref="Constants.LandmarkKinds"/>.AddLandmark or <see cref="Constants.LandmarkKinds"/>.SubLandmark) </param>
        /// <param name="offset">sopurce pixel offset</param>
        /// <param name="imagePixels">read only buffer with source image pixels</param>
        /// <param name="addPixels">read only buffer with source pixels of the addition image. Has to be the same size as imagePixels.</param>
        /// <param name="subPixels">read only buffer with source pixels of the subtraction image. Has to be the same size as imagePixels.</param>
        /// <param name="srcRowLength">row length in pixels</param>
        /// <param name="srcExtent">extents of the source image in pixels</param>
        /// <param name="srcPixelDepth">nr of bits used per source pixel</param>
        /// <param name="srcRect">rectangle that defines the region of the imagePixels that has to be written to the destinationPixels.</param>
        /// <param name="dstPixels">read/write buffer with destination pixels</param>
        /// <param name="dstRowLength">row length in pixels</param>
        /// <param name="dstExtent">size  of the destinationPixels.</param>
        /// <param name="dstPos">position in the destinationPixels at which the region defined by <paramref name="srcRect">srcRect</paramref> is written</param>
        /// <param name="gainLut">window lut</param>
        public static void AddSubWithGainLut(ImageType imageType,
                                             double rescale,
                                             float landmark,
                                             uint offset,
                                             Array imagePixels,
                                             Array addPixels,
                                             Array subPixels,
                                             int srcRowLength,
                                             Size srcExtent,
                                             int srcPixelDepth,
                                             Rectangle srcRect,
                                             Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos,
                                             Array gainLut)
        {
            Rectangle[] tiles;
            Point[] positions;
            // Tiling and threading follow the same scheme as AddSub.
            int tileCount = Tiler.Tile( srcRect, dstPos, out tiles, out positions);
            if (tileCount <= 0)
            {
                return; // nothing to do
            }
            int asyncTileCount = tileCount - 1;

            AddSubWithGainLutDelegate[] subDelegateArray = new AddSubWithGainLutDelegate[asyncTileCount];
            IAsyncResult[] syncResultArray = new IAsyncResult[asyncTileCount];

            // async area
            for (int i = 0; i < asyncTileCount; i++)
            {
                subDelegateArray[i] = AddSubWithGainLutMt;
                syncResultArray[i] = subDelegateArray[i].BeginInvoke(
                    imageType, rescale, landmark, offset,
                    imagePixels, addPixels, subPixels, srcRowLength, srcExtent, srcPixelDepth, tiles[i],
                    dstPixels, dstRowLength, dstExtent, positions[i], gainLut,
                    null, null);
            }
            // sync area, not done async for performance reasons
            AddSubWithGainLutMt(imageType,rescale, landmark, offset,
                  imagePixels, addPixels, subPixels, srcRowLength, srcExtent, srcPixelDepth, tiles[asyncTileCount],
                  dstPixels, dstRowLength, dstExtent, positions[asyncTileCount], gainLut);

            // wait for completion of async tasks
            for (int i = 0; i < asyncTileCount; i++)
            {
                // Every tile is awaited before returning, so dstPixels is fully written when the
                // call ends.
                subDelegateArray[i].EndInvoke( syncResultArray[i]);
            }
        }

        /// <summary>
        /// the actual implementation of AddSub for execution in separate threads
        /// </summary>
        private static void AddSubMt(ImageType imageType,
                                  float addFactor, float subFactor, uint offset,
                                  Array addPixels, Array subPixels, int srcRowLength, Size srcExtent, int srcPixelDepth,
                                  Rectangle srcRect,
                                  Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos)
        {
            // call unmanaged code, and if not available, use managed code
            if (Ipp.PixelAddSub.AddSub(imageType,
                                  addFactor, subFactor, offset,
                                  addPixels, subPixels, srcRowLength, srcExtent, srcPixelDepth, srcRect,
                                  dstPixels, dstRowLength, dstExtent, dstPos))
            {
                return;
            }

            // Clips both the source rectangle and the destination position so that every row
            // written lies inside both buffers.
            ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect,
                                             dstExtent, ref dstPos);
            if (srcRect.Width <= 0 || srcRect.Height <= 0)
            {
                return;
            }

            Int32 sourceIndex = srcRect.Y * srcRowLength + srcRect.X;
            Int32 destIndex = dstPos.Y * dstRowLength + dstPos.X;
            // Keeps the low srcPixelDepth bits; e.g. depth 12 gives 0xFFF. A depth of 32 keeps
            // all bits.
            uint pixelMask = srcPixelDepth >= 32 ? uint.MaxValue : ((1u << srcPixelDepth)) - 1;

            for (int y = srcRect.Y; y < srcRect.Y + srcRect.Height; y++)
            {
                SpanAddSub.AddSubtract(addPixels, subPixels, dstPixels, 
                    addFactor,subFactor,offset, pixelMask,
                    sourceIndex, destIndex,
                    srcRect.Width);
                // Rows advance by srcRowLength, which may exceed the image width when rows are
                // padded.
                sourceIndex += srcRowLength;
                destIndex += dstRowLength;
            }
        }

        /// <summary>
        /// the actual implementation of AddSubWithGainLut for execution in separate threads
        /// </summary>
        private static void AddSubWithGainLutMt(ImageType imageType,
                                                     double rescale, float landmark,
                                                     uint offset,
                                                     Array imagePixels,
                                                     Array addPixels,
                                                     Array subPixels,
                                                     int srcRowLength, Size srcExtent, int srcPixelDepth,
                                                     Rectangle srcRect,
                                                     Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos,
                                                     Array gainLut)
        {
            // call unmanaged code, and if not available, use managed code
            if (Ipp.PixelAddSub.AddSubWithGainLut(imageType, rescale, landmark, offset, 
                imagePixels, addPixels, subPixels, srcRowLength, srcExtent, srcPixelDepth, srcRect, dstPixels, dstRowLength, dstExtent, dstPos, gainLut))
            {
                return;
            }

            ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect,
                                             dstExtent, ref dstPos);
            if (srcRect.Width <= 0 || srcRect.Height <= 0)
            {
                return;
            }

            Int32 sourceIndex = srcRect.Y * srcRowLength + srcRect.X;
            Int32 destIndex = dstPos.Y * dstRowLength + dstPos.X;
            // Same mask as in AddSubMt; e.g. depth 10 gives 0x3FF.
            uint pixelMask = srcPixelDepth >= 32 ? uint.MaxValue : ((1u << srcPixelDepth)) - 1;

            for (int y = srcRect.Y; y < srcRect.Y + srcRect.Height; y++)
            {
                // The rescale is narrowed to float for the per-pixel span routine.
                SpanAddSub.AddSubtractWithGainLut(imagePixels, addPixels, subPixels, dstPixels,
                                           (float)rescale, landmark,
                                           offset, pixelMask, 
                                           sourceIndex, destIndex, srcRect.Width, gainLut);
                sourceIndex += srcRowLength;
                destIndex += dstRowLength;
            }
        }
    }
}
