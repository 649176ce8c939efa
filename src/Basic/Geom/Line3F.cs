/*
 * Mutable 3D line segment stored as two endpoints, with NaN coordinates marking an undefined line.
 * Size reports the segment length, and setting it rescales the segment about its center while
 * keeping its direction.
 */
using System;
using System.Drawing;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
	public struct Line3F
	{
		private float x1;
		private float y1;
		private float z1;
		private float x2;
		private float y2;
		private float z2;
		public static Line3F Undefined
		{
			get
			{
				return new Line3F(float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN);
			}
		}
		public bool IsDefined
		{
			get
			{
				return !float.IsNaN(this.X1) && !float.IsNaN(this.Y1) && !float.IsNaN(this.Z1) && !float.IsNaN(this.X2) && !float.IsNaN(this.Y2) && !float.IsNaN(this.Z2);
			}
		}
		public Line3F(float ax1, float ay1, float az1, float ax2, float ay2, float az2)
		{
			this.x1 = ax1;
			this.y1 = ay1;
			this.z1 = az1;
			this.x2 = ax2;
			this.y2 = ay2;
			this.z2 = az2;
		}
		public Line3F(Point3F p1, Point3F p2) : this(p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z)
		{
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
		public float Z1
		{
			get
			{
				return this.z1;
			}
			set
			{
				this.z1 = value;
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
		public float Z2
		{
			get
			{
				return this.z2;
			}
			set
			{
				this.z2 = value;
			}
		}
		/// <summary>
		/// P1 and P2 read or write the three coordinates of an endpoint together.
		/// </summary>
		public Point3F P1
		{
			get
			{
				return new Point3F(this.x1, this.y1, this.z1);
			}
			set
			{
				this.x1 = value.X;
				this.y1 = value.Y;
				this.z1 = value.Z;
			}
		}
		public Point3F P2
		{
			get
			{
				return new Point3F(this.x2, this.y2, this.z2);
			}
			set
			{
				this.x2 = value.X;
				this.y2 = value.Y;
				this.z2 = value.Z;
			}
		}
		public float Size
		{
			get
			{
				float deltaX = this.X2 - this.X1;
				float deltaY = this.Y2 - this.Y1;
				float deltaZ = this.Z2 - this.Z1;
				return (float)Math.Sqrt((double)(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ));
			}
			set
			{
				Point3F center = this.Center;
				float deltaX = this.X2 - this.X1;
				float deltaY = this.Y2 - this.Y1;
				float deltaZ = this.Z2 - this.Z1;
				// A zero-length segment has no direction to scale along, so setting Size throws.
				if (Compare.Equals(deltaX, 0f) && Compare.Equals(deltaY, 0f) && Compare.Equals(deltaZ, 0f))
				{
					throw new InvalidOperationException("Cannot set the size.");
				}
				// Example: (0,0,0)-(2,0,0) set to size 4 gives center (1,0,0), scale 2 and
				// half-offset 2, so the ends become (-1,0,0) and (3,0,0). A negative value swaps
				// the ends.
				float scale = value / (float)Math.Sqrt((double)(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ));
				float halfX = scale * deltaX / 2f;
				float halfY = scale * deltaY / 2f;
				float halfZ = scale * deltaZ / 2f;
				this.X1 = center.X - halfX;
				this.Y1 = center.Y - halfY;
				this.Z1 = center.Z - halfZ;
				this.X2 = center.X + halfX;
				this.Y2 = center.Y + halfY;
				this.Z2 = center.Z + halfZ;
			}
		}
		public Point3F Center
		{
			get
			{
				return new Point3F((this.X1 + this.X2) / 2f, (this.Y1 + this.Y2) / 2f, (this.Z1 + this.Z2) / 2f);
			}
		}
		public override string ToString()
		{
			return "start:" + this.P1.ToString() + " end:" + this.P2.ToString();
		}
	}
}
