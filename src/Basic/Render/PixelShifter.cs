namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render {
    using Constants ;
    using Geom ;
    using System ;
    using System.Drawing ;

    /// <summary>
    /// Static helper that moves an image by a possibly fractional offset into a destination buffer.
    /// </summary>
    public class PixelShifter {

        private PixelShifter() {
        }

        /// <summary>
        /// Shifts the source image by a fract shiftX,shiftY and copies this image
        /// to a destination image.
        /// </summary>
        /// <param name="imageType"></param>
        /// <param name="srcPixels"></param>
        /// <param name="srcExtent">The total image extend of the srcImage. So the size of the srcImage! not the size of the clip region!</param>
        /// <param name="srcPixelDepth"></param>
        /// <param name="srcRect"></param>
        /// <param name="srcShift"></param>
        /// <param name="dstPixels"></param>
        /// <param name="dstExtent"></param>
        /// <param name="dstPos"></param>
        /// <param name="backgroundValue"></param>
        public static void Shift777(ImageType imageType, 
            Array srcPixels, Size srcExtent, int srcPixelDepth, Rectangle srcRect, PixelShift srcShift, 
            Array dstPixels, Size dstExtent, Point dstPos, uint backgroundValue, out Rectangle imageDataRect) {

            // Shifts are split into integer and fractional parts in Frac's fixed point; the
            // fraction is in 1/65536 units, as the division further down shows.
            int srcShiftXFrac   = Frac.FromFloat(srcShift.ShiftX) ;
            int srcShiftYFrac   = Frac.FromFloat(srcShift.ShiftY) ;
            int srcShiftXInt    = Frac.Integer(srcShiftXFrac) ;
            int srcShiftYInt    = Frac.Integer(srcShiftYFrac) ;
            srcShiftXFrac       = Frac.Fraction(srcShiftXFrac) ;
            srcShiftYFrac       = Frac.Fraction(srcShiftYFrac) ;

            Rectangle fullDstRect =  new Rectangle(dstPos.X, dstPos.Y, srcRect.Width, srcRect.Height) ;

            // First, figure out the destination region :
            Rectangle dstRegion = new Rectangle(srcRect.X + srcShiftXInt, srcRect.Y + srcShiftYInt, srcRect.Width, srcRect.Height) ;
            // With a nonzero fraction each output pixel also reads its right/bottom neighbour, so
            // the last source column/row cannot be a full sample and is excluded from the clip.
            Size      checkedSourceSize = srcExtent; // we need to check whether the source is only "half there" when doing interpolation.
            if (srcShiftXFrac != 0) { checkedSourceSize.Width  -= 1; }
            if (srcShiftYFrac != 0) { checkedSourceSize.Height -= 1; }
            ClipUtil.ClipRectangleAtPosition(checkedSourceSize, ref dstRegion, dstExtent, ref dstPos) ;
            
            // Nothing of the source lands in the destination, so the whole target area gets the
            // background value and no image data is reported.
            if (dstRegion.Width <= 0 || dstRegion.Height <= 0) {

                // whole destination region should be blanked out, as we have nothing to copy there.
                PixelFiller.Fill(backgroundValue, dstPixels, dstExtent, fullDstRect) ;
                imageDataRect = Rectangle.Empty;
                return ;
            }

            // Second, we transpose the destRegion back to a source region (in other words, by subtracting the integer
            // part of the shiftVector from it)
            srcRect = new Rectangle(dstRegion.X - srcShiftXInt, dstRegion.Y - srcShiftYInt, dstRegion.Width, dstRegion.Height) ;

            // Third, copy.
            if (srcShiftXFrac == 0 && srcShiftYFrac == 0) {                
                PixelCopier.Copy(imageType, srcPixels, srcExtent, srcRect, dstPixels, dstExtent, dstPos) ;
                imageDataRect = new Rectangle(dstPos, dstRegion.Size);
            }
            else {
                // The fraction is subtracted, e.g. shift 2.25 becomes integer 2 plus 0.25, giving
                // source X minus 0.25.
                RectangleF preciseShiftedSrcRect = new RectangleF(srcRect.X - srcShiftXFrac / 65536f, srcRect.Y - srcShiftYFrac / 65536f, srcRect.Width, srcRect.Height);

                PixelInterpolator.Interpolate(imageType, new InterpolationMethod(2), srcPixels, srcExtent, srcPixelDepth,
                                              preciseShiftedSrcRect, dstPixels, dstExtent, fullDstRect, backgroundValue, out imageDataRect);
            }
            if (ClipUtil.IsClippedPartial(dstRegion, srcExtent)) {
                // Some of the destination image gets its data from source pixels that don't exist. This problem arises from interpolation, 'cause
                // we've used a srcrect that does not fit the source.
                //      srcRect includes virtual pixels that don't exist. We do know, however, where the "real" source pixels were.
                //      From that we can calculate what part of the destination rectangle  *IS* in fact correct, and we do this by transposing
                //      the full clipped src region (namely: the srcRect) back to the destination.
                // What was there before this (old) region remains what it was.
                Rectangle dstReduceRect = new Rectangle(dstPos.X, dstPos.Y, srcRect.Width, srcRect.Height) ;
                PixelFiller.FillBackground(backgroundValue, dstPixels, dstExtent, fullDstRect, dstReduceRect) ;
            }
        }
      
        /// <summary>
        /// Convenience overload for callers that don't need the rectangle that received image data.
        /// </summary>
        public static void Shift(ImageType imageType, 
            Array srcPixels, Size srcExtent, int srcPixelDepth, Rectangle srcRect, PixelShift srcShift, 
            Array dstPixels, Size dstExtent, Point dstPos, uint backgroundValue) {
            Rectangle imageDataRect;
            Shift(imageType, srcPixels,srcExtent,srcPixelDepth, srcRect, srcShift,dstPixels,dstExtent, dstPos, backgroundValue, out imageDataRect);
        }

        public static void Shift(ImageType imageType, 
            Array srcPixels, Size srcExtent, int srcPixelDepth, Rectangle srcRect, PixelShift srcShift, 
            Array dstPixels, Size dstExtent, Point dstPos, uint backgroundValue, out Rectangle imageDataRect) {

            Rectangle dstRegion = new Rectangle(dstPos.X, dstPos.Y, srcRect.Width, srcRect.Height) ;
            // The extra half pixel moves the sample onto the pixel centre for the interpolator;
            // unlike Shift777 nothing is clipped here beforehand.
            RectangleF preciseShiftedSrcRect = new RectangleF(srcRect.X - srcShift.ShiftX - .5f, srcRect.Y - srcShift.ShiftY - .5f, srcRect.Width, srcRect.Height) ;
            PixelInterpolator.Interpolate(imageType, new InterpolationMethod(2), 
                srcPixels, srcExtent, srcPixelDepth, preciseShiftedSrcRect,
                dstPixels, dstExtent, dstRegion, backgroundValue, out imageDataRect) ;
        }

    } // class PixelShifter
} // namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
