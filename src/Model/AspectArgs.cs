/*
 * Carries a set of bit flags telling which aspects of a display changed, such as the LUT,
 * shutters, transform or blending. Callers combine flags with Add, test them with the Has
 * properties or Contains, and reset them with Clear. Equality and the hash code depend only on the
 * flag bits.
 */
using System;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
	public struct AspectArgs {
		public const int ALL = 0xff;
		public const int LUT = 0x01;
		public const int GFX = 0x02;
		public const int SHUTTERS = 0x04;
		public const int FILTER = 0x08;
		public const int TRANSFORM = 0x10;
		public const int SCENE = 0x20;
		public const int BLENDING = 0x40;
		public const int MODALITYLUT = 0x80;
		public const int MIXING=0x100;

		/// <summary>
		/// One bit per aspect constant above; zero means no aspect is set.
		/// </summary>
		private int flags;

		#region Properties

		/// <summary>
		/// A new default struct has flags equal to 0, so Empty.IsEmpty is true.
		/// </summary>
		public static AspectArgs Empty {
			get { return new AspectArgs(); }
		}

		public bool IsEmpty {
			get { return flags==0; }
		}
		
		public bool HasLut {
			get { return (flags & LUT)!=0; }
		}

		public bool HasModalityLut {
			get { return (flags & MODALITYLUT)!=0; }
		}

		public bool HasMixing {
            get { return (flags & MIXING)!=0; }
		}

		public bool HasGfx {
			get { return (flags & GFX)!=0; }
		}

		public bool HasShutters {
			get { return (flags & SHUTTERS)!=0; }
		}

		public bool HasFilter {
			get { return (flags & FILTER)!=0; }
		}

		public bool HasTransform {
			get { return (flags & TRANSFORM)!=0; }
		}

		public bool HasScene {
			get { return (flags & SCENE)!=0; }
		}

		public bool HasBlending {
			get { return (flags & BLENDING)!=0; }
		}

		#endregion

		public AspectArgs(int aspect) {
			flags = aspect;
		}

		#region Methods

		/// <summary>
		/// ORs the bits in. Because this is a struct, Add and Clear change only the copy they are
		/// called on, so store a returned value in a variable first.
		/// </summary>
		public void Add(int aspect) {
			flags |= aspect;
		}

		public void Add(AspectArgs other) {
			flags |= other.flags;
		}

		/// <summary>
		/// True if any bit overlaps: with only LUT set, Contains(LUT | GFX) is true.
		/// </summary>
		public bool Contains(int aspect) {
			return ((aspect & flags)!=0);
		}

		public void Clear() {
			flags =	0;
		}


#region Overrides
		public override bool Equals(object obj) {
			return (obj is AspectArgs && flags == ((AspectArgs) obj).flags);
		}

		public override int GetHashCode() {
			return flags;
		}

		public override String ToString() {
			return ObjectInfo.ToString(this);
		}
#endregion
#endregion
	}
}
