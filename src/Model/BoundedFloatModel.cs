/*
 * Keeps a float value inside a lower and upper bound and clamps any value assigned through Value.
 * When a bound moves past the current value, the value is pulled along to the bound; otherwise
 * only a change notification is raised. SetBounds changes both bounds with the notifier state set
 * to Disabled, so the intermediate steps run while notification is switched off.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Interfaces = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	public class BoundedFloatModel : FloatModel, IBoundedFloatModel {
		protected internal float lower;
		protected internal float upper;
		
		public virtual float Lower {
			get {
				return lower;
			}
			set {
				if (!Basic.Compare.Equals(value, lower, precision)) {
					// Rejects a lower bound above the current upper bound; the check runs before
					// any field changes.
					if (upper < value) {
						throw new ArgumentException("Invalid bounds: "+value+"/"+upper);
					}
					lower = value;
					// The tolerance scales with the value: val 200 and precision 1e-3 give 0.2, so
					// a new lower of 200.1 keeps val, while 201 moves val up to 201.
					float epsilon = Math.Abs(val*precision);
					if (val < value-epsilon) {
						// base.Value skips the clamping override and stores the new bound
						// directly.
						base.Value = lower;
					} else {
						NotifyChange(null);
					}
				}
			}
		}

		public virtual float Upper {
			get {
				return upper;
			}
			set {
				if (!Basic.Compare.Equals(value, upper, precision)) {
					if (value < lower) {
						throw new ArgumentException("Invalid bounds: "+lower+"/"+value);
					}
					upper = value;
					float epsilon = Math.Abs(val*precision);
					// Mirror of Lower: the value drops to the new upper bound only if it lies
					// above it by more than the tolerance.
					if (value+epsilon < val) {
						base.Value = value;
					} else {
						NotifyChange(null);
					}
				}
			}
		}

		public override float Value {
			get {
				return base.Value;
			}
			set {
				// Clamps to lower first, then upper; for example with bounds 0..10, an input of 12
				// becomes 10.
				if (lower > value) {
					value = lower;
				}
				if (upper < value) {
					value = upper;
				}
				base.Value = value;
			}
		}

		public BoundedFloatModel(float aLower, float anUpper, float aValue) {
			if (anUpper < aLower) {
				throw new ArgumentException("Invalid bounds: "+aLower+"/"+anUpper);
			}
			// The value is clamped before the bounds are stored, and base.Value is used because
			// the override would clamp against bounds that are still zero.
			if (aValue < aLower) {
				aValue = aLower;
			} else if (anUpper < aValue) {
				aValue = anUpper;
			}
			base.Value = aValue;
			lower = aLower;
			upper = anUpper;
		}

		/// <summary>
		/// Setting Lower before Upper can throw when the new range lies entirely above the old one,
		/// because the new lower is checked against the old upper.
		/// </summary>
		public virtual void SetBounds(float newLower, float newUpper) {
			State = Basic.Interfaces.NotifierState.Disabled;
			Lower = newLower;
			Upper = newUpper;
			State = Basic.Interfaces.NotifierState.Enabled;
		}
	}
}
