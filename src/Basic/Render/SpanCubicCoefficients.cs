using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	public class SpanCubicCoefficients
	{
		internal const int ADDRESS_BITS = 10;
		private const int TABLE_SIZE = (1 << ADDRESS_BITS);
		private const float splineBInit = 0.5f;
		private const float splineCInit = 0.3f;

		/// <summary>
		/// These statics are replaced by SetSplineCoefficients and are read only while the lock is
		/// held.
		/// </summary>
		private static float splineB = splineBInit;
		private static float splineC = splineCInit;

		private float c0, c1, c2, c3;
		private static SpanCubicCoefficients[] cubicCoefficientsTable = null;

		#region -- Properties ---------------------------------------------------------
		/// <summary>
		/// Retrieve the lookup table for cubic interpolation coefficients.
		/// Compute a new one if the splines have been changed.
		/// </summary>
		public static SpanCubicCoefficients[] CoefficientsTable
		{
			get
			{
				// The lock is shared with SetSplineCoefficients, so the table is never built from
				// a half-updated B and C pair.
				lock (typeof(SpanCubicCoefficients))
				{
					if (cubicCoefficientsTable == null)
					{
						// initialize table if not done yet
						cubicCoefficientsTable = NewCubicCoefficients(TABLE_SIZE, splineB, splineC);
					}
             
					return cubicCoefficientsTable;
				}
			}
		}
		public float C0 { get { return c0; } }
		public float C1 { get { return c1; } }
		public float C2 { get { return c2; } }
		public float C3 { get { return c3; } }
		#endregion

		#region -- Constructors -------------------------------------------------------
		public SpanCubicCoefficients() : this(0,0,0,0)
		{ }

		public SpanCubicCoefficients(SpanCubicCoefficients d) : this(d.c0, d.c1, d.c2, d.c3)
		{ }

		public SpanCubicCoefficients(float aC0, float aC1, float aC2, float aC3)
		{
			c0 = aC0;
			c1 = aC1;
			c2 = aC2;
			c3 = aC3;
			if ((c0+c1+c2+c3)>1)
				throw new ArgumentException("coeff fault: " + c0 + " " + c1 + " " + c2 + " " + c3);
		}
		#endregion

		#region -- Equality and Hash --------------------------------------------------
		public override bool Equals(object obj)
		{
			if (!(obj is SpanCubicCoefficients))
				return false;
			SpanCubicCoefficients flags = (SpanCubicCoefficients)obj;
			return	Compare.Equals(c0,flags.c0) && Compare.Equals(c1,flags.c1) &&
					Compare.Equals(c2,flags.c2) && Compare.Equals(c3,flags.c3);
		}

		public override int GetHashCode()
		{ 
			// Unequal coefficient sets with the same sum hash alike, which is allowed, since equal
			// sets always share a hash.
			return (c0+c1+c2+c3).GetHashCode();
		}

		public override string ToString()
		{ 
			return GetType().FullName + "(" + c0 + "," + c1 + "," + c2 + "," + c3 + ")";
		}
		#endregion
		#region -- Cubic interpolation functions --
		/// <summary>
		///   Set new values for the Cubic Interpolation spline coefficients.
		/// </summary>
		public static void SetSplineCoefficients(float b, float c)
		{
			lock (typeof(SpanCubicCoefficients))
			{
				// Clearing the table makes the next CoefficientsTable read rebuild it with the new
				// b and c.
				cubicCoefficientsTable = null;
				splineB = b;
				splineC = c;
			}
		}
		/// <summary>
		/// Create a lookup table for cubic interpolation coefficients.
		/// Use B spline or Catmull-Rom necessary conditions as
		/// developed in Mitchell &amp; Netravali Computer Graphics 88
		/// </summary>
		public static SpanCubicCoefficients[] NewCubicCoefficients(int tableSize, float B, float C)
		{
			// The table has tableSize+1 entries so that index tableSize (t = 1) is valid. With the
			// default of 1024 it holds 1025 entries.
			SpanCubicCoefficients[] table = new SpanCubicCoefficients[tableSize + 1];
			int i;

			for (i = 0; i<tableSize+1; i++)
			{
				table[i] = new SpanCubicCoefficients();
			}
			// Compute the coefficients for the cases t = i/Q and for i = [0,+Q/2]
			// t mapped into i axis with Q = tableSize
			//
			// c0 + c1 * v + c2 * v^2 + c3 * v^3 for v = [a,b,c,d]
			float a = (6f - 2*B) / 6;
			float b = (-18f + 12*B + 6*C) / 6;
			float c = (12f - 9*B - 6*C) / 6;

			float d = (8*B + 24*C) / 6;
			float e = (-12*B - 48*C) / 6;
			float f = (6*B + 30*C) / 6;
			float g = (-B - 6*C) / 6;

			// The near-kernel polynomial for |x| in [0,1] fills c1 at i and c2 at the mirror index
			// tableSize-i, so c2 at t equals c1 at 1-t.
			for (i = 0; i <= tableSize; i++)
			{
				float t = (float)i / tableSize;
				float t2 = t * t;
				float t3 = t2 * t;
				float v = c * t3 + b * t2 + a;
				table[i].c1 = v;
				table[tableSize - i].c2 = v;
			}

			// Coeff for the case t = i/Q and for i = [+Q/2,+Q[
			// t = [+Q/2,+Q[ mapped into i range [+Q/2,+Q[
			for (i = tableSize; i < 2*tableSize; i++)
			{
				float t = (float)i / tableSize;
				float t2 = t * t;
				float t3 = t2 * t;
				float v = g * t3 + f * t2 + e * t + d;
				table[i - tableSize].c0 = v;
				table[2*tableSize - i].c3 = v;
			}

			// Coeff for case t = Q/Q
			table[tableSize].c0 = 0;
			// At i == tableSize, c3 is never written by the far loop, so this zero matches the
			// kernel, which vanishes at |x| = 2.
			table[0].c3 = 0;
			return table;
		}
		#endregion
	}
}
