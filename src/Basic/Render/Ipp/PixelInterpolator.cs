/*
 * Resamples a window of a source pixel array into a destination rectangle through IppWrapper,
 * using replicate, bilinear or bicubic interpolation. Interpolate checks the IppWrapper state and
 * picks a method. Each method pair then clips the source window and destination rectangle with
 * ClipUtil, calls IppWrapper.Resize on the clipped area only, and leaves Render.PixelInterpolator
 * to fill dstRect with the background value. The out rectangle reports which part of the
 * destination received image data. A false result means nothing was written and imageDataRect is
 * empty.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp
{
    /// <summary>
    /// Keeps no fields; every condition it tests is read from IppWrapper on each call.
    /// </summary>
    internal static class PixelInterpolator
    {
        /// <summary>
        /// Returns true once one of the three methods has run, even if clipping left no image data;
        /// imageDataRect then holds the resampled destination area or Rectangle.Empty.
        /// </summary>
        public static bool Interpolate(ImageType imageType, InterpolationMethod interpolationMethod, Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect, uint backgroundValue, out Rectangle imageDataRect)
        {
            // With the wrapper disabled the call is declined before the method is examined, so an
            // invalid interpolationMethod returns false here instead of throwing.
            if (!IppWrapper.Enabled)
            {
                imageDataRect = Rectangle.Empty;
                return false;
            }
            
            // TestMode skips both the version restriction and the image-type restriction below.
            if (!IppWrapper.TestMode)
            {
                // Because && binds tighter than ||, this reads (version below 53 and bicubic) or
                // Byte3RGBBi: Byte3RGBBi is declined for every method, while bicubic is declined
                // only on older wrapper versions.
                if (IppWrapper.VersionNumber < 53 && interpolationMethod.IsBiCubic
                    || imageType == ImageType.Byte3RGBBi)
                {
                    imageDataRect = Rectangle.Empty;
                    return false;
                }
            }

            // The flags are tested in the order replicate, linear, cubic, and the first one set
            // decides the path.
            if (interpolationMethod.IsBiReplicate)
            {
                Replicate(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, backgroundValue, out imageDataRect);
            }
            else if (interpolationMethod.IsBiLinear)
            {
                InterpolateLinear(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, backgroundValue, out imageDataRect);
            }
            else if (interpolationMethod.IsBiCubic)
            {
                InterpolateCubic(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, backgroundValue, out imageDataRect);
            }
            else
            {
                // Reached when none of the three flags is set; the out parameter needs no value
                // because the method leaves by exception.
                throw new ArgumentException("invalid interpolationMethod");
            }

            return true;
        }

        private static void ReplicateNoBackground(ImageType imageType, Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect, out Rectangle imageDataRect)
        {
            // The border handed to the clipper differs per method: 1 here, 2 for linear and 4 for
            // cubic.
            Size border = new Size(1, 1);
            RectangleD srcWindowDouble;
            // Produces the clipped source window in double precision together with the destination
            // area that will hold image data.
            ClipUtil.ClipInterpolationWindowToRectangle(border, srcExtent, srcWindow, out srcWindowDouble, dstExtent, dstRect, out imageDataRect);
            // An empty or negative clipped area skips the resize and normalizes the result to
            // Rectangle.Empty.
            if (imageDataRect.Width <= 0 || imageDataRect.Height <= 0)
            {
                imageDataRect = Rectangle.Empty;
                return;
            }
            // Writes only inside imageDataRect; the rest of dstRect is left to the background fill
            // that follows.
            IppWrapper.Resize(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindowDouble, dstPixels, dstExtent, imageDataRect, new InterpolationMethod(InterpolationMethod.InterpMethodType.Replicate));
        }

        private static void Replicate(ImageType imageType, Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect, uint backgroundValue, out Rectangle imageDataRect)
        {
            ReplicateNoBackground(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, out imageDataRect);
            // Runs after the resize so it can use imageDataRect to see which part of dstRect
            // already holds data, and it is called even when imageDataRect came back empty.
            Render.PixelInterpolator.FillInterpolationBackground(imageType, backgroundValue, dstPixels, dstExtent, dstRect, imageDataRect);
        }

        private static void InterpolateLinearNoBackground(ImageType imageType, Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect, out Rectangle imageDataRect)
        {
            // Linear resampling clips with a border of 2.
            Size border = new Size(2, 2);
            RectangleD srcWindowDouble;
            ClipUtil.ClipInterpolationWindowToRectangle(border, srcExtent, srcWindow, out srcWindowDouble, dstExtent, dstRect, out imageDataRect);
            if (imageDataRect.Width <= 0 || imageDataRect.Height <= 0)
            {
                imageDataRect = Rectangle.Empty;
                return;
            }
            IppWrapper.Resize(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindowDouble, dstPixels, dstExtent, imageDataRect, new InterpolationMethod(InterpolationMethod.InterpMethodType.Linear));
        }

        private static void InterpolateLinear(ImageType imageType, Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect, uint backgroundValue, out Rectangle imageDataRect)
        {
            InterpolateLinearNoBackground(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, out imageDataRect);
            Render.PixelInterpolator.FillInterpolationBackground(imageType, backgroundValue, dstPixels, dstExtent, dstRect, imageDataRect);
        }

        private static void InterpolateCubicNoBackground(ImageType imageType, Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect, out Rectangle imageDataRect)
        {
            // Cubic resampling clips with a border of 4, the widest of the three.
            Size border = new Size(4, 4);
            RectangleD srcWindowDouble;
            ClipUtil.ClipInterpolationWindowToRectangle(border, srcExtent, srcWindow, out srcWindowDouble, dstExtent, dstRect, out imageDataRect);
            if (imageDataRect.Width <= 0 || imageDataRect.Height <= 0)
            {
                imageDataRect = Rectangle.Empty;
                return;
            }
            IppWrapper.Resize(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindowDouble, dstPixels, dstExtent, imageDataRect, new InterpolationMethod(InterpolationMethod.InterpMethodType.Cubic));
        }

        private static void InterpolateCubic(ImageType imageType, Array srcPixels, Size srcExtent, int srcPixelDepth, RectangleF srcWindow, Array dstPixels, Size dstExtent, Rectangle dstRect, uint backgroundValue, out Rectangle imageDataRect)
        {
            // Same order as the other methods: resample the clipped area first, then fill the
            // background from the resulting imageDataRect.
            InterpolateCubicNoBackground(imageType, srcPixels, srcExtent, srcPixelDepth, srcWindow, dstPixels, dstExtent, dstRect, out imageDataRect);
            Render.PixelInterpolator.FillInterpolationBackground(imageType, backgroundValue, dstPixels, dstExtent, dstRect, imageDataRect);
        }
    }
}
