using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
	/// An enumerated immutable type type.
	/// </summary>
	public struct GfxShape : ICloneable
	{
		/// <summary>x/y values are connected via straight lines</summary>
		public const int LINEAR	= 0;
		/// <summary>x/y values are connected via Bezier's from the first points (start tangent) to the last</summary>
		public const int BEZIER	= 1;
		/// <summary>x/y are lower left and upper right corners of ellipse</summary>
		public const int ELLIPSE = 2;
		/// <summary>x/y are center and outline</summary>
		public const int CIRCLE = 3;

		/// <summary>
		/// Holds one of the constants above, but the constructor accepts any int, so none of the Is
		/// properties may be true.
		/// </summary>
		private int curve;

		public bool IsLinear
		{
			get
			{
				return curve == LINEAR;
			}
		}

		public bool IsBezier
		{
			get
			{
				return curve == BEZIER;
			}
		}

		public bool IsEllipse
		{
			get
			{
				return curve == ELLIPSE;
			}
		}

		public bool IsCircle
		{
			get
			{
				return curve == CIRCLE;
			}
		}

		public int Curve
		{
			get
			{
				return curve;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GfxShape"/> struct.
		/// </summary>
		/// <param name="aCurve">A curve.</param>
		public GfxShape(int aCurve)
		{
			curve = aCurve;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GfxShape"/> struct.
		/// </summary>
		/// <param name="template">The template.</param>
		public GfxShape(GfxShape template)
		{
			curve = template.Curve;
		}

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="T:System.Object"/>. </param><filterpriority>2</filterpriority>
		public override bool Equals(object obj)
		{
			// Equality is by curve value only; a boxed GfxShape with the same curve is equal.
			if (obj is GfxShape) return this.curve == ((GfxShape)obj).Curve;
			return false;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
			return this.curve.GetHashCode();
		}

		public object Clone()
		{
			// A struct is copied on assignment anyway; Clone just boxes a copy with the same
			// curve.
			return new GfxShape(this.curve);
		}
	}
}
