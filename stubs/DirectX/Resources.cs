// Plain stand-in for the Direct3D wrapper assembly Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D:
// textures, surfaces, swap chains, effects and fonts. All of them need a device, and there is none here:
// their constructors throw NotAvailableException, so no instance ever exists; the other members do nothing.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D
{
	/// <summary>Something held by a device.</summary>
	public class Resource : IDisposable
	{
		public Device Device { get; private set; }
		public bool Disposed { get; private set; }
		public void Dispose() { Disposed = true; }
	}

	public class BaseTexture : Resource
	{
		public int LevelCount { get; private set; }
	}

	public class Texture : BaseTexture
	{
		public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
		{
			throw new NotAvailableException();
		}

		public unsafe void* UnmanagedComPointer { get { return null; } }
		public Surface GetSurfaceLevel(int level) { return null; }
		public SurfaceDescription GetLevelDescription(int level) { return new SurfaceDescription(); }
		/// <summary>
		/// This lock returns null with pitch -1 in this stub, whereas Direct3D gives the locked
		/// level's memory and its real row pitch in bytes.
		/// </summary>
		public GraphicsStream LockRectangle(int level, LockFlags flags, out int pitch) { pitch = -1; return null; }
		public Array LockRectangle(Type typeLock, int level, LockFlags flags, out int pitch, params int[] ranks) { pitch = -1; return null; }
		public void UnlockRectangle(int level) { }
	}

	public class Surface : Resource
	{
		public SurfaceDescription Description { get; private set; }
		public Graphics GetGraphics() { return null; }
		public void ReleaseGraphics() { }
	}

	public struct SurfaceDescription
	{
		public int Width;
		public int Height;
		public Format Format;
		public Usage Usage;
		public Pool Pool;
	}

	public class SwapChain : IDisposable
	{
		public SwapChain(Device device, PresentParameters presentationParameters)
		{
			throw new NotAvailableException();
		}

		public Device Device { get; private set; }
		public bool Disposed { get; private set; }
		public PresentParameters PresentParameters { get; private set; }
		public Surface GetBackBuffer(int backBuffer, BackBufferType backBufferType) { return null; }
		public void Present() { }
		public void Dispose() { Disposed = true; }
	}

	public class PresentParameters : ICloneable
	{
		public bool Windowed { get; set; }
		public Control DeviceWindow { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
		public Format BackBufferFormat { get; set; }
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public int BackBufferCount { get; set; }
		public PresentInterval PresentationInterval { get; set; }
		public MultiSampleType MultiSample { get; set; }
		public bool EnableAutoDepthStencil { get; set; }
		public SwapEffect SwapEffect { get; set; }
		public PresentFlag PresentFlag { get; set; }
		public object Clone() { return MemberwiseClone(); }
	}

	public class VertexShader : Resource
	{
	}

	public struct VertexElement
	{
		public static readonly VertexElement VertexDeclarationEnd = new VertexElement(0xff, 0, DeclarationType.Unused, 0, 0, 0);

		public short Stream, Offset;
		public DeclarationType DeclarationType;
		public DeclarationMethod DeclarationMethod;
		public DeclarationUsage DeclarationUsage;
		public byte UsageIndex;

		public VertexElement(short stream, short offset, DeclarationType declType, DeclarationMethod declMethod, DeclarationUsage declUsage, byte usageIndex)
		{
			Stream = stream;
			Offset = offset;
			DeclarationType = declType;
			DeclarationMethod = declMethod;
			DeclarationUsage = declUsage;
			UsageIndex = usageIndex;
		}
	}

	public class VertexDeclaration : Resource
	{
		public VertexDeclaration(Device device, VertexElement[] elements)
		{
			throw new NotAvailableException();
		}
	}

	public class CustomVertex
	{
		/// <summary>A screen-space vertex with one texture coordinate.</summary>
		public struct TransformedTextured
		{
			public const VertexFormats Format = VertexFormats.Transformed | VertexFormats.Texture1;

			public float X, Y, Z, Rhw, Tu, Tv;

			public TransformedTextured(float xvalue, float yvalue, float zvalue, float rhwvalue, float u, float v)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
				Rhw = rhwvalue;
				Tu = u;
				Tv = v;
			}
		}
	}

	public class EffectHandle
	{
		public static EffectHandle FromString(string name) { return new EffectHandle(); }
	}

	/// <summary>A compiled shader effect.</summary>
	public class Effect : Resource
	{
		private Effect() { }

		public static Effect FromStream(Device device, Stream stream, object includeFile, string skipConstants, ShaderFlags flags, object pool, out string compilationErrors)
		{
			throw new NotAvailableException();
		}

		public EffectHandle Technique { get; set; }
		public void SetValue(string parameter, object value) { }
		/// <summary>
		/// This returns 0 in this stub, whereas the Direct3D effect's Begin returns the number of
		/// passes in the current technique.
		/// </summary>
		public int Begin(FX flags) { return 0; }
		public void BeginPass(int pass) { }
		public void EndPass() { }
		public void End() { }
	}

	public class Font : Resource
	{
		public Font(Device device, System.Drawing.Font font)
		{
			throw new NotAvailableException();
		}

		/// <summary>
		/// This draws nothing and returns 0 in this stub. Direct3D's DrawText returns the height of
		/// the drawn text.
		/// </summary>
		public int DrawText(object sprite, string text, Point pos, Color color) { return 0; }
	}

	public static class SurfaceLoader
	{
		public static void FromSurface(Surface destSurface, Surface sourceSurface, Filter filter, int colorKey) { }
		public static void FromSurface(Surface destSurface, Rectangle destRectangle, Surface sourceSurface, Rectangle sourceRectangle, Filter filter, int colorKey) { }
	}

	public static class TextureLoader
	{
		public static void FilterTexture(BaseTexture texture, int sourceLevel, Filter mipFilter) { }
	}
}
