// Plain stand-in for the Direct3D wrapper assembly Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D:
// its enumerations (members that are used; values as in Direct3D 9).
using System;

namespace Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D
{
	public enum Format
	{
		Unknown = 0, A8R8G8B8 = 21, X8R8G8B8 = 22, R5G6B5 = 23, G16R16 = 34, L8 = 50, L16 = 81,
		R32F = 114, A32B32G32R32F = 116,
		Dxt1 = 0x31545844, Dxt2 = 0x32545844, Dxt3 = 0x33545844, Dxt4 = 0x34545844, Dxt5 = 0x35545844
	}
	[Flags] public enum Usage { None = 0, RenderTarget = 1, Dynamic = 0x200 }
	public enum Pool { Default = 0, Managed = 1, SystemMemory = 2 }
	public enum DeviceType { Hardware = 1 }
	public enum ResourceType { Textures = 3 }
	public enum DepthFormat { D24S8 = 75 }
	public enum MultiSampleType { None = 0 }
	public enum SwapEffect { Discard = 1 }
	public enum PresentInterval { One = 1, Immediate = unchecked((int)0x80000000) }
	[Flags] public enum PresentFlag { None = 0, LockableBackBuffer = 1 }
	[Flags] public enum CreateFlags
	{
		FpuPreserve = 2, MultiThreaded = 4, SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40,
		AdapterGroupDevice = 0x200, EnablePresentStatistics = 0x4000
	}
	[Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
	[Flags] public enum LockFlags { Discard = 0x2000 }
	public enum BackBufferType { Mono = 0 }
	public enum Cull { None = 1 }
	public enum Blend { SourceAlpha = 5, InvSourceAlpha = 6 }
	public enum TextureFilter { None = 0, Point = 1, Linear = 2 }
	[Flags] public enum Filter { None = 1, Point = 2 }
	public enum PrimitiveType { TriangleStrip = 5, TriangleFan = 6 }
	[Flags] public enum VertexFormats { Texture1 = 0x100, Transformed = 4 }
	[Flags] public enum ShaderFlags { None = 0 }
	[Flags] public enum FX { None = 0 }
	public enum DeclarationType { Float2 = 1, Unused = 17 }
	public enum DeclarationMethod { Default = 0 }
	public enum DeclarationUsage { Position = 0, TextureCoordinate = 5 }
}
