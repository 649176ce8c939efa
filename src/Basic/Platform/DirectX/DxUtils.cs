/*
 * Static helpers for Direct3D textures and swap chains: they stretch-copy a texture's level 0
 * surface onto another texture, fetch and clear a swap chain's back buffer, and map image types to
 * texture formats. Each surface fetched here is disposed before the method returns.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Texture = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Texture;
using Surface = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Surface;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX {
	public static class DxUtils {
		/// <summary>
		/// Builds a new texture on nodeId with the source's usage, pool and format but the
		/// requested size, then stretches the whole source onto it; for example, 512x512 into
		/// 256x256 halves each axis. The caller owns the returned texture.
		/// </summary>
		public static DxTexture CopyStretch(DxTexture texture, Size dstSize, Guid nodeId) {
			if (texture == null) {
				throw new ArgumentException("texture == null");
			}
			DxTexture dstTexture = new DxTexture(nodeId, texture.Usage, texture.MemoryPool, texture.Format, dstSize.Width, dstSize.Height);
			DxDevice dxDevice = dstTexture.DxDevice;
			Surface srcSurface = texture.Texture.GetSurfaceLevel(0);
			Rectangle srcRect = new Rectangle(0, 0, texture.Width, texture.Height);
			Rectangle dstRect = new Rectangle(0, 0, dstSize.Width, dstSize.Height);
			Surface dstSurface = dstTexture.Texture.GetSurfaceLevel(0);
            dxDevice.Device.StretchRectangle(srcSurface, srcRect, dstSurface, dstRect, TextureFilter.None);
			srcSurface.Dispose();
			dstSurface.Dispose();
			return dstTexture;
		}

		/// <summary>
		/// Unlike the overload, a null argument returns silently, and the copy fills dst at its
		/// existing size using dst's device.
		/// </summary>
		public static void CopyStretch(DxTexture src, DxTexture dst) {
			if (src == null || dst == null) {
				return;
			}
			DxDevice dxDevice = dst.DxDevice;
			Surface srcSurface = src.Texture.GetSurfaceLevel(0);
			Rectangle srcRect = new Rectangle(0, 0, src.Width, src.Height);
			Rectangle dstRect = new Rectangle(0, 0, dst.Width, dst.Height);
			Surface dstSurface = dst.Texture.GetSurfaceLevel(0);
            dxDevice.Device.StretchRectangle(srcSurface, srcRect, dstSurface, dstRect, TextureFilter.None);
			srcSurface.Dispose();
			dstSurface.Dispose();
		}

		/// <summary>
		/// Yields null when ev or its swap chain is null or GetBackBuffer throws; the failure is
		/// logged, not rethrown. A non-null result must be disposed by the caller.
		/// </summary>
		public static Surface GetBackBuffer(RenderEventArgs ev) {
			Surface backBuffer = null;
			SwapChain swapChain = (ev != null) ? ev.SwapChain : null;
			try {
                backBuffer = (swapChain != null) ? swapChain.GetBackBuffer(0, BackBufferType.Mono) : null;
			} catch (Exception x) {
				Log.JLog.Error = "swapChain.GetBackBuffer failed:" + x.Message;
			}
			return backBuffer;
		}

		/// <summary>
		/// ev must not be null, since SwapChain is read directly; without a swap chain or back
		/// buffer nothing is cleared.
		/// </summary>
		public static void Clear(RenderEventArgs ev, DxDevice dx) {
			SwapChain swapChain = ev.SwapChain;
			if (swapChain != null) {
				Surface backbuffer = GetBackBuffer(ev);
				if (backbuffer != null) {
					dx.Clear(backbuffer);
					backbuffer.Dispose();
				}
			}
		}


		public static void Clear(RenderEventArgs ev, DxDevice dx, Color color) {
			SwapChain swapChain = ev.SwapChain;
			if (swapChain != null) {
				Surface backbuffer = GetBackBuffer(ev);
				if (backbuffer != null) {
					dx.Clear(backbuffer, color);
					backbuffer.Dispose();
				}
			}
		}

        /// <summary>
        /// All four RGB layouts map to X8R8G8B8, which has no alpha channel, so IntARGB's alpha is
        /// not kept; any other type throws.
        /// </summary>
        public static Format BestFormatFor(ImageType imageType)
        {
            if (imageType == ImageType.ByteGray)
            {
                return Format.L8;
            }
            else if (imageType == ImageType.ShortGray)
            {
                return Format.L16;
            }
            else if (imageType == ImageType.IntRGB || 
                imageType == ImageType.IntARGB || 
                imageType == ImageType.Byte3RGBPi || 
                imageType == ImageType.Byte3RGBBi)
            {
                return Format.X8R8G8B8;
            }
            else if (imageType == ImageType.RGB565)
            {
                return Format.R5G6B5;
            }
            throw new ArgumentException(string.Format("Unsupported ImageTypeIn: {0}", imageType));
        }
	}
}
