using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render.Ipp;
using static Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.Hardware;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    /// <summary>
    /// Used to create tiles
    /// </summary>
    public static class Tiler
    {
        #region enums

        /// <summary>
        /// Used to select a strategy
        /// </summary>
        public enum Strategy
        {
            /// <summary>
            /// Create horizontal stripes
            /// </summary>
            Horizontal,
            /// <summary>
            /// Create vertical stripes
            /// </summary>
            Vertical,
            /// <summary>
            /// Create tiles that are subdivided both horizontally and vertically
            /// </summary>
            Tile
        }

        #endregion enums

        #region members

        /// <summary>
        /// The current TileStrategy
        /// </summary>
        private static Strategy strategy = Strategy.Horizontal;
        /// <summary>
        /// The current maximum number of tiles that can be created for 1 rendering
        /// </summary>
        private static int maxTileCount = -1;
        /// <summary>
        /// The smallest tile width or height that will be created
        /// </summary>
        private static int minimumTileDimension = 128;

        #endregion private members

        #region public members

        /// <summary>
        /// Gets the maximum tile count.
        /// </summary>
        /// <value>maximum number of tiles.</value>
        public static int MaxTileCount
        {
            // The cached processor count is refreshed only while the field is zero or negative, so
            // a positive value set through the setter overrides it.
            get
            {
                if (maxTileCount <= 0)
                {
                    maxTileCount = Processor.Count;
                }
                int nrThreads; int unused;
                // Read on every call, so the result can shrink while the thread pool is busy; the
                // completion-port count is ignored.
                ThreadPool.GetAvailableThreads(out nrThreads, out unused);
                nrThreads /= 2; // don't use all available threads
                if (maxTileCount > nrThreads)
                {
                    // Never below one, so the tiling divisions stay defined even when the pool has
                    // fewer than two free worker threads.
                    return Math.Max(nrThreads, 1);
                }
                return maxTileCount;
            }
            set
            {
                maxTileCount = value;
            }
        }
        /// <summary>
        /// Gets or sets the minimum tile dimension.
        /// </summary>
        /// <value>The minimum tile dimension.</value>
        public static int MinimumTileDimension
        {
            get { return minimumTileDimension; }
            set { minimumTileDimension = value; }
        }
        /// <summary>
        /// Gets or sets the tile strategy.
        /// </summary>
        /// <value><see cref="Strategy">The strategy</see> to use for tiling.</value>
        public static Tiler.Strategy TileStrategy
        {
            get { return strategy; }
            set { strategy = value; }
        }
        /// <summary>
        /// Creates a tile.
        /// </summary>
        /// <param name="dstSize">size of destination.</param>
        /// <returns>the size of the tile.</returns>
        private static Size CreateTile(Size dstSize)
        {
            if (strategy == Strategy.Horizontal)
            {
               return CreateStripe(dstSize, true);
            }
            else if (strategy == Strategy.Vertical)
            {
               return CreateStripe(dstSize, false);
            }

            // How many tiles of MinimumTileDimension squared fit the area; e.g. 1024x768 with 128
            // gives 786432 / 16384 = 48 tiles.
            int requestTiles = (dstSize.Width * dstSize.Height) / (MinimumTileDimension * MinimumTileDimension);
            // At least one tile, at most MaxTileCount, so a small area still produces a single
            // tile.
            int availableTiles = Math.Min(MaxTileCount, Math.Max(requestTiles, 1));
            // Starts from a square grid, e.g. 6 tiles give rows = cols = 2.
            int rows = (int)Math.Sqrt(availableTiles);
            int cols = rows;
            // Grows rows and trims cols until the grid does not exceed the tile budget; for 6
            // tiles, 2x2 becomes 3x2, since 3x2 is exactly 6.
            while (rows * cols < availableTiles)
            {
                rows++;
                for (; rows * cols > availableTiles; cols--) ;
            }
            // Integer division leaves a remainder that the Tile methods add to the last row and
            // column.
            return new Size(dstSize.Width / cols, dstSize.Height / rows);
        }

        /// <summary>
        /// Creates a vertical or horizontal tile.
        /// </summary>
        /// <param name="dstSize">size of destination.</param>
        /// <param name="horizontal">If true, create a horizontal stripe, else a vertical stripe</param>
        /// <returns>the size of the tile</returns>
        private static Size CreateStripe(Size dstSize, bool horizontal)
        {
            int nrSlices;
            int sliceSize;
            if (horizontal)
            {
                nrSlices = MaxTileCount;
                sliceSize = dstSize.Height / nrSlices;
                // Reduces the stripe count until each stripe reaches MinimumTileDimension or only
                // one stripe is left; e.g. height 300, 8 slices, 128 minimum ends at 2 stripes of
                // 150.
                for (; nrSlices > 1 && sliceSize < MinimumTileDimension; nrSlices--, sliceSize = dstSize.Height / nrSlices) ;
                return new Size(dstSize.Width, sliceSize);
            }
            nrSlices = MaxTileCount;
            sliceSize = dstSize.Width / nrSlices;
            for (; nrSlices > 1 && sliceSize < MinimumTileDimension; nrSlices--, sliceSize = dstSize.Width / nrSlices) ;
            return new Size(sliceSize, dstSize.Height);
        }
        #endregion public members

        #region public static methods

        /// <summary>
        /// Detects and logs overlapping rectangles.
        /// </summary>
        /// <param name="rects">The rects.</param>
        public static void DetectOverlap(Rectangle[] rects)
        {
            if (rects.Length < 2)
            {
                return;
            }
            // Compares every pair once, so the cost is quadratic in the number of rectangles.
            for (int i = 0; i < rects.Length; i++)
            {
                for (int j = i + 1; j < rects.Length; j++)
                {
                    if (rects[i].IntersectsWith(rects[j]))
                    {
                        JLog.Error = rects[i] + " overlaps " + rects[j];
                    }
                }
            }
        }
        /// <summary>
        /// Detects and logs overlapping rectangles.
        /// </summary>
        /// <param name="rects">The rects.</param>
        public static void DetectOverlap(RectangleF[] rects)
        {
            if (rects.Length < 2)
            {
                return;
            }
            for (int i = 0; i < rects.Length; i++)
            {
                for (int j = i + 1; j < rects.Length; j++)
                {
                    RectangleF intersect = rects[i];
                    intersect.Intersect(rects[j]);
                    // A small tolerance means rectangles that only touch or differ by float
                    // rounding are not reported.
                    if (intersect.Width > 1e-3 && intersect.Height > 1e-3)
                    {
                        JLog.Error = rects[i] + " overlaps " + rects[j];
                    }
                }
            }
        }
        /// <summary>
        /// Splits the source window into tiles and the destination rectangle into corresponding tiles.
        /// </summary>
        /// <param name="srcWindow">Source window.</param>
        /// <param name="dstRect">Destination rectangle</param>
        /// <param name="srcRects">source rectangles.</param>
        /// <param name="dstRects">destination rectangles.</param>
        /// <returns>The number of tiles.</returns>
        public static int Tile(RectangleF srcWindow, Rectangle dstRect, out RectangleF[] srcRects, out Rectangle[] dstRects)
        {
            // Tiles are sized in destination pixels, and source rectangles are derived from them
            // through the scale factors.
            Size tileSize = CreateTile(dstRect.Size);
            // A zero-sized tile, for example from an empty destination, yields null arrays and a
            // count of 0 rather than empty arrays.
            if (tileSize.Width <= 0 || tileSize.Height <= 0)
            {
                srcRects = null;
                dstRects = null;
                return 0;
            }
            List<RectangleF> srcList = new List<RectangleF>();
            List<Rectangle> dstList = new List<Rectangle>();
            // Destination pixels per source unit; e.g. 512 destination pixels over a 256-wide
            // window gives 2, so a 128-pixel tile covers 64 source units.
            float xFactor = dstRect.Width / srcWindow.Width;
            float yFactor = dstRect.Height / srcWindow.Height;
            SizeF fit = new SizeF(tileSize.Width / xFactor, tileSize.Height / yFactor);
            int cols = dstRect.Width / tileSize.Width;
            int rows = dstRect.Height / tileSize.Height;
            int colRest = dstRect.Width % tileSize.Width;
            int rowRest = dstRect.Height % tileSize.Height;
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    Rectangle dst = new Rectangle(dstRect.X + col * tileSize.Width,
                        dstRect.Y + row * tileSize.Height,
                        tileSize.Width, tileSize.Height);
                    // The last column and row absorb the division remainder so the tiles cover
                    // dstRect exactly without overlap.
                    if (col == cols - 1)
                    {
                        dst.Width += colRest;
                    }
                    if (row == rows - 1)
                    {
                        dst.Height += rowRest;
                    }
                    dstList.Add(dst);

                    // The source origin uses the regular tile step, but its size follows the
                    // possibly enlarged destination tile.
                    RectangleF src = new RectangleF(srcWindow.X + col * fit.Width,
                        srcWindow.Y + row * fit.Height, dst.Width / xFactor, dst.Height / yFactor);

                    srcList.Add(src);
                }
            }
            srcRects = srcList.ToArray();
            dstRects = dstList.ToArray();
            return srcRects.Length;
        }

        /// <summary>
        /// Splits the source window into tiles and creates corresponding destination positions.
        /// </summary>
        /// <param name="srcWindow">Source window.</param>
        /// <param name="dstPos">Destination rectangle</param>
        /// <param name="srcRects">source rectangles.</param>
        /// <param name="dstPositions">destination positions.</param>
        /// <returns>The number of tiles.</returns>
        public static int Tile(Rectangle srcWindow, Point dstPos, out Rectangle[] srcRects, out Point[] dstPositions)
        {
            // Here tiles are sized from the source window, because the copy is one to one and only
            // a position is needed at the destination.
            Size tileSize = CreateTile(srcWindow.Size);
            if (tileSize.Width <= 0 || tileSize.Height <= 0)
            {
                srcRects = null;
                dstPositions = null;
                return 0;
            }
            List<Rectangle> srcList = new List<Rectangle>();
            List<Point> positions = new List<Point>();
            int cols = srcWindow.Width / tileSize.Width;
            int rows = srcWindow.Height / tileSize.Height;
            int colRest = srcWindow.Width % tileSize.Width;
            int rowRest = srcWindow.Height % tileSize.Height;
            
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    // Destination positions use the same tile step as the source, with no scaling.
                    Point pos = new Point(dstPos.X + col * tileSize.Width, dstPos.Y + row * tileSize.Height);
                    positions.Add(pos);
                    Rectangle src = new Rectangle(srcWindow.X + col * tileSize.Width,
                        srcWindow.Y + row * tileSize.Height,
                         tileSize.Width, tileSize.Height);
                    // Remainder pixels go to the last column and row, as in the scaled overload.
                    if (col == cols - 1)
                    {
                        src.Width += colRest;
                    }
                    if (row == rows - 1)
                    {
                        src.Height += rowRest;
                    }
                    srcList.Add(src);
                }
            }
            srcRects = srcList.ToArray();
            dstPositions = positions.ToArray();
            return srcRects.Length;
        }
        #endregion public static methods
    }
}
