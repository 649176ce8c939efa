/*
 * Sharpens a rectangle of single-channel grayscale pixels through the IPP wrapper and writes the
 * result into a destination buffer. Filter decides whether IPP applies at all, then routes to a
 * NonAdaptive or Harmonize overload according to the runtime array type. Each ushort path first
 * widens the source rectangle with EnlargeSrcRect so the box kernel has real neighbours at the
 * edges. It then converts that rectangle to a float buffer, box-blurs a second float copy,
 * combines the blur with the original, clamps to the bit depth and converts back only the
 * rectangle that was asked for. The two float buffers come from ArrayFactory and are handed back
 * with ReUse at the end.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp
{
    public static partial class PixelUnsharpMask
    {
        #region PRIVATE
        #region PRIVATE METHODS

        /// <summary>
        /// Grows srcRect by the kernel's reach on each side, stopping at the image border, so the
        /// box filter can read neighbours around the requested pixels. Left and top grow by up to
        /// size/2, and right and bottom by up to (size-1)/2, matching the anchor at size/2. For an
        /// even kernel of 4 that is 2 before and 1 after.
        /// </summary>
        private static Rectangle EnlargeSrcRect(Rectangle srcRect, Size srcExtent, Size kernelSize)
        {
            // Enlarge srcRect to the left.
            int left = srcRect.X;
            // The loop body is empty: the header steps left down once per pass until half the
            // kernel is used or column 0 is reached. Example: with X=1 and a width-5 kernel, left
            // moves only to 0.
            for (int i = 0; i < kernelSize.Width / 2 && left > 0; ++i, --left);

            // Enlarge srcRect to the top.
            int top = srcRect.Y;
            for (int i = 0; i < kernelSize.Height / 2 && top > 0; ++i, --top);

            // Enlarge srcRect to the right.
            int width = srcRect.Width + (srcRect.X - left);
            // Width first absorbs the columns gained on the left, then grows right while the right
            // edge stays inside srcExtent. Continuing the example with width 10 and extent 20:
            // 10+1 gives 11, then two more steps give 13.
            for (int i = 0; i < (kernelSize.Width - 1) / 2 && (width + left) < srcExtent.Width; ++i, ++width);

            // Enlarge srcRect to the bottom.
            int height = srcRect.Height + (srcRect.Y - top);
            for (int i = 0; i < (kernelSize.Height - 1) / 2 && (height + top) < srcExtent.Height; ++i, ++height);

            return new Rectangle(left, top, width, height);
        }

        #endregion

        #endregion

        #region PUBLIC METHODS

        /// <summary>
        /// Returns false when IPP is not used, so the caller can take another path, and true once a
        /// filter has run. Outside test mode, only sources deeper than 8 bits and only the
        /// NonAdaptive type reach IPP. Image types other than ByteGray and ShortGray also return
        /// false. convolutionFactor and offset matter only to Harmonize.
        /// </summary>
        public static bool Filter(ImageType imageType, FilterType filterType, Size kernelSize, float gain, float convolutionFactor, float offset,
                    Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, Array dstPixels, Size dstExtent, Point dstPos)
        {
            // If IPP is disabled, go no further.
            if (IppWrapper.Enabled == false)
            {
                return false;
            }

            // If we are not in test mode and the source image depth is 8 bits or less, go no further.
            if (!IppWrapper.TestMode && srcDepth <= 8)
            {
                return false;
            }

            // If we are not in test mode and the filter type is Harmonize, go no further.  We only want to use IPP for Non-Adaptive.
            if (!IppWrapper.TestMode && filterType == FilterType.Harmonize)
            {
                return false;
            }

            if (imageType == ImageType.ByteGray || imageType == ImageType.ShortGray)
            {
                    switch (filterType)
                    {
                        case FilterType.NonAdaptive:
                            NonAdaptive(kernelSize, gain, srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos);
                            break;

                        case FilterType.Harmonize:
                            Harmonize(kernelSize, gain, convolutionFactor, offset, srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos);
                            break;

                        default:
                            // Any filter type other than the two handled throws here rather than
                            // returning false.
                            throw new Exception("Unsupported filter type: " + filterType);
                    }

                    return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the typed overload from the runtime type of srcPixels; dstPixels is cast to the
        /// same element type, so a mismatched destination fails at the cast.
        /// </summary>
        private static void NonAdaptive(Size kernelSize, float gain, Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, Array dstPixels, Size dstExtent, Point dstPos)
        {
            if (srcPixels.GetType() == typeof(byte[]))
            {
                NonAdaptive(kernelSize, gain, (byte[])srcPixels, srcExtent, srcDepth, srcRect, (byte[])dstPixels, dstExtent, dstPos);
                return;
            }
            if (srcPixels.GetType() == typeof(ushort[]))
            {
                NonAdaptive(kernelSize, gain, (ushort[])srcPixels, srcExtent, srcDepth, srcRect, (ushort[])dstPixels, dstExtent, dstPos);
                return;
            }
            // Any element type other than byte or ushort throws.
            throw new Exception("Unsupported pixel type: " + srcPixels.GetType().Name);
        }

        /// <summary>
        /// Same dispatch as NonAdaptive, also forwarding the two factors that only Harmonize uses.
        /// </summary>
        private static void Harmonize(Size kernelSize, float gain, float convolutionFactor, float offset, 
                                      Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, Array dstPixels, Size dstExtent, Point dstPos)
        {
            if (srcPixels.GetType() == typeof(byte[]))
            {
                Harmonize(kernelSize, gain, convolutionFactor, offset, (byte[])srcPixels, srcExtent, srcDepth, srcRect, (byte[])dstPixels, dstExtent, dstPos);
                return;
            }
            if (srcPixels.GetType() == typeof(ushort[]))
            {
                Harmonize(kernelSize, gain, convolutionFactor, offset, (ushort[])srcPixels, srcExtent, srcDepth, srcRect, (ushort[])dstPixels, dstExtent, dstPos);
                return;
            }
            throw new Exception("Unsupported pixel type: " + srcPixels.GetType().Name);
        }

        /// <summary>
        /// Unsharp mask: result = src + gain * (src - boxBlur), clamped to [0, 2^srcDepth - 1] and
        /// rounded to nearest. Pixels of the enlarged rectangle on which the kernel cannot be
        /// centred keep their original value. Returns without touching dst if the rectangle is too
        /// small for the kernel or a buffer cannot be allocated.
        /// </summary>
        private static unsafe void NonAdaptive(Size theKernelSize, float gain, ushort[] src, Size srcExtent, int srcDepth, Rectangle srcRect, ushort[] dst, Size dstExtent, Point dstPos)
        {
            // ClipUtil adjusts srcRect and dstPos by reference, and every later size and offset is
            // taken from the adjusted values.
            Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom.ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);

            IppiSize kernelSize = new IppiSize(theKernelSize);

            Rectangle origSrcRect = srcRect;

            srcRect = EnlargeSrcRect(srcRect, srcExtent, theKernelSize);
            // Records how many columns and rows were added on the left and top, so the original
            // rectangle can be found again inside the enlarged buffers.
            Size offset = new Size(origSrcRect.X - srcRect.X, origSrcRect.Y - srcRect.Y);

            // The kernel needs kW/2 + (kW-1)/2 margin columns, and likewise for rows. With a 5x5
            // kernel that margin is 4, so an enlarged width or height of 4 or less would leave an
            // empty or negative filter region.
            if (srcRect.Width <= kernelSize.Width / 2 + (kernelSize.Width - 1) / 2 ||
                srcRect.Height <= kernelSize.Height / 2 + (kernelSize.Height - 1) / 2)
            {
                return;
            }

            // Set dstRoiSize.
            IppiSize dstRoiSize = new IppiSize(srcRect.Width - kernelSize.Width / 2 - (kernelSize.Width - 1) / 2, srcRect.Height - kernelSize.Height / 2 - (kernelSize.Height - 1) / 2);

            // Set anchorPoint.
            IppiPoint anchorPoint = new IppiPoint(kernelSize.Width / 2, kernelSize.Height / 2);

            // Both buffers cover the whole enlarged rectangle, packed with a row length of
            // srcRect.Width, which is why every float step below is srcRect.Width * 4 bytes.
            float[] src32s = (float[])Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.Create(typeof(float), srcRect.Width *  srcRect.Height);
            float[] blurArray = (float[])Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.Create(typeof(float), srcRect.Width * srcRect.Height);
            // On allocation failure the method only traces and returns, leaving dst unchanged.
            if (src32s == null || blurArray == null)
            {
                Trace.WriteLine("no memory exeption");
                return;
            }

            // Pin src.
            fixed (ushort* pSrc = &src[0])
            {
                // Top-left of the enlarged rectangle inside the full source. Source rows are
                // srcExtent.Width ushorts apart, hence the step of srcExtent.Width * 2 bytes.
                ushort* pSrcRect = pSrc + srcExtent.Width * srcRect.Y + srcRect.X;

                // Convert src16u to src32s.
                fixed (float* pSrc32s = &src32s[0])
                {
                    IppWrapper.ippiConvert_16u32f_C1R(
                        pSrcRect, srcExtent.Width * 2,
                        pSrc32s, srcRect.Width * 4,
                        new IppiSize(srcRect.Size));

                    // The copy below gives the border ring, which the box filter does not write,
                    // its original values, so those pixels come out unsharpened rather than
                    // undefined.
                    fixed (float* pBlurArray = &blurArray[0])
                    {
                        // Initialize blurArray to src32s.
                        IppWrapper.ippiCopy_32f_C1R(
                            pSrc32s, srcRect.Width * 4,
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size));

                        // Both pointers skip kH/2 rows and kW/2 columns, the anchor, so the filter
                        // reads its whole window from inside the buffer and writes only the
                        // dstRoiSize interior.
                        float* pCopyRect = pSrc32s + srcRect.Width * (kernelSize.Height / 2) + kernelSize.Width / 2;
                        float* pBlurArrayWithOffset = pBlurArray + srcRect.Width * (kernelSize.Height / 2) + kernelSize.Width / 2;

                        // Filter image data.
                        IppWrapper.ippiFilterBox_32f_C1R(
                            pCopyRect, srcRect.Width * 4,
                            pBlurArrayWithOffset, srcRect.Width * 4,
                            dstRoiSize,
                            kernelSize,
                            anchorPoint);

                        // With weight alpha = 1 + gain, AddWeighted replaces blur by blur*(1 -
                        // alpha) + src*alpha, which equals src + gain*(src - blur). Example: gain
                        // 0.5, src 100 and blur 80 give 150 - 40 = 110.
                        IppWrapper.ippiAddWeighted_32f_C1IR(
                            pSrc32s, srcRect.Width * 4,
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size),
                            1 + gain);

                        // Largest value the stated bit depth can hold; for srcDepth 12 that is
                        // 4095, so values below 0 become 0 and values above become 4095.
                        float scaleMax = (1 << srcDepth) - 1;

                        // Clamp to valid data range.
                        IppWrapper.ippiThreshold_LTValGTVal_32f_C1IR(
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size),
                            0, 0, scaleMax, scaleMax);

                        // Pin dst.
                        fixed (ushort* pDst = &dst[0])
                        {
                            // Reads from the original rectangle's position within the enlarged
                            // buffer and writes only origSrcRect.Size pixels to dst at dstPos, so
                            // the added margin never reaches dst.
                            IppWrapper.ippiConvert_32f16u_C1R(
                                pBlurArray + srcRect.Width * offset.Height + offset.Width, srcRect.Width * 4,
                                pDst + dstExtent.Width * dstPos.Y + dstPos.X, dstExtent.Width * 2,
                                new IppiSize(origSrcRect.Size),
                                IppWrapper.IppRoundMode.ippRndNear);
                        }

                    }
                }
            }
            // Both float buffers go back to ArrayFactory for later Create calls.
            Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.ReUse(src32s);
            Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.ReUse(blurArray);
        }


        /// <summary>
        /// Computes gain * (src - convolutionFactor * boxBlur) + offset * (2^srcDepth - 1), then
        /// clamps and rounds as NonAdaptive does. Unlike NonAdaptive, the border ring is also
        /// transformed, because the scaling, subtraction and offset run over the whole enlarged
        /// rectangle. There the result is gain * (1 - convolutionFactor) * src + offset.
        /// </summary>
        private static unsafe void Harmonize(Size theKernelSize, float gain, float convolutionFactor, float offset, ushort[] src, Size srcExtent, int srcDepth, Rectangle srcRect, ushort[] dst, Size dstExtent, Point dstPos)
        {
            Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom.ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);

            // Set gain.
            float _gain = gain;

            // Set convolutionFactor.
            float _convolutionFactor = convolutionFactor;

            // Set offset to scaleMax * offset.
            float _offset = offset;
            // offset arrives as a fraction of full scale; for srcDepth 12 and offset 0.25 this
            // gives 4095 * 0.25 = 1023.75.
            _offset *= (1 << srcDepth) - 1;

            IppiSize kernelSize = new IppiSize(theKernelSize);

            Rectangle origSrcRect = srcRect;

            srcRect = EnlargeSrcRect(srcRect, srcExtent, theKernelSize);
            // offset2 plays the role that offset plays in NonAdaptive, since offset here already
            // names the intensity shift.
            Size offset2 = new Size(origSrcRect.X - srcRect.X, origSrcRect.Y - srcRect.Y);

            if (srcRect.Width <= kernelSize.Width / 2 + (kernelSize.Width - 1) / 2 ||
                srcRect.Height <= kernelSize.Height / 2 + (kernelSize.Height - 1) / 2)
            {
                return;
            }

            // Set dstRoiSize.
            IppiSize dstRoiSize = new IppiSize(srcRect.Width - kernelSize.Width / 2 - (kernelSize.Width - 1) / 2, srcRect.Height - kernelSize.Height / 2 - (kernelSize.Height - 1) / 2);

            // Set anchorPoint.
            IppiPoint anchorPoint = new IppiPoint(kernelSize.Width / 2, kernelSize.Height / 2);

            float[] src32s = (float[])Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.Create(typeof(float), srcRect.Width *  srcRect.Height);
            float[] blurArray = (float[])Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.Create(typeof(float), srcRect.Width * srcRect.Height);
            if (src32s == null || blurArray == null)
            {
                Trace.WriteLine("no memory exeption");
                return;
            }

            // Pin src.
            fixed (ushort* pSrc = &src[0])
            {
                ushort* pSrcRect = pSrc + srcExtent.Width * srcRect.Y + srcRect.X;

                // Convert src16u to src32s.
                fixed (float* pSrc32s = &src32s[0])
                {
                    IppWrapper.ippiConvert_16u32f_C1R(
                        pSrcRect, srcExtent.Width * 2,
                        pSrc32s, srcRect.Width * 4,
                        new IppiSize(srcRect.Size));

                    fixed (float* pBlurArray = &blurArray[0])
                    {
                        // Initialize blurArray to src32s.
                        IppWrapper.ippiCopy_32f_C1R(
                            pSrc32s, srcRect.Width * 4,
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size));

                        float* pCopyRect = pSrc32s + srcRect.Width * (kernelSize.Height / 2) + kernelSize.Width / 2;
                        float* pBlurArrayWithOffset = pBlurArray + srcRect.Width * (kernelSize.Height / 2) + kernelSize.Width / 2;

                        // Filter image data.
                        IppWrapper.ippiFilterBox_32f_C1R(
                            pCopyRect, srcRect.Width * 4,
                            pBlurArrayWithOffset, srcRect.Width * 4,
                            dstRoiSize,
                            kernelSize,
                            anchorPoint);

                        // Apply convolution factor.
                        IppWrapper.ippiMulC_32f_C1IR(
                            _convolutionFactor,
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size));

                        // Subtract convolution from original data.
                        IppWrapper.ippiSub_32f_C1IR(
                            pSrc32s, srcRect.Width * 4,
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size));

                        // Scaling factor.
                        IppWrapper.ippiMulC_32f_C1IR(
                            -_gain,
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size));
                        
                        // Offset.
                        IppWrapper.ippiAddC_32f_C1IR(
                            _offset,
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size));

                        // At this point blur holds -gain * (convolutionFactor * blur - src) +
                        // shift: the in-place Sub leaves blur minus src, and the -gain multiply
                        // flips the sign back. Example: gain 2, factor 0.8, src and blur both
                        // 1000, depth 12 and offset 0.25 give 2 * (1000 - 800) + 1023.75 =
                        // 1423.75, which lies inside [0, 4095] and is stored as 1424.
                        float scaleMax = (1 << srcDepth) - 1;

                        // Clamp to valid data range.
                        IppWrapper.ippiThreshold_LTValGTVal_32f_C1IR(
                            pBlurArray, srcRect.Width * 4,
                            new IppiSize(srcRect.Size),
                            0, 0, scaleMax, scaleMax);

                       
                        // Pin dst.
                        fixed (ushort* pDst = &dst[0])
                        {
                            // As in NonAdaptive, only the original rectangle is written, with
                            // offset2 skipping the margin.
                            IppWrapper.ippiConvert_32f16u_C1R(
                                pBlurArray + srcRect.Width * offset2.Height + offset2.Width, srcRect.Width * 4,
                                pDst + dstExtent.Width * dstPos.Y + dstPos.X, dstExtent.Width * 2,
                                new IppiSize(origSrcRect.Size),
                                IppWrapper.IppRoundMode.ippRndNear);
                        }

                    }  // pBlurArray
                }  // pSrc32s
            }  // pSrc
            // Both buffers go back to ArrayFactory, as in NonAdaptive.
            Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.ReUse(src32s);
            Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.ArrayFactory.ReUse(blurArray);
        }



        #endregion
    }
}
