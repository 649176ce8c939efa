/*
 * Converts image models to and from a form whose pixels live in a DirectX texture held by a
 * DxPixMap. From(IImageModel, Guid) returns an existing DxImageModel as it is, or builds a new one
 * with the same geometry and sample layout and copies the source pixels into its texture.
 * From(DxImageModel) goes the other way: it reads the pixels back out of the texture into a plain
 * PixMap. Both constructors build a DxPixMap and pass it to Init. Pixel properties ask the texture
 * for its pixels on every read.
 */
using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.DirectX
{
  public class DxImageModel : ImageModel
  {
    #region Factory methods

    /// <summary>
    /// Null input gives null. An existing DxImageModel is returned unchanged, so in that case
    /// nodeId is ignored and no pixels are copied.
    /// </summary>
    public static DxImageModel From(IImageModel imageModel, Guid nodeId)
    {
      if (imageModel == null)
      {
        return null;
      }

      if (imageModel is DxImageModel)
      {
        return (DxImageModel)imageModel;
      }
      else
      {
        var result =
          new DxImageModel(imageModel.Size.Width, imageModel.Size.Height,
          imageModel.BitsStored, imageModel.BitsAllocated, imageModel.NrOfSamples,
          imageModel.SampleMode, imageModel.CellWidth, imageModel.CellSizeRatio,
          imageModel.ImageType, nodeId);

        // The constructor above created the texture for nodeId. The source pixels are written into
        // it using the source image type, so the layout follows the source.
        var tex = result.Texture as DxTexture;
        tex.CopyPixels(imageModel.Pixels, imageModel.ImageType);

        return result;
      }
    }

    /// <summary>
    /// The pixels come from GrabPixels, which reads them out of the texture. They go into a plain
    /// PixMap with the same size, bit depths, sample count, sample mode and cell geometry.
    /// </summary>
    public static ImageModel From(DxImageModel imageModel)
    {
      if (imageModel == null)
      {
        return null;
      }
      // Cell width is passed as the other constructors take it, so the two directions
      // of conversion carry the same values.
      IPixMap pixMap =
        new Pixmap.PixMap(imageModel.Size.Width, imageModel.Size.Height, imageModel.BitsStored, imageModel.BitsAllocated,
                  imageModel.NrOfSamples, imageModel.SampleMode, imageModel.CellWidth, imageModel.CellSizeRatio,
                  imageModel.GrabPixels);

      var dxModel = new ImageModel();
      dxModel.Init(pixMap, imageModel.ImageType);

      return dxModel;
    }

    #endregion Factory methods

    #region Constructors

    /// <summary>
    /// With no texture, a new DxPixMap is created using the format DxUtils.BestFormatFor chooses
    /// for imageType. With a texture, that texture is wrapped, and imageType reaches only Init.
    /// </summary>
    public DxImageModel(int width, int height, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode,
                        float aCellWidth, float aCellSizeRatio, ImageType imageType, DxTexture texture)
    {
      IPixMap pixMap;

      if (texture == null)
      {
        pixMap =
          new DxPixMap(width, height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aCellWidth, aCellSizeRatio,
                       DxUtils.BestFormatFor(imageType), false, Guid.Empty);
      }
      else
      {
        pixMap =
          new DxPixMap(width, height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aCellWidth, aCellSizeRatio,
                       texture);
      }

      Init(pixMap, imageType);
    }

    /// <summary>
    /// Always creates a new texture-backed DxPixMap in the best format for imageType, tied to
    /// nodeId.
    /// </summary>
    public DxImageModel(int width, int height, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode,
                        float aCellWidth, float aCellSizeRatio, ImageType imageType, Guid nodeId)
    {
      IPixMap pixMap;

      pixMap =
        new DxPixMap(width, height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aCellWidth, aCellSizeRatio,
                     DxUtils.BestFormatFor(imageType), false, nodeId);

      Init(pixMap, imageType);
    }

    #endregion Constructors

    /// <summary>
    /// Each read calls GetPixels on the texture with the current ImageType, so every access goes
    /// back to the texture.
    /// </summary>
    public override Array GrabPixels
    {
      get { return (PixMap.Texture as DxTexture).GetPixels(ImageType); }
    }

    public override Array Pixels
    {
      get { return (PixMap.Texture as DxTexture).GetPixels(ImageType); }
    }

    public override object Texture
    {
      get { return PixMap.Texture; }
    }
  }
}
