/*
 * Holds a float value that calls NotifyChange only when a new value differs from the stored one by
 * more than the precision tolerance. The precision can be set directly, or as a number of decimal
 * digits through SignificantDigits.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	public class FloatModel : AbstractModel, IFloatModel {
		public const float DEFAULT_PRECISION = 1e-14f;
		
		protected internal float val;
		protected internal float precision = DEFAULT_PRECISION;

		public virtual float Value {
			get {
				return val;
			}
			set {
				if (!Basic.Compare.Equals(value, val, precision)) {
					val = value;
					NotifyChange(null);
				}
			}
		}

		public virtual float Precision {
			get {
				return precision;
			}
			set {
				precision = value;
			}
		}
		
		public virtual int SignificantDigits {
			get {
				return 4;
			}
			set {
				// Sets precision to 10 raised to the negative digit count, so 3 digits gives
				// 0.001.
				precision = (float) Math.Exp(-1.0*value*Math.Log(10));
			}
		}
	}
}
