/*
 * Feeds the start of a pixmap render chain from an input pixmap or image model, passing it through
 * unchanged unless it needs repacking. RGB565 model data without a texture is converted to the RGB
 * layout chosen by the shared PreferredRGBImageType. Band-interleaved multi-sample data is
 * rewritten pixel-interleaved. Compose runs input composition and Render while holding an access
 * on the input, then ComposeDone stores the input's consolidation stamp. The Valid getter and the
 * In setter compare against that stamp to spot later changes to the input. Setting ROI recomputes
 * the input window that WindowIn and WindowOut both report.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    public class SourceRenderer : AbstractRenderer, ISourceRenderer
    {
        public SourceRenderer() : this(false) { }

        public SourceRenderer(bool enableCache)
        {
            imageTypeIn = ImageType.Undefined;
            pixMapState = TimeStamp.Undefined;
            // The cache flag is applied through the CacheEnabled property, not handed to the base
            // constructor.
            CacheEnabled = enableCache;
        }

        protected override void CreateOut(IPixMap template, Size aSize, bool setComposed)
        {
            if (template == null)
            {
                throw new Exception("template == null");
            }
            if (IsTransparent)
            {
                Out = null;
            }
            int samples = template.NrOfSamples;
            int inputBits = template.BitsStored;
            int allocBits = template.BitsAllocated;
            SampleMode sampleMode = template.SampleMode;
            // Packed input stays packed; every other sample mode, band-interleaved included, is
            // laid out pixel-interleaved in the output.
            SampleMode sampleModeOut = sampleMode == SampleMode.Packed ? SampleMode.Packed : SampleMode.PixelInterleaved;
            IPixMap output = Out;
            if (!PixMapFactory.IsCompatible(output, aSize, inputBits, allocBits, samples, sampleModeOut))
            {
                VolatilePixMap target = new VolatilePixMap(aSize.Width, aSize.Height, inputBits, allocBits, samples, sampleModeOut, template.CellWidth, template.CellSizeRatio, null);
                target.CellWidth = template.CellWidth;
                target.CellSizeRatio = template.CellSizeRatio;
                target.CacheEnabled = CacheEnabled;
                Out = target;
            }
            else
            {
                output.CellWidth = template.CellWidth;
                output.CellSizeRatio = template.CellSizeRatio;
                output.DeConsolidate();
            }
            if (setComposed)
            {
                if (Out is ICompose compose && !compose.IsComposed())
                {
                    compose.Compose();
                }
            }
        }

        public override void Compose()
        {
            // The lock on this serializes composes of the same renderer, and the caller must have
            // accessed it first.
            lock (this)
            {
                if (!IsAccessed())
                {
                    throw new InvalidOperationException("`compose' sent to unaccessed renderer");
                }
                if (!IsComposed() && In != null)
                {
                    In.Access();
                    try
                    {
                        ComposeInput();
                        bool rendered = Render();
                        // Without rendering, the input itself becomes the output, and the
                        // undefined output type makes the ImageTypeOut getter derive the type from
                        // the input.
                        if (!rendered)
                        {
                            Out = In;
                            ImageTypeOut = ImageType.Undefined;
                        }
                        else if (StatisticsScheduled)
                        {
                            // Statistics run only on rendered output, and the schedule is cleared
                            // once they have run.
                            PerformStatistics();
                            StatisticsScheduled = false;
                        }
                    }
                    finally
                    {
                        // The input's access is released even when composing or rendering throws.
                        In.DeAccess();
                    }
                }
                ComposeDone();
                Valid = true;
            }
        }

        protected override void ComposeDone()
        {
            if (In != null)
            {
                // This stamp is what the Valid getter and the In setter later pass to
                // IsConsolidated.
                pixMapState = In.Consolidate();
            }
            base.ComposeDone();
        }

        protected override bool Render()
        {
            IImageModel imodel = In as IImageModel;
            if (imodel != null && imodel.ImageType == ImageType.RGB565)
            {
                // RGB565 data that has a texture is passed through without conversion.
                if (imodel.Texture != null)
                {
                    return false;
                }
                else
                {
                    Size size = In.Size;
                    IPixMap template;
                    // IntRGB gets a packed three-sample layout of 24 bits in 32; any other
                    // preference gets 8-bit three-sample pixel-interleaved data. The template only
                    // shapes CreateOut and is disposed right after.
                    if (PreferredRGBImageType == ImageType.IntRGB)
                    {
                        template = new PixMap(size.Width, size.Height, 24, 32, 3, SampleMode.Packed, In.CellWidth, In.CellSizeRatio, null);
                    }
                    else
                    {
                        template = new PixMap(size.Width, size.Height, 8, 8, 3, SampleMode.PixelInterleaved, In.CellWidth, In.CellSizeRatio, null);
                    }
                    CreateOut(template, size, false);
                    template.Dispose();
                    IPixMap output = Out;
                    // Conversion is skipped when the input is unchanged since the last compose and
                    // the output is already composed, so the earlier pixels are kept.
                    if (!In.IsConsolidated(pixMapState) ||
                        (output is ICompose && !((ICompose)output).IsComposed()))
                    {
                        JLog.Info = "Convert RGB565 to RGB";
                        ((ICompose)output).Compose();
                        Array outputPixels;
                        if (PreferredRGBImageType == ImageType.IntRGB)
                        {
                            ImageTypeOut = ImageType.IntRGB;
                            outputPixels = PixelUtils.ConvertRGB565ToIntRGB((ushort[])In.Pixels);
                        }
                        else
                        {
                            ImageTypeOut = ImageType.Byte3RGBPi;
                            outputPixels = PixelUtils.ConvertRGB565ToPixelInterleaved((ushort[])In.Pixels);
                        }
                        ArrayFactory.Copy(outputPixels, output.Pixels, outputPixels.Length);
                        // The converted array is handed back to ArrayFactory once its contents are
                        // copied into the output.
                        ArrayFactory.ReUse(outputPixels);
                    }
                    return true;
                }
            }
            else if (In.NrOfSamples > 1 && In.SampleMode == SampleMode.BandInterleaved)
            {
                Size size = In.Size;
                CreateOut(In, size, false);
                IPixMap output = Out;
                if (!In.IsConsolidated(pixMapState) ||
                    (output is ICompose && !((ICompose)output).IsComposed()))
                {
                    ((ICompose)output).Compose();
                    // The input is wrapped in a ConversionPixMap that asks for pixel-interleaved
                    // samples with the same depth and sample count, and its pixels are copied into
                    // the output.
                    ConversionPixMap cpmap = new ConversionPixMap(In.BitsStored, In.BitsAllocated, In.NrOfSamples, SampleMode.PixelInterleaved, In);
                    ArrayFactory.Copy(cpmap.Pixels, output.Pixels, cpmap.Pixels.Length);
                    cpmap.Dispose();
                    ImageTypeOut = ImageType.Byte3RGBPi;
                }
                return true;
            }
            // Any other input passes through unchanged.
            return false;
        }

        protected TimeStamp PixMapState => pixMapState;
        private ImageType imageTypeIn;
        private TimeStamp pixMapState;

        public override IPixMap In
        {
            set
            {
                if (!ReferenceEquals(value, In))
                {
                    // A transparent renderer drops its output before the input is replaced.
                    if (IsTransparent)
                    {
                        Out = null;
                    }
                    base.In = value;
                    if (value != null)
                    {
                        Valid = false;
                    }
                }
                else
                {
                    // Setting the same input again still invalidates the renderer if its data
                    // changed since the last compose.
                    if (In != null && !In.IsConsolidated(pixMapState))
                    {
                        Valid = false;
                    }
                }
            }
        }

        public override ImageType ImageTypeIn
        {
            get
            {
                return imageTypeIn;
            }
            set
            {
                if (imageTypeIn != value)
                {
                    imageTypeIn = value;
                    Valid = false;
                }
            }
        }

        public override ImageType ImageTypeOut
        {
            get
            {
                if (base.ImageTypeOut != ImageType.Undefined)
                {
                    return base.ImageTypeOut;
                }
                // The type is derived once and cached in imageTypeIn. One sample gives ShortGray
                // above 8 bits and ByteGray otherwise, so 12 bits gives ShortGray. Several 8-bit
                // samples give Byte3RGBBi or Byte3RGBPi depending on sample mode, and anything
                // else gives IntBGR.
                if (imageTypeIn == ImageType.Undefined)
                {
                    int inputBits = In.BitsStored;
                    if (In != null && In.NrOfSamples == 1)
                    {
                        if (inputBits > 8)
                        {
                            imageTypeIn = ImageType.ShortGray;
                        }
                        else
                        {
                            imageTypeIn = ImageType.ByteGray;
                        }
                    }
                    else if (inputBits == 8)
                    {
                        SampleMode sampleModeIn = In.SampleMode;
                        if (sampleModeIn == SampleMode.BandInterleaved)
                        {
                            imageTypeIn = ImageType.Byte3RGBBi;
                        }
                        else
                        {
                            imageTypeIn = ImageType.Byte3RGBPi;
                        }
                    }
                    else
                    {
                        imageTypeIn = ImageType.IntBGR;
                    }
                }
                return imageTypeIn;
            }
        }

        protected override RectangleF WindowIn => windowIn;
        /// <summary>
        /// Input and output windows are both the window computed from the ROI.
        /// </summary>
        public override RectangleF WindowOut => windowIn;
        public override RectangleF ImageDataRect
        {
            get
            {
                IImageModel imageModel = In as IImageModel;
                if (imageModel != null)
                {
                    Rectangle roi = imageModel.RegionOfInterest;
                    if (!roi.IsEmpty)
                    {
                        // The integer region is moved back half a pixel on each axis before
                        // mapping: (10, 20, 100, 50) becomes (9.5, 19.5, 100, 50), then goes
                        // through AppliedMatrix.
                        RectangleF refin = new RectangleF(roi.X - 0.5f, roi.Y - 0.5f, roi.Width, roi.Height);
                        return (refin * AppliedMatrix);
                    }
                }
                return base.ImageDataRect;
            }
        }

        /// <summary>
        /// Returns a pure translation. It finds where (-0.5, -0.5) lands under the inverse of
        /// matrix and moves that point back: if it lands at (-0.25, -0.5), drift is (-0.25, 0).
        /// </summary>
        protected override Matrix2D ExtractAppliedMatrix(Matrix2D matrix)
        {
            PointF img = new PointF(-.5f, -.5f) * matrix.CreateInverse();
            PointF drift = new PointF(-.5f - img.X, -.5f - img.Y);
            Matrix2D correctMatrix = new Matrix2D(1, 0, drift.X, 0, 1, drift.Y);
            return correctMatrix;
        }

        public override RectangleF ROI
        {
            get
            {
                return base.ROI;
            }
            set
            {
                base.ROI = value;
                RectangleF newWindowIn = ComputeInputROI();
                // The window is replaced and the renderer invalidated when the stored window is
                // NaN or differs from the new one; an unchanged ROI keeps the output valid.
                if (Util2D.IsNaN(windowIn) || !Compare.Equals(windowIn, newWindowIn))
                {
                    windowIn = newWindowIn;
                    Valid = false;
                }
            }
        }

        public override bool Valid
        {
            get
            {
                bool inputValid = In == null || In.IsConsolidated(pixMapState);
                bool val = base.Valid && inputValid;
                // Writing the result back makes a stale input stick: base validity stays false
                // until the next Compose sets it true.
                Valid = val;
                return val;
            }
            set
            {
                base.Valid = value;
            }
        }

        /// <summary>
        /// Static, so the choice applies to every SourceRenderer, and only to RGB565 conversions;
        /// it defaults to Byte3RGBPi.
        /// </summary>
        public static ImageType PreferredRGBImageType
        {
            get
            {
                return preferredRGBImageType;
            }
            set
            {
                preferredRGBImageType = value;
            }
        }
        private static ImageType preferredRGBImageType = ImageType.Byte3RGBPi;
        private RectangleF windowIn = UNDEFINED_RECT;
    }
}
