/*
 * Converts lengths between points, millimetres and pixels using the Values constants for points
 * and millimetres per inch. It also reads a control's DPI through a temporary Graphics to give the
 * size of one pixel in millimetres. Both conversions to pixels round and clamp to at least 1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

#pragma warning disable 1634, 1691 // Stops compiler from warning about unknown pragmas

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    public static class Resolution
    {
        /// <summary>
        /// The result is points times dpi divided by points per inch, rounded. Zero, tiny or
        /// negative inputs all give 1.
        /// </summary>
        public static int PointsToPixels(float pointSize, float dpi)
        {
            float result = pointSize * dpi / Values.POINTS_PER_INCH;
            return Math.Max((int)Math.Round(result), 1);
        }

        public static float PointsToMillimeters(float pointSize)
        {
            return pointSize * Values.MM_PER_INCH / Values.POINTS_PER_INCH;
        }

        public static float PixelsToPoints(int sizeInPixels, float dpi)
        {
            return sizeInPixels * Values.POINTS_PER_INCH / dpi;
        }

        public static float PixelsToMillimeters(int sizeInPixels, float dpi)
        {
            return sizeInPixels * Values.MM_PER_INCH / dpi;
        }

        /// <summary>
        /// Reciprocal of the pixel size in inches; a zero pixel size gives float infinity.
        /// </summary>
        public static float PixelSizeInMillimetersToDpi(float pixelSizeInMillimeters)
        {
            float sizeInInch = pixelSizeInMillimeters / Values.MM_PER_INCH;
            return 1 / sizeInInch;
        }

        /// <summary>
        /// Inverse of PixelSizeInMillimetersToDpi; a dpi of zero gives float infinity.
        /// </summary>
        public static float DpiToPixelSizeInMillimeters(float dpi)
        {
            float sizeInInch = 1 / dpi;
            return sizeInInch * Values.MM_PER_INCH;
        }

        /// <summary>
        /// Rounded and clamped to at least 1, like PointsToPixels.
        /// </summary>
        public static int MillimetersToPixels(float millimeters, float dpi)
        {
            float result = millimeters * dpi / Values.MM_PER_INCH;
            return (int)Math.Max(Math.Round(result), 1);
        }

        public static float MillimetersToPoints(float millimeters)
        {
            return millimeters * Values.POINTS_PER_INCH / Values.MM_PER_INCH;
        }

        /// <summary>
        /// The Graphics is disposed after its horizontal DPI is read. The result is in millimetres
        /// per pixel.
        /// </summary>
        public static float GetPixelWidth(Control ctrl)
        {
            using (Graphics g = ctrl.CreateGraphics())
                return PixelsToMillimeters(1, g.DpiX);
        }

        public static float GetPixelHeight(Control ctrl)
        {
            using (Graphics g = ctrl.CreateGraphics())
                return PixelsToMillimeters(1, g.DpiY);
        }

        /// <summary>
        /// DpiX over DpiY, which equals a pixel's height divided by its width.
        /// </summary>
        public static float GetPixelSizeRatio(Control ctrl)
        {
            using (Graphics g = ctrl.CreateGraphics())
            {
                return g.DpiX / g.DpiY;
            }
        }

        public static SizeF GetPixelSize(Control ctrl)
        {
            using (Graphics g = ctrl.CreateGraphics())
                return new SizeF(DpiToPixelSizeInMillimeters(g.DpiX), DpiToPixelSizeInMillimeters(g.DpiY));
        }
    }
}
