using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp
{
    /// <summary>
    /// Provides fast rectangular pixel fills. See <see cref="IppWrapper.Fill"/>
    /// </summary>
    public static class PixelFiller
    {
        #region Pixel fills
        /// <summary>
        /// See <see cref="IppWrapper.Fill"/>
        /// </summary>
        /// <param name="val">value to use for filling</param>
        /// <param name="dstPixels">destination image pixels</param>
        /// <param name="dstSize">destination image size.</param>
        /// <param name="dstRect">rectangle to set</param>
        /// <returns>true if the IPP wrapper is in use else false</returns>
        public static bool Fill(UInt32 val, Array dstPixels, Size dstSize, Rectangle dstRect)
        {
            // False only when the native library is disabled; a fill clipped to nothing still
            // returns true.
            if (!IppWrapper.Enabled)
            {
                return false;
            }
            // Clipping to the image keeps the native fill from writing outside the array.
            ClipUtil.ClipRectangleToSize(ref dstRect, dstSize);
            if (dstRect.Width > 0 && dstRect.Height > 0)
            {
                IppWrapper.Fill(val, (Array)dstPixels, dstSize, dstRect);
            }
            return true;
        }
        /// <summary>
        /// See <see cref="IppWrapper.Fill"/>
        /// </summary>
        /// <param name="val">the color to fill with</param>
        /// <param name="dstPixels">the pixels to fill</param>
        /// <param name="dstSize">the extent of the destination image</param>
        /// <param name="dstRect">the rectangle to fill</param>
        /// <returns>true if the wrapper succeeded else false</returns>
        public static bool FillRGB8(Color val, Byte[] dstPixels, Size dstSize, Rectangle dstRect)
        {
            if (!IppWrapper.Enabled)
            {
                return false;
            }
            ClipUtil.ClipRectangleToSize(ref dstRect, dstSize);
            if (dstRect.Width > 0 && dstRect.Height > 0)
            {
                // The color is passed as its ARGB value, and the image type tells the wrapper how
                // to lay out the channels.
                IppWrapper.Fill(ImageType.Byte3RGBPi, (UInt32)val.ToArgb(), (Array)dstPixels, dstSize, dstRect);
            }
            return true;
        }
        /// <summary>
        /// See <see cref="IppWrapper.Fill"/>
        /// </summary>
        /// <param name="val">the color to fill with</param>
        /// <param name="dstPixels">the pixels to fill</param>
        /// <param name="dstSize">the extent of the destination image</param>
        /// <param name="dstRect">the rectangle to fill</param>
        /// <returns>true if the wrapper succeeded else false</returns>
        public static bool FillRGB24(Color val, UInt32[] dstPixels, Size dstSize, Rectangle dstRect)
        {
            if (!IppWrapper.Enabled)
            {
                return false;
            }
            ClipUtil.ClipRectangleToSize(ref dstRect, dstSize);
            if (dstRect.Width > 0 && dstRect.Height > 0)
            {
                IppWrapper.Fill(ImageType.IntRGB, (UInt32)val.ToArgb(), (Array)dstPixels, dstSize, dstRect);
            }
            return true;
        }
        #endregion Pixel fills
    }
}
