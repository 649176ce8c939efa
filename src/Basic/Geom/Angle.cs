/*
 * Stores an angle in degrees, with NaN meaning undefined, built from a vector, a line or a pair of
 * either. Single directions are normalized into 0..360. The pair constructors fold the result to
 * at most 180, and those using atan of cross over dot give at most 90. Equality compares degrees
 * through Compare.Equals, and the operators box both sides and call that Equals.
 */
using System;
using System.Drawing;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
	public struct Angle
	{
		private float degrees;
		public static Angle UnDefined
		{
			get
			{
				return new Angle(float.NaN);
			}
		}
		public bool IsDefined
		{
			get
			{
				return !float.IsNaN(this.Degrees);
			}
		}
		public float Degrees
		{
			get
			{
				return this.degrees;
			}
		}
		public float Radians
		{
			get
			{
				return Angle.DegreesToRadians(this.degrees);
			}
		}
		public Angle(float degr)
		{
			this.degrees = degr;
		}
		public Angle(PointF vector)
		{
			// Atan2 gives -180..180 degrees; bounding maps, for example, -90 to 270.
			float radiansAngle = (float)Math.Atan2((double)vector.Y, (double)vector.X);
			this.degrees = Angle.BoundDegrees(Angle.RadiansToDegrees(radiansAngle));
		}
		public Angle(LineF line)
		{
			float deltaX = line.X2 - line.X1;
			float deltaY = line.Y2 - line.Y1;
			float radiansAngle = (float)Math.Atan2((double)deltaY, (double)deltaX);
			this.degrees = Angle.BoundDegrees(Angle.RadiansToDegrees(radiansAngle));
		}
		public Angle(LineF line1, LineF line2)
		{
			PointF direction1 = Util2D.Subtract(line1.P2, line1.P1);
			PointF direction2 = Util2D.Subtract(line2.P2, line2.P1);
			float deltaX1 = direction1.X;
			float deltaY1 = direction1.Y;
			float deltaX2 = direction2.X;
			float deltaY2 = direction2.Y;
			// atan(cross/dot) gives the angle between the directions in -90..90, whatever their
			// lengths; after bounding and folding it is 0..90. Perpendicular lines give dot 0 and
			// an infinite ratio, which atan turns into 90 degrees.
			float cross = deltaX2 * deltaY1 - deltaY2 * deltaX1;
			float dot = deltaX2 * deltaX1 + deltaY2 * deltaY1;
			float radiansAngle = (float)Math.Atan((double)(cross / dot));
			this.degrees = Angle.BoundDegrees(Angle.RadiansToDegrees(radiansAngle));
			if (this.degrees > 180f)
			{
				this.degrees = 360f - this.degrees;
			}
		}
		public Angle(PointF vector1, PointF vector2)
		{
			float degrees = new Angle(vector1).Degrees;
			float degrees2 = new Angle(vector2).Degrees;
			// Difference of the two direction angles, folded to 0..180: (1,0) and (0,-1) give 0
			// and 270, a difference of 270, folded to 90.
			this.degrees = Math.Abs(degrees2 - degrees);
			this.degrees = Angle.BoundDegrees(this.degrees);
			if (this.degrees > 180f)
			{
				this.degrees = 360f - this.degrees;
			}
		}
		public Angle(Point3F vector1, Point3F vector2)
		{
			Point3F crossProduct = Point3F.CrossProduct(vector1, vector2);
			float dot = vector1.X * vector2.X + vector1.Y * vector2.Y + vector1.Z * vector2.Z;
			// An obtuse pair gives a negative ratio: 120 degrees yields atan -60, bounded to 300,
			// folded to 60.
			float radiansAngle = (float)Math.Atan((double)(crossProduct.Size / dot));
			this.degrees = Angle.BoundDegrees(Angle.RadiansToDegrees(radiansAngle));
			if (this.degrees > 180f)
			{
				this.degrees = 360f - this.degrees;
			}
		}
		private static float BoundDegrees(float degr)
		{
			// Adds or subtracts whole turns: -30 becomes 330 and 725 becomes 5; exactly 360 is
			// left as it is.
			while (degr < 0f)
			{
				degr = 360f + degr;
			}
			while (degr > 360f)
			{
				degr -= 360f;
			}
			return degr;
		}
		public static float DegreesToRadians(float degreesAngle)
		{
			return degreesAngle * 3.14159274f / 180f;
		}
		public static double DegreesToRadians(double degreesAngle)
		{
			return degreesAngle * 3.1415926535897931 / 180.0;
		}
		public static float RadiansToDegrees(float radiansAngle)
		{
			return radiansAngle / 3.14159274f * 180f;
		}
		public static double RadiansToDegrees(double radiansAngle)
		{
			return radiansAngle / 3.1415926535897931 * 180.0;
		}
		public override bool Equals(object obj)
		{
			bool result = false;
			if (obj is Angle)
			{
				Angle angle = (Angle)obj;
				result = Compare.Equals(this.Degrees, angle.Degrees);
			}
			return result;
		}
		public bool Equals(object obj, float precision)
		{
			bool result = false;
			if (obj is Angle)
			{
				Angle angle = (Angle)obj;
				result = Compare.Equals(this.Degrees, angle.Degrees, precision);
			}
			return result;
		}
		public static bool operator ==(Angle a, Angle b)
		{
			return object.Equals(a, b);
		}
		public static bool operator !=(Angle a, Angle b)
		{
			return !object.Equals(a, b);
		}
		public override int GetHashCode()
		{
			return this.Degrees.GetHashCode();
		}
		public override string ToString()
		{
			return "degrees:" + this.degrees;
		}
	}
}
