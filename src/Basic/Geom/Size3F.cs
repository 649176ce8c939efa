/*
 * Holds a float width, height and depth, with arithmetic operators and NaN as the marker for an
 * undefined size. It converts to and from the WPF Size3D type. Equality compares each dimension
 * through Compare.Equals, and one overload passes a caller's precision instead.
 */
using System;
using System.Windows.Media.Media3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    public struct Size3F
    {
        /// <summary>
        /// Implicit because each float widens to double without loss.
        /// </summary>
        public static implicit operator Size3D(Size3F s)
        {
            return new Size3D(s.width, s.height, s.depth);
        }
        /// <summary>
        /// Explicit because narrowing double to float may lose precision.
        /// </summary>
        public static explicit operator Size3F(Size3D s)
        {
            return new Size3F((float)s.X, (float)s.Y, (float)s.Z);
        }

        /// <summary>
        /// Every dimension is NaN. IsDefined is false when any one dimension is NaN, so a partly
        /// NaN size also counts as undefined.
        /// </summary>
        public static Size3F Undefined { get { return new Size3F(float.NaN, float.NaN, float.NaN); } }
        public bool IsDefined { get { return !(float.IsNaN(width) || float.IsNaN(height) || float.IsNaN(depth)); } }
        public static Size3F Empty { get { return new Size3F(0, 0, 0); } }
        /// <summary>
        /// Empty requires all three dimensions to equal zero under Compare.Equals.
        /// </summary>
        public bool IsEmpty { get { return Compare.Equals(width, 0f) && Compare.Equals(height, 0f) && Compare.Equals(depth, 0f); } }

        private float width;
        private float height;
        private float depth;

        public Size3F(float aWidth, float aHeight, float aDepth)
        {
            width = aWidth;
            height = aHeight;
            depth = aDepth;
        }


        public float Width
        {
            get { return width; }
            set { width = value; }
        }

        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        public float Depth
        {
            get { return depth; }
            set { depth = value; }
        }

        /// <summary>
        /// Scales every dimension by the same factor s.
        /// </summary>
        public static Size3F operator *(Size3F p, float s)
        {
            return new Size3F(p.Width * s, p.Height * s, p.Depth * s);
        }
        public static Size3F operator +(Size3F p, Size3F q)
        {
            return new Size3F(p.Width + q.Width, p.Height + q.Height, p.Depth + q.Depth);
        }
        public static Size3F operator -(Size3F p, Size3F q)
        {
            return new Size3F(p.Width - q.Width, p.Height - q.Height, p.Depth - q.Depth);
        }

        public override bool Equals(object obj)
        {
            if (obj is Size3F)
            {
                Size3F size3 = (Size3F)obj;
                return Compare.Equals(width, size3.Width) && Compare.Equals(height, size3.Height) && Compare.Equals(depth, size3.Depth);
            }
            return false;
        }

        /// <summary>
        /// Like Equals(object), but each dimension is compared with the given precision; anything
        /// that is not a Size3F gives false.
        /// </summary>
        public bool Equals(object obj, float precision)
        {
            if (obj is Size3F)
            {
                Size3F size3 = (Size3F)obj;
                return Compare.Equals(width, size3.Width, precision) && Compare.Equals(height, size3.Height, precision) && Compare.Equals(depth, size3.Depth, precision);
            }
            return false;
        }

        public static bool operator ==(Size3F a, Size3F b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(Size3F a, Size3F b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Hash of the float sum of the three dimensions.
        /// </summary>
        public override int GetHashCode()
        {
            return (width + height + depth).GetHashCode();
        }

        public override string ToString()
        {
            return "(" + width + ", " + height + ", " + depth + ")";
        }
    }
}
