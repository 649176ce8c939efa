/*
 * Produces a grayscale calibration pattern one row at a time. Every shape is laid out on a 64 by
 * 64 reference square and scaled by scaleX and scaleY to the requested size. GetRow stores the
 * wanted row in rowNumber, then Draw paints every shape in order. Each primitive writes only the
 * pixels on rowNumber, so later shapes overwrite earlier ones, and a full image costs one complete
 * Draw pass per row.
 */
#region Using

using System;
using System.IO;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

#endregion Using

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pattern
{
    /// <summary>
    /// Provides the possibility of generating Calebration Patterns of arbitrary images
    /// This class can generate calebration patterns and provide them via overloaded GetPixelRow routines.
    /// Calibration patterns will always be PatternWidth x PatternHeight large.
    /// This class will scale the internal to the patternsize.
    /// </summary>
    public class CalibrationPatternGenerator
    {
        #region Members
        
        private const int NORM_SIZE = 64; //image and criteria size

        private Size size;
        private int rowNumber;

        private float scaleX;
        private float scaleY;
        private uint max;

        #endregion Members

        #region Constructors

        /// Constructs a new PatternGenerator.
        /// PatternWidth and PatternHeight specify the slice size that will be returned by the
        /// GetPixelRow routines. The maximum values specifies the "white" value of the calibration pattern
        /// as it should be outputted.
        public CalibrationPatternGenerator(int width, int height, uint maxValue)
        {
            size = new Size(width, height);
            // A 512 by 256 pattern gives scaleX 8 and scaleY 4, so reference point (10, 10) maps
            // to pixel (80, 40).
            scaleX = ((float)size.Width / NORM_SIZE);
            scaleY = ((float)size.Height / NORM_SIZE);
            max = maxValue;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// returns the row with the given number. 
        /// </summary>
        public virtual uint[] GetRow(int row)
        {
            // Must be set before Draw, since every primitive compares against it.
            rowNumber = row;
            // A negative row passes this check, but no shape covers it, so nothing is drawn into
            // the buffer.
            if (row >= size.Height) return null;
            uint[] rowbuffer = (uint[])ArrayFactory.Create(typeof(uint),size.Width);
            Draw(rowbuffer);
            return rowbuffer;
        }
        
        private void Draw(uint[] rowBuffer)
        {
            // First a background at half of max over the whole square, then a white square from 10
            // to 54.
            DrawFilledRect(max / 2, (int)Math.Round(0/*indent*/*scaleX), (int)Math.Round(0/*indent*/*scaleY), (int)Math.Round(NORM_SIZE*scaleX), (int)Math.Round(NORM_SIZE*scaleY), rowBuffer);
            DrawFilledRect(max, (int)Math.Round(10*scaleX), (int)Math.Round(10*scaleY), (int)Math.Round(44*scaleX), (int)Math.Round(44*scaleY), rowBuffer);

            // Integer division: with max 255 the step is 17 and level 15 is exactly 255, but with
            // max 1000 the step is 66 and the top level is 990.
            uint half = max / 15;
            // Read as b[y*4+x], so each line of four literals is one row of squares; the 16
            // entries use every multiple from 0 to 15 once.
            uint[] b = { half * 12, half * 11, half * 4, half * 3,
                         half * 13, half * 10, half * 5, half * 2,
                         half * 14, half * 9, half * 6, half,
                         half * 15, half * 8, half * 7, 0 };

            for (uint x = 0; x < 4; x++)
                for (uint y = 0; y < 4; y++)
                {
                    // The squares are 6 units wide at an 8-unit pitch, starting at 17, 25, 33 and
                    // 41 and ending at 47, inside the white square.
                    DrawFilledRect(b[y * 4 + x], (int)Math.Round((17 + x * 8) * scaleX), (int)Math.Round((17 + y * 8) * scaleY), (int)Math.Round(6*scaleX), (int)Math.Round(6*scaleY), rowBuffer);
                }

            // Near-white patches on the left, where each inner patch sits one 2% step below its
            // surround; with max 1000 the step is 20, so y = 0 gives 920 inside 940 and y = 3
            // gives 980 inside 1000.
            half = (uint)Math.Round(max*0.02);
            for (uint y = 0; y < 4; y++) {
                DrawFilledRect(max - (3 - y) * half, (int)Math.Round(2*scaleX), (int)Math.Round((16+y*8)*scaleY), (int)Math.Round(6*scaleX), (int)Math.Round(8*scaleY), rowBuffer);
                DrawFilledRect(max - (4 - y) * half, (int)Math.Round(4*scaleX), (int)Math.Round((18+y*8)*scaleY), (int)Math.Round(2*scaleX), (int)Math.Round(4*scaleY), rowBuffer);
            }

            half = (uint)Math.Round(max*0.02);
            for (uint y = 0; y < 4; y++) {
                // The mirror image on the right near black, where the inner patch is one step
                // above its surround, so y = 3 gives 20 inside 0.
                DrawFilledRect((3 - y) * half, (int)Math.Round(56*scaleX), (int)Math.Round((16+y*8)*scaleY), (int)Math.Round(6*scaleX), (int)Math.Round(8*scaleY), rowBuffer);
                DrawFilledRect((4 - y) * half, (int)Math.Round(58*scaleX), (int)Math.Round((18+y*8)*scaleY), (int)Math.Round(2*scaleX), (int)Math.Round(4*scaleY), rowBuffer);
            }

            // The top ramp runs from max down to 0; the three thin bands below it run from 2%, 4%
            // and 6% of max up to 96%, 98% and 100%.
            DrawGrayScaleRect(max,                   0,     (int)Math.Round(16*scaleX), (int)Math.Round(2*scaleY),  (int)Math.Round(32*scaleX), (int)Math.Round(6*scaleY),  rowBuffer);
            DrawGrayScaleRect((uint)Math.Round(max*0.02), (uint)Math.Round(max*0.96), (int)Math.Round(16*scaleX), (int)Math.Round(56*scaleY), (int)Math.Round(32*scaleX), (int)Math.Round(2*scaleY), rowBuffer);
            DrawGrayScaleRect((uint)Math.Round(max*0.04), (uint)Math.Round(max*0.98), (int)Math.Round(16*scaleX), (int)Math.Round(58*scaleY), (int)Math.Round(32*scaleX), (int)Math.Round(2*scaleY), rowBuffer);
            DrawGrayScaleRect((uint)Math.Round(max*0.06), (uint)Math.Round(max*1.0),    (int)Math.Round(16*scaleX), (int)Math.Round(60*scaleY), (int)Math.Round(32*scaleX), (int)Math.Round(2*scaleY), rowBuffer);

        }

        private void DrawGrayScaleRect(uint low, uint high, int x, int y, int width, int height, uint[] rowBuffer)
        {
            // Dividing by width - 1 lets the last pixel reach high: low 0, high 255 and width 256
            // give step 1. The uint cast truncates each value.
            float step = ((float)high - low) / (width - 1);
            for (int yy = y; yy < y + height; yy++) 
            {
                if (yy == rowNumber) 
                    for (uint i = 0; i < (uint)width; i++)  {
                        uint val = (uint)(low + (step*i));
                        // x is a parameter, so the post-increment walks along the row without
                        // affecting the caller.
                        DrawPixel(val,x++, yy, rowBuffer);
                    }
            }
        }

        private void DrawPixel(uint val, int x, int y, uint[] rowBuffer)
        {
            if (y == rowNumber)
            {
                rowBuffer[x] = val;
            }
        }

        private void DrawFilledRect(uint val, int x, int y, int width, int height, uint[] rowBuffer)
        {
            for (int yy = y; yy < y +height; yy++) 
            {
                // Only the span on the current row is drawn, from x through x + width - 1.
                if (yy == rowNumber)
                    DrawLine(val, x, yy, x + width- 1, yy, rowBuffer);
            }
        }

        /// <summary>
        /// Integer line stepping with doubled deltas, so the error term needs no fractions. Callers
        /// here pass y1 equal to y2, so h2 is 0 and y never changes; when x1 also equals x2, the
        /// second loop draws one pixel and returns.
        /// </summary>
        private void DrawLine(uint val, int x1, int y1, int x2, int y2, uint[] rowBuffer)
        {
            int w = x2 - x1;
            int w2 = Math.Abs(w) << 1;
            int incx = w < 0 ? -1 : 1;

            int h = y2 - y1;
            int h2 = Math.Abs(h) << 1;
            int incy = h < 0 ? -1 : 1;

            int x = x1;
            int y = y1;

            // The axis with the larger change drives the loop, one pixel per step.
            if(w2 > h2) 
            {
                int d = h2 - (w2 >> 1);
                while(true) 
                {
                    DrawPixel(val,x, y, rowBuffer);
                    if(x == x2)
                        return;
                    if(d >= 0) 
                    {
                        y += incy;
                        d -= w2;
                    }
                    x += incx;
                    d += h2;
                }
            }
            int dd = w2 - (h2 >> 1);
            while(true) {
                DrawPixel(val, x, y, rowBuffer);
                if(y == y2)
                    return;
                if(dd >= 0) {
                    x += incx;
                    dd -= h2;
                }
                y += incy;
                dd += w2;
            }
            
        }

        #endregion Methods
    }
}
