#region Using

using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

#endregion Using

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pattern
{
    /// <summary>
    /// Generates a gray-scale SMPTE style display test pattern row by row: a 50% background, an
    /// optional 10 x 10 grid with a white border, eleven patches from 0% to 100% on a ring, the
    /// 0%/5% and 95%/100% contrast squares in the centre, and one-pixel line pairs in the corners
    /// and below the centre. Values run from 0 (black) to maxValue (white).
    /// </summary>
    public class SMPTEPatternGenerator
    {
        #region Members

        private Size size;
        private uint max;
        private bool grid;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Constructs a generator of width x height pixels; grid adds the grid lines and border.
        /// </summary>
        public SMPTEPatternGenerator(int width, int height, uint maxValue, bool grid)
        {
            size = new Size(width, height);
            max = maxValue;
            this.grid = grid;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// returns the row with the given number (null past the last row).
        /// </summary>
        public virtual uint[] GetRow(int row)
        {
            if (row >= size.Height) return null;
            uint[] rowBuffer = (uint[])ArrayFactory.Create(typeof(uint), size.Width);
            int w = size.Width, h = size.Height;
            int unit = Math.Min(w, h);
            int cx = w / 2, cy = h / 2;

            Fill(rowBuffer, row, Level(50), 0, 0, w, h);

            if (grid)
            {
                // Eleven lines per direction; the outer ones form the white border.
                for (int i = 0; i <= 10; i++)
                {
                    uint value = (i == 0 || i == 10) ? max : Level(70);
                    int x = (int)Math.Round(i * (w - 1) / 10.0);
                    int y = (int)Math.Round(i * (h - 1) / 10.0);
                    Fill(rowBuffer, row, value, x, 0, x + 1, h);
                    Fill(rowBuffer, row, value, 0, y, w, y + 1);
                }
            }

            // Patch i of the ring has level 10*i %, starting at the top and going clockwise.
            int radius = (int)(0.32 * unit), patch = (int)(0.1 * unit);
            for (int i = 0; i <= 10; i++)
            {
                double angle = 2 * Math.PI * i / 11;
                int px = cx + (int)Math.Round(radius * Math.Sin(angle)) - patch / 2;
                int py = cy - (int)Math.Round(radius * Math.Cos(angle)) - patch / 2;
                Fill(rowBuffer, row, Level(10 * i), px, py, px + patch, py + patch);
            }

            // 0% square holding a 5% square left of the centre, 100% holding 95% right of it.
            int c = patch, q = c / 4;
            Fill(rowBuffer, row, 0, cx - c - q, cy - c / 2, cx - q, cy + c / 2);
            Fill(rowBuffer, row, Level(5), cx - c / 2 - 2 * q, cy - q, cx - 2 * q, cy + q);
            Fill(rowBuffer, row, max, cx + q, cy - c / 2, cx + q + c, cy + c / 2);
            Fill(rowBuffer, row, Level(95), cx + c / 2, cy - q, cx + c / 2 + 2 * q, cy + q);

            // Line pairs: vertical one-pixel bars over horizontal ones.
            int bars = (int)(0.08 * unit), inset = (int)(0.04 * unit) + 2;
            LinePairs(rowBuffer, row, inset, inset, bars);
            LinePairs(rowBuffer, row, w - inset - bars, inset, bars);
            LinePairs(rowBuffer, row, inset, h - inset - bars, bars);
            LinePairs(rowBuffer, row, w - inset - bars, h - inset - bars, bars);
            LinePairs(rowBuffer, row, cx - bars / 2, cy + c, bars);

            return rowBuffer;
        }

        private uint Level(int percent)
        {
            return (uint)Math.Round(max * percent / 100.0);
        }

        /// <summary>
        /// Writes value into the part of the rectangle [x0, x1) x [y0, y1) on this row.
        /// </summary>
        private void Fill(uint[] rowBuffer, int row, uint value, int x0, int y0, int x1, int y1)
        {
            if (row < y0 || row >= y1) return;
            for (int x = Math.Max(x0, 0), end = Math.Min(x1, size.Width); x < end; x++)
            {
                rowBuffer[x] = value;
            }
        }

        /// <summary>
        /// Square of side n at (x0, y0): the top half alternates white and black columns, the
        /// bottom half white and black rows.
        /// </summary>
        private void LinePairs(uint[] rowBuffer, int row, int x0, int y0, int n)
        {
            if (row < y0 || row >= y0 + n) return;
            bool top = row < y0 + n / 2;
            for (int x = Math.Max(x0, 0), end = Math.Min(x0 + n, size.Width); x < end; x++)
            {
                int phase = top ? x - x0 : row - y0;
                rowBuffer[x] = phase % 2 == 0 ? max : 0;
            }
        }

        #endregion Methods
    }
}
