/*
 * Holds blending settings for a display layer: alpha, a color key, a threshold, a three-state
 * underlying flag and a gray-exclusion switch. Each setter stores a new value and calls
 * NotifyChange only when the value actually differs, so assigning the same value raises nothing.
 * The model counts as empty until Underlying is set to a defined state.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	public class BlendModel : AbstractModel, IBlendModel {
		private float alpha;
		private Color colorKey;
		private float threshold;
		private ThreeState underlying;
		private bool excludeGray;

		#region Properties
		
		public static BlendModel Empty {
			get {
				return new BlendModel();
			}
		}
		
		/// <summary>
		/// Only Underlying decides emptiness; setting alpha, color key or threshold alone leaves
		/// the model empty.
		/// </summary>
		public override bool IsEmpty {
			get {
				return !underlying.IsDefined;
			}
		}

		public Color ColorKey {
			get {
				return colorKey;
			}
			set {
				if (!colorKey.Equals(value)) {
					colorKey = value;
					NotifyChange(null);
				}
			}
		}
		
		public float Threshold {
			get {
				return threshold;
			}
			set {
				// Floats go through Basic.Compare.Equals rather than != so the comparison rule is
				// kept in one place.
				if (!Basic.Compare.Equals(threshold, value)) {
					threshold = value;
					NotifyChange(null);
				}
			}
		}

		public ThreeState Underlying {
			get {
				return underlying;
			}
			set {
				if (underlying != value) {
					underlying = value;
					NotifyChange(null);
				}
			}
		}

		public bool ExcludeGray {
			get {
				return excludeGray;
			}
			set {
				if (excludeGray != value) {
					excludeGray = value;
					NotifyChange(null);
				}
			}
		}

		public virtual float Alpha {
			get {
				return alpha;
			}
			set {
				if (!Basic.Compare.Equals(alpha, value)) {
					alpha = value;
					NotifyChange(null);
				}
			}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// The defaults make IsEmpty true, because underlying starts as ThreeState.Undefined.
		/// </summary>
		public BlendModel() {
			alpha = 1.0f;
			colorKey = Color.Empty;
			threshold = 0;
			underlying = ThreeState.Undefined;
			excludeGray = false;
		}
		#endregion
		#region Overrides
		public override String ToString() {
			return
				Basic.Utils.Id(this)+
				" alpha:"+alpha+
				" colorKey:"+colorKey+
				" underlying:"+underlying;
		}
		#endregion
	}
}
