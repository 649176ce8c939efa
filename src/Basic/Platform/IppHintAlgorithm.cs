/*
 * Hint values that ask IPP routines to favour speed or accuracy.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	public enum IppHintAlgorithm
	{
		ippAlgHintNone		= 0,
		ippAlgHintFast		= 1,
		ippAlgHintAccurate	= 2
	}
}
