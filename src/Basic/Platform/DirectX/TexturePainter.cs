using System;
using System.Windows.Forms;
using System.Drawing;

using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

using _Log  = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX {
 /// <summary>
 /// Draws a texture as a screen-space quad with the device of that texture.
 /// </summary>
 public class TexturePainter {

   #region Fields
   /// <summary>
   /// The texture to be painted on.
   /// </summary>
   private readonly DxTexture dxTexture;
   #endregion

   #region Properties
   /// <summary>
   /// Gets the normalized pixel size.
   /// </summary>
   /// <value>the normalized pixel size</value>
   public SizeF NormalizedPixelSize {
    // The size of one texel in texture coordinates; for a 256x128 texture this is 1/256 by 1/128.
    get {return new SizeF (1F/dxTexture.Width, 1F/dxTexture.Height);}
   }

   /// <summary>
   /// Gets the device to paint on.
   /// </summary>
   /// <value>The device to paint on</value>
   private Device Device  {
    get {
     DxDevice dxDevice = dxTexture.DxDevice;
     if (dxDevice == null) {
      return null;
     } else {
      return dxDevice.Device;
     }
    }
   }
   #endregion

   /// <summary>
   /// Ctor.
   /// </summary>
   /// <param name="texture">texture to be painted on</param>
   public TexturePainter (DxTexture texture) {
    dxTexture = texture;
   }

   /// <summary>
   /// Paints a normalized rectangle on the target texture.
   /// </summary>
   /// <param name="dstRect">destination rectangle</param>
   /// <param name="u1">left normalized coordinate</param>
   /// <param name="v1">top normalized coordinate</param>
   /// <param name="u2">right normalized coordinate</param>
   /// <param name="v2">bottom normalized coordinate</param>
   /// <remarks>coordinates are normalized to 0.0....1.0</remarks>
   public void RenderOnTarget (RectangleF dstRect, 
    float u1, float v1, float u2, float v2) 
   {
    // Vertices go in fan order top-left, top-right, bottom-right, bottom-left, which is what the
    // two-triangle fan draw needs.
    CustomVertex.TransformedTextured[] vertices = 
    {
     new CustomVertex.TransformedTextured (dstRect.X, dstRect.Y, 0F, 1F, u1, v1),
     new CustomVertex.TransformedTextured (dstRect.Right, dstRect.Y, 0F, 1F, u2, v1),
     new CustomVertex.TransformedTextured (dstRect.Right, dstRect.Bottom, 0F, 1F, u2, v2),
     new CustomVertex.TransformedTextured (dstRect.X, dstRect.Bottom, 0F, 1F, u1, v2),
    };
     RenderOnTarget (vertices); 
   }

   /// <summary>
   /// Paints the target texture.
   /// </summary>
   /// <param name="dstRect">destination rectangle</param>
   /// <param name="tl">top left coordinates</param>
   /// <param name="tr">top right coordinates</param>
   /// <param name="br">bottom right coordinates</param>
   /// <param name="bl">bottom left coordinates</param>
   /// <remarks>coordinates are normalized to 0.0....1.0</remarks>
   public void RenderOnTarget (RectangleF dstRect, 
     PointF tl, PointF tr, PointF br, PointF bl) 
   {
    CustomVertex.TransformedTextured[] vertices = 
    {
     new CustomVertex.TransformedTextured (dstRect.X, dstRect.Y, 0F, 1F, tl.X, tl.Y),
     new CustomVertex.TransformedTextured (dstRect.Right, dstRect.Y, 0F, 1F, tr.X, tr.Y),
     new CustomVertex.TransformedTextured (dstRect.Right, dstRect.Bottom, 0F, 1F, br.X, br.Y),
     new CustomVertex.TransformedTextured (dstRect.X, dstRect.Bottom, 0F, 1F, bl.X, bl.Y),
    };
     RenderOnTarget (vertices); 
   }

   /// <summary>
   /// Paints the full target texture.
   /// </summary>
   public void RenderOnTarget () 
   {
    // The -0.5 shift lines texel centres up with pixel centres for pretransformed vertices;
    // without it a 1:1 draw comes out blurred or shifted by half a pixel.
    RectangleF rect = new RectangleF (-0.5F, -0.5F, dxTexture.Width, dxTexture.Height);
    RenderOnTarget (rect, 0, 0, 1, 1);
   }

   public void RenderOnTarget (RectangleF dstRect) 
   {
    RenderOnTarget (dstRect, 0, 0, 1, 1);
   }

   /// <summary>
   /// Paints the specified target pixel rectangle within the 
   /// specified destination rectangle.
   /// </summary>
   /// <param name="dstRect">the destination rectangle</param>
   /// <param name="srcPixelRect">the target pixel rectangle</param>
   public void RenderOnTarget (RectangleF dstRect, RectangleF srcPixelRect) 
   {
    // Adds half a texel to sample pixel centres; for x 10 in a 256-wide texture u is 10.5/256.
    RenderOnTarget (dstRect, 
      (srcPixelRect.X + 0.5F) / dxTexture.Width, 
      (srcPixelRect.Y + 0.5F) / dxTexture.Height, 
      (srcPixelRect.Right + 0.5F) / dxTexture.Width, 
      (srcPixelRect.Bottom + 0.5F) / dxTexture.Height);
   }

   /// <summary>
   /// Paints the target texture within the specified rectangle with a certain 
   /// clockwise rotation applied.
   /// </summary>
   /// <param name="dstRect">destination rectangle</param>
   /// <param name="rotation">rotation (radian) in clockwise direction</param>
   /// <param name="u1">left normalized coordinate</param>
   /// <param name="v1">top normalized coordinate</param>
   /// <param name="u2">right normalized coordinate</param>
   /// <param name="v2">bottom normalized coordinate</param>
   /// <remarks>coordinates are normalized to 0.0....1.0</remarks>
   public void RenderOnTargetWithRotation (RectangleF dstRect, float rotation,
    float u1, float v1, float u2, float v2) 
   {
    // dstRect.X and Y act as the centre of the quad, and Width and Height as half-extents along
    // the rotated axes.
    PointF cornerUnitVector = new PointF (
      (float)   Math.Cos (rotation), (float)    Math.Sin (rotation));
    PointF edgeUnitVector   = new PointF (
      (float)   Math.Sin (rotation), -(float)   Math.Cos (rotation));

    CustomVertex.TransformedTextured[] vertices = 
    {
     new CustomVertex.TransformedTextured 
       (dstRect.X + (-cornerUnitVector.X - edgeUnitVector.X) * dstRect.Size.Width, 
        dstRect.Y + (-cornerUnitVector.Y - edgeUnitVector.Y) * dstRect.Size.Height, 1, 1, u1, v1),
     new CustomVertex.TransformedTextured 
       (dstRect.X + (-cornerUnitVector.X + edgeUnitVector.X) * dstRect.Size.Width, 
        dstRect.Y + (-cornerUnitVector.Y + edgeUnitVector.Y) * dstRect.Size.Height,  1, 1, u2, v1),
     new CustomVertex.TransformedTextured 
       (dstRect.X + (+cornerUnitVector.X + edgeUnitVector.X) * dstRect.Size.Width, 
        dstRect.Y + (+cornerUnitVector.Y + edgeUnitVector.Y) * dstRect.Size.Height,  1, 1, u2, v2),
     new CustomVertex.TransformedTextured 
       (dstRect.X + (+cornerUnitVector.X - edgeUnitVector.X) * dstRect.Size.Width, 
        dstRect.Y + (+cornerUnitVector.Y - edgeUnitVector.Y) * dstRect.Size.Height,  1, 1, u1, v2),
    };
     RenderOnTarget (vertices); 
   }


   /// <summary>
   /// Paints this instance with specified transformed vertices.
   /// </summary>
   /// <param name="screenVertices">control points</param>
   private void RenderOnTarget (CustomVertex.TransformedTextured[] screenVertices)
   {
    try {
     // No device means nothing is drawn; draw errors are logged rather than thrown.
     Device device = Device;
     if (device != null) {
       device.SetTexture (0, dxTexture.Texture);
       device.VertexFormat = CustomVertex.TransformedTextured.Format;
       device.DrawUserPrimitives (PrimitiveType.TriangleFan, 2, screenVertices);
       // The texture is unbound afterwards so the device keeps no reference to it.
       device.SetTexture (0, null);
     }
    } catch (Exception x) {
     _Log.JLog.Error = x;
    }
   }

   /// <summary>
   /// Blends a graphic on a specified render target.
   /// </summary>
   public static void BlendOnTarget (DxTexture gfx, Surface renderTarget)
   {
    // A system-memory texture is first copied into a dynamic default-pool texture, drawn through a
    // recursive call, then freed.
    if (gfx.MemoryPool == Pool.SystemMemory) 
    {
     DxTexture tmpTexture = 
       gfx.Copy (Usage.Dynamic, Pool.Default, gfx.NodeId);
     BlendOnTarget (tmpTexture, renderTarget);
     tmpTexture.Dispose ();
     return;
    }

    MethodInvoker act = null;
    DxDevice device  = gfx.DxDevice;
    // Device work must run on its thread; the call is marshalled there and returns after that run.
    if (device.InvokeRequired) {
     device.Invoke (
       act = delegate () {BlendOnTarget (gfx, renderTarget);}
       );
     return;
    }

    try {
     // Recovery is attempted before BeginScene, so a lost device is restored before drawing.
     device.AttemptRecovery ();
     device.BeginScene (renderTarget);
     try {
      Device dev              = device.Device;
      // Standard source-over blending: the result is src*alpha + dst*(1-alpha); these render
      // states stay set after the call.
      dev.RenderState.AlphaBlendEnable = true;
      dev.RenderState.SourceBlend      = Blend.SourceAlpha;
      dev.RenderState.DestinationBlend = Blend.InvSourceAlpha;
      new TexturePainter (gfx).RenderOnTarget ();
     } finally {
      // EndScene runs even if drawing throws, so the scene is always closed once begun.
      device.EndScene ();
     }

    } catch (Exception x) {
     _Log.JLog.Error = x;
    }
   }
  }
}
