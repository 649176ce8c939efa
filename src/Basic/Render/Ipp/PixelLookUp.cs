/*
 * Maps source pixels through a lookup table into a destination via IppWrapper, for a fixed set of
 * source and destination image-type pairs. Each LookUp overload checks that the wrapper is enabled
 * and new enough, clips the source rectangle and destination position against both extents with
 * ClipUtil, then dispatches on the type pair to a matching IppWrapper.LookUp call. True means the
 * request was handled, including when clipping left nothing to copy. False means the type pair or
 * wrapper state is not supported and nothing was written. LookUp8ToXRGB is a one-row shortcut that
 * maps bytes into 32-bit pixels.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp
{
    public static class PixelLookUp
    {
        /// <summary>
        /// Handled pairs: ByteGray to ByteGray or 32-bit, ShortGray to ByteGray, ShortGray or
        /// 32-bit, Byte3RGBPi to IntRGB (and to itself in test mode only), and IntRGB to IntRGB;
        /// IntRGB and IntARGB destinations share one call.
        /// </summary>
        public static bool LookUp(ImageType srcImageType, Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, ImageType dstImageType, Array dstPixels, Size dstExtent, Point dstPos, Array lut)
        {
            if (!IppWrapper.Enabled)
                return false;

            // Outside test mode, wrapper versions below 53 are declined for every type pair.
            if (!IppWrapper.TestMode && IppWrapper.VersionNumber < 53)
                return false;

            // srcRect and dstPos are passed by ref, so every wrapper call below receives the
            // clipped values.
            ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);

            // Null arrays or an empty clip count as handled with nothing written, so the caller
            // gets true instead of falling back.
            if (srcPixels == null || dstPixels == null || srcRect.Width <= 0 || srcRect.Height <= 0)
                return true;

            if (srcImageType == ImageType.ByteGray)
            {
                if (dstImageType == ImageType.ByteGray)
                {
                    IppWrapper.LookUp8To8(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
                else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
                {
                    IppWrapper.LookUp8To32(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
            }
            else if (srcImageType == ImageType.ShortGray)
            {
                if (dstImageType == ImageType.ByteGray)
                {
                    IppWrapper.LookUp16To8(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
                else if (dstImageType == ImageType.ShortGray)
                {
                    IppWrapper.LookUp16To16(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
                else if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
                {
                    IppWrapper.LookUp16To32(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
            }
            else if (srcImageType == ImageType.Byte3RGBPi)
            {
                if (dstImageType == ImageType.Byte3RGBPi)
                {
                    // RGB-to-RGB lookup is used only in test mode; otherwise the request is
                    // declined.
                    if (!IppWrapper.TestMode)
                        return false;
                    IppWrapper.LookUpRGBToRGB(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
                if (dstImageType == ImageType.IntRGB)
                {
                    IppWrapper.LookUpRGBToXRGB(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
            }
            else if (srcImageType == ImageType.IntRGB)
            {
                if(dstImageType == ImageType.IntRGB) 
                {
                    if (!IppWrapper.TestMode && IppWrapper.VersionNumber < 53)
                        return false;
                    IppWrapper.LookUpXRGBToXRGB(srcPixels, srcExtent, srcDepth, srcRect, dstPixels, dstExtent, dstPos, lut);
                    return true;
                }
            }

            // Any type pair not matched above ends here, after clipping but before any pixel is
            // written.
            return false;
        }

        /// <summary>
        /// Writes into raw 32-bit memory at dstPtr whose rows are pitchInBytes apart; only ByteGray
        /// or ShortGray sources into IntRGB or IntARGB are handled.
        /// </summary>
        public unsafe static bool LookUp(ImageType srcImageType, Array srcPixels, Size srcExtent, int srcDepth, Rectangle srcRect, ImageType dstImageType, uint* dstPtr, 
            Size dstExtent, int pitchInBytes, Point dstPos, Array lut)
        {
            if (!IppWrapper.Enabled)
                return false;

            if (!IppWrapper.TestMode && IppWrapper.VersionNumber < 53)
                return false;

            ClipUtil.ClipRectangleAtPosition(srcExtent, ref srcRect, dstExtent, ref dstPos);

            // A null source or an empty clip is reported as handled with nothing written.
            if (srcPixels == null || srcRect.Width <= 0 || srcRect.Height <= 0)
                return true;

            if (srcImageType == ImageType.ByteGray)
            {
                if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
                {
                    IppWrapper.LookUp8To32(srcPixels, srcExtent, srcDepth, srcRect, dstPtr, pitchInBytes, dstPos, lut);
                    return true;
                }
            }
            else if (srcImageType == ImageType.ShortGray)
            {
                if (dstImageType == ImageType.IntRGB || dstImageType == ImageType.IntARGB)
                {
                    IppWrapper.LookUp16To32(srcPixels, srcExtent, srcDepth, srcRect, dstPtr, pitchInBytes, dstPos, lut);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Treats srcPixels and dstPixels as one-row images of width length and maps length bytes
        /// starting at offset into 32-bit values at the same offset, with depth 8; no clipping is
        /// done here, unlike in the LookUp overloads.
        /// </summary>
        internal static bool LookUp8ToXRGB(byte[] srcPixels, uint[] dstPixels, uint[] xrgbLut, int offset, int length)
        {
            if (!IppWrapper.Enabled)
                return false;            
            if (!IppWrapper.TestMode && IppWrapper.VersionNumber < 53)
                return false;
            IppWrapper.LookUp8To32(srcPixels, new Size(length,1), 8, new Rectangle(offset, 0, length,1), dstPixels, new Size(length,1), new Point(offset,0), xrgbLut);
            return true;
        }
    }
}
