using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp
{
    /// <summary>
    /// Provides fast pixel copy. See <see cref="IppWrapper.Copy8To8"/>
    /// </summary>
    public static class PixelCopier
    {
        #region pixelCopies
        /// <summary>
        /// See <see cref="IppWrapper.Copy8To8"/>
        /// </summary>
        /// <param name="imageType">type of image.</param>
        /// <param name="srcPixels">source pixels</param>
        /// <param name="srcSize">size of the source image for which the rectangle is relative to.</param>
        /// <param name="srcRect">rectangle to copy</param>
        /// <param name="dstPixels">destination pixels</param>
        /// <param name="dstSize">destination size</param>
        /// <param name="dstPos">destination position</param>
        /// <returns>true if the wrapper succeeded else false</returns>
        public static bool Copy(ImageType imageType, Array srcPixels, Size srcSize, Rectangle
            srcRect, Array dstPixels, Size dstSize, Point dstPos)
        {
            // False when the native library is disabled, so the caller falls back to its managed
            // copy.
            if (!IppWrapper.Enabled)
            {
                return false;
            }
            // Clipping may shrink srcRect and move dstPos so both stay inside their images; a copy
            // that is clipped away completely still returns true.
            ClipUtil.ClipRectangleAtPosition(srcSize, ref srcRect, dstSize, ref dstPos);
            if (srcRect.Width > 0 && srcRect.Height > 0)
            {
                if (imageType == ImageType.ByteGray)
                {
                    IppWrapper.Copy8To8((byte[])srcPixels, srcSize, srcRect, 
                        (byte[])dstPixels, dstSize, dstPos);
                }
                else if (imageType == ImageType.ShortGray)
                {
                    IppWrapper.Copy16To16((UInt16[])srcPixels, srcSize, srcRect, 
                        (UInt16[])dstPixels, dstSize, dstPos);
                }
                else if (imageType == ImageType.IntGray || imageType == ImageType.IntRGB)
                {
                    IppWrapper.Copy32To32((UInt32[])srcPixels, srcSize, srcRect, 
                        (UInt32[])dstPixels, dstSize, dstPos);
                }
                else if (imageType == ImageType.Byte3RGBPi)
                {
                    // Packed 3-byte RGB is copied as 8-bit data three times as wide, so all x
                    // coordinates and widths are multiplied by 3.
                    IppWrapper.Copy8To8((Byte[])srcPixels, new Size(srcSize.Width * 3, srcSize.Height), 
                    new Rectangle(srcRect.X * 3, srcRect.Y, srcRect.Width * 3, srcRect.Height), 
                    (Byte[])dstPixels, new Size(dstSize.Width * 3, dstSize.Height), 
                    new Point(dstPos.X * 3, dstPos.Y));
                }
                else
                {
                    // Only unsupported image types return false while the wrapper is enabled.
                    return false;
                }
            }
            return true;
        }
        #endregion pixelCopies
   }
}
