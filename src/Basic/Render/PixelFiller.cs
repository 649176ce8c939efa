/*
 * Fills a rectangle of a flat, row-major pixel array with one value, clipped to the buffer's
 * extent, in a generic form and two colour forms. Each fill first offers the job to the Ipp filler
 * and returns if that reports success. Otherwise it clips the rectangle and hands SpanFiller one
 * row at a time. The background variants fill the frame of dstRect left around maskRect by
 * splitting it into four bands, each passed to the matching fill.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    public static class PixelFiller
    {
        /// <summary>
        /// Only exact byte[], ushort[] or uint[] arrays are filled; any other array type throws
        /// ArgumentException. The throw comes only when the clipped rectangle is non-empty, so an
        /// empty or fully clipped rectangle returns quietly whatever the array type.
        /// </summary>
        public static void Fill(uint val, Array dstPixels, Size dstExtent, Rectangle dstRect) {

            // A true result means the Ipp path did the fill, and the clip and row loop below are
            // skipped.
            if (Ipp.PixelFiller.Fill(val, dstPixels, dstExtent, dstRect))
                return;

            // The clipped dstRect is then checked for positive width and height, so the row
            // arithmetic below only runs on a non-empty area.
            ClipUtil.ClipRectangleToSize(ref dstRect, dstExtent);

            if (dstRect.Width > 0 && dstRect.Height > 0) {

                int dstW = dstExtent.Width;

                // Row-major indexing with a stride of dstExtent.Width: lineIdx is the first pixel
                // of the current row and idxStrideOffset is lineIdx plus the rectangle width. For
                // an extent width of 100 and rect (10,5,20,3), the first row spans 510 to 530.
                int lineIdx = (dstRect.Y * dstW + dstRect.X);
                int idxStrideOffset = lineIdx + dstRect.Width;

                // maxIdx lies Height strides past the first row start, so the loop covers exactly
                // Height rows. In the same example, maxIdx = 510 + 3*100 = 810, and rows start at
                // 510, 610 and 710.
                int maxIdx = lineIdx + dstRect.Height * dstW;

                // GetType is compared for equality, so only these exact array types match.
                if (dstPixels.GetType() == typeof(byte[])) {
                    // Keeps only the low 8 bits of val, which are all a byte element can hold.
                    val &= 0xff;

                    while (lineIdx < maxIdx) {
                        SpanFiller.Fill(val, (byte[])dstPixels, lineIdx, idxStrideOffset);

                        lineIdx += dstW;
                        idxStrideOffset += dstW;
                    }
                } else if (dstPixels.GetType() == typeof(ushort[])) {
                    // Keeps only the low 16 bits of val for ushort elements.
                    val &= 0xffff;

                    while (lineIdx < maxIdx) {
                        SpanFiller.Fill(val, (ushort[])dstPixels, lineIdx, idxStrideOffset);

                        lineIdx += dstW;
                        idxStrideOffset += dstW;
                    }
                } else if (dstPixels.GetType() == typeof(uint[])) { 
                    while (lineIdx < maxIdx) {
                        SpanFiller.Fill(val, (uint[])dstPixels, lineIdx, idxStrideOffset);

                        lineIdx += dstW;
                        idxStrideOffset += dstW;
                    }
                } else
                    throw new ArgumentException("invalid pixelType");
            }
        }

        /// <summary>
        /// Same clip and row walk as Fill, but for a byte[] buffer filled with a Color through
        /// SpanFiller.FillRGB8. The span bounds are the same pixel indices as in Fill.
        /// </summary>
        public static void FillRGB8(Color val, Byte[] dstPixels, Size dstExtent, Rectangle dstRect) {

            if (Ipp.PixelFiller.FillRGB8(val, dstPixels, dstExtent, dstRect))
                return;

            ClipUtil.ClipRectangleToSize(ref dstRect, dstExtent);

            if (dstRect.Width > 0 && dstRect.Height > 0) {

                int dstW = dstExtent.Width;

                int lineIdx = (dstRect.Y * dstW + dstRect.X);
                int idxStrideOffset = lineIdx + dstRect.Width;

                int maxIdx = lineIdx + dstRect.Height * dstW;

                while (lineIdx < maxIdx) {
                    SpanFiller.FillRGB8(val, dstPixels, lineIdx, idxStrideOffset);

                    lineIdx += dstW;
                    idxStrideOffset += dstW;
                }
            }
        }

        /// <summary>
        /// Same clip and row walk as Fill, but for a uint[] buffer filled with a Color through
        /// SpanFiller.FillRGB24.
        /// </summary>
        public static void FillRGB24(Color val, UInt32[] dstPixels, Size dstExtent, Rectangle dstRect) {
            
            if (Ipp.PixelFiller.FillRGB24(val, dstPixels, dstExtent, dstRect))
                return;

            ClipUtil.ClipRectangleToSize(ref dstRect, dstExtent);

            if (dstRect.Width > 0 && dstRect.Height > 0) {

                int dstW = dstExtent.Width;

                int lineIdx = (dstRect.Y * dstW + dstRect.X);
                int idxStrideOffset = lineIdx + dstRect.Width;

                int maxIdx = lineIdx + dstRect.Height * dstW;

                while (lineIdx < maxIdx) {
                    SpanFiller.FillRGB24(val, dstPixels, lineIdx, idxStrideOffset);

                    lineIdx += dstW;
                    idxStrideOffset += dstW;
                }
            }
        }

        /// <summary>
        /// Fills dstRect except where it overlaps maskRect. For dstRect (0,0,100,50) and maskRect
        /// (20,10,60,30), the bands are top (0,0,100,10), left (0,10,20,30), right (80,10,20,30)
        /// and bottom (0,40,100,10). The top and bottom bands span the full width, so they take the
        /// corners, and the side bands cover only the mask's rows, so no band overlaps another.
        /// </summary>
        public static void FillBackground(uint val, Array dstPixels, Size dstExtent, Rectangle dstRect, Rectangle maskRect) {

            ClipUtil.ClipRectangleToSize(ref dstRect, dstExtent);

            if (dstRect.Width > 0 && dstRect.Height > 0) {
                // Each band is intersected with the clipped dstRect, so a maskRect reaching past
                // dstRect cannot widen a band. A band with zero or negative size is skipped by the
                // size check.
                Rectangle rect = new Rectangle(dstRect.X, dstRect.Y, dstRect.Width, maskRect.Y - dstRect.Y); // dstRect überm Bild
                rect.Intersect(dstRect); 

                if (rect.Width > 0 && rect.Height > 0)
                    Fill(val, dstPixels, dstExtent, rect);

                // The same Rectangle is reused for the next band, so all four fields are set again
                // before the intersect.
                rect.X = dstRect.X;
                rect.Y = maskRect.Y; // dstRect neben dem Bild (links)
                rect.Width = maskRect.X - dstRect.X;
                rect.Height = maskRect.Height;
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    Fill(val, dstPixels, dstExtent, rect);

                // The width runs from the mask's right edge to dstRect's right edge. It is zero or
                // negative when the mask reaches the right edge, and then the band is skipped.
                rect.X = maskRect.X + maskRect.Width;
                rect.Y = maskRect.Y; // dstRect neben dem Bild (rechts)
                rect.Width = dstRect.X + dstRect.Width - (maskRect.X + maskRect.Width);
                rect.Height = maskRect.Height;
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    Fill(val, dstPixels, dstExtent, rect);

                // The height runs from the mask's bottom edge to dstRect's bottom edge.
                rect.X = dstRect.X;
                rect.Y = maskRect.Y + maskRect.Height; // dstRect unter dem Bild
                rect.Width = dstRect.Width;
                rect.Height = dstRect.Y + dstRect.Height - (maskRect.Y + maskRect.Height);
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    Fill(val, dstPixels, dstExtent, rect);
            }
        }

        /// <summary>
        /// Same four-band split as FillBackground, with each band filled through FillRGB8.
        /// </summary>
        public static void FillBackgroundRGB8(Color val, Byte[] dstPixels, Size dstExtent, Rectangle dstRect, Rectangle maskRect) {

            ClipUtil.ClipRectangleToSize(ref dstRect, dstExtent);

            if (dstRect.Width > 0 && dstRect.Height > 0) {
                Rectangle rect = new Rectangle(dstRect.X, dstRect.Y, dstRect.Width, maskRect.Y - dstRect.Y); // dstRect überm Bild
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB8(val, dstPixels, dstExtent, rect);

                rect.X = dstRect.X;
                rect.Y = maskRect.Y; // dstRect neben dem Bild (links)
                rect.Width = maskRect.X - dstRect.X;
                rect.Height = maskRect.Height;
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB8(val, dstPixels, dstExtent, rect);

                rect.X = maskRect.X + maskRect.Width;
                rect.Y = maskRect.Y; // dstRect neben dem Bild (rechts)
                rect.Width = dstRect.X + dstRect.Width - (maskRect.X + maskRect.Width);
                rect.Height = maskRect.Height;
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB8(val, dstPixels, dstExtent, rect);

                rect.X = dstRect.X;
                rect.Y = maskRect.Y + maskRect.Height; // dstRect unter dem Bild
                rect.Width = dstRect.Width;
                rect.Height = dstRect.Y + dstRect.Height - (maskRect.Y + maskRect.Height);
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB8(val, dstPixels, dstExtent, rect);
            }
        }

        /// <summary>
        /// Same four-band split as FillBackground, with each band filled through FillRGB24.
        /// </summary>
        public static void FillBackgroundRGB24(Color val, UInt32[] dstPixels, Size dstExtent, Rectangle dstRect, Rectangle maskRect) {

            ClipUtil.ClipRectangleToSize(ref dstRect, dstExtent);

            if (dstRect.Width > 0 && dstRect.Height > 0) {
                Rectangle rect = new Rectangle(dstRect.X, dstRect.Y, dstRect.Width, maskRect.Y - dstRect.Y); // dstRect überm Bild
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB24(val, dstPixels, dstExtent, rect);

                rect.X = dstRect.X;
                rect.Y = maskRect.Y; // dstRect neben dem Bild (links)
                rect.Width = maskRect.X - dstRect.X;
                rect.Height = maskRect.Height;
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB24(val, dstPixels, dstExtent, rect);

                rect.X = maskRect.X + maskRect.Width;
                rect.Y = maskRect.Y; // dstRect neben dem Bild (rechts)
                rect.Width = dstRect.X + dstRect.Width - (maskRect.X + maskRect.Width);
                rect.Height = maskRect.Height;
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB24(val, dstPixels, dstExtent, rect);

                rect.X = dstRect.X;
                rect.Y = maskRect.Y + maskRect.Height; // dstRect unter dem Bild
                rect.Width = dstRect.Width;
                rect.Height = dstRect.Y + dstRect.Height - (maskRect.Y + maskRect.Height);
                rect.Intersect(dstRect);

                if (rect.Width > 0 && rect.Height > 0)
                    FillRGB24(val, dstPixels, dstExtent, rect);
            }
        }
    }
}
