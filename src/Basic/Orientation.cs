using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Rotation of an image, optionally combined with a flip. Its matrix is R(degrees), followed
	/// (when flipped) by the transpose T that swaps x and y: R(degrees) * T. With y pointing down,
	/// positive degrees turn the image clockwise on screen. Quarter turns give the eight values:
	/// Value = degrees / 90 + (flipped ? 4 : 0), so FLIPPED_090 is the horizontal mirror and
	/// FLIPPED_270 the vertical one.
	/// </summary>
	public class Orientation
	{
		#region constants

		public const int Value0 = 0;
		public const int Value1 = 1;
		public const int Value2 = 2;
		public const int Value3 = 3;
		public const int Value4 = 4;
		public const int Value5 = 5;
		public const int Value6 = 6;
		public const int Value7 = 7;

		public const int NORMAL = Value0;
		public const int ROTATED_090 = Value1;
		public const int ROTATED_180 = Value2;
		public const int ROTATED_270 = Value3;
		public const int FLIPPED_000 = Value4;
		public const int FLIPPED_090 = Value5;
		public const int FLIPPED_180 = Value6;
		public const int FLIPPED_270 = Value7;

		#endregion constants

		/// <summary>
		/// Rotation in degrees, kept in [0, 360).
		/// </summary>
		private float degrees;
		private bool flipped;

		#region constructors

		public Orientation()
		{
		}

		public Orientation(Orientation template)
		{
			this.degrees = template.degrees;
			this.flipped = template.flipped;
		}

		public Orientation(float degree, bool flipped)
		{
			this.degrees = Bound(degree);
			this.flipped = flipped;
		}

		#endregion constructors

		#region properties

		/// <summary>
		/// One of Value0..Value7; a rotation that is not a quarter turn counts as the nearest one.
		/// </summary>
		public int Value
		{
			get
			{
				return Quarter + (this.flipped ? 4 : 0);
			}
		}

		/// <summary>
		/// True when the x and y axes are exchanged, so width and height swap.
		/// </summary>
		public bool Tilted
		{
			get
			{
				return ((Quarter & 1) == 1) != this.flipped;
			}
		}

		public bool Rotated
		{
			get
			{
				return Quarter != 0;
			}
		}

		public bool Flipped
		{
			get
			{
				return this.flipped;
			}
		}

		/// <summary>
		/// The rotation and flip without scaling or translation.
		/// </summary>
		public Matrix2D NormalizedMatrix
		{
			get
			{
				float c, s;
				if (this.degrees % 90 == 0)
				{
					int q = Quarter;
					c = q == 0 ? 1 : (q == 2 ? -1 : 0);
					s = q == 1 ? 1 : (q == 3 ? -1 : 0);
				}
				else
				{
					double radians = this.degrees * Math.PI / 180;
					c = (float) Math.Cos(radians);
					s = (float) Math.Sin(radians);
				}
				// R * T swaps the columns of R.
				if (this.flipped)
				{
					return new Matrix2D(-s, c, 0, c, s, 0);
				}
				return new Matrix2D(c, -s, 0, s, c, 0);
			}
		}

		private int Quarter
		{
			get
			{
				return (int) Math.Round(this.degrees / 90) & 3;
			}
		}

		#endregion properties

		#region operations

		/// <summary>
		/// Takes the orientation part of a matrix: a negative determinant means flipped, the
		/// rotation is snapped to the nearest quarter turn.
		/// </summary>
		public void InitializeFrom(Matrix2D matrix)
		{
			this.flipped = matrix.Determinent < 0;
			// Without the flip, the first column is the turned x axis; with it (M = R * T), the
			// second column is.
			double angle = this.flipped ? Math.Atan2(matrix[1, 1], matrix[0, 1]) : Math.Atan2(matrix[1, 0], matrix[0, 0]);
			this.degrees = Bound((float) (Math.Round(angle * 2 / Math.PI) * 90));
		}

		/// <summary>
		/// Where the point lands when a rectangle of the given size at the origin is oriented and
		/// moved back so its top-left corner is the origin again. For example the origin corner
		/// of a 10x4 rectangle rotated by 90 degrees lands at (4, 0).
		/// </summary>
		public Point GetOrientedPosition(Point position, Size size)
		{
			Matrix2D m = NormalizedMatrix;
			int a = (int) Math.Round(m[0, 0]), b = (int) Math.Round(m[0, 1]);
			int c = (int) Math.Round(m[1, 0]), d = (int) Math.Round(m[1, 1]);
			int left = Math.Min(0, a * size.Width) + Math.Min(0, b * size.Height);
			int top = Math.Min(0, c * size.Width) + Math.Min(0, d * size.Height);
			return new Point(a * position.X + b * position.Y - left, c * position.X + d * position.Y - top);
		}

		/// <summary>
		/// Mirrors left and right on screen: H * R(d) * T^f = R(90 - d) * T^(1-f).
		/// </summary>
		public void MirrorHorizontal()
		{
			this.degrees = Bound(90 - this.degrees);
			this.flipped = !this.flipped;
		}

		/// <summary>
		/// Mirrors top and bottom on screen: V * R(d) * T^f = R(270 - d) * T^(1-f).
		/// </summary>
		public void MirrorVertical()
		{
			this.degrees = Bound(270 - this.degrees);
			this.flipped = !this.flipped;
		}

		public void RotateClockwise()
		{
			this.degrees = Bound(this.degrees + 90);
		}

		public void RotateCounterClockwise()
		{
			this.degrees = Bound(this.degrees - 90);
		}

		private static float Bound(float degree)
		{
			degree %= 360;
			return degree < 0 ? degree + 360 : degree;
		}

		#endregion operations

		#region object

		public object Clone()
		{
			return new Orientation(this);
		}

		public override bool Equals(object obj)
		{
			Orientation other = obj as Orientation;
			return other != null && this.degrees == other.degrees && this.flipped == other.flipped;
		}

		public override int GetHashCode()
		{
			return this.degrees.GetHashCode() ^ this.flipped.GetHashCode();
		}

		public override string ToString()
		{
			return "Orientation(" + this.degrees + (this.flipped ? ", flipped)" : ")");
		}

		#endregion object
	}
}
