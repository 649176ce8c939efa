/*
 * A sampled function with smoothing factor 0.25 that logs an error, yet still stores the sample,
 * when a point lies outside the unit square.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function
{
	public class GammaCorrection : SampledFunction
	{
		public GammaCorrection()
		{
			this.SmoothFactor = 0.25f;
		}
		public override void SetSample(float x, float y)
		{
			if (!Utils.IsBounded(0f, x, 1f) || !Utils.IsBounded(0f, y, 1f))
			{
				JLog.Error = string.Format("Not a normalized sample: ({0},{1})", x, y);
			}
			base.SetSample(x, y);
		}
	}
}
