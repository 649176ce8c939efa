/*
 * Immutable pair of float components, undefined when either is NaN; equality compares each
 * component through Compare.Equals.
 */
using System;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
	public struct Gradient
	{
		private float x;
		private float y;
		public static Gradient UnDefined
		{
			get
			{
				return new Gradient(float.NaN, float.NaN);
			}
		}
		public Gradient(float aX, float aY)
		{
			this.x = aX;
			this.y = aY;
		}
		public Gradient(Gradient g) : this(g.X, g.Y)
		{
		}
		public bool IsDefined
		{
			get
			{
				return !float.IsNaN(this.X) && !float.IsNaN(this.Y);
			}
		}
		public float X
		{
			get
			{
				return this.x;
			}
		}
		public float Y
		{
			get
			{
				return this.y;
			}
		}
		public override bool Equals(object obj)
		{
			if (obj is Gradient)
			{
				Gradient gradient = (Gradient)obj;
				return Compare.Equals(this.x, gradient.X) && Compare.Equals(this.y, gradient.Y);
			}
			return false;
		}
		public override int GetHashCode()
		{
			// Hashes the sum, so (1,2) and (2,1) share a hash while Equals still tells them apart.
			return (this.x + this.y).GetHashCode();
		}
		public override string ToString()
		{
			return Utils.Id(this) + "(" + this.x + "," + this.y + ")";
		}
	}
}
