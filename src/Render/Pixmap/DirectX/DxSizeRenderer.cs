/*
 * Resamples an input pixmap's Direct3D texture into a new render-target pixmap whose size is the
 * rounded region of interest. Render checks the input, re-runs itself on the device's thread if
 * needed, and recovers the device. It then sets the output window and builds the output through
 * CreateOut, whose target format follows the input image type. Next it takes the pixel-shader path
 * when CanRender holds, or the fixed-function TexturePainter path otherwise. Both paths draw into
 * surface level 0 of the output texture and then rescale the output's cell width and cell-size
 * ratio by the applied matrix scale. One static cubic-weight lookup texture is shared by all
 * instances and rebuilt when it is lost or belongs to another node.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using Direct3D = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX
{
  public class DxSizeRenderer : SizeRenderer
  {
    /// <summary>
    /// Pixel shader model 2 or higher picks the shader path in Render and also decides in CreateOut
    /// whether gray images keep their type.
    /// </summary>
    public static bool CanRender 
    { 
      get { 
        return DeviceConfig.PixelShaderVersion.Major >= 2; 
      } 
    }
      
    public override bool Valid 
    { 
      get 
      {
        return false; 
      } 
    }

    /// <summary>
    /// Each dimension of ROI is rounded with Math.Round's default to-even rule, so a width of 640.5
    /// gives 640 and 641.5 gives 642.
    /// </summary>
    public override Size Size 
    { 
      get 
      {
	      RectangleF roi = ROI;
	      return new Size((int)Math.Round(roi.Width), (int)Math.Round(roi.Height));
      } 
    }

    public override RectangleF ImageDataRect 
    {
      get 
      {
	      // Shrinks the base rectangle by one pixel on every side, so (0, 0, 100, 50) becomes (1,
	      // 1, 98, 48).
	      RectangleF result = base.ImageDataRect;
	      // Voor DirectX gemaakt om scaling exact te krijgen: full-edge-to-edge scaling.
	      result.X      += 1;
	      result.Y      += 1;
	      result.Width  -= 2;
	      result.Height -= 2;
	      return result;
      }
    }

    protected override bool Render()
    {
      IPixMap pixMapIn = In;
      if (pixMapIn == null) 
	      return false;
      DxTexture textureIn = pixMapIn.Texture as DxTexture;
      if (textureIn == null) 
	      return false;

      DxDevice dx = textureIn.DxDevice;
      if (dx == null) {
	      JLog.Error = "No DxDevice";
	      return false;
      }

      // Re-enters Render on the device's thread and hands back that call's result, so the checks
      // above run a second time there.
      if (dx.InvokeRequired) {
	      bool result = false;
	      dx.Invoke(new MethodInvoker(delegate { result = Render(); }));
	      return result;
      }

      // A zero-size ROI leaves nothing to draw and no output target is created.
      if (Size.Width == 0 || Size.Height == 0) 
	      return false;

      dx.AttemptRecovery();

      // The half-pixel negative offset puts output pixel centres, not corners, on whole
      // coordinates, so the window spans the target edge to edge.
      WindowOut = new RectangleF(-0.5f, -0.5f, Size.Width, Size.Height);
      CreateOut(pixMapIn, Size, true);

      DxTexture textureOut = Out != null ? Out.Texture as DxTexture : null;
      if (textureOut == null) 
	      return false;
      // Both render paths set surface level 0 of this texture as the scene target, which requires
      // a render-target texture.
      if (textureOut.Usage != Direct3D.Usage.RenderTarget) {
	      JLog.Error = "Usage != Usage.RenderTarget";
	      return false;
      }

      if (CanRender)
	      return RenderWithShader(dx);

      return RenderWithoutShader(dx);
    }

    /// <summary>
    /// Gray input keeps its type in a single-float R32F target only when shaders are available;
    /// otherwise it, like every RGB variant, becomes IntRGB in X8R8G8B8. Undefined input logs an
    /// error and leaves Out null, so Render returns false at its Out check. Any other type throws.
    /// </summary>
    protected override void CreateOut(IPixMap template, Size sizeOut, bool setComposed)
    {
      Direct3D.Format format;
      if (ImageTypeIn == ImageType.ByteGray || ImageTypeIn == ImageType.ShortGray) {
	      if (CanRender) {
		      format         = Direct3D.Format.R32F;
		      ImageTypeOut   = ImageTypeIn;
	      } else {
		      format         = Direct3D.Format.X8R8G8B8;
		      ImageTypeOut   = ImageType.IntRGB;
	      }
      } else if (ImageTypeIn == ImageType.IntRGB || ImageTypeIn == ImageType.RGB565 || ImageTypeIn == ImageType.Byte3RGBPi) {
	      format         = Direct3D.Format.X8R8G8B8;
	      ImageTypeOut   = ImageType.IntRGB;
      } else {
	      if (ImageTypeIn == ImageType.Undefined) {
	        JLog.Error = "ImageTypeIn is undefined";
	        Out        = null;
      	  return;
	      }
	      throw new NotImplementedException();
      }

      // The target is sized from the Size property; the sizeOut argument is not used.
      Out = DxPixMap.CreateRenderTarget(template, Size, format, NodeId);
    }

    /// <summary>
    /// Draws WindowIn of the input onto WindowOut with linear magnification. The finally block ends
    /// the scene and releases the surface even if painting throws.
    /// </summary>
    private bool RenderWithoutShader(DxDevice dx)
    {
      DxTexture textureIn = (DxTexture)In.Texture;

      dx.Device.SamplerState[0].MagFilter = TextureFilter.Linear;

      DxTexture textureOut = Out.Texture as DxTexture;
      if (textureOut == null)
	      return false;

      Texture textureHw = textureOut.Texture;
      if (ReferenceEquals(textureHw, null))
	      return false;

      Surface surfaceOut = textureHw.GetSurfaceLevel(0);
      if (surfaceOut == null) 
	      return false;

      dx.BeginScene(surfaceOut);
      try {
	      new TexturePainter(textureIn).RenderOnTarget(WindowOut, WindowIn);
      } finally {
	      dx.EndScene();
	      surfaceOut.Dispose();
      }

      // Output pixels shrink by the scale: with scaleX 2 and scaleY 4 the ratio is 2, so a cell
      // width of 0.5 becomes 0.25 and a cell-size ratio of 1 becomes 0.5.
      float scaleX = AppliedMatrix.ScaleX;
      float scaleY = AppliedMatrix.ScaleY;
      float scaleRatio = scaleY / scaleX;
      Out.CellWidth = In.CellWidth / scaleX;
      Out.CellSizeRatio = In.CellSizeRatio / scaleRatio;
      return true;
    }

    /// <summary>
    /// Loads the DxSize effect, binds the source texture, and passes the scale and translation of
    /// the applied matrix as a 4x4 matrix together with the output and source sizes.
    /// </summary>
    private bool RenderWithShader(DxDevice dx)
    {
      DxTexture textureIn = (DxTexture)In.Texture;
      DxEffect effect = DxEffect.CreateEffect(dx, this, "DxSize.fxo");

      effect.Effect.SetValue("srcTexture", textureIn.Texture);

      Matrix transformEffect   = Matrix.Identity;
      Matrix2D transformApplied  = AppliedMatrix;
      transformEffect.M11    = transformApplied[0, 0];
      transformEffect.M22    = transformApplied[1, 1];
      // Moves the window origin plus half a pixel into the translation. With scale 2, translation
      // 10 and WindowIn.X 3, M41 is 10 - 2 * 3.5 = 3.
      transformEffect.M41    = transformApplied[0, 2] - transformApplied[0, 0] * (WindowIn.X + 0.5f);
      transformEffect.M42    = transformApplied[1, 2] - transformApplied[1, 1] * (WindowIn.Y + 0.5f);

      effect.Effect.SetValue("sizeMatrix", transformEffect);
      effect.Effect.SetValue("size", new float[] {Size.Width, Size.Height});
      effect.Effect.SetValue("srcSize", new float[] {textureIn.Width, textureIn.Height});

      dx.Device.SamplerState[0].MagFilter = TextureFilter.Linear;

      DxTexture textureOut = Out.Texture as DxTexture;
      if (textureOut == null)
	      return false;

      Texture textureHw = textureOut.Texture;
      if (ReferenceEquals(textureHw, null))
	      return false;

      Surface surfaceOut = textureHw.GetSurfaceLevel(0);
      if (surfaceOut == null)
	      return false;

      dx.BeginScene(surfaceOut);
      try {
      	// Needed to fill targets with incomplete set of data, which happens
      	// during progressive updates and when not all bits were interpolated,
      	// because of DirectX bilinear filtering bug.
      	Color backgroundColor = ColorGray.Level((byte)(BackgroundLevel * 255)).Color;
	      // The background gray is BackgroundLevel * 255 truncated to a byte, so 0.5 gives 127.
	      // Shader model 3 clears the current device target; older models clear the output texture
	      // itself.
	      if (DeviceConfig.PixelShaderVersion.Major >= 3)
	        dx.Clear(backgroundColor);
	      else
      		textureOut.Clear(backgroundColor);    // Cheaper to use hardware target clear to invalidate. (ATI: mandatory; ok)
	
      	// Replicate has priority. Linear is used when chosen and also as a fallback below shader
      	// model 3, so cubic only runs on model 3 or higher. If no method matches, the target keeps
      	// only the clear colour.
      	if (InterpolationMethod.IsBiReplicate) {
      	  effect.Execute("interpolReplicate", In.Size.Width, In.Size.Height);
      	} else if (InterpolationMethod.IsBiLinear || DeviceConfig.PixelShaderVersion.Major < 3) {
      	  effect.Execute("interpolLinear", In.Size.Width, In.Size.Height);
      	} else if (InterpolationMethod.IsBiCubic) {
      	  effect.Effect.SetValue("cubicWeightTexure", CreateCubicWeightTexture().Texture);
	        effect.Execute("interpolCubic", In.Size.Width, In.Size.Height);
      	}
      } finally {
	      dx.EndScene();
	      surfaceOut.Dispose();
      }

      float scaleX = AppliedMatrix.ScaleX;
      float scaleY = AppliedMatrix.ScaleY;
      float scaleRatio = scaleY / scaleX;
      Out.CellWidth = In.CellWidth / scaleX;
      Out.CellSizeRatio = In.CellSizeRatio / scaleRatio;
      return true;
    }
    
    /// <summary>
    /// One texture is shared by all instances and is valid only for the NodeId it was created on.
    /// </summary>
    static DxTexture cubicWeightTexure;

    /// <summary>
    /// Builds a 1024 by 1 table with four float weights per texel. The cached table is returned
    /// while it is not lost and matches this renderer's NodeId; otherwise it is disposed and
    /// rebuilt.
    /// </summary>
    unsafe DxTexture CreateCubicWeightTexture()
    {
      // Overkill: texture can be made 4 times smaller
      int  size               = 1024;
      Direct3D.Format format  = Direct3D.Format.A32B32G32R32F;
      
      // Already created?
      if (cubicWeightTexure != null && !cubicWeightTexure.TextureLost && cubicWeightTexure.NodeId == NodeId)
        return cubicWeightTexure;
      
      if (cubicWeightTexure != null)
        cubicWeightTexure.Dispose();
      
      // Create in 128 bit format containing 4 weights (for the 4 cubic coefficients)
      cubicWeightTexure       = new DxTexture(
      	NodeId, DxTexture.PreferredUsage, DxTexture.PreferredPool, format, 
      	size, 1
      );

      // Fill texture
      GraphicsStream stream   = cubicWeightTexure.Open(out _);
      // The locked data is written as four consecutive floats per texel, so texel i fills indices
      // i*4 to i*4+3.
      float* buffer           = (float*)stream.InternalDataPointer;
      // The fraction t = i / 1023 runs from 0 to 1, and the four weights belong to taps at
      // distances -1-t, -t, 1-t and 2-t. At i = 0 they are 1/12, 5/6, 1/12 and 0, which sum to 1.
      for (int i = 0; i < size; i++) {
        float i_normal        = i / (float)(size - 1);
        buffer[i * 4]         = CubicWeightFunction(-1 - i_normal);
        buffer[i * 4 + 1]     = CubicWeightFunction(0 - i_normal);
        buffer[i * 4 + 2]     = CubicWeightFunction(1 - i_normal);
        buffer[i * 4 + 3]     = CubicWeightFunction(2 - i_normal);
      }

      // The texture is closed before its stream is disposed.
      cubicWeightTexure.Close();
      stream.Dispose();

      return cubicWeightTexure;
    }
    
    /// <summary>
    /// A piecewise cubic kernel of support 2, divided by 6. At t = 0 it gives 5/6, at t = 1 both
    /// branches give 0.5/6, and from t = 2 on it gives 0.
    /// </summary>
    static float CubicWeightFunction(float t)
    {
      t = Math.Abs(t);
      float result;
      if (t < 1) {
      	result = (+ 5.7f * t - 10.2f) * t * t               + 5;
      } else if (t < 2) {
	      result = ((-2.3f * t + 12) * t -20.4f) * t + 11.2f;
      } else {
      	result = 0;
      }
      return result / 6;
    }
  }
}
