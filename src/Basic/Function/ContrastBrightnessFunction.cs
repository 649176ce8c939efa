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
			this.ComputeSamples();
		}
	    private void ComputeSamples()
	    {
	        State = NotifierState.Ignore;
	        Clear();
	        // Contrast -1..1 maps to an angle 0..pi/2; the slope is its tangent. Example: contrast
	        // 0 gives pi/4, slope 1.
	        float f = (contrast + 1f) * 3.14159274f / 4f;
	        // The angle is capped just under pi/2 so the tangent stays finite at contrast 1.
	        f = Utils.Bound(0f, f, 1.57079542f);
	        float num = (float)Math.Tan((double) f);
	        // Value of the line at x=0: brightness shifts it, the slope tilts it around the
	        // centre. Contrast 0, brightness 0 gives 0.
	        float num2 = 0.5f + 0.5f*(brightness + brightness*num - num);
	        float num3 = num2;
	        float num4;
	        // A near-flat slope is replaced by a tiny one so the division that follows never
	        // divides by zero.
	        if (num < NOT_TOO_SMALL)
	        {
	            num4 = num3 + NOT_TOO_SMALL;
	        }
	        else
	        {
	            num4 = num3 + num;
	        }
	        // x where the line reaches 0; the next step finds where it reaches 1. Slope 1, offset
	        // 0 gives 0 and 1.
	        float t = -num3/(num4 - num3);
	        float num5 = 0f + 1f*t;
	        t = (1f - num3)/(num4 - num3);
	        float num6 = 0f + 1f*t;
	        if (Sigmoid)
	        {
	            // The sigmoid is centred between the 0 and 1 crossings and its steepness scales
	            // with their distance, sampled in 256 steps.
	            float num7 = num6 - num5;
	            float num8 = num5 + num7/2f;
	            for (float num9 = 0f; num9 <= 1f; num9 += 0.00390625f)
	            {
	                this[num9] = (float) (1.0/(1.0 + Math.Exp((double) (-4f*(num9 - num8)/num7))));
	            }
	        }
	        else
	        {
	            // A crossing inside [0,1] needs an extra flat point at the border so the curve is
	            // clamped there; outside, the one point is enough.
	            int num10 = Compare.Floats(num5, 0f);
	            if (num10 > 0)
	            {
	                // ! single - value -> 2 identical values
	                this[0f] = 0f;
	                this[num5] = 0f;
	            }
	            else if (num10 < 0)
	            {
	                this[num5] = 0f;
	            }
	            else
	            {
	                this[0f] = 0f;
	            }
	            // Same clamping at the top: values past the 1 crossing stay at 1.
	            num10 = Compare.Floats(num6, 1f);
	            if (num10 < 0)
	            {
	                // ! single - value -> 2 identical values
	                this[num6] = 1f;
	                this[1f] = 1f;
	            }
	            else if (num10 > 0)
	            {
	                this[num6] = 1f;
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
