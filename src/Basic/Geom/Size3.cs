 /*
  * Holds an integer width, height and depth, with value equality that compares all three fields
  * exactly.
  */
 namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    public struct Size3
    {
        public static readonly Size3 Empty = new Size3(0, 0, 0);
        private int width;
        private int height;
        private int depth;
        public Size3(int aWidth, int aHeight, int aDepth)
        {
            width = aWidth;
            height = aHeight;
            depth = aDepth;
        }

        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        public int Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        /// <summary>
        /// True only when all three dimensions are zero; a size with just one zero side is not
        /// empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return width == 0 && height == 0 && depth == 0; }
        }

        public override bool Equals(object obj)
        {
            if (obj is Size3)
            {
                Size3 size3 = (Size3)obj;
                return width == size3.Width && height == size3.Height && depth == size3.Depth;
            }
            return false;
        }

        public static bool operator ==(Size3 a, Size3 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Size3 a, Size3 b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Hashes the sum, so equal sizes hash alike, while permutations such as (1,2,3) and
        /// (3,2,1) share a hash and only Equals tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return (Width + Height + Depth).GetHashCode();
        }

        /// <summary>
        /// Formats as (width,height,depth) with no spaces.
        /// </summary>
        public override string ToString()
        {
            return "(" + Width + "," + Height + "," + Depth + ")";
        }
    }
}
