/*
 * Holds an int value and calls NotifyChange only when a new value differs from the stored one.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


	public class IntegerModel : AbstractModel, IIntegerModel {
		protected internal int val;

		public virtual int Value {
			get {
				return val;
			}
			set {
				if (value != val) {
					val = value;
					NotifyChange(null);
				}
			}
		}
	}
}
