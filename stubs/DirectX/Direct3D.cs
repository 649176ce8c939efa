// Plain stand-in for the Direct3D wrapper assembly Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D:
// the adapters and the device. There is no adapter here (Manager.Adapters is empty) and no device can be
// created (the Device constructor throws NotAvailableException), so the display code keeps to Software/GDI.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D
{
	/// <summary>The adapters of the machine: none here.</summary>
	public static class Manager
	{
		private static readonly AdapterListCollection adapters = new AdapterListCollection();

		public static AdapterListCollection Adapters { get { return adapters; } }
		public static bool ExtensionsAvailable { get { return false; } }

		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			// This always throws NotAvailableException in this stub, whereas Direct3D 9 returns
			// the capabilities of the given adapter and device type.
			throw new NotAvailableException();
		}

		public static bool CheckDeviceFormat(int adapter, DeviceType deviceType, Format adapterFormat, Usage usage, ResourceType resourceType, Format checkFormat)
		{
			// Every format check fails in this stub. Direct3D 9 instead reports whether the
			// adapter supports the format for the given usage and resource type.
			return false;
		}
	}

	public class AdapterListCollection
	{
		private readonly AdapterInformation[] list = new AdapterInformation[0];

		public int Count { get { return list.Length; } }
		public AdapterInformation this[int index] { get { return list[index]; } }
		/// <summary>The first adapter; null when there is none.</summary>
		public AdapterInformation Default { get { return list.Length > 0 ? list[0] : null; } }
	}

	public class AdapterInformation
	{
		public int Adapter { get; private set; }
		public AdapterDetails Information { get; private set; }
		public DisplayMode CurrentDisplayMode { get; private set; }
		public DisplayMode[] SupportedDisplayModes { get; private set; }
	}

	public class AdapterDetails
	{
		public string DeviceName { get; private set; }
	}

	public struct DisplayMode
	{
		public Format Format;
	}

	/// <summary>What an adapter can do.</summary>
	public class Caps
	{
		private Version pixelShaderVersion = new Version(0, 0);

		public Version PixelShaderVersion { get { return pixelShaderVersion; } }
		public int MaxTextureWidth { get; private set; }
		public int MaxTextureHeight { get; private set; }
		public int MasterAdapterOrdinal { get; private set; }
		public int AdapterOrdinalInGroup { get; private set; }
		public DeviceCaps DeviceCaps { get; private set; }
	}

	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight;
	}

	public struct DeviceCreationParameters
	{
		public int AdapterOrdinal;
		public DeviceType DeviceType;
	}

	public class RenderStates
	{
		public Cull CullMode { get; set; }
		public bool DitherEnable { get; set; }
		public bool FogEnable { get; set; }
		public bool Lighting { get; set; }
		public bool SpecularEnable { get; set; }
		public bool StencilEnable { get; set; }
		public bool ZBufferEnable { get; set; }
		public bool ZBufferWriteEnable { get; set; }
		public bool AlphaBlendEnable { get; set; }
		public Blend SourceBlend { get; set; }
		public Blend DestinationBlend { get; set; }
	}

	public class SamplerStates
	{
		public TextureFilter MagFilter { get; set; }
	}

	/// <summary>A Direct3D device; none can be created here.</summary>
	public class Device : IDisposable
	{
		public static bool IsUsingEventHandlers { get; set; }

		public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			throw new NotAvailableException();
		}

		public event EventHandler Disposing;
		/// <summary>Never raised: there is no device to lose or reset.</summary>
		public event EventHandler DeviceLost { add { } remove { } }
		public event EventHandler DeviceReset { add { } remove { } }

		public bool Disposed { get; private set; }
		public Caps DeviceCaps { get; private set; }
		public DeviceCreationParameters CreationParameters { get; private set; }
		public DisplayMode DisplayMode { get; private set; }
		public uint AvailableTextureMemory { get; private set; }
		public RenderStates RenderState { get; private set; }
		public SamplerStates[] SamplerState { get; private set; }
		public Surface DepthStencilSurface { get; set; }
		public VertexDeclaration VertexDeclaration { get; set; }
		public VertexShader VertexShader { get; set; }
		public VertexFormats VertexFormat { get; set; }

		/// <summary>
		/// This always returns false in this stub. In Direct3D the check returns true while the
		/// device is usable.
		/// </summary>
		public bool CheckCooperativeLevel() { return false; }
		public void Reset(params PresentParameters[] presentationParameters) { }
		public SwapChain GetSwapChain(int swapChain) { return null; }
		public Surface GetRenderTarget(int renderTargetIndex) { return null; }
		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget) { }
		public Texture GetTexture(int stage) { return null; }
		public void SetTexture(int stage, BaseTexture texture) { }
		public Surface CreateDepthStencilSurface(int width, int height, DepthFormat format, MultiSampleType multiSample, int multiSampleQuality, bool discard) { return null; }
		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
		public void ColorFill(Surface surface, Rectangle rect, Color color) { }
		public void StretchRectangle(Surface sourceSurface, Rectangle sourceRectangle, Surface destSurface, Rectangle destRectangle, TextureFilter filter) { }
		public void GetRenderTargetData(Surface renderTarget, Surface destSurface) { }
		public void BeginScene() { }
		public void EndScene() { }
		public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) { }
		public void EvictManagedResources() { }

		public void Dispose()
		{
			if (!Disposed)
			{
				Disposed = true;
				if (Disposing != null) Disposing(this, EventArgs.Empty);
			}
		}
	}
}
