using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp
{
    /// <summary>
    /// Entry points for fast adding and subtracting of pixels. No fast implementation is available,
    /// so callers always fall back to their own routines.
    /// </summary>
    public static class PixelAddSub
    {
        #region Add overlays and substracts blended
        /// <summary>
        /// Adds pixels and substracts pixels blended.
        /// </summary>
        /// <param name="imageType">type of image.</param>
        /// <param name="addFactor">add factor</param>
        /// <param name="subFactor">sub factor</param>
        /// <param name="offset">Offset.</param>
        /// <param name="addPixels">add pixels</param>
        /// <param name="subPixels">sub pixels</param>
        /// <param name="srcRowLength">source row length</param>
        /// <param name="srcExtent">source size</param>
        /// <param name="srcPixelDepth">source pixel depth</param>
        /// <param name="srcRect">rectangle to copy</param>
        /// <param name="dstPixels">destination pixels</param>
        /// <param name="dstRowLength">destination row length</param>
        /// <param name="dstExtent">destination extent</param>
        /// <param name="dstPos">destination position</param>
        /// <returns>always false, the operation is not handled here</returns>
        public static bool AddSub(ImageType imageType, float addFactor, float subFactor, UInt32 offset, Array addPixels, 
            Array subPixels, int srcRowLength, Size srcExtent, int srcPixelDepth, Rectangle srcRect,
            Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos)
        {
            // Callers must treat false as "not handled" and use their own routine.
            return false;
        }
        #endregion Add overlays and substracts blended
        #region Add overlays with gain and substracts blended
        /// <summary>
        /// Adds pixels with gain lut and substracts pixels blended.
        /// </summary>
        /// <param name="imageType">type of image.</param>
        /// <param name="rescale">rescale factor (actually rescale slope from the dicom information).</param>
        /// <param name="landmark">landmark for pivoting</param>
        /// <param name="offset">Offset.</param>
        /// <param name="imagePixels">image pixels</param>
        /// <param name="addPixels">add pixels</param>
        /// <param name="subPixels">sub pixels</param>
        /// <param name="srcRowLength">source row length</param>
        /// <param name="srcExtent">source size</param>
        /// <param name="srcPixelDepth">source pixel depth</param>
        /// <param name="srcRect">rectangle to copy</param>
        /// <param name="dstPixels">destination pixels</param>
        /// <param name="dstRowLength">destination row length</param>
        /// <param name="dstExtent">destination extent</param>
        /// <param name="dstPos">destination position</param>
        /// <param name="gainLut">gain lut.</param>
        /// <returns>always false, the operation is not handled here</returns>
        public static bool AddSubWithGainLut(ImageType imageType, double rescale, float landmark, UInt32 offset, 
            Array imagePixels, Array addPixels, Array subPixels, int srcRowLength, Size srcExtent, int srcPixelDepth, Rectangle srcRect,
            Array dstPixels, int dstRowLength, Size dstExtent, Point dstPos, Array gainLut)
        {
           // Always reports "not handled", whatever the arguments.
           return false;
        }
        #endregion Add overlays with gain and substracts blended
    }
}
