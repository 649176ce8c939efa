/*
 * Mutable 2D line segment stored as two endpoints, with NaN coordinates marking an undefined line.
 * It offers length and rescaling about the center, an axis-aligned bounding box, and distances
 * from a point to the infinite line or to the segment. It also has a side test, RelativeCCW, on
 * which the intersection test is built.
 */
using System;
using System.Drawing;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
	public struct LineF
	{
		private float x1;
		private float y1;
		private float x2;
		private float y2;
		public static LineF Undefined
		{
			get
			{
				return new LineF(float.NaN, float.NaN, float.NaN, float.NaN);
			}
		}
		public LineF(float ax1, float ay1, float ax2, float ay2)
		{
			this.x1 = ax1;
			this.y1 = ay1;
			this.x2 = ax2;
			this.y2 = ay2;
		}
		public LineF(PointF p1, PointF p2) : this(p1.X, p1.Y, p2.X, p2.Y)
		{
		}
		public bool IsDefined
		{
			get
			{
				return !float.IsNaN(this.X1) && !float.IsNaN(this.Y1) && !float.IsNaN(this.X2) && !float.IsNaN(this.Y2);
			}
		}
		public float X1
		{
			get
			{
				return this.x1;
			}
			set
			{
				this.x1 = value;
			}
		}
		public float Y1
		{
			get
			{
				return this.y1;
			}
			set
			{
				this.y1 = value;
			}
		}
		public float X2
		{
			get
			{
				return this.x2;
			}
			set
			{
				this.x2 = value;
			}
		}
		public float Y2
		{
			get
			{
				return this.y2;
			}
			set
			{
				this.y2 = value;
			}
		}
		public PointF P1
		{
			get
			{
				return new PointF(this.x1, this.y1);
			}
			set
			{
				this.x1 = value.X;
				this.y1 = value.Y;
			}
		}
		public PointF P2
		{
			get
			{
				return new PointF(this.x2, this.y2);
			}
			set
			{
				this.x2 = value.X;
				this.y2 = value.Y;
			}
		}
		public float Size
		{
			get
			{
				float deltaX = this.X2 - this.X1;
				float deltaY = this.Y2 - this.Y1;
				return (float)Math.Sqrt((double)(deltaX * deltaX + deltaY * deltaY));
			}
			set
			{
				PointF center = this.Center;
				float deltaX = this.X2 - this.X1;
				float deltaY = this.Y2 - this.Y1;
				// Same rescaling as in the 3D segment: center and direction stay, and a
				// zero-length line throws.
				if (Compare.Equals(deltaX, 0f) && Compare.Equals(deltaY, 0f))
				{
					throw new InvalidOperationException("Cannot set the size.");
				}
				float scale = value / (float)Math.Sqrt((double)(deltaX * deltaX + deltaY * deltaY));
				float halfX = scale * deltaX / 2f;
				float halfY = scale * deltaY / 2f;
				this.X1 = center.X - halfX;
				this.Y1 = center.Y - halfY;
				this.X2 = center.X + halfX;
				this.Y2 = center.Y + halfY;
			}
		}
		public PointF Center
		{
			get
			{
				return new PointF((this.X1 + this.X2) / 2f, (this.Y1 + this.Y2) / 2f);
			}
		}
		public RectangleF Bounds
		{
			get
			{
				float x;
				float width;
				// Orders each axis so width and height are never negative.
				if (this.x1 < this.x2)
				{
					x = this.x1;
					width = this.x2 - this.x1;
				}
				else
				{
					x = this.x2;
					width = this.x1 - this.x2;
				}
				float y;
				float height;
				if (this.y1 < this.y2)
				{
					y = this.y1;
					height = this.y2 - this.y1;
				}
				else
				{
					y = this.y2;
					height = this.y1 - this.y2;
				}
				return new RectangleF(x, y, width, height);
			}
		}
		public float GetDistance(PointF pt)
		{
			return (float)Math.Sqrt((double)this.GetSquareDistance(pt));
		}
		public float GetDistanceSegment(PointF pt)
		{
			return (float)Math.Sqrt((double)this.GetSquareDistanceSegment(pt));
		}
		/// <summary>
		/// Distance to the infinite line through both ends: the squared offset from P1 minus its
		/// squared projection on the direction. Math.Max stops rounding from giving a small
		/// negative.
		/// </summary>
		public float GetSquareDistance(PointF pt)
		{
			float deltaX = this.X2 - this.X1;
			float deltaY = this.Y2 - this.Y1;
			float offsetX = pt.X - this.X1;
			float offsetY = pt.Y - this.Y1;
			float dot = offsetX * deltaX + offsetY * deltaY;
			float projectionSquared = dot * dot / (deltaX * deltaX + deltaY * deltaY);
			return Math.Max(0f, offsetX * offsetX + offsetY * offsetY - projectionSquared);
		}
		public float GetSquareDistanceSegment(PointF pt)
		{
			float deltaX = this.X2 - this.X1;
			float deltaY = this.Y2 - this.Y1;
			float offsetX = pt.X - this.X1;
			float offsetY = pt.Y - this.Y1;
			float dot = offsetX * deltaX + offsetY * deltaY;
			float projectionSquared;
			// A point lying before P1 along the direction is measured to P1 itself.
			if (dot <= 0.0)
			{
				projectionSquared = 0f;
			}
			else
			{
				// The offset now runs from the point to P2; a non-positive dot puts the point past
				// P2, so the distance is to P2. Example: for segment (0,0)-(10,0) and point
				// (12,3), the first dot is 120, the offset becomes (-2,-3) and the dot -20, giving
				// 4 + 9 = 13.
				offsetX = deltaX - offsetX;
				offsetY = deltaY - offsetY;
				dot = offsetX * deltaX + offsetY * deltaY;
				if (dot <= 0f)
				{
					projectionSquared = 0f;
				}
				else
				{
					projectionSquared = dot * dot / (deltaX * deltaX + deltaY * deltaY);
				}
			}
			return Math.Max(0f, offsetX * offsetX + offsetY * offsetY - projectionSquared);
		}
		public bool Intersects(LineF line)
		{
			// Each segment must have the other's endpoints on opposite sides or touching it. For
			// (0,0)-(10,0) and (5,-1)-(5,1) the side pairs are 1,-1 and -1,1, so the segments
			// intersect.
			return this.RelativeCCW(line.P1) * this.RelativeCCW(line.P2) <= 0 && line.RelativeCCW(this.P1) * line.RelativeCCW(this.P2) <= 0;
		}
		public int RelativeCCW(PointF p)
		{
			float deltaX = this.X2 - this.X1;
			float deltaY = this.Y2 - this.Y1;
			p.X -= this.X1;
			p.Y -= this.Y1;
			// The sign of this cross product gives the side of p: on the line (0,0)-(10,0), the
			// point (5,-1) gives 10, hence 1, and (5,1) gives -1.
			float ccw = p.X * deltaY - p.Y * deltaX;
			// For a collinear point its position along the line decides: before P1 gives -1, past
			// P2 gives 1, and within the segment gives 0.
			if (Compare.Equals(ccw, 0f))
			{
				ccw = p.X * deltaX + p.Y * deltaY;
				if (ccw > 0.0)
				{
					p.X -= deltaX;
					p.Y -= deltaY;
					ccw = p.X * deltaX + p.Y * deltaY;
					if (ccw < 0f)
					{
						ccw = 0f;
					}
				}
			}
			return (ccw < 0.0) ? -1 : ((ccw > 0.0) ? 1 : 0);
		}
		public override string ToString()
		{
			return "start:" + this.P1.ToString() + " end:" + this.P2.ToString();
		}
	}
}
