/*
 * Collects stateless 2D helpers over System.Drawing points, sizes and rectangles. They cover
 * sentinel values with matching tests, projection of a point onto a line, connection points on
 * rectangle edges, aspect-ratio fitting, bounding boxes, and vector length and normalisation.
 * Integer types use int.MinValue as the sentinel and float types use NaN.
 */
using System;
using System.Drawing;

#pragma warning disable 1634, 1691 // Stops compiler from warning about unknown pragmas

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    public static class Util2D
    {
        /// <summary>
        /// IsUndefined treats a value as undefined when any single component equals int.MinValue.
        /// </summary>
        public static Size UndefinedSize { get { return new Size(int.MinValue, int.MinValue); } }
        public static Point UndefinedPoint { get { return new Point(int.MinValue, int.MinValue); } }
        public static Rectangle UndefinedRectangle
        {
            get
            {
                Rectangle result = new Rectangle(int.MinValue, int.MinValue, int.MinValue, int.MinValue);
                return result;
            }
        }
        /// <summary>
        /// IsNaN is true when any component is NaN.
        /// </summary>
        public static SizeF NaNSizeF { get { return new SizeF(float.NaN, float.NaN); } }
        public static PointF NaNPointF { get { return new PointF(float.NaN, float.NaN); } }
        public static RectangleF NaNRectangleF
        {
            get
            {
                return new RectangleF(float.NaN, float.NaN, float.NaN, float.NaN);
            }
        }
        /// <summary>
        /// Returns the foot of the perpendicular from aPoint onto the infinite line through P1 and
        /// P2; the result is not clamped to the segment. t is that foot's x offset from P1. The y
        /// offset comes from the slope when dx dominates and from the perpendicular condition
        /// otherwise, so the division is by the larger of dx and dy. Example: line (0,0)-(10,0) and
        /// point (3,4) give (3,0); line (0,0)-(0,10) and the same point take the second branch and
        /// give (0,4).
        /// </summary>
        public static PointF GetProjectionPoint(LineF line, PointF aPoint)
        {
            // A point that line.GetDistance puts at zero distance is returned unchanged.
            if (Compare.Equals(line.GetDistance(aPoint), 0f)) return aPoint;

            float dx = line.X2 - line.X1;
            float dy = line.Y2 - line.Y1;

            // A line with coincident end points has no direction, so P1 is returned.
            if (Compare.Equals(dx, 0f) && Compare.Equals(dy, 0f)) return line.P1;

            float x = aPoint.X - line.X1;
            float y = aPoint.Y - line.Y1;
            float t = (dx * dy * y + dx * dx * x) / (dx * dx + dy * dy);

            float commonY;
            if (Math.Abs(dx) > Math.Abs(dy))
                commonY = t * dy / dx;
            else
                commonY = y + (x - t) * dx / dy;

            PointF result = new PointF(line.X1 + t, line.Y1 + commonY);
            return result;
        }

        /// <summary>
        /// Chooses where a connector from point attaches to rect: the centre when the point is
        /// inside, otherwise the middle of the side facing it. Left and right are tested before top
        /// and bottom, so a point left of and above rect attaches to the left side.
        /// </summary>
        public static PointF GetConnectionPoint(RectangleF rect, PointF point)
        {
            PointF result;
            if (rect.Contains(point))
            {
                result = new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            }
            else if (point.X < rect.Left)
            {
                result = new PointF(rect.X, rect.Y + rect.Height / 2);
            }
            else if (point.X > rect.Right)
            {
                result = new PointF(rect.X + rect.Width, rect.Y + rect.Height / 2);
            }
            else if (point.Y < rect.Top)
            {
                result = new PointF(rect.X + rect.Width / 2, rect.Y);
            }
            else if (point.Y > rect.Bottom)
            {
                result = new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height);
            }
            else
            {
                // Reached by points exactly on the right or bottom edge, which Contains excludes,
                // and by points with a NaN coordinate. Both get the centre.
                result = new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            }
            return result;
        }

        public static Point Add(Point p1, Point p2)
        {
            return new Point(p1.X + p2.X, p1.Y + p2.Y);
        }

        public static Point Subtract(Point p1, Point p2)
        {
            return new Point(p1.X - p2.X, p1.Y - p2.Y);
        }

        public static PointF Add(PointF p1, PointF p2)
        {
            return new PointF(p1.X + p2.X, p1.Y + p2.Y);
        }

        public static PointF Subtract(PointF p1, PointF p2)
        {
            return new PointF(p1.X - p2.X, p1.Y - p2.Y);
        }

        /// <summary>
        /// Midpoint, the average of each coordinate.
        /// </summary>
        public static PointF Middle(PointF p1, PointF p2)
        {
            return new PointF((p1.X + p2.X) / 2f, (p1.Y + p2.Y) / 2f);
        }

        /// <summary>
        /// Resizes to the ratio aspectRatio = height / width. With minimize it picks the largest
        /// size that fits inside the original; otherwise it picks the smallest size that covers it.
        /// Example: 100×50 with ratio 1 gives 50×50 when minimizing and 100×100 when not. The
        /// result is rounded to whole units.
        /// </summary>
        public static void SetAspectRatio(ref Size size, float aspectRatio, bool minimize)
        {
            float width = size.Height / aspectRatio;
            float height = size.Width * aspectRatio;
            if (minimize)
            {
                if (height > size.Height)
                {
                    height = size.Height;
                    width = height / aspectRatio;
                }
                if (width > size.Width)
                {
                    width = size.Width;
                    height = width * aspectRatio;
                }
            }
            else
            {
                if (height < size.Height)
                {
                    height = size.Height;
                    width = height / aspectRatio;
                }
                if (width < size.Width)
                {
                    width = size.Width;
                    height = width * aspectRatio;
                }
            }
            size.Width = (int)Math.Round(width);
            size.Height = (int)Math.Round(height);
        }
        /// <summary>
        /// Fits the size as the Size overload does, then moves X and Y back by half the size change
        /// so the centre stays close to where it was. Example: (0,0,100,50) with ratio 1 and
        /// minimize becomes (25,0,50,50). Math.Round sends halves to the even integer.
        /// </summary>
        public static void SetAspectRatio(ref Rectangle rect, float aspectRatio, bool minimize)
        {
            float newWidth = rect.Height / aspectRatio;
            float newHeight = rect.Width * aspectRatio;

            if (minimize)
            {
                if (newHeight > rect.Height)
                {
                    newHeight = rect.Height;
                    newWidth = newHeight / aspectRatio;
                }
                if (newWidth > rect.Width)
                {
                    newWidth = rect.Width;
                    newHeight = newWidth * aspectRatio;
                }
            }
            else
            {
                if (newHeight < rect.Height)
                {
                    newHeight = rect.Height;
                    newWidth = newHeight / aspectRatio;
                }
                if (newWidth < rect.Width)
                {
                    newWidth = rect.Width;
                    newHeight = newWidth * aspectRatio;
                }
            }

            float dWidth = newWidth - rect.Width;
            float dHeight = newHeight - rect.Height;
            rect.Width = (int)Math.Round(newWidth);
            rect.Height = (int)Math.Round(newHeight);
            rect.X -= (int)Math.Round(dWidth / 2);
            rect.Y -= (int)Math.Round(dHeight / 2);
        }
        /// <summary>
        /// Same centred fit without rounding, so the centre is kept up to float precision.
        /// </summary>
        public static void SetAspectRatio(ref RectangleF rect, float aspectRatio, bool minimize)
        {
            float newWidth = rect.Height / aspectRatio;
            float newHeight = rect.Width * aspectRatio;

            if (minimize)
            {
                if (newHeight > rect.Height)
                {
                    newHeight = rect.Height;
                    newWidth = newHeight / aspectRatio;
                }
                if (newWidth > rect.Width)
                {
                    newWidth = rect.Width;
                    newHeight = newWidth * aspectRatio;
                }
            }
            else
            {
                if (newHeight < rect.Height)
                {
                    newHeight = rect.Height;
                    newWidth = newHeight / aspectRatio;
                }
                if (newWidth < rect.Width)
                {
                    newWidth = rect.Width;
                    newHeight = newWidth * aspectRatio;
                }
            }

            float dWidth = newWidth - rect.Width;
            float dHeight = newHeight - rect.Height;
            rect.Width = newWidth;
            rect.Height = newHeight;
            rect.X -= dWidth / 2;
            rect.Y -= dHeight / 2;
        }

        /// <summary>
        /// Smallest rectangle holding every point, seeded from the first one, so an empty array
        /// throws IndexOutOfRangeException. Width and height are max minus min, so a single point
        /// gives a zero-size rectangle at that point.
        /// </summary>
        public static Rectangle GetBoundingRect(Point[] points)
        {
            int minX = points[0].X;
            int minY = points[0].Y;
            int maxX = points[0].X;
            int maxY = points[0].Y;
            for (int i = 1; i < points.Length; i++)
            {
                Point p = points[i];
                if (minX > p.X) minX = p.X;
                if (minY > p.Y) minY = p.Y;
                if (maxX < p.X) maxX = p.X;
                if (maxY < p.Y) maxY = p.Y;
            }
            return new Rectangle(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Same seeding and the same behaviour on an empty array as the integer overload.
        /// </summary>
        public static RectangleF GetBoundingRect(PointF[] points)
        {
            float minX = points[0].X;
            float minY = points[0].Y;
            float maxX = points[0].X;
            float maxY = points[0].Y;
            for (int i = 1; i < points.Length; i++)
            {
                PointF p = points[i];
                if (minX > p.X) minX = p.X;
                if (minY > p.Y) minY = p.Y;
                if (maxX < p.X) maxX = p.X;
                if (maxY < p.Y) maxY = p.Y;
            }
            return new RectangleF(minX, minY, maxX - minX, maxY - minY);
        }

        /// <summary>
        /// Divides the vector by its length. When Compare.Equals finds the length to be zero, it
        /// sets Log.JLog.Error to a message and returns NaNPointF instead of dividing.
        /// </summary>
        public static PointF CreateUnitVector(PointF vector)
        {
            float modulus = VectorModulus(vector);
            if (Compare.Equals(modulus, 0f))
            {
                Log.JLog.Error = "Cannot create UnitVector from " + vector;
                return NaNPointF;
            }
            PointF result = new PointF(vector.X / modulus, vector.Y / modulus);
            return result;
        }

        /// <summary>
        /// Euclidean length; the sum of squares is computed in float before Math.Sqrt.
        /// </summary>
        public static float VectorModulus(PointF vector)
        {
            float modulus = (float)Math.Sqrt(vector.X * vector.X + vector.Y * vector.Y);
            return modulus;
        }


        public static bool IsUndefined(Point point)
        {
            return point.X == int.MinValue || point.Y == int.MinValue;
        }

        public static bool IsUndefined(Size size)
        {
            return size.Width == int.MinValue || size.Height == int.MinValue;
        }

        public static bool IsUndefined(Rectangle rect)
        {
            return rect.X == int.MinValue || rect.Y == int.MinValue || rect.Width == int.MinValue || rect.Height == int.MinValue;
        }

        /// <summary>
        /// Fills every slot with NaNPointF, since a new PointF array holds (0,0) by default. A
        /// negative count throws OverflowException when the array is created.
        /// </summary>
        public static PointF[] CreateNaNPointF(int count)
        {
            PointF[] result = new PointF[count];
            for (int i = 0; i < count; i++)
                result[i] = NaNPointF;
            return result;
        }

        public static bool IsNaN(PointF point)
        {
            return float.IsNaN(point.X) || float.IsNaN(point.Y);
        }

        public static bool IsNaN(SizeF size)
        {
            return float.IsNaN(size.Width) || float.IsNaN(size.Height);
        }

        public static bool IsNaN(RectangleF rect)
        {
            return float.IsNaN(rect.X) || float.IsNaN(rect.Y) || float.IsNaN(rect.Width) || float.IsNaN(rect.Height);
        }
    }
}
