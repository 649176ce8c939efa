/*
 * Copies a rectangle of pixels from one image array into another under one of eight orientations
 * selected by Orientation.Value. dstPosition acts as a pivot that the oriented footprint is placed
 * against, and it is not always the footprint's top-left corner. Orient first checks the image
 * type and routes three-byte interleaved RGB through packed 32-bit arrays and a recursive call. It
 * then clips the source rectangle to the source image, builds the oriented destination footprint,
 * clips that to the destination and maps any destination trimming back onto the source rectangle
 * and pivot. The remaining block is moved row by row through SpanCopy or across rows through
 * SpanTransposer, with both arrays addressed row-major using their extent width as stride.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render {
    using Constants ;
    using Geom ;
    using System ;
    using System.Drawing ;

    /// <summary>
    /// Exposes only a static entry point; the private constructor keeps it from being instantiated.
    /// </summary>
    public class PixelOrientator {

        private PixelOrientator() {
        }

        // source : horizontal ==> destination : horizontal
        public static void Orient(ImageType imageType, Orientation orientation, 
        Array srcPixels, Size srcExtent, Rectangle srcRect, 
        Array dstPixels, Size dstExtent, Point dstPosition) {
            // Gray and packed RGB types fall through to the code below, the interleaved type is
            // converted and dispatched again, and any other type is rejected before any pixel is
            // touched.
            switch (imageType) {
                case ImageType.ByteGray :
                case ImageType.ShortGray :
                case ImageType.IntGray :
                case ImageType.IntRGB :
                    break ;
                case ImageType.Byte3RGBPi :
                    uint[] iSrcPixels = PixelUtils.ConvertPixelInterleavedToPacked((byte[]) srcPixels) ;
                    // The destination is converted as well, not just allocated, so pixels outside
                    // the oriented footprint still hold their old values when the whole packed
                    // destination is written back.
                    uint[] iDstPixels = PixelUtils.ConvertPixelInterleavedToPacked((byte[]) dstPixels) ;
                    // The recursive call with IntRGB does all clipping and copying on the packed
                    // arrays.
                    Orient(ImageType.IntRGB, orientation, iSrcPixels, srcExtent, srcRect, iDstPixels, dstExtent, dstPosition) ;
                    // Each packed buffer is handed back to ArrayFactory as soon as it is no longer
                    // read.
                    Memory.ArrayFactory.ReUse(iSrcPixels) ;
                    byte[] bDstPixels = PixelUtils.ConvertPackedToPixelInterleaved(iDstPixels) ;
                    Memory.ArrayFactory.ReUse(iDstPixels) ;
                    // The whole destination extent is copied back into dstPixels, because this
                    // branch does not know which part the recursive call wrote.
                    PixelCopier.Copy(
                        ImageType.Byte3RGBPi, bDstPixels, dstExtent, new Rectangle(0, 0, dstExtent.Width, dstExtent.Height),
                        dstPixels, dstExtent, Point.Empty) ;
                    Memory.ArrayFactory.ReUse(bDstPixels) ;
                    return ;
                default :
                    throw new ArgumentException("invalid imageType: " + imageType) ;
            }
            // dPiv0 is how far srcRect reaches past the top and left of the source image. Clipping
            // drops those virtual rows and columns, so the pivot must later move by the same
            // amount along the oriented axes. Example: srcRect at (-3, 2) gives dPiv0 = (3, 0).
            Point dPiv0 = new Point(
                srcRect.X < 0 ? -srcRect.X : 0,
                srcRect.Y < 0 ? -srcRect.Y : 0
            ) ;
            Rectangle imageRect = srcRect ;
            // Overhang on the right or bottom only shrinks imageRect and needs no pivot change,
            // because in every case the pivot stands for the source rectangle's top-left corner.
            ClipUtil.ClipRectangleToSize(ref imageRect, srcExtent) ;
            // No part of srcRect overlaps the source image, so nothing is written.
            if (imageRect.Width <= 0 || imageRect.Height <= 0) {
                return ;
            }
            Point pDstPosition = dstPosition ;

            Rectangle preClampedDestRect ;
            // Each case moves the pivot by dPiv0 in the directions that source X and Y run in that
            // orientation, then builds the unclipped footprint around it. Cases 1, 3, 4 and 6 swap
            // width and height. Example for Value1 with a 10 by 4 source block and pivot (5, 0):
            // the footprint is (1, 0, 4, 10), left of and below the pivot.
            switch (orientation.Value) {
                // The footprint extends right and down from the pivot.
                case Orientation.Value0 :
                    pDstPosition.X += dPiv0.X ;
                    pDstPosition.Y += dPiv0.Y ;
                    preClampedDestRect = new Rectangle(pDstPosition.X, pDstPosition.Y, imageRect.Width, imageRect.Height) ;
                    break ;
                // The footprint lies left of the pivot and extends down, with source rows running
                // leftward across destination columns.
                case Orientation.Value1 :
                    pDstPosition.X -= dPiv0.Y ;
                    pDstPosition.Y += dPiv0.X ;
                    preClampedDestRect = new Rectangle(pDstPosition.X - imageRect.Height, pDstPosition.Y, imageRect.Height, imageRect.Width) ;
                    break ;
                // The footprint lies up and left of the pivot, with both source axes reversed.
                case Orientation.Value2 :
                    pDstPosition.X -= dPiv0.X ;
                    pDstPosition.Y -= dPiv0.Y ;
                    preClampedDestRect = new Rectangle(pDstPosition.X - imageRect.Width, pDstPosition.Y - imageRect.Height, imageRect.Width, imageRect.Height) ;
                    break ;
                // The footprint lies right of and above the pivot, with source rows running
                // rightward and source columns running upward.
                case Orientation.Value3 :
                    pDstPosition.X += dPiv0.Y ;
                    pDstPosition.Y -= dPiv0.X ;
                    preClampedDestRect = new Rectangle(pDstPosition.X, pDstPosition.Y - imageRect.Width, imageRect.Height, imageRect.Width) ;
                    break ;
                // The footprint extends right and down, with source columns becoming destination
                // rows.
                case Orientation.Value4 :
                    pDstPosition.X += dPiv0.Y ;
                    pDstPosition.Y += dPiv0.X ;
                    preClampedDestRect = new Rectangle(pDstPosition.X, pDstPosition.Y, imageRect.Height, imageRect.Width) ;
                    break ;
                // The footprint lies left of the pivot and extends down, with source X reversed.
                case Orientation.Value5 :
                    pDstPosition.X -= dPiv0.X ;
                    pDstPosition.Y += dPiv0.Y ;
                    preClampedDestRect = new Rectangle(pDstPosition.X - imageRect.Width, pDstPosition.Y, imageRect.Width, imageRect.Height) ;
                    break ;
                // The footprint lies up and left of the pivot, with source columns running upward
                // and source rows running leftward.
                case Orientation.Value6 :
                    pDstPosition.X -= dPiv0.Y ;
                    pDstPosition.Y -= dPiv0.X ;
                    preClampedDestRect = new Rectangle(pDstPosition.X - imageRect.Height, pDstPosition.Y - imageRect.Width, imageRect.Height, imageRect.Width) ;
                    break ;
                // The footprint lies right of the pivot and above it, with source Y reversed.
                case Orientation.Value7 :
                    pDstPosition.X += dPiv0.X ;
                    pDstPosition.Y -= dPiv0.Y ;
                    preClampedDestRect = new Rectangle(pDstPosition.X, pDstPosition.Y - imageRect.Height, imageRect.Width, imageRect.Height) ;
                    break ;
                default :
                    throw new ArgumentException("invalid orientation:" + orientation) ;
            }
            Rectangle dstRect = preClampedDestRect ;
            // Clipping against the destination decides how much of the oriented block can land.
            ClipUtil.ClipRectangleToSize(ref dstRect, dstExtent) ;
            if (dstRect.Width <= 0 || dstRect.Height <= 0) {
                return ;
            }
            if (ClipUtil.IsClippedPartial(dstRect, preClampedDestRect.Size)) { // destination clipping
                // dStartA holds the non-negative amounts trimmed from the footprint's left and
                // top, and dEndA holds the non-positive amounts trimmed from its right and bottom.
                // Example: footprint (1, 0, 4, 10) clipped to a 3-wide destination gives dStartA
                // (0, 0) and dEndA (-2, 0).
                Point dStartA = new Point(
                    dstRect.X - preClampedDestRect.X,
                    dstRect.Y - preClampedDestRect.Y
                ) ;
                Point dEndA = new Point(
                    dstRect.X + dstRect.Width  - (preClampedDestRect.X + preClampedDestRect.Width),
                    dstRect.Y + dstRect.Height - (preClampedDestRect.Y + preClampedDestRect.Height)
                ) ;
                // Each destination trim is moved onto the source edge that lands on that
                // destination edge, and the pivot moves with trims on the side it is anchored to.
                // Continuing the Value1 example, dEndA.X = -2 raises imageRect.Y by 2, shrinks
                // Height by 2 and moves pivot X from 5 to 3, so source rows 0 and 1 are dropped,
                // since they would fall in columns 3 and 4.
                switch (orientation.Value) {
                    // Axes map directly: left and top trims move both the source origin and the
                    // pivot, while right and bottom trims only shorten the block.
                    case Orientation.Value0 :
                        imageRect.X      += dStartA.X ;
                        imageRect.Y      += dStartA.Y ;
                        imageRect.Width  -= dStartA.X ;
                        imageRect.Height -= dStartA.Y ;
                        pDstPosition.X   += dStartA.X ;
                        pDstPosition.Y   += dStartA.Y ;
                        imageRect.Width  += dEndA.X ;
                        imageRect.Height += dEndA.Y ;
                        break ;
                    case Orientation.Value1 :
                        imageRect.X      += dStartA.Y ;
                        imageRect.Y      -= dEndA.X ;
                        imageRect.Width  -= dStartA.Y ;
                        imageRect.Height += dEndA.X ;
                        pDstPosition.X   += dEndA.X  ;
                        pDstPosition.Y   += dStartA.Y ;
                        imageRect.Width  += dEndA.Y ;
                        imageRect.Height -= dStartA.X ;
                        break ;
                    case Orientation.Value2 :
                        imageRect.X      -= dEndA.X  ;
                        imageRect.Y      -= dEndA.Y ;
                        imageRect.Width  += dEndA.X ;
                        imageRect.Height += dEndA.Y ;
                        pDstPosition.X   += dEndA.X  ;
                        pDstPosition.Y   += dEndA.Y ;
                        imageRect.Width  -= dStartA.X ;
                        imageRect.Height -= dStartA.Y ;
                        break ;
                    case Orientation.Value3 :
                        imageRect.X      -= dEndA.Y  ;
                        imageRect.Y      += dStartA.X ;
                        imageRect.Width  += dEndA.Y ;
                        imageRect.Height -= dStartA.X ;
                        pDstPosition.X   += dStartA.X ;
                        pDstPosition.Y   += dEndA.Y  ;
                        imageRect.Width  -= dStartA.Y ;
                        imageRect.Height += dEndA.X ;
                        break ;
                    case Orientation.Value4 :
                        imageRect.X      += dStartA.Y ;
                        imageRect.Y      += dStartA.X ;
                        imageRect.Width  -= dStartA.Y ;
                        imageRect.Height -= dStartA.X ;
                        pDstPosition.X   += dStartA.X ;
                        pDstPosition.Y   += dStartA.Y ;
                        imageRect.Width  += dEndA.Y ;
                        imageRect.Height += dEndA.X ;
                        break ;
                    case Orientation.Value5 :
                        imageRect.X      -= dEndA.X  ;
                        imageRect.Y      += dStartA.Y ;
                        imageRect.Width  += dEndA.X ;
                        imageRect.Height -= dStartA.Y ;
                        pDstPosition.X   += dEndA.X  ;
                        pDstPosition.Y   += dStartA.Y ;
                        imageRect.Width  -= dStartA.X ;
                        imageRect.Height += dEndA.Y ;
                        break ;
                    case Orientation.Value6 :
                        imageRect.X      -= dEndA.Y  ;
                        imageRect.Y      -= dEndA.X  ;
                        imageRect.Width  += dEndA.Y ;
                        imageRect.Height += dEndA.X ;
                        pDstPosition.X   += dEndA.X  ;
                        pDstPosition.Y   += dEndA.Y  ;
                        imageRect.Width  -= dStartA.Y ;
                        imageRect.Height -= dStartA.X ;
                        break ;
                    case Orientation.Value7 :
                        imageRect.X      += dStartA.X ;
                        imageRect.Y      -= dEndA.Y  ;
                        imageRect.Width  -= dStartA.X ;
                        imageRect.Height += dEndA.Y ;
                        pDstPosition.X   += dStartA.X ;
                        pDstPosition.Y   += dEndA.Y  ;
                        imageRect.Width  += dEndA.X ;
                        imageRect.Height -= dStartA.Y ;
                        break ;
                }
                // The combined trims can use up the whole block.
                if (imageRect.Width <= 0 || imageRect.Height <= 0) {
                    return ;
                }
            }
            // dstI starts at the pivot, not necessarily the footprint's top-left corner; each loop
            // below steps it according to where the pivot sits.
            int srcI = imageRect.Y * srcExtent.Width + imageRect.X ;
            // endSrcRowI is the exclusive end of the current source row span and moves down
            // together with srcI.
            int endSrcRowI = srcI + imageRect.Width ;
            int dstI = pDstPosition.Y * dstExtent.Width + pDstPosition.X ;
            switch (orientation.Value) {
                // Source and destination rows both advance downward.
                case Orientation.Value0 :
                    for (int a = 0 ; a < imageRect.Height ; a++) {
                        SpanCopy.Copy(srcPixels, dstPixels, srcI, endSrcRowI, dstI) ;
                        srcI      += srcExtent.Width ;
                        endSrcRowI += srcExtent.Width ;
                        dstI      += dstExtent.Width ;
                    }
                    break ;

                // Rows are written reversed while destination rows advance downward, anchored at
                // the pivot on the footprint's right edge.
                case Orientation.Value5 :
                    for (int a = 0 ; a < imageRect.Height ; a++) {
                        SpanCopy.CopyReverse(srcPixels, dstPixels, srcI, endSrcRowI, dstI) ;
                        srcI      += srcExtent.Width ;
                        endSrcRowI += srcExtent.Width ;
                        dstI      += dstExtent.Width ;
                    }
                    break ;

                // The pivot is the footprint's bottom-right corner, so dstI steps up a row before
                // each write and rows land bottom-up and reversed.
                case Orientation.Value2 :
                    for (int a = 0 ; a < imageRect.Height ; a++) {
                        dstI -= dstExtent.Width ;
                        SpanCopy.CopyReverse(srcPixels, dstPixels, srcI, endSrcRowI, dstI) ;
                        srcI      += srcExtent.Width ;
                        endSrcRowI += srcExtent.Width ;
                    }
                    break ;

                // The pivot sits on the footprint's bottom edge, so dstI steps up before each
                // write and rows land bottom-up in source order.
                case Orientation.Value7 :
                    for (int a = 0 ; a < imageRect.Height ; a++) {
                        dstI -= dstExtent.Width ;
                        SpanCopy.Copy(srcPixels, dstPixels, srcI, endSrcRowI, dstI) ;
                        srcI      += srcExtent.Width ;
                        endSrcRowI += srcExtent.Width ;
                    }
                    break ;

                case Orientation.Value1 :
                    // The source is walked from its last row upward through the negative stride.
                    // The destination starts at the footprint's left edge on the pivot row and
                    // steps down.
                    srcI += (imageRect.Height - 1) * srcExtent.Width ;
                    SpanTransposer.Transpose(
                        imageRect.Height, srcPixels, dstPixels,
                        srcI, srcI + imageRect.Width, -srcExtent.Width, 
                        dstI - imageRect.Height, dstExtent.Width
                    ) ;
                    break ;

                // Source rows are walked top-down while the destination starts one row above the
                // pivot and steps upward.
                case Orientation.Value3 :
                    SpanTransposer.Transpose(
                        imageRect.Height, srcPixels, dstPixels,
                        srcI, endSrcRowI, srcExtent.Width, 
                        dstI - dstExtent.Width, -dstExtent.Width
                    ) ;
                    break ;

                // Both sides advance forward from the pivot, which here is the footprint's
                // top-left corner.
                case Orientation.Value4 :
                    SpanTransposer.Transpose(
                        imageRect.Height, srcPixels, dstPixels,
                        srcI, endSrcRowI, srcExtent.Width, 
                        dstI, dstExtent.Width
                    ) ;
                    break ;

                case Orientation.Value6 :
                    // The source is walked bottom-up, and the destination starts one row above the
                    // pivot at the footprint's left edge and steps upward.
                    srcI += (imageRect.Height - 1) * srcExtent.Width ;
                    SpanTransposer.Transpose(
                        imageRect.Height, srcPixels, dstPixels,
                        srcI, srcI + imageRect.Width, -srcExtent.Width, 
                        dstI - dstExtent.Width - imageRect.Height, -dstExtent.Width
                    ) ;
                    break ;
            }
        }
    } // class PixelOrientator
} // namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
