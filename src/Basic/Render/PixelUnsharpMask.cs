/*
 * Applies an unsharp-mask style filter to a rectangle of an image and writes the result at a
 * position in a destination array. Filter splits the work into tiles, runs all but the last
 * through asynchronous delegate calls and the last on the calling thread, then blocks on each
 * EndInvoke. FilterMt first offers each tile to the Ipp implementation. Otherwise it builds a gain
 * table, keeps a box sum of the kernel window for each output row by combining horizontal running
 * sums held in a ring of row buffers, and passes that sum with the source row to a SpanUnsharpMask
 * routine. Scratch arrays come from ArrayFactory and are returned at the end of a tile.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory ;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render {
    public static class PixelUnsharpMask {
        /// <summary>
        /// Entry a is (a - center) * weight, pushed half a unit away from zero: 0.5 is subtracted
        /// below the center and added from the center on. Example with length 8 and weight 1: index
        /// 0 gives -4.5, index 4 gives 0.5, index 7 gives 3.5.
        /// </summary>
        static float[] CreateLinearGainLut(int lutLength, float weight) {
            float[] lut = (float[]) ArrayFactory.Create(typeof(float), lutLength) ;
            int center = lutLength >> 1 ;
            for (int a = 0 ; a < lutLength ; a++) {
                float lutValue ;
                if (a < center) {
                    lutValue = (a - center) * weight - 0.5f ;
                }
                else {
                    lutValue = (a - center) * weight + 0.5f ;
                }
                lut[a] = lutValue ;
            }
            return lut ;
        }

        public static void Filter(ImageType imageType, 
            FilterType filterType, Size kernelSize, float gain, float convolutionFactor, float offset, 
            Array srcPixels, int srcRowLength, Size srcExtent, int srcPixelDepth, Rectangle srcRect, 
            Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos) 
        {
            Rectangle[] srcRects ;
            Point[] dstPoss ;
            // Tiler.Tile fills matching source rectangles and destination positions. All tiles
            // share the same pixel arrays, and with a single tile everything runs on the calling
            // thread.
            int tileNum = Tiler.Tile(srcRect, dstPos, out srcRects, out dstPoss ) ;
            
            if (tileNum <= 0) {
                return;
            }
            // Tiles 0 to tileNum - 2 go out through BeginInvoke; the last tile, at index
            // asyncTasks, stays on this thread.
            int asyncTasks = tileNum -1;
            var delegates = new FilterDelegate[asyncTasks];
            var results = new IAsyncResult[asyncTasks];
            for (int t = 0; t < asyncTasks; t++) {
                delegates[t] = FilterMt;
                results[t] = delegates[t].BeginInvoke(imageType, filterType, kernelSize, gain, convolutionFactor, offset,
                    srcPixels, srcRowLength, srcExtent, srcPixelDepth, srcRects[t],
                    dstPixels, dstRowLength, dstExtent, dstPoss[t], null,null);
            }
            // Do 1 on this thread so it's used 
            FilterMt(imageType, filterType, kernelSize, gain, convolutionFactor, offset,
                    srcPixels, srcRowLength, srcExtent, srcPixelDepth, srcRects[asyncTasks],
                    dstPixels, dstRowLength, dstExtent, dstPoss[asyncTasks]);

            // Wait until done
            for (int t = 0; t < asyncTasks; t++) {
                // EndInvoke blocks until that tile finishes and rethrows any exception it raised.
                delegates[t].EndInvoke(results[t]);
            }
        }

        /// <summary>
        /// Has the same parameters as FilterMt so tiles can be started through BeginInvoke.
        /// </summary>
        delegate void FilterDelegate(ImageType imageType, 
            FilterType filterType, Size kernelSize, float gain, float convolutionFactor, float offset, 
            Array srcPixels, int srcRowLength, Size srcExtent, int srcPixelDepth, Rectangle srcRect, 
            Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos);
	
        /// <summary>
        /// Filters one tile. The table and every buffer are local, so concurrent tiles share only
        /// the pixel arrays.
        /// </summary>
        static void FilterMt(ImageType imageType, 
            FilterType filterType, Size kernelSize, float gain, float convolutionFactor, float offset, 
            Array srcPixels, int srcRowLength, Size srcExtent, int srcPixelDepth, Rectangle srcRect, 
            Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos) {

            // When the Ipp path reports success, nothing else runs for this tile.
            if (Ipp.PixelUnsharpMask.Filter(imageType, filterType, kernelSize, 
                gain, convolutionFactor, offset,
                srcPixels,  srcExtent,  srcPixelDepth,  srcRect, 
                dstPixels, dstExtent, dstPos)) {
                return ;
            }
	        int lutLength ;
            // For the two gray types the table spans twice the pixel range, so each signed
            // difference fits around its center. Depth 8 gives 512 entries with center 256.
            if (imageType == ImageType.ByteGray || imageType == ImageType.ShortGray) {
		        lutLength = 1 << (srcPixelDepth + 1) ;
            }
            else {
                lutLength = 512 ;
            }

            float[] gainLut ;
            // SignalWeighted divides the gain by a quarter of the table length; with 512 entries
            // the gain is divided by 128. Any unlisted filter type gets the NonAdaptive table.
            switch (filterType) {
                case FilterType.Harmonize :
                    gainLut = CreateLinearGainLut(lutLength, gain) ; 
                    break ;
                case FilterType.SignalWeighted :
                    gainLut = CreateLinearGainLut(lutLength, gain / (lutLength / 4.0f)) ; 
                    break ;
                default :
                case FilterType.NonAdaptive:
                    gainLut = CreateLinearGainLut(lutLength, gain) ; 
                    break ;
            }

            int center = lutLength >> 1 ;                
            // offset is a fraction of the maximum pixel value and is used only by Harmonize.
            // Offset 0.5 at depth 8 gives Math.Round(127.5) = 128.
            int offsetInt = (int) Math.Round(offset * ((1 << srcPixelDepth) - 1)) ;
            int iSumsLast = 0 ; // the last-in line among the lineSumsRaw

            // Kernel width must be 3 to 255 and height 1 to 255.
            if (kernelSize.Width < 3 || 255 < kernelSize.Width || kernelSize.Height < 1 || 255 < kernelSize.Height) {
                throw new ArgumentException("kernelSize out of bounds:" + kernelSize) ;
            }
            // srcRect and dstPos are clipped together against both extents; an empty result ends
            // the tile.
            ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos) ;
            if (srcRect.Width <= 0 || srcRect.Height <= 0) {
                return ;
            }
         
            int sumRowLength = srcRect.Width ;
            int reducedRowLength = srcRect.Width ;
            uint[][] lineSumsRaw = null ;
            // lineSumsReduced holds, per output column, the sum of the row sums inside the kernel
            // window for the current output row.
            uint[] lineSumsReduced = (uint[]) ArrayFactory.Create(typeof(uint), Math.Max(srcExtent.Width, reducedRowLength)) ;

            int centerY1 ;
            int centerY2 ;
            // A kernel taller than one row uses a ring of kernelSize.Height + 1 row-sum buffers,
            // one more than the window. This keeps the row leaving the window and the row entering
            // it in different buffers.
            if (1 < kernelSize.Height) {
                lineSumsRaw = new uint[kernelSize.Height + 1][] ;
                for (int a = 0 ; a < kernelSize.Height + 1 ; a++) {
                    lineSumsRaw[a] = (uint[]) ArrayFactory.Create(typeof(uint), Math.Max(srcExtent.Width, reducedRowLength)) ;
                }

                centerY1 = (kernelSize.Height + 1) >> 1 ; // e.g. in case of an even kernelSize, we want the Y1 Y2 Y3 thing.
                centerY2 = kernelSize.Height >> 1 ;

                // Priming starts at srcRect.Y - centerY1, one row above the first output window,
                // because the first loop step subtracts that row. For height 5, centerY1 is 3 and
                // centerY2 is 2, so rows Y-3 to Y+1 are primed and the first step turns the window
                // into Y-2 to Y+2.
                for (int a = 0 ; a < kernelSize.Height ; a++) {
                    int srcY = srcRect.Y - centerY1 + a ;
                    uint[] lineSum = lineSumsRaw[iSumsLast] ;
                    if (0 <= srcY && srcY < srcExtent.Height) {
                        int rowI = srcY * srcRowLength ;
                        SpanRunningSum.Sum(
                            srcPixels, rowI + srcRect.X, rowI, rowI + srcExtent.Width, kernelSize.Width, 
                            lineSum, 0, sumRowLength, srcPixelDepth) ;
                        // Rows above the image do not advance the index, so the first image row
                        // lands in slot 0. The index also stops on the last image row, so rows
                        // below the image keep its sums.
                        if (srcY < srcExtent.Height - 1) {
                            iSumsLast++ ;
                        }
                    }
                    // SpanRunningSum will make compound sums, which are 0 when (and only when) 
                    // all the contributing row values are 0 - even if they are off-image.
                    // We can take advantage of this to have an invalid region that is 0-filled 
                    // (and so gives no result in SpanUnsharpMask) without having to check whether 
                    // we're off-image in that method.
                    // This substantially speeds things up - a lot.
                }
                // We prime an entire row and then use an add/subtract cycle from there on, because
                // we don't have a way of initializing a lineSum with correct data at this stage.
                iSumsLast = 0 ;
                SpanFiller.Fill(0u, lineSumsReduced, 0, reducedRowLength) ;
                // Repeats the same index walk to add the primed rows into lineSumsReduced. Example
                // at srcRect.Y 0 with height 5: rows -3, -2 and -1 each add slot 0, which holds
                // row 0's sums.
                for (int a = 0 ; a < kernelSize.Height ; a++) {
                    int srcY = srcRect.Y - centerY1 + a ;
                    uint[] lineSum ;
                    if (srcY < 0) { // requested at start and earlier
                        lineSum = lineSumsRaw[0] ; // top line (the virtual pixel row)
                    }
                    else if (srcY < srcExtent.Height) { // requested in image
                        lineSum = lineSumsRaw[iSumsLast] ;
                        if (srcY < srcExtent.Height - 1) {
                            iSumsLast++ ;
                        }
                    }
                    else { // requested at end and later
                        lineSum = lineSumsRaw[iSumsLast] ; // maybe 0-line, maybe lastLine
                    }

                    SpanAddSub.Add(lineSum, lineSumsReduced, 0, 0, reducedRowLength) ;
                }
            }
            else {
                centerY1 = 0 ;
                centerY2 = 0 ;
            }

            // lineI addresses the row being filtered and nextLineI the row entering the window,
            // centerY2 rows below. Both step by srcRowLength, while the running sums take
            // srcExtent.Width as the row's extent.
            int lineI = srcRect.Y * srcRowLength ;
            int nextLineI = lineI + centerY2 * srcRowLength ;
            int startDstI = dstPos.Y * dstRowLength + dstPos.X ;
            int endDstI = startDstI + srcRect.Width ;

            // Turns the window sum into a mean times convolutionFactor; for example, 2 over a 5 by
            // 5 kernel gives 0.08.
            float weight = convolutionFactor / (kernelSize.Width * kernelSize.Height) ;

            int iSumsRaw = 0 ; // the first-in line among the lineSumsRaw
            for (int srcY = srcRect.Y ; srcY < srcRect.Y + srcRect.Height ; srcY++) {
                if (1 < kernelSize.Height) {
                    // lineAdd  | previous line
                    // _________________________
                    // lineSub  | next line (nextNextY)
                    // _________________________
                    // lineSums | line from previous cycle
                    // _________________________
                    // They will all move in the list, and wrap around
                    // in the circle if needed.
                    uint[] lineSub = lineSumsRaw[iSumsRaw] ; // previous line
                    // The outgoing index advances only once the row leaving the window is an image
                    // row. While the window still overhangs the top, slot 0 is subtracted once for
                    // each virtual row it was added for.
                    if (0 <= srcY - centerY1) {
                        iSumsRaw++ ;
                        if (kernelSize.Height < iSumsRaw) {
                            iSumsRaw = 0 ;
                        }
                    }
                    uint[] lineAdd = lineSumsRaw[iSumsLast] ; // next line (nextNextY)
                    // Once the entering row would lie below the image, nothing is computed and the
                    // buffer at iSumsLast, still holding the last image row, is added again, just
                    // as rows past the end were primed.
                    if (srcY + centerY2 <= srcExtent.Height - 1) { // we're ready with the line two above the current one
                        SpanRunningSum.Sum(
                            srcPixels, nextLineI + srcRect.X, nextLineI, nextLineI + srcExtent.Width, kernelSize.Width, 
                            lineAdd, 0, reducedRowLength, srcPixelDepth) ;
                        if (srcY + centerY2 < srcExtent.Height - 1) { // computed something useful
                            iSumsLast++ ;
                            // The ring wraps after index kernelSize.Height, the last of its
                            // kernelSize.Height + 1 slots.
                            if (kernelSize.Height < iSumsLast) {
                                iSumsLast = 0 ;
                            }
                        }
                    }
                    // Adding the entering row and subtracting the leaving one moves the window
                    // down one row without summing it again.
                    SpanAddSub.AddSubtract(lineAdd, lineSub, lineSumsReduced, 0, 0, reducedRowLength) ;
                }
                else { // no right shifting or circular buffering needed (no need to start/end with a sum anyway)
                    // With a one-row kernel the window is just the current row's horizontal
                    // running sum, since centerY2 is 0 and nextLineI equals lineI.
                    SpanRunningSum.Sum(
                        srcPixels, nextLineI + srcRect.X, nextLineI, nextLineI + srcExtent.Width, kernelSize.Width, 
                        lineSumsReduced, 0, srcRect.Width, srcPixelDepth) ;
                }


                // Each variant reads the source row and the window sums and writes dstPixels from
                // startDstI up to endDstI; only Harmonize takes the scaled offset.
                switch (filterType) {
                    case FilterType.SignalWeighted :
                        SpanUnsharpMask.SignalWeightedUnsharpMask(
                            srcPixels, lineI + srcRect.X, 
                            lineSumsReduced, 0, weight, gainLut, center, srcPixelDepth, 
                            dstPixels, startDstI, endDstI) ;
                        break ;
                    case FilterType.NonAdaptive:
                        SpanUnsharpMask.NonAdaptiveUnsharpMask(
                            srcPixels, lineI + srcRect.X,
                            lineSumsReduced, 0, weight, gainLut, center, srcPixelDepth, 
                            dstPixels, startDstI, endDstI) ;
                        break ;
                    case FilterType.Harmonize :
                        SpanUnsharpMask.HarmonizeUnsharpMask(
                            srcPixels, lineI + srcRect.X, 
                            lineSumsReduced, 0, weight, gainLut, center, offsetInt, srcPixelDepth, 
                            dstPixels, startDstI, endDstI) ;
                        break ;
                }

                lineI     += srcRowLength ;
                nextLineI += srcRowLength ;
                startDstI += dstRowLength ;
                endDstI   += dstRowLength ;
            }

            // The ring buffers, the window sum and the gain table go back to ArrayFactory.
            if (lineSumsRaw != null) {
                int length = lineSumsRaw.Length ;
                for (int a = 0 ; a < length ; a++) {
                    ArrayFactory.ReUse(lineSumsRaw[a]) ;
                }
            }
            ArrayFactory.ReUse(lineSumsReduced) ;

            ArrayFactory.ReUse(gainLut) ;
        }
    } // static class PixelUnsharpMask
} // namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
