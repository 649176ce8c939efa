/*
 * Combines a super image over an under image into a destination via IppWrapper, using either a
 * color key with constant alpha or per-pixel alpha. Both Merge overloads clip srcRect and dstPos
 * with ClipUtil, read super and under at the same srcRect location, and write srcRect.Size pixels
 * at dstPos. The managed-array overload handles only the case where all three images are 32-bit
 * RGB or ARGB. The pointer overload dispatches on the under image type alone, to 32-bit, 8-bit or
 * 16-bit gray merges. True means handled, also when clipping leaves nothing, and false means
 * unsupported or the wrapper is disabled.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp
{
    public static class PixelMerger
    {
        public static bool Merge(ImageType superImageType, Array superPixels, Size superSize, int superDepth, Rectangle srcRect,                                 
                                 ImageType underImageType, Array underPixels, Size underSize, int underDepth,                                  
                                 ImageType dstImageType, Array dstPixels, Size dstSize, int dstDepth, Point dstPos,
                                 Color colorKey, float alpha)
        {
            if (!IppWrapper.Enabled)
                return false;

            // Clips against the under image's size; both sources are then read at
            // srcRect.Location.
            ClipUtil.ClipRectangleAtPosition(underSize, ref srcRect, dstSize, ref dstPos);

            // Null arrays or an empty clip are reported as handled with nothing written.
            if (underPixels == null || superPixels == null || dstPixels == null || srcRect.Width <= 0 || srcRect.Height <= 0)
                return true;

            if (underImageType == ImageType.IntRGB || underImageType == ImageType.IntARGB)
            {
                if (superImageType == ImageType.IntRGB || superImageType == ImageType.IntARGB)
                {
                    if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
                    { 
                        // All three buffers go to the wrapper as uint[] through as, and both
                        // sources are read from the same srcRect.Location.
                        IppWrapper.MergeXRGB(superPixels as uint[], superSize, srcRect.Location, underPixels as uint[], underSize, srcRect.Location,                                             
                                             dstPixels as uint[], dstSize, dstPos, srcRect.Size, colorKey, alpha);
                        return true;
                    }
                }
            }
            return false;
        }
        public unsafe static bool Merge(ImageType superImageType, void* superPixels, Size superSize, int superDepth, Rectangle srcRect,
                                     ImageType underImageType, void* underPixels, Size underSize, int underDepth,
                                     ImageType dstImageType, void* dstPixels, Size dstSize, int dstDepth, Point dstPos,
                                     Color colorKey, float alpha)
        {
            if (!IppWrapper.Enabled)
                return false;

            // This overload clips against the super image's size rather than the under image's.
            ClipUtil.ClipRectangleAtPosition(superSize, ref srcRect, dstSize, ref dstPos);

            if (underPixels == null || superPixels == null || dstPixels == null || srcRect.Width <= 0 || srcRect.Height <= 0)
                return true;

            if (underImageType == ImageType.IntRGB || underImageType == ImageType.IntARGB)
            {
                // A NaN alpha selects MergeARGB, which takes no color key or constant alpha; any
                // other value goes to MergeXRGB with colorKey and alpha.
                if (float.IsNaN(alpha))
                {
                    IppWrapper.MergeARGB((uint*)superPixels, superSize, srcRect.Location, (uint*)underPixels, underSize, srcRect.Location,
                                         (uint*)dstPixels, dstSize, dstPos, srcRect.Size);
                }
                else
                {
                    IppWrapper.MergeXRGB((uint*)superPixels, superSize, srcRect.Location, (uint*)underPixels, underSize, srcRect.Location,
                                         (uint*)dstPixels, dstSize, dstPos, srcRect.Size, colorKey, alpha);
                }
                return true;
            }
            else if (underImageType == ImageType.ByteGray)
            {
                // Gray merges take no color key, and a NaN alpha is sent as 1f: alpha NaN passes
                // 1f while alpha 0.5 passes 0.5.
                IppWrapper.Merge8((byte*)superPixels, superSize, srcRect.Location, (byte*)underPixels, underSize, srcRect.Location,
                                  (byte*)dstPixels, dstSize, dstPos, srcRect.Size, float.IsNaN(alpha) ? 1f : alpha);
                return true;
            }
            else if (underImageType == ImageType.ShortGray)
            {
                // Same alpha rule for 16-bit gray, with all three buffers read as ushort.
                IppWrapper.Merge16((ushort*)superPixels, superSize, srcRect.Location, (ushort*)underPixels, underSize, srcRect.Location,
                                   (ushort*)dstPixels, dstSize, dstPos, srcRect.Size, float.IsNaN(alpha) ? 1f : alpha);
                return true;
            }
            // Reached for any other under type; the super and destination types are not examined
            // in this overload.
            return false;
        }
        public static bool Stencil(ImageType srcImageType, Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
                                          ImageType dstImageType, Array dstPixels, Size dstSize, int dstDepth, Point dstPos, AbstractPixel stencilValue)
        {
            return false;
        }
    }
}
