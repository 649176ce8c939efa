/*
 * Builds and caches lookup tables of two-weight coefficient pairs shaped by an S-curve named the
 * Berry function. CoefficientsTable creates the shared table on its first read and returns the
 * same array after that. The Berry-generating methods set c0 = 1 − c1, so the pairs in a generated
 * table sum to 1.
 */
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
	public class SpanBerryCoefficients
	{
		internal const int ADDRESS_BITS = 10;
		/// <summary>
		/// With ADDRESS_BITS = 10 this is 1 &lt;&lt; 10 = 1024 entries.
		/// </summary>
		private const int TABLE_SIZE = (1 << ADDRESS_BITS);

		private float c0;
		private float c1;
		private static SpanBerryCoefficients[] berryCoefficientsTable;

		public static SpanBerryCoefficients[] CoefficientsTable
		{
			get
			{
				// Locking the type object means concurrent first reads build only one table.
				lock (typeof(SpanBerryCoefficients))
				{
					if (berryCoefficientsTable == null)
						berryCoefficientsTable = NewBerryCoefficients(TABLE_SIZE);

					return berryCoefficientsTable;
				}
			}
		}

		public float C0 { get { return c0; } }
		public float C1 { get { return c1; } }
		
		public SpanBerryCoefficients() : this(0,0)
		{ }

		public SpanBerryCoefficients(SpanBerryCoefficients d) : this(d.c0, d.c1)
		{ }
	
		public SpanBerryCoefficients(float aC0, float aC1)
		{
			c0 = aC0;
			c1 = aC1;
			// Only a sum above 1 is rejected; negative weights and sums below 1 are accepted.
			if ((c0+c1)>1)
				throw new ArgumentException("coefficients fault: " + c0 + ", " + c1);
		}

		public override string ToString()
		{ 
			return GetType().FullName + "(" + c0 + "," + c1 + ")";
		}
		/// <summary>
		///   Computes the Berry function B(x).
		/// </summary>
		public static float MathBerry(float x)
		{
			float tmp1 = 10.0f;
			// Computing it out, B(0) comes to roughly 0.0001 and B(1) to about 9.53. This is
			// because the curve's value at the shifted origin nearly cancels the 0.09727 offset.
			x = tmp1 * x - 0.567f;
			float result = x * (float)Math.Exp(-Math.Exp(-x)) + 0.09727f;
			return result;
		}

		/// <summary>
		/// Create a lookup table for Berry coefficients
		/// This version of the Berry algorithm is adjusted to return values
		/// between 0 and 1
		/// </summary>
		public static SpanBerryCoefficients[] NewBerryCoefficients1(int tableSize)
		{
			SpanBerryCoefficients[] table = new SpanBerryCoefficients[tableSize];
			// Dividing by B(1) and halving makes step 0.5 map to a weight of exactly 0.5.
			float normalizer = MathBerry(1f);
			int i;

			for (i = 0; i < tableSize; i++)
			{
				table[i] = new SpanBerryCoefficients();
				// Dividing by tableSize rather than tableSize − 1 means the last entry's step
				// stays below 1.
				float step = (float)i/(float)(tableSize);
				if (i < tableSize/2)
				{
					// The fields are assigned directly, so the constructor's sum check is not
					// applied here.
					float c1 = MathBerry(step * 2) / 2 / normalizer;
					table[i].c0 = 1 - c1;
					table[i].c1 = c1;
				}
				else
				{
					float c0 = MathBerry((1-step) * 2) / 2 / normalizer;
					table[i].c0 = c0;
					table[i].c1 = 1 - c0;
				}
			}
			return table;
		}

		/// <summary>
		/// Create a lookup table for Berry coefficients
		/// </summary>
		public static SpanBerryCoefficients[] NewBerryCoefficients(int tableSize)
		{
			SpanBerryCoefficients[] table = new SpanBerryCoefficients[tableSize];
			float normalizer = MathBerry(1f);
			int i;

			for (i = 0; i < tableSize; i++)
			{
				table[i] = new SpanBerryCoefficients();
				// This maps i onto [0, 1]. For tableSize 1024, i = 1023 gives step 1, so c0 =
				// B(0)/2/normalizer ≈ 0 and c1 ≈ 1.
				float step = (float)i/(float)(tableSize - 1);
				// The lower half derives c1 from the rising curve. The upper half mirrors it by
				// deriving c0 from 1 − step.
				if (i < tableSize/2)
				{
					float c1 = MathBerry(step * 2) / 2 / normalizer;
					table[i].c0 = 1 - c1;
					table[i].c1 = c1;
				}
				else
				{
					float c0 = MathBerry((1-step) * 2) / 2 / normalizer;
					table[i].c0 = c0;
					table[i].c1 = 1 - c0;
				}
			}
			return table;
		}
	}
}
