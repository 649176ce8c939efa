/*
 * Uploads a renderer's CPU-side pixels into a Direct3D texture and caches the result. The Texture
 * getter reuses the cached texture while it is not lost, the renderer still reports the saved
 * consolidation stamp, and the node matches. Otherwise it disposes the old texture, consolidates
 * again, and allocates a new texture in the best format for the output image type before copying
 * the pixels in. It returns null for an empty size or when the texture cannot be allocated.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX
{
  public class Pixels2TextureConvertor: IDisposable
  {
    public Pixels2TextureConvertor(IRenderer aRenderer)
    {
      renderer    = aRenderer;
    }

    public void Dispose()
    {
      if (texture != null) {
        texture.Dispose();
        texture = null;
      }
    }

    public DxTexture Texture
    {
      get
      {
      	if (texture != null && !texture.TextureLost && renderer.IsConsolidated(consolidateState) && renderer.NodeId == texture.NodeId)
      	  return texture;
        if (texture != null) {
          texture.Dispose();
          texture = null;
        }
      	// The stamp is taken before size and pixels are read, and later IsConsolidated calls
      	// compare against it to decide reuse.
      	consolidateState     = renderer.Consolidate();     // Save consolidated renderer state.

        ImageType imageType = renderer.ImageTypeOut;
        Format format = DxUtils.BestFormatFor(imageType);

      	Size sizeOut     = renderer.Size;
      	if (sizeOut.Width > 0 && sizeOut.Height > 0) {
          texture = new DxTexture(
          	renderer.NodeId, DxTexture.PreferredUsage, DxTexture.PreferredPool, format,
            sizeOut.Width, sizeOut.Height
          );
          // A null underlying texture means allocation failed; the wrapper is disposed so the
          // getter returns null and retries on the next call.
          if (!ReferenceEquals(texture.Texture, null))
            texture.CopyPixels(renderer.Pixels, imageType);
          else {
            texture.Dispose();          // Out of memory on GPU probably
            texture = null;
          }
        }

      	return texture;
      }
    }

    private readonly IRenderer     renderer;
    private DxTexture               texture;
    private TimeStamp              consolidateState;
  }
}
