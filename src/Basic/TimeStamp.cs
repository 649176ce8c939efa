using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Unique, immutable time stamps.
	/// </summary>
	public struct TimeStamp
	{
		// Special time stamp to indicate a time stamp that was not initialized
		public static TimeStamp Undefined
		{
			get {
				// Zero is reserved for Undefined; Next starts at 1.
				return new TimeStamp(0);
			}
		}

		/// <summary>
		/// Time stamps initially begin at 1.
		/// </summary>
		public static TimeStamp Next
		{
			get {
				TimeStamp t;
				// The lock makes the read and increment atomic, so no two calls get the same
				// value.
				lock(typeof(TimeStamp)) {
					t = new TimeStamp(timeStamp ++);
				}
				return t;
			}
		}

		//--------------------------------------------------- Private

		private readonly ulong myValue;
		private TimeStamp(ulong v)
		{
			myValue = v;
		}

		/// <summary>
		/// Indicates if this instance is the undefined time stamp value or not. Note that this does
		/// not make any sense for say System.DateTime, but here we have the special value of zero
		/// used above in Next.
		/// </summary>
		public bool Defined
		{
			get {
				return myValue != 0;
			}
		}

		/// <summary>
		/// Serves as a hash function.
		/// </summary>
		/// <returns>A hash code.</returns>
		public override int GetHashCode()
		{
			// Keeps only the low 32 bits, so distinct stamps can share a hash.
			return (int) myValue;
		}

		/// <summary>
		/// Time stamps are equal if the wrapped value are the same.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Undefined is never equal to anything, even itself, so == style checks cannot detect
			// it; use Defined.
			return obj is TimeStamp && Defined && myValue == ((TimeStamp)obj).myValue;
		}

		/// <summary>
		/// Convenience method. Not intended for serialization of TimeStamp.
		/// Will not result in a value that can be parsed back into a TimeStamp object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Convert.ToString(myValue);
		}

		static ulong timeStamp = 1;
	}
}
