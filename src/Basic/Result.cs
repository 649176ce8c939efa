using System;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Use two different data members (of type primitive) to indicate
	/// Success (true) and extended information.
	/// </summary>
	public class Result
	{
		/// <summary>
		/// Defaults to success with extended value 0.
		/// </summary>
		private bool booleanResult = true;
		private int integerResult;

		/// <summary>
		/// Constructs a successfull result.
		/// </summary>
		public Result() : this(true) { }

		/// <summary>
		/// Constructs a result object.
		/// <b>ok</b> is the short result information (Success or fail).
		/// </summary>
		/// <param name="b"></param>
		public Result(bool b)
		{
			booleanResult = b;
		}

		/// <summary>
		/// This constructor is only needed if the compiler has problems with the call
		/// (e.g. new Result(0)). In this case we have an ambiguous cosntructor call (integer == false???)
		/// </summary>
		/// <param name="s"></param>
		public Result(int s)
		{
            integerResult = s;
		}

		/// <summary>
		/// Constructs a result with the extended information <b>statusinformation</b>.
		/// </summary>
		/// <param name="b"></param>
		/// <param name="s"></param>
		public Result(bool b, int s)
		{
			booleanResult = b;
			integerResult = s;
		}

		/// <summary>
		/// Sets or gets the extended (error) information.
		/// </summary>
		public virtual int Value
		{
			get {
				return integerResult;
			}
			set {
				integerResult = value;
			}
		}

		/// <summary>
		/// Sets or gets the short result (success or fail) information.
		/// </summary>
		public virtual bool Ok
		{
			get {
				return booleanResult;
			}
			set {
				booleanResult = value;
			}
		}

		/// <summary>
		/// Always the inverse of Ok; setting one sets the other.
		/// </summary>
		public virtual bool Fail
		{
			get
			{
				return !booleanResult;
			}
			set
			{
				booleanResult = !value;
			}
		}

		/// <summary>
		/// Checks if the values (success, statusinformation) of the two objects are the same.
		/// </summary>
		/// <param name="obj">The object that will be compared with this instance.</param>
		public override bool Equals(object obj)
		{
			// Only Ok and Value are compared, so subclasses holding more state still compare equal
			// on these two.
			if (obj is Result) {
				Result res = (Result) obj;
				return ((this.Ok == res.Ok) && (this.Value == res.Value));
			}
			return false;
		}
		
		/// <summary>
		/// Serves as a hash function for a particular type, suitable for use in 
		/// hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>A hash code for the current Object.</returns>
		public override int GetHashCode()
		{
			// Adds the two hashes, so objects that are equal under Equals get the same hash.
			return ((this.booleanResult.GetHashCode() + this.integerResult.GetHashCode()));
		}
		
		/// <summary>
		/// Converts the <b>Result</b> to its sting representation. The <b>Result</b> class
		/// does not use a <b>localizable</b> string. This means that the return is
		/// <b>not</b> appropiately to display it to the user. (Rule: <b>NEVER DISPLAY RESULT</b>)
		/// This method should be used to for debugging purpose.
		/// </summary>
		/// <returns>A string representation of the <b>Result</b>.</returns>
		public override string ToString()
		{
			// Not localized; intended for logs only.
			return (Utils.Id(this) + "(" + booleanResult + "," + integerResult + ")");
		}
	}
}
