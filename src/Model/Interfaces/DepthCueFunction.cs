/*
 * Falloff choices for depth cueing: linear, exponential or none.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	public enum DepthCueFunction
	{
		Linear,
		Exponential,
		None
	}
}
