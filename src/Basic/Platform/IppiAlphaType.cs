/*
 * Alpha compositing operations for IPP calls. Values 6 to 11 repeat 0 to 5 as premultiplied
 * variants, so for example Over (0) plus 6 gives OverPremul (6).
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	public enum IppiAlphaType
	{
		ippAlphaOver		= 0,
		ippAlphaIn			= 1,
		ippAlphaOut			= 2,
		ippAlphaATop		= 3,
		ippAlphaXor			= 4,
		ippAlphaPlus		= 5,
		ippAlphaOverPremul	= 6,
		ippAlphaInPremul	= 7,
		ippAlphaOutPremul	= 8,
		ippAlphaATopPremul	= 9,
		ippAlphaXorPremul	= 10,
		ippAlphaPlusPremul	= 11,
	} // end IppiAlphaType
 
} // end namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
