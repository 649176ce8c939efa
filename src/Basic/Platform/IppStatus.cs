/*
 * Names only the IPP success status, whose value is zero.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	public enum IppStatus
	{
		ippStsNoErr = 0
	}
}
