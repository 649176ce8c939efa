using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    public static class PixelCopier
    {
        /// <summary>
        /// Copy the content of the region defined by <paramref name="srcRect"/> to <paramref name="dstPixels"/> at the position
        /// defined by <paramref name="dstPos"/>.
        /// The regions are clipped against either the size of the respective buffer or the region specified.
        /// NOTE: The underlying pixel depth is not changed.
        /// </summary>
        /// <param name="imageType">defines the format of the source image: this is used to divide  sourcePixels into 8Bit Units</param>
        /// <param name="srcPixels">buffer with pixels to be copied: it's size has to be the a 8bit multiple of the <see cref="ImageType" /> given</param>
        /// <param name="srcExtent">the extent of the source image</param>
        /// <param name="srcRect">defines the region of sourcePixels that is to be copied</param>
        /// <param name="dstPixels">buffer to which sourcePixels are to be written</param>
        /// <param name="dstExtent">the outer extent of the writeable display</param>
        /// <param name="dstPos">defines at which position paramter srcRect has to be inserted in the writeable display</param>
        public static void Copy(ImageType imageType, 
                                 Array srcPixels, Size srcExtent, Rectangle srcRect,
                                 Array dstPixels, Size dstExtent, Point dstPos)
        {
            // call unmanaged code, and if not available, use managed code
            if (Ipp.PixelCopier.Copy(imageType, 
                                 srcPixels, srcExtent, srcRect,
                                 dstPixels, dstExtent, dstPos))
            {
                return;
            }

            // After clipping, a non-positive width or height means the regions do not overlap and
            // nothing is copied.
            ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);
            if (srcRect.Width > 0 && srcRect.Height > 0)
            { // something to copy...
                // Indices are in pixels, with the extent width as the row stride for both buffers;
                // unlike PixelAddSub there is no separate row length.
                Int32 sourceIndex = srcRect.Y * srcExtent.Width + srcRect.X;
                Int32 destIndex = dstPos.Y * dstExtent.Width + dstPos.X;

                if (imageType == ImageType.ByteGray)
                {
                    // Copying rows from top to bottom is only safe when the destination does not
                    // start after the source; this matters when srcPixels and dstPixels are the
                    // same array.
                    if (destIndex <= sourceIndex)
                    {
                        // we can do ascending copy
                        long endIndex = sourceIndex + srcRect.Height * srcExtent.Width;
                        int srcEndIndex = sourceIndex + srcRect.Width;
                        while (sourceIndex < endIndex)
                        {
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex, srcEndIndex, destIndex);

                            sourceIndex += srcExtent.Width;
                            srcEndIndex += srcExtent.Width;
                            destIndex += dstExtent.Width;
                        }
                    }
                    else if (sourceIndex < destIndex)
                    {
                        // we do descending copy
                        int srcStartIndex = sourceIndex;
                        // Starting at the last row and moving upward avoids overwriting source
                        // rows that have not yet been copied when the buffers are shared and the
                        // destination lies later.
                        sourceIndex += (srcRect.Height - 1) * srcExtent.Width;
                        Int32 srcEndIndex = sourceIndex + srcRect.Width;

                        destIndex += (srcRect.Height - 1) * dstExtent.Width;
                        while (srcStartIndex <= sourceIndex)
                        {
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex, srcEndIndex, destIndex);

                            sourceIndex -= srcExtent.Width;
                            srcEndIndex -= srcExtent.Width;
                            destIndex -= dstExtent.Width;
                        }
                    }
                }
                else if (imageType == ImageType.ShortGray)
                {
                    if (destIndex <= sourceIndex)
                    {
                        // we can do ascending copy
                        long endIndex = sourceIndex + srcRect.Height * srcExtent.Width;
                        int srcEndIndex = sourceIndex + srcRect.Width;
                        while (sourceIndex < endIndex)
                        {
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex, srcEndIndex, destIndex);

                            sourceIndex += srcExtent.Width;
                            srcEndIndex += srcExtent.Width;
                            destIndex += dstExtent.Width;
                        }
                    }
                    else if (sourceIndex < destIndex)
                    {
                        // we do descending copy
                        int srcStartIndex = sourceIndex;
                        sourceIndex += (srcRect.Height - 1) * srcExtent.Width;
                        Int32 srcEndIndex = sourceIndex + srcRect.Width;

                        destIndex += (srcRect.Height - 1) * dstExtent.Width;
                        while (srcStartIndex <= sourceIndex)
                        {
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex, srcEndIndex, destIndex);

                            sourceIndex -= srcExtent.Width;
                            srcEndIndex -= srcExtent.Width;
                            destIndex -= dstExtent.Width;
                        }
                    }
                }
                else if (imageType == ImageType.IntGray || imageType == ImageType.IntRGB)
                {
                    if (destIndex <= sourceIndex)
                    {
                        // we can do ascending copy
                        long endIndex = sourceIndex + srcRect.Height * srcExtent.Width;
                        int srcEndIndex = sourceIndex + srcRect.Width;
                        while (sourceIndex < endIndex)
                        {
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex, srcEndIndex, destIndex);

                            sourceIndex += srcExtent.Width;
                            srcEndIndex += srcExtent.Width;
                            destIndex += dstExtent.Width;
                        }
                    }
                    else if (sourceIndex < destIndex)
                    {
                        // we do descending copy
                        int srcStartIndex = sourceIndex;
                        sourceIndex += (srcRect.Height - 1) * srcExtent.Width;
                        Int32 srcEndIndex = sourceIndex + srcRect.Width;

                        destIndex += (srcRect.Height - 1) * dstExtent.Width;
                        while (srcStartIndex <= sourceIndex)
                        {
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex, srcEndIndex, destIndex);

                            sourceIndex -= srcExtent.Width;
                            srcEndIndex -= srcExtent.Width;
                            destIndex -= dstExtent.Width;
                        }
                    }
                }
                else if (imageType == ImageType.Byte3RGBPi)
                {
                    if (destIndex <= sourceIndex)
                    {
                        // we can do ascending copy
                        long endIndex = sourceIndex + srcRect.Height*srcExtent.Width;
                        int srcEndIndex = sourceIndex + srcRect.Width;
                        while (sourceIndex < endIndex)
                        {
                            // Byte3RGBPi stores three bytes per pixel, so the pixel indices are
                            // scaled by 3 into byte offsets; e.g. pixel 10 starts at byte 30.
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex * 3, srcEndIndex * 3, destIndex * 3);

                            sourceIndex += srcExtent.Width;
                            srcEndIndex += srcExtent.Width;
                            destIndex += dstExtent.Width;
                        }
                    }
                    else if(sourceIndex < destIndex)
                    {
                        // we do descending copy
                        int srcStartIndex = sourceIndex;
                        sourceIndex += (srcRect.Height-1) * srcExtent.Width;
                        Int32 srcEndIndex = sourceIndex + srcRect.Width;

                        destIndex += (srcRect.Height-1) * dstExtent.Width;
                        while (srcStartIndex <= sourceIndex)
                        {
                            SpanCopy.Copy(srcPixels, dstPixels, sourceIndex * 3, srcEndIndex * 3, destIndex * 3);

                            sourceIndex -= srcExtent.Width;
                            srcEndIndex -= srcExtent.Width;
                            destIndex -= dstExtent.Width;
                        }
                    }
                }
                else
                {
                    // Only gray and RGB types handled above can be copied by the managed path.
                    throw new ArgumentException("invalid imageType:" + imageType);
                }
            }
        }
    }
}
