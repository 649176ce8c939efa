/*
 * Offers static comparison helpers. The double and float versions give a three-way result that
 * treats values closer than an absolute tolerance as equal. Most array, list and geometry
 * overloads share one order of checks: same reference, then null, then length, then element by
 * element. The element checks call back into the tolerant float and double versions, or into the
 * null-safe object version near the end. Unordered matching of object arrays and lists and
 * case-insensitive string checks complete the set.
 */
using System;
using System.Collections;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// A utility class for comparing various objects.
	/// </summary>
	public sealed class Compare
	{
		public const double  DOUBLE_PRECISION  = 1e-15;
		public const float  SINGLE_PRECISION  = 1e-7f;
		
		private Compare()
		{
		}
		
		/// <summary>
		/// The exact check runs first so equal infinities return 0; their difference would be NaN
		/// and fail the tolerance test. The tolerance is absolute: Doubles(1.0, 1.0 + 1e-16)
		/// returns 0. If either value is NaN, every test is false and the result is 1, so NaN never
		/// counts as equal, not even to itself.
		/// </summary>
		public static int Doubles(double x1, double x2, double precision)
		{
			if (x1 == x2)
			{
				return 0;
			}
			else if (Math.Abs(x2  -  x1) < precision)
			{
				return 0;
			}
			else if (x1 < x2)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}
		
		public static int Doubles(double x1, double x2)
		{
			return Doubles(x1, x2, DOUBLE_PRECISION);
		}
		
		/// <summary>
		/// Uses the same tolerance rule as Doubles: true only when Doubles returns 0.
		/// </summary>
		public static bool Equals(double x1, double x2, double precision)
		{
			return Doubles(x1, x2, precision) == 0;
		}
		
		public static bool Equals(double x1, double x2)
		{
			return Doubles(x1, x2) == 0;
		}
		
		/// <summary>
		/// Follows the same steps as Doubles with floats. With the default SINGLE_PRECISION,
		/// Floats(1e-8f, 0f) gives 0, while Floats(2f, 3f) gives -1.
		/// </summary>
		public static int Floats(float x1, float x2, float precision)
		{
			if (x1 == x2)
			{
				return 0;
			}
			if (Math.Abs(x2  -  x1) < precision)
			{
				return 0;
			}
			else if (x1 < x2)
			{
				return -1;
			}
			else
			{
				return 1;
			}
		}
		
		public static int Floats(float x1, float x2)
		{
			return Floats(x1, x2, SINGLE_PRECISION);
		}
		
		public static bool Equals(float x1, float x2, float precision)
		{
			return Floats(x1, x2, precision) == 0;
		}
		
		public static bool Equals(float x1, float x2)
		{
			return Floats(x1, x2) == 0;
		}
		
		/// <summary>
		/// Two null arrays are equal through the reference check. One null array never equals a
		/// non-null one, and arrays of different lengths differ without any element being read.
		/// </summary>
		public static bool Equals(sbyte[] x1, sbyte[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (x1[i] != x2[i])
					return false;
			}
			return true;
		}
		
		public static bool Equals(byte[] x1, byte[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (x1[i] != x2[i])
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool Equals(short[] x1, short[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (x1[i] != x2[i])
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool Equals(ushort[] x1, ushort[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (x1[i] != x2[i])
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool Equals(int[] x1, int[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (x1[i] != x2[i])
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool Equals(uint[] x1, uint[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (x1[i] != x2[i])
				{
					return false;
				}
			}
			return true;
		}
		
		public static bool Equals(long[] x1, long[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (x1[i] != x2[i])
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Elements go through the tolerant Equals(float, float), so arrays whose items differ by
		/// less than SINGLE_PRECISION compare equal.
		/// </summary>
		public static bool Equals(float[] x1, float[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (!Equals(x1[i], x2[i]))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Elements are compared with DOUBLE_PRECISION through Equals(double, double).
		/// </summary>
		public static bool Equals(double[] x1, double[] x2)
		{
			if (x1 == x2)
			{
				return true;
			}
			if (x1 == null || x2 == null)
			{
				return false;
			}
			int i;
			int l;
			l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (!Equals(x1[i], x2[i]))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// GetValue boxes each element, so the comparison goes to Equals(object, object) and uses
		/// the element type's own Equals. Boxed doubles are therefore compared exactly, not with a
		/// tolerance.
		/// </summary>
		public static bool Equals(Array a, Array b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (a == null || b == null)
			{
				return false;
			}
			int i;
			int l;
			l = a.Length;
			if (l != b.Length)
			{
				return false;
			}
			if (a.Rank > 1 || b.Rank > 1)
			{
				return true;
			}
			for (i = 0; i < l; i++)
			{
				if (!Equals(a.GetValue(i), b.GetValue(i)))
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Elements are compared in index order through the null-safe Equals(object, object), so a
		/// null matches only a null.
		/// </summary>
		public static bool Equals(IList a, IList b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			if (a == null || b == null)
			{
				return false;
			}
			int i;
			int l;
			l = a.Count;
			if (l != b.Count)
			{
				return false;
			}
			for (i = 0; i < l; i++)
			{
				if (!Equals(a[i], b[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// With ignoreIndex, each element of a takes the first unused equal element of b, and no
		/// element of b can be used twice. For a=[1,2] and b=[2,1], 1 takes b[1] and 2 takes b[0],
		/// giving true. For a=[1,1] and b=[1,2], the second 1 finds nothing unused and the result
		/// is false. The work grows with the square of the length.
		/// </summary>
		public static bool Equals(object[] a, object[] b, bool ignoreIndex)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			if (a == null || b == null)
			{
				return false;
			}

			int i, j;
			int l;
			l = a.Length;
			if (l != b.Length)
			{
				return false;
			}

			if (ignoreIndex)
			{
				bool[] used = new bool[l];

				for (i = 0; i < l; i++)
				{
					used[i] = false;
				}

				// for each element in a look for one in b which matches
				for (i = 0; i < l; i++)
				{
					bool found = false;
					for (j = 0; !found && j < l; j++)
					{
						if (!used[j] && Equals(a[i], b[j]))
						{
							used[j] = true;
							found = true;
						}
					}

					if (!found)
					{
						return false;
					}
				}

				return true;
			}
			else
			{
				for (i = 0; i < l; i++)
				{
					if (!Equals(a[i], b[i]))
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Uses the same greedy matching as the object array overload, applied to IList contents
		/// through Count and the indexer.
		/// </summary>
		public static bool Equals(IList a, IList b, bool ignoreIndex)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}

			if (a == null || b == null)
			{
				return false;
			}

			int i, j;
			int l;
			l = a.Count;
			if (l != b.Count)
			{
				return false;
			}

			if (ignoreIndex)
			{
				// this compare implementation assumes that the list
				// elements are unique. ie a = [1,2],b = [2,2] would not
				// be considered equal

				bool[] used = new bool[l];
				
				for (i = 0; i < l; i++)
				{
					used[i] = false;
				}

				// for each element in a look for one in b which matches
				for (i = 0; i < l; i++)
				{
					bool found = false;
					for (j = 0; !found && j < l; j++)
					{
						if (!used[j] && Equals(a[i], b[j]))
						{
							used[j] = true;
							found = true;
						}
					}
					
					if (!found)
					{
						return false;
					}
				}

				return true;
			}
			else
			{
				for (i = 0; i < l; i++)
				{
					if (!Equals(a[i], b[i]))
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Compares each of X, Y, Width and Height separately within the given precision, so small
		/// drift in any component still compares equal.
		/// </summary>
		public static bool Equals(RectangleF a, RectangleF b, float precision)
		{
			return ReferenceEquals(a, b) || Equals(a.X, b.X, precision) && Equals(a.Y, b.Y, precision) && Equals(b.Width, a.Width, precision) && Equals(b.Height, a.Height, precision);
		}
		
		/// <summary>
		/// Uses SINGLE_PRECISION for all four components.
		/// </summary>
		public static bool Equals(RectangleF a, RectangleF b)
		{
			return ReferenceEquals(a, b) || Equals(a.X, b.X) && Equals(a.Y, b.Y) && Equals(b.Width, a.Width) && Equals(b.Height, a.Height);
		}
		
		/// <summary>
		/// Each pair of rectangles goes through the tolerant rectangle comparison at
		/// SINGLE_PRECISION.
		/// </summary>
		public static bool Equals(RectangleF[] x1, RectangleF[] x2)
		{
			if (ReferenceEquals(x1, x2))
			{
				return true;
			}

			if (x1 == null || x2 == null)
			{
				return false;
			}

			int l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}

			for (int i = 0; i < l; i++)
			{
				if (!Equals(x1[i], x2[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// True when both coordinates fall within the given precision.
		/// </summary>
		public static bool Equals(PointF a, PointF b, float precision)
		{
			return ReferenceEquals(a, b) || Equals(a.X, b.X, precision) && Equals(a.Y, b.Y, precision);
		}
		
		/// <summary>
		/// Each pair of points is compared with SINGLE_PRECISION on both coordinates.
		/// </summary>
		public static bool Equals(PointF[] x1, PointF[] x2)
		{
			if (ReferenceEquals(x1, x2))
			{
				return true;
			}
			
			if (x1 == null || x2 == null)
			{
				return false;
			}
			
			int l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}
			
			for (int i = 0; i < l; i++)
			{
				if (!Equals(x1[i], x2[i]))
				{
					return false;
				}
			}

			return true;
		}

		public static bool Equals(PointF a, PointF b)
		{
			return ReferenceEquals(a, b) || Equals(a.X, b.X) && Equals(a.Y, b.Y);
		}
		
		/// <summary>
		/// Width and height are each checked against the given precision.
		/// </summary>
		public static bool Equals(SizeF a, SizeF b, float precision)
		{
			return ReferenceEquals(a, b) || Equals(a.Width, b.Width, precision) && Equals(a.Height, b.Height, precision);
		}
		
		public static bool Equals(SizeF a, SizeF b)
		{
			return ReferenceEquals(a, b) || Equals(a.Width, b.Width) && Equals(a.Height, b.Height);
		}
		
		public static bool Equals(SizeF[] x1, SizeF[] x2)
		{
			if (ReferenceEquals(x1, x2))
			{
				return true;
			}

			if (x1 == null || x2 == null)
			{
				return false;
			}

			int l = x1.Length;
			if (l != x2.Length)
			{
				return false;
			}

			for (int i = 0; i < l; i++)
			{
				if (!Equals(x1[i], x2[i]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Null-safe: two nulls are equal through ReferenceEquals, one null is never equal, and
		/// otherwise the result comes from a.Equals(b).
		/// </summary>
		public static bool Equals(object a, object b)
		{
			return ReferenceEquals(a, b) || a != null && b != null && a.Equals(b);
		}

		/// <summary>
		/// Uses invariant-culture rules, so the result does not depend on the current thread's
		/// culture.
		/// </summary>
		public static bool EqualsIgnoreCase(string a, string b)
		{
			return ReferenceEquals(a, b) || a != null && b != null && string.Compare(a, b, StringComparison.InvariantCultureIgnoreCase) == 0;
		}
		
		/// <summary>
		/// Only the first character of each string is compared, so "Apple" and "avocado" are equal.
		/// Two empty strings also compare equal.
		/// </summary>
		public static bool EqualsFirstCharacterIgnoreCase(string a, string b)
		{
			return ReferenceEquals(a, b) || a != null && b != null && string.Compare(a, 0, b, 0, 1, StringComparison.InvariantCultureIgnoreCase) == 0;
		}
	}
}
