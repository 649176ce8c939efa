/*
 * Holds a single Color and calls NotifyChange only when a new value differs from the stored one.
 */
using System;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	
	public class ColorModel : AbstractModel, IColorModel {
		protected internal Color color ;

		public virtual Color Color {
			get {
				return color;
			}
			set {
				// Color.Equals also tells named colors from unnamed ones with the same ARGB, so
				// such a swap still notifies.
				if (!value.Equals(color)) {
					color = value;
					NotifyChange(null);
				}
			}
		}
	}
}
