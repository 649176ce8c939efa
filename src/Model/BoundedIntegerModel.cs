/*
 * Keeps an integer value together with an extent inside lower and upper bounds, so value plus
 * extent never exceeds upper. Bound changes pull the value and shrink the extent when needed. The
 * Value and Extent setters clamp their inputs, and SetBounds disables notification while both
 * bounds change.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Interfaces = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	public class BoundedIntegerModel : IntegerModel, IBoundedIntegerModel {
		protected internal int lower;
		protected internal int upper;
		/// <summary>
		/// Length of the range starting at val; the setters keep val + extent at or below upper.
		/// </summary>
		protected internal int extent;

		public virtual int Lower {
			get {
				return lower;
			}
			set {
				if (value != lower) {
					if (upper < value) {
						throw new ArgumentException("Invalid bounds: "+value+"/"+upper);
					}
					lower = value;
					// With bounds 0..100, val 20 and extent 30, raising lower to 50 sets extent to
					// min(50, 30) = 30 and val to 50, giving an end of 80.
					if (val < value) {
						extent = Math.Min(upper-lower, extent);
						base.Value = lower;
					} else  {
						extent = Math.Min(upper-val, extent); // adopt
						NotifyChange(null);
					}
				}
			}
		}

		public virtual int Upper {
			get {
				return upper;
			}
			set {
				if (value != upper) {
					if (value < lower) {
						throw new ArgumentException("Invalid bounds: "+lower+"/"+value);
					}
					upper = value;
					// An upper bound below the value collapses the extent to 0 and moves the value
					// onto the new bound.
					if (value < val) {
						extent = 0;
						base.Value = value;
					} else {
						extent = Math.Min(upper-val, extent); // adopt
						NotifyChange(null);
					}
				}
			}
		}

		public override int Value {
			get {
				return base.Value;
			}
			set {
				if (lower > value) {
					value = lower;
				}
				if (upper < value) {
					value = upper;
				}
				// Shifts the start down so the range still fits: with upper 100 and extent 10,
				// setting 95 stores 90.
				if (value+extent > upper) {
					value = upper-extent;
				}
				base.Value = value;
			}
		}

		public virtual int Extent {
			get {
				return extent;
			}
			set {
				// Negative extents become 0, then the extent is cut to fit: with val 80 and upper
				// 100, a request of 30 becomes 20.
				value = Math.Max(0, value);
				if (val+value > upper) {
					value = upper-val;
				}
				if (value != extent) {
					extent = value;
					NotifyChange(null);
				}
			}
		}

		public BoundedIntegerModel() {
		}

		/// <summary>
		/// Clamps val into the bounds and stores it through base.Value, so the extent check in the
		/// Value override does not run.
		/// </summary>
		public BoundedIntegerModel(int aLower, int anUpper, int val, int anExtent) {
			if (anUpper < aLower) {
				throw new ArgumentException("Invalid bounds: "+aLower+"/"+anUpper);
			}
			if (val < aLower) {
				val = aLower;
			} else if (anUpper < val) {
				val = anUpper;
			}
			base.Value = val;
			lower = aLower;
			upper = anUpper;
			extent = anExtent;
		}

		public virtual void SetBounds(int newLower, int newUpper) {
			State = Basic.Interfaces.NotifierState.Disabled;
			Lower = newLower;
			Upper = newUpper;
			State = Basic.Interfaces.NotifierState.Enabled;
		}
	}
}
