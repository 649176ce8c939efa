/*
 * Reads a renderer's texture back into a pixel array and caches it until the renderer no longer
 * reports the saved consolidation stamp. Before each new readback the previous array goes back to
 * ArrayFactory for reuse. Dispose also drops the renderer, so Pixels must not be called
 * afterwards.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX
{
  public class Texture2PixelsConvertor: IDisposable
  {
    public Texture2PixelsConvertor(IRenderer aRenderer)
    {
      renderer    = aRenderer;
    }

    public void Dispose() 
    {
      if (pixels != null) {
        ArrayFactory.ReUse(pixels);
        pixels = null;
      }
      renderer = null;
    }

    public Array Pixels
    {
      get
      {
        if (pixels != null && renderer.IsConsolidated(consolidateState)) 
	        return pixels;
      	consolidateState = renderer.Consolidate();       // Save consolidated renderer state.
	      if (pixels != null) {
          ArrayFactory.ReUse(pixels);
	      }
	      ImageType imageType = renderer.ImageTypeOut;
      	// The renderer's texture must be a DxTexture; any other type makes the as-cast yield null
      	// and this call throw.
      	pixels = (renderer.Texture as DxTexture).GetPixels(imageType); 
	      return pixels;
      }
    }
    
    private IRenderer                 renderer;
    private Array                     pixels;
    private TimeStamp                consolidateState;
  }
}
