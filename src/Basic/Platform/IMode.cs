/*
 * Interpolation mode flags whose values match those of the Intel IPP image routines.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	/// <summary>
	/// Summary description for IMode.
	/// </summary>
	public enum IMode
	{
		IPPI_INTER_NN					= 1,
		IPPI_INTER_LINEAR				= 2,
		IPPI_INTER_CUBIC				= 4,
		IPPI_INTER_CUBIC2P_BSPLINE		= 5,
		IPPI_INTER_CUBIC2P_CATMULLROM	= 6,
		IPPI_INTER_CUBIC2P_B05C03		= 7,
		IPPI_INTER_SUPER				= 8,
		IPPI_INTER_LANCZOS				= 16,
		/// <summary>
		/// The unchecked cast keeps the bit pattern 0x80000000 as a negative int, because that
		/// value is larger than int.MaxValue. No other member uses this bit.
		/// </summary>
		IPPI_SMOOTH_EDGE				= unchecked((int)0x80000000U)

	} // end IMode
}
