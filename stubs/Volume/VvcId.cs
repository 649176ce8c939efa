// Plain stand-in for the volume renderer's interface assembly Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume:
// the id of a native volume renderer object (no renderer here; only the 3-D path makes ids).
using System;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume
{
	/// <summary>Opaque, pointer-sized id of a renderer object; passed by value to the native renderer.</summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct VvcId
	{
		private IntPtr handle;

		/// <summary>The id of no object.</summary>
		public static readonly VvcId Nil = new VvcId();

		public override bool Equals(object obj) { return obj is VvcId && ((VvcId)obj).handle == handle; }
		public override int GetHashCode() { return handle.GetHashCode(); }
		public static bool operator ==(VvcId a, VvcId b) { return a.handle == b.handle; }
		public static bool operator !=(VvcId a, VvcId b) { return a.handle != b.handle; }
	}
}
