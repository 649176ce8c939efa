/*
 * Models a contrast and brightness transfer curve on [0,1] as sampled points. The constructor and
 * every change to Contrast, Brightness or Sigmoid rebuild the samples through ComputeSamples.
 * Contrast sets the slope of a straight line and brightness shifts it. The samples are either that
 * line held at 0 and 1 beyond where it crosses them, or a logistic curve centred between the same
 * two crossings.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function
{
	public class ContrastBrightnessFunction : SampledFunction
	{
		private const float NOT_TOO_SMALL = 1E-06f;
		private const float MAX_CONTRAST = 1f;
		private const float MIN_CONTRAST = -1f;
		private float contrast;
		private float brightness;
		private bool sigmoid;
		public virtual float Contrast
		{
			get
			{
				return this.contrast;
			}
			set
			{
				// Contrast must lie in [-1, 1], compared with Compare.Floats; a value outside
				// throws and leaves the field unchanged.
				if (Compare.Floats(value, MIN_CONTRAST) < 0 || Compare.Floats(value, MAX_CONTRAST) > 0)
				{
					throw new ArgumentException(string.Concat(new object[]
					{
						"Contrast (",
						value,
						") must be in range ",
						MIN_CONTRAST,
						",",
						MAX_CONTRAST
					}));
				}
				// Samples are rebuilt only when the value actually differs from the stored one.
				if (!Compare.Equals(this.contrast, value))
				{
					this.contrast = value;
					this.ComputeSamples();
				}
			}
		}
		public virtual float Brightness
		{
			get
			{
				return this.brightness;
			}
			set
			{
				if (!Compare.Equals(this.brightness, value))
				{
					this.brightness = value;
					this.ComputeSamples();
				}
			}
		}
		public virtual bool Sigmoid
		{
			get
			{
				return this.sigmoid;
			}
			set
			{
				if (this.sigmoid != value)
				{
					this.sigmoid = value;
					this.ComputeSamples();
				}
			}
		}
		public ContrastBrightnessFunction()
		{
			// With the defaults (contrast 0, brightness 0, no sigmoid) this yields the identity:
			// the samples (0,0) and (1,1).
			this.ComputeSamples();
		}
	    private void ComputeSamples()
	    {
	        State = NotifierState.Ignore;
	        Clear();
	        // Contrast -1..1 maps to an angle 0..pi/2, bounded just below pi/2 so tan stays
	        // finite; contrast 0 gives pi/4 and slope 1.
	        float angle = (contrast + 1f) * 3.14159274f / 4f;
	        angle = Utils.Bound(0f, angle, 1.57079542f);
	        float slope = (float)Math.Tan((double) angle);
	        // This is the line's value at x = 0; brightness 0 and slope 1 give 0.5 + 0.5*(0 + 0 -
	        // 1) = 0, and valueAtOne is then 1.
	        float valueAtZero = 0.5f + 0.5f*(brightness + brightness*slope - slope);
	        float valueAtOne;
	        // A near-flat line gets a tiny rise, so the divisions below never divide by zero.
	        if (slope < NOT_TOO_SMALL)
	        {
	            valueAtOne = valueAtZero + NOT_TOO_SMALL;
	        }
	        else
	        {
	            valueAtOne = valueAtZero + slope;
	        }
	        // zeroCrossing and oneCrossing are the x where the line reaches 0 and 1; for the
	        // identity line they are 0 and 1.
	        float t = -valueAtZero/(valueAtOne - valueAtZero);
	        float zeroCrossing = 0f + 1f*t;
	        t = (1f - valueAtZero)/(valueAtOne - valueAtZero);
	        float oneCrossing = 0f + 1f*t;
	        if (Sigmoid)
	        {
	            float crossingDistance = oneCrossing - zeroCrossing;
	            float midpoint = zeroCrossing + crossingDistance/2f;
	            // Logistic curve sampled in 1/256 steps and centred between the crossings; at
	            // either crossing the exponent is ±2, giving about 0.12 and 0.88.
	            for (float x = 0f; x <= 1f; x += 0.00390625f)
	            {
	                this[x] = (float) (1.0/(1.0 + Math.Exp((double) (-4f*(x - midpoint)/crossingDistance))));
	            }
	        }
	        else
	        {
	            int comparison = Compare.Floats(zeroCrossing, 0f);
	            // Below the zero crossing the output is flat at 0. A crossing inside the range
	            // adds (0,0) and (zeroCrossing,0); a crossing left of 0 adds only that point,
	            // which lies outside [0,1].
	            if (comparison > 0)
	            {
	                // ! single - value -> 2 identical values
	                this[0f] = 0f;
	                this[zeroCrossing] = 0f;
	            }
	            else if (comparison < 0)
	            {
	                this[zeroCrossing] = 0f;
	            }
	            else
	            {
	                this[0f] = 0f;
	            }
	            comparison = Compare.Floats(oneCrossing, 1f);
	            // Likewise, beyond the one crossing the output is flat at 1.
	            if (comparison < 0)
	            {
	                // ! single - value -> 2 identical values
	                this[oneCrossing] = 1f;
	                this[1f] = 1f;
	            }
	            else if (comparison > 0)
	            {
	                this[oneCrossing] = 1f;
	            }
	            else
	            {
	                this[1f] = 1f;
	            }
	        }
	        State = NotifierState.Enabled;
	    }

    }
}
