using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using System;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
	/// <summary>
	/// This class wraps the usage of a D3D Font. It maintains a font handle for a device and must be
	/// constructed at the Dx thread, obviously. Caller must dispose it after using.
	/// </summary>
	public class DxFont : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DxFont"/> class.
		/// </summary>
		/// <param name="aDxDevice">a dx device the result will be used on.</param>
		/// <remarks>
		/// This constructor uses the system or the application settings to set the default font.
		/// </remarks>
		public DxFont(DxDevice aDxDevice)
			: this(aDxDevice, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DxFont"/> class.
		/// </summary>
		/// <param name="aDxDevice">a dx device the result will be used on.</param>
		/// <param name="font">a desired font</param>
		/// <remarks>
		/// This constructor uses the passed font.
		/// </remarks>
		public DxFont(DxDevice aDxDevice, System.Drawing.Font font)
		{
			dxDevice = aDxDevice;
			// A null font falls back to the application's preferred font.
			if (font == null)
				font = FontFactory.PreferredFont;

			// The D3D font is bound to this device's Device and is valid only on it.
			dxFont = new Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Font(dxDevice.Device, font);
		}

		/// <summary>
		/// Draws some text on the device.
		/// </summary>
		/// <param name="x">x coordinate of the point at which to draw the text.</param>
		/// <param name="y">y coordinate of the point at which to draw the text.</param>
		/// <param name="color">color to draw the text with.</param>
		/// <param name="text">text to draw</param>
		public void DrawText(int x, int y, Color color, string text)
		{
			// Passing a null sprite makes the font draw with its own internal sprite, onto the
			// current render target.
			dxFont.DrawText(null, text, new Point(x, y), color);
		}

		/// <summary>
		/// Draws some text on a texture.
		/// </summary>
		/// <param name="x">x coordinate of the point at which to draw the text.</param>
		/// <param name="y">y coordinate of the point at which to draw the text.</param>
		/// <param name="color">color to draw the text with.</param>
		/// <param name="text">text to draw</param>
		/// <param name="texture">texture to draw the text on. It must have a render target</param>
		public void DrawText(int x, int y, Color color, string text, Texture texture)
		{
			// Render-target changes must happen on the device's own thread, so calls from other
			// threads are logged and dropped.
			if (dxDevice.InvokeRequired) {
				JLog.Error = "Must be done on the dx thread.";
				return;
			}
			if (object.ReferenceEquals(texture, null)) {
				JLog.Error = "Null texture";
				return;
			}

			// Only a texture created with render-target usage can be bound as a target, and only
			// its top mip level is drawn to.
			if ((texture.GetLevelDescription(0)).Usage == Usage.RenderTarget) {
				// The current target is saved so the caller's rendering resumes on it after the
				// text is drawn.
				Surface currentSurface = dxFont.Device.GetRenderTarget(0);
				Surface textureSurface = texture.GetSurfaceLevel(0);

				dxFont.Device.SetRenderTarget(0, textureSurface);
				dxFont.DrawText(null, text, new Point(x, y), color);
				dxFont.Device.SetRenderTarget(0, currentSurface);
				// GetSurfaceLevel hands back a new surface reference, which must be released once
				// the text is drawn.
				textureSurface.Dispose();
				currentSurface.Dispose();
			} else {
				JLog.Error = "This cannot work!!!!!!";
			}
		}

		/// <summary>
		/// Dispose of the resources used by this object.
		/// </summary>
		public void Dispose()
		{
			dxFont.Dispose();
			dxDevice = null;
		}

		// Encapsulated font
		private Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Font dxFont;

		// The device on which the font was created and is valid.
		private DxDevice dxDevice;
	}
}
