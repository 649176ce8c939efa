/*
 * Combines an image with a mask taken from the input's image list, using the settings of an
 * IMixingModel passed through SetParameter. Render uses the base rendering when there is no model
 * or the model is empty. Otherwise it needs exactly one mask UID, finds the mask and image by that
 * UID, and either mixes them with a weighted add/subtract or copies the image unchanged. Mix can
 * shift the mask and, in logarithmic mode, apply lookup tables before the add/subtract, then
 * returns its temporary arrays to ArrayFactory. ComposeDone records the model's consolidation
 * timestamp and drops the model, so the model must be set again before each compose.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
  public sealed class MixingRenderer : SourceRenderer
  {
    /// <summary>
    /// Set by SetParameter and cleared in ComposeDone; while null, Render uses the base rendering.
    /// </summary>
    private IMixingModel mixing = null;
    /// <summary>
    /// Timestamp returned by Consolidate at the end of the last compose; SetParameter compares the
    /// model against it to decide whether the output is stale.
    /// </summary>
    private TimeStamp mixingState = TimeStamp.Undefined;

    public override bool SetParameter(object parm)
    {
      if (parm is IMixingModel)
      {
        mixing = (IMixingModel)parm;
        // The output is marked invalid only when the model reports it is not consolidated against
        // the stored timestamp, so an unchanged model keeps the existing output.
        if (!mixing.IsConsolidated(mixingState))
        {
          Valid = false;
        }
        // Returning true tells the caller this parameter was consumed; any other parameter type
        // goes to the base class.
        return true;
      }

      return base.SetParameter(parm);
    }

    public MixingRenderer()
      : this(false)
    {
    }

    public MixingRenderer(bool enableCache)
      : base(enableCache)
    {
    }

    //---------------------------------------------------------------
    // ComposeDone
    //
    protected override void ComposeDone()
    {
      if (mixing != null)
      {
        // Stored so the next SetParameter can tell whether the model changed after this compose.
        mixingState = mixing.Consolidate();
      }
      // If no model is passed again before the next compose, mixing stays null and Render uses the
      // base rendering.
      mixing = null;
      base.ComposeDone();
    }

    //---------------------------------------------------------------
    // Render
    //
    protected override bool Render()
    {
      if ((mixing == null) ||
          (mixing.IsEmpty))
      {
        return base.Render();
      }

      IPixMap input = In;
      IImageModel inputModel = input as IImageModel;
      if (inputModel == null)
      {
        // An input that is not an image model cannot be searched for a mask, so no output is
        // produced.
        return false;
      }

      IImageListModel inputModelList = inputModel as IImageListModel;
      if ((inputModelList != null) &&
          (inputModelList.Count == 0))
      {
        return false;
      }

      string[] maskUids = mixing.MaskUids;
      // Exactly one mask UID is accepted: none, or more than one, logs an error and fails the
      // render.
      if (Utils.IsNullOrEmpty(maskUids))
      {
        JLog.Error = "No masks defined";
        return false;
      }

      if (maskUids.Length > 1)
      {
        JLog.Error = "Currently only one mask supported";
        return false;
      }

      string maskUid = maskUids[0];

      // The output has the input's size and becomes the destination for either the mix or the
      // plain copy.
      CreateOut(input, input.Size, true);
      IPixMap output = Out;

      // Both lookups use the same UID. In a list [M, A] with mask UID M, the image is A and the
      // mask is M.
      IPixMap image = GetImage(inputModel, maskUid);
      IPixMap mask = GetMask(inputModel, maskUid);

      if (image != null)
      {
        // If no entry matches the mask UID, or mixing is disabled, the image pixels are copied
        // unchanged.
        if ((mask != null) &&
            (mixing.Enabled))
        {
          Mix(ImageTypeOut, image,
                            mask,
                            new Rectangle(Point.Empty, image.Size),
                            output,
                            mixing.ShiftA,
                            mixing.RescaleFactor,
                            mixing.LandMarkFactor,
                            mixing.Offset);
        }
        else
        {
          // Copies image.Pixels.LongLength elements into the output pixel array.
          ArrayFactory.Copy(image.Pixels, output.Pixels, image.Pixels.LongLength);
        }
      }

      return true;
    }

    //---------------------------------------------------------------
    // GetMask
    //
    private static IPixMap GetMask(IImageModel input, string maskUid)
    {
      // Returns the first list entry whose UID equals maskUid. A single image is returned only if
      // its own UID matches. Otherwise the result is null.
      IImageListModel inputList = input as IImageListModel;
      if (inputList != null)
      {
        foreach (IImageModel image in inputList)
        {
          if (image.UID == maskUid)
          {
            return image;
          }
        }
      }
      else if (input.UID == maskUid)
      {
        return input;
      }

      return null;
    }

    /// <summary>
    /// Returns the first list entry whose UID differs from maskUid. A single image, or a list whose
    /// entries all match, yields the input itself, even if that is the mask.
    /// </summary>
    private static IPixMap GetImage(IImageModel input, string maskUid)
    {
      IImageListModel inputList = input as IImageListModel;
      if (inputList != null)
      {
        foreach (IImageModel image in inputList)
        {
          if (image.UID != maskUid)
          {
            return image;
          }
        }
      }

      return input;
    }

    //---------------------------------------------------------------
    // Mix
    //
    private void Mix(ImageType imageType, IPixMap image,
                                          IPixMap mask,
                                          Rectangle srcRect,
                                          IPixMap dst,
                                          SizeF shift,
                                          double rescale,
                                          float landmark,
                                          uint offset)
    {
      // With an empty source rectangle nothing is written, and dst keeps its current pixels.
      if ((srcRect.Width <= 0) ||
          (srcRect.Height <= 0))
      {
        return;
      }

      Array shiftPixelsMask = null;

      // A non-zero shift moves the mask into a temporary array with the mask's element type and
      // length, so the mask's own pixels stay unchanged.
      if (!shift.IsEmpty)
      {
        shiftPixelsMask = ArrayFactory.Create(mask.Pixels.GetType().GetElementType(),
                                              mask.Pixels.GetLongLength(0));
        PixelShifter.Shift(ImageTypeOut,
                           mask.Pixels,
                           mask.Size,
                           mask.BitsStored,
                           srcRect,
                           new PixelShift(shift.Width, shift.Height),
                           shiftPixelsMask,
                           mask.Size,
                           Point.Empty,
                           0);
      }

      Array lutpixelsMask = null;
      Array lutpixelsImg = null;

      // Lookup tables are applied only in logarithmic mode, and each table is optional. The mask
      // table reads the shifted mask when there is one.
      if (mixing.MixOperation == MixOperation.Logarithmic)
      {
        if (mixing.MaskImageLutData != null)
          {
          lutpixelsMask = ArrayFactory.Create(mask.Pixels.GetType().GetElementType(),
                                              mask.Pixels.GetLongLength(0));

          PixelLookUp.LookUp(imageType,
                             (shiftPixelsMask != null) ? shiftPixelsMask : mask.Pixels,
                             mask.Size,
                             mask.BitsStored,
                             srcRect,
                             imageType,
                             lutpixelsMask,
                             mask.Size,
                             Point.Empty,
                             mixing.MaskImageLutData);
          }

        if (mixing.ContrastImageLutData != null)
        {
          lutpixelsImg = ArrayFactory.Create(image.Pixels.GetType().GetElementType(),
                                             image.Pixels.GetLongLength(0));

          PixelLookUp.LookUp(imageType,
                             image.Pixels,
                             image.Size,
                             image.BitsStored,
                             srcRect,
                             imageType,
                             lutpixelsImg,
                             image.Size,
                             Point.Empty,
                             mixing.ContrastImageLutData);
        }
      }

      // Example: rescale 2 and landmark 0.25 give alpha = 2 × 0.75 = 1.5 and beta = 1.5 + 0.25 =
      // 1.75. Beta is passed before alpha.
      float alpha = (float)rescale * (1.0f - landmark);
      float beta = (float)(alpha + landmark);

      // The mask argument picks the most processed version available: the LUT output, then the
      // shifted array, then the raw mask.
      if (mixing.GainLutData == null)
      {
        PixelAddSub.AddSub(imageType,
                           beta,
                           alpha,
                           offset,
                           lutpixelsImg ?? image.Pixels,
                           lutpixelsMask ?? shiftPixelsMask ?? mask.Pixels,
                           image.Size.Width,
                           image.Size,
                           image.BitsStored,
                           srcRect,
                           dst.Pixels,
                           dst.Size.Width,
                           dst.Size,
                           Point.Empty);
      }
      else
      {
        // With a gain table, the raw rescale and landmark are passed instead of alpha and beta.
        // The unmapped image pixels are passed as well as the LUT-mapped ones.
        PixelAddSub.AddSubWithGainLut(imageType,
                                      rescale,
                                      landmark,
                                      offset,
                                      image.Pixels,
                                      lutpixelsImg ?? image.Pixels,
                                      lutpixelsMask ?? shiftPixelsMask ?? mask.Pixels,
                                      image.Size.Width,
                                      image.Size,
                                      image.BitsStored,
                                      srcRect,
                                      dst.Pixels,
                                      dst.Size.Width,
                                      dst.Size,
                                      Point.Empty,
                                      mixing.GainLutData);
      }

      // Temporary arrays go back to ArrayFactory only after the add/subtract has finished reading
      // them.
      if (shiftPixelsMask != null)
      {
        ArrayFactory.ReUse(shiftPixelsMask);
      }
      if (lutpixelsMask != null)
      {
        ArrayFactory.ReUse(lutpixelsMask);
      }
      if (lutpixelsImg != null)
      {
        ArrayFactory.ReUse(lutpixelsImg);
      }
    }
  }
}
