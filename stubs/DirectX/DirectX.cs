// Plain stand-in for the DirectX wrapper assembly Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX:
// its stream and maths types, its exception base and the D3DX version check (no GPU, no D3DX here).
using System;

namespace Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX
{
	/// <summary>Locked video memory; only a locked texture gives one, and no texture exists here.</summary>
	public unsafe class GraphicsStream : IDisposable
	{
		public void* InternalDataPointer { get { return null; } }
		public IntPtr InternalData { get { return new IntPtr(InternalDataPointer); } }
		public void Dispose() { }
	}

	/// <summary>Two-component vector (vertex position, texture coordinate).</summary>
	public struct Vector2
	{
		public float X;
		public float Y;
		public Vector2(float x, float y) { X = x; Y = y; }
	}

	/// <summary>Shader matrix: the scale and translation members that are set.</summary>
	public struct Matrix
	{
		public float M11, M22, M41, M42;
		public static Matrix Identity { get { return new Matrix { M11 = 1, M22 = 1 }; } }
	}

	/// <summary>Base of the Direct3D errors.</summary>
	public class DirectXException : Exception
	{
		public DirectXException(string message) : base(message) { }
	}

	/// <summary>The D3DX library, bound when present; it is not present here.</summary>
	public static class DynamicBinding
	{
		/// <summary>True when D3DX of this SDK and DLL revision is installed; here never.</summary>
		public static bool D3DXCheckVersion(uint sdkVersion, uint dllRevision) { return false; }
	}
}
