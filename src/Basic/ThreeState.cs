using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Three state boolean. May be set to true, false or undefined. Undefined is used when the
	/// state is not know since it was not set yet.
	/// </summary>
	public struct ThreeState
	{
		/// <summary>
		/// Zero is FALSE, so default(ThreeState) is False, not Undefined.
		/// </summary>
		private const int FALSE = 0;
		private const int UNDEFINED = 1;
		private const int TRUE = 2;

		private int state;
		
		public ThreeState(bool aState)
		{
			state = aState ? TRUE : FALSE;
		}

		private ThreeState(int aState)
		{
			state = aState;
		}

		public static ThreeState True
		{
			get {
				return new ThreeState(TRUE);
			}
		}

		public static ThreeState False
		{
			get {
				return new ThreeState(FALSE);
			}
		}

		public static ThreeState Undefined
		{
			get {
				return new ThreeState(UNDEFINED);
			}
		}

		public bool IsTrue
		{
			get {
				return state == TRUE;
			}
		}
		
		public bool IsFalse
		{
			get {
				return state == FALSE;
			}
		}
		
		public bool IsDefined
		{
			get {
				return state != UNDEFINED;
			}
		}
		
		public void Set(bool isTrue)
		{
			state = isTrue ? TRUE : FALSE;
		}

		public void SetTrue()
		{
			state = TRUE;
		}

		public void SetFalse()
		{
			state = FALSE;
		}

		public void SetUndefined()
		{
			state = UNDEFINED;
		}
		
		public override bool Equals(Object obj)
		{
			if (obj is ThreeState) {
				ThreeState threeState = (ThreeState) obj;
				return state == threeState.state;
			}
			return false;
		}
		
		public static bool operator ==(ThreeState a, ThreeState b)
		{
			// Boxes both values and uses Equals, so two equal states compare true.
			return object.Equals(a, b);
		}
		
		public static bool operator !=(ThreeState a, ThreeState b)
		{
			return !object.Equals(a, b);
		}

		/// <summary>
		/// Returns the hashcode of <b>state</b>.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			return state.GetHashCode();
		}

		public override string ToString()
		{
			// Any value that is neither true nor false prints as "undefined".
			if (IsTrue)
				return "true";
			if (IsFalse)
				return "false";
			return "undefined";
		}
	}
}
