/*
 * Holds the immutable placement of one child in MatrixLayout's grid: a start cell X, Y and a span
 * of Width by Height cells, stored in the child's Tag.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    /// <summary>
    /// MatrixLayout divides child sizes by Width and Height, and scales all four values by the
    /// ratio of client size to grid extent.
    /// </summary>
    public struct MatrixConstraint
    {
        private readonly int x;

        public int X
        {
            get
            {
                return x;
            }
        }

        private readonly int y;

        public int Y
        {
            get
            {
                return y;
            }
        }

        private readonly int width;

        public int Width
        {
            get
            {
                return width;
            }
        }

        private readonly int height;

        public int Height
        {
            get
            {
                return height;
            }
        }

        /// <summary>
        /// Initializes a new instance of the MatrixConstraint struct
        /// </summary>
        /// <param name="xStart">xStart</param>
        /// <param name="yStart">yStart</param>
        /// <param name="aWidth">aWidth</param>
        /// <param name="aHeight">aHeight</param>
        public MatrixConstraint(int xStart, int yStart, int aWidth, int aHeight)
        {
            x = xStart;
            y = yStart;
            width = aWidth;
            height = aHeight;
        }
    }
}
