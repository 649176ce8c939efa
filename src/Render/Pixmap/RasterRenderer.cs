using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    /// <summary>RasterRenderer produces an output pixmap with raster image data.
    /// The data in the output pixmap may then be drawn to a display device.
    /// </summary>
    /// <remarks>
    /// <para>The RasterRenderer renderer may be used for pseudo color purposes
    ///using a look up table from pixel to rgb. The input to this renderer may be any
    ///type of data, and the output type may be keep on gray or converted to rgb depending
    ///on the application need.</para>
    /// <para>
    ///The following sequence of operations are applied to each pixel of an input pixmap.<br></br>
    ///- lookup in modality lut<br></br>
    ///- lookup in windowlevel lut<br></br>
    ///- lookup in color lut<br></br>
    ///</para>
    ///For high resolution input data (more than 8 bits) the output pixelDepth may be limited to
    ///16 bits by specifing the grayDepth parameter to the renderer. 
    ///</remarks>
    public class RasterRenderer : AbstractRenderer
    {
        private ILutModel lutModel = null;
        private IModalityLutModel modalityLutModel = null;
        private static bool alwaysApplyOnRGB = false;
        private static bool clearBackground = true;

        /// <summary> Get/Set if the lut model should be applied even on rgb images </summary>
        public static bool AlwaysApplyOnRGB
        {
            get { return alwaysApplyOnRGB; }
            set { alwaysApplyOnRGB = value; }
        }

        /// <summary> Get/Set whether to clear the background to the backcolor described in Render.Pixmap </summary>
        public static bool ClearBackground
        {
            get { return clearBackground; }
            set { clearBackground = value; }
        }


        /// <summary> Get/Set the target image type. 
        /// Default, imageTypeOut is derived from imageTypeIn
        /// </summary>
        public override ImageType ImageTypeOut
        {
            get
            {
                ImageType t = base.ImageTypeOut;

                switch (t)
                {
                    case (ImageType.IntRGB):
                    case (ImageType.IntBGR):
                    case (ImageType.ByteGray):
                    case (ImageType.ShortGray):
                    case (ImageType.Byte3RGBPi): // interleaved
                    case (ImageType.Byte3RGBBi): // planar
                        break;
                    default:
                        // Any input type not listed here produces IntRGB output.
                        t = ImageType.IntRGB; //the out pixmap depth should define the out imageType
                        break;
                }
                return t;
            }
            set
            {
                if (base.ImageTypeOut != value)
                {
                    // The cached tables are typed for the old output type, so they are released
                    // when it changes.
                    ReleaseRasterScale();
                    ReleaseLookupTable();
                }
                base.ImageTypeOut = value;
            }

        }

        private Color backColor = Color.Empty;

        /// <summary>
        /// get/set the background color of this renderer
        /// </summary>
        protected Color BackColor
        {
            get
            {
                if (!ClearBackground)
                    return Color.Empty;
                else
                    return backColor;
            }
            set
            {
                if (backColor != value)
                {
                    backColor = value;
                    Valid = false;
                }
            }
        }

        /// <summary>
        /// Get pixelValue used to clear the background 
        /// </summary>
        /// <param name="depth"></param>
        /// <param name="type"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        protected static uint GetBackColorValue(int depth, ImageType type, Color color)
        {
            uint value;
            if (type == ImageType.IntRGB || type == ImageType.IntARGB)
                value = (uint)color.ToArgb();
            else if (type == ImageType.IntBGR)
            {
                value = (uint)color.ToArgb();
                // The red and blue bytes are swapped and green is kept. Alpha is dropped, so the
                // result holds only 24 bits.
                value = ((value & 0x000000FF) << 16) |
                        ((value & 0x00FF0000) >> 16) |
                        ((value & 0x0000FF00));
            }
            else
                value = (uint)(color.GetBrightness() * ((1 << depth) - 1));
            return value;
        }

        /// <summary>
        /// DepthOut
        /// </summary>
        private int DepthOut
        {
            get
            {
                int depth;

                ImageType thisType = ImageTypeOut;
                switch (thisType)
                {
                    case ImageType.IntRGB:
                    case ImageType.IntBGR:
                        depth = 24;
                        break;

                    case ImageType.IntARGB:
                        depth = 32;
                        break;

                    case ImageType.Byte3RGBPi: // interleaved
                    case ImageType.Byte3RGBBi: // planar
                        depth = 8;
                        break;

                    case ImageType.ByteGray:
                        // An explicit gray depth overrides the input depth. Otherwise BitsStored
                        // is kept and capped at the container width, which is 8 for ByteGray and
                        // 16 for ShortGray.
                        if (grayDepth != null)
                            depth = grayDepth.Value;
                        else
                        {
                            depth = In != null ? In.BitsStored : 8; // Maintain same BitsStored
                            if (depth > 8) depth = 8;
                        }
                        break;

                    case ImageType.ShortGray:
                        if (grayDepth != null)
                            depth = grayDepth.Value;
                        else
                        {
                            depth = In != null ? In.BitsStored : 16;
                            if (depth > 16) depth = 16;
                        }
                        break;

                    default:
                        throw new System.NotImplementedException("imageTypeOut:" + thisType);
                }

                return depth;
            }
        }

        private Array rasterScale;

        private object rasterScaleKey;

        private Array RasterScale
        {
            get
            {
                if (rasterScale != null)
                    return rasterScale;

                ImageType thisType = ImageTypeOut;

                switch (thisType)
                {
                    case ImageType.IntRGB:
                    case ImageType.IntBGR:
                    case ImageType.IntARGB:
                    case ImageType.Byte3RGBPi:
                    case ImageType.Byte3RGBBi:
                        if (colorScale == null || colorScale.IsEmpty)
                            rasterScale = ArrayFactory.Clone(PixelUtils.Gray8ToRGBLookup);
                        else
                        {
                            // A colour scale is sampled at the input sample depth, which is also
                            // the size of the index range that rawLut can reach.
                            int size = 1 << In.SampleDepth;
                            rasterScale = colorScale.ToArgb(size);
                        }
                        break;

                    case ImageType.ByteGray:
                        if (colorScale != null && !colorScale.IsEmpty)
                            JLog.Error = "cannot apply colorscale";
                        // For example, a 10-bit grayDepth would give 1024 entries, which cannot be
                        // held in bytes. The cast at 238 wraps any value above 255.
                        int gray8size = 1 << DepthOut;
                        if (gray8size == 256)
                            rasterScale = ArrayFactory.Clone(PixelUtils.Gray8Lookup);
                        else
                        {
                            byte[] scale = (byte[])ArrayFactory.Create(typeof(byte), gray8size);
                            for (int i = 0; i < gray8size; i++)
                                scale[i] = (byte)i;
                            rasterScale = scale;
                        }
                        break;

                    case ImageType.ShortGray:
                        if (colorScale != null && !colorScale.IsEmpty)
                            JLog.Error = "cannot apply colorscale";
                        int gray16size = 1 << DepthOut;
                        ushort[] grayscale = (ushort[])ArrayFactory.Create(typeof(ushort), gray16size);
                        for (int i = 0; i < gray16size; i++)
                            grayscale[i] = (ushort)i;
                        rasterScale = grayscale;
                        break;

                    default:
                        throw new System.NotImplementedException("imageTypeOut:" + thisType);
                }

                return rasterScale;
            }
        }

        /// <summary>
        /// isModelsAreConsolidated
        /// </summary>
        protected bool ModelsAreConsolidated
        {
            get
            {
                bool modalityLutChanged = false;
                if (modalityLutModel == null)
                {
                    // When there is no modality lut now but the last consolidated state was
                    // defined, the lut had been removed. That must count as a change.
                    if (modalityLutState.Defined) //Make sure our last state was undefined to use no mod lut correctly
                        modalityLutChanged = true;
                }
                else
                    modalityLutChanged = !modalityLutModel.IsConsolidated(modalityLutState);
                // lutModel is non-null only between SetParameter and ComposeDone, so this property
                // is usable only during compose.
                return lutModel.IsConsolidated(lutState) && !modalityLutChanged && !GammaChanged;
            }
        }

        /// <summary>
        /// lutFunction
        /// </summary>
        protected SampledFunction LutFunction
        {
            get
            {
                if (this.lutModel == null)
                    throw new System.InvalidOperationException("LutFunction only available during compose");

                // The merged function is reused only while the lut, modality lut and gamma are all
                // unchanged since the last ComposeDone. Any change falls through and rebuilds it,
                // and the setter disposes the old one.
                if (MergedLutFunction != null && ModelsAreConsolidated)
                    return MergedLutFunction; //If we have a merged lut and things haven't changed, we're good to go


                SampledFunction function;
                // For colour input, an identity function (0→0, 1→1) replaces window/level unless
                // AlwaysApplyOnRGB is set. The modality lut is also skipped on this path.
                if (!AlwaysApplyOnRGB && IsColorImage(ImageTypeIn))
                {
                    //If the windowing is not applied on RGB images and we're dealing with one,
                    //just bypass it
                    function = new SampledFunction();
                    function[0] = 0;
                    function[1] = 1;
                }
                else if (lutModel.ContrastStretch)
                {
                    //In the case of contrast stretch, recalculate the values stored in a LutModel
                    PerformStatistics();
                    LutModel lut = new LutModel();
                    lut.Contrast = contrastStretchValues[0];
                    lut.Brightness = contrastStretchValues[1];
                    lut.Invert = lutModel.Invert;
                    function = lut.LutFunction;
                }
                else
                {
                    function = lutModel.LutFunction;

                    // do not apply ModalityLutModel when imageTypeIn is rgb
                    if (modalityLutModel != null)
                    {
                        MergeFunction mf = new MergeFunction(function);
                        mf.Merge(modalityLutModel.LutFunction);
                        function = mf;
                    }
                }

                if (lutModel.HistogramEqualize)
                {
                    //Ignore state, since we have no state to store the result
                    MergeFunction merge = new MergeFunction(function);
                    merge.Merge(HistogramFunction());
                    function = merge;
                }

                // Gamma is merged last, on top of every other step, so it acts on the already
                // windowed value.
                if (gamma != null)
                {
                    MergeFunction merge = new MergeFunction(gamma);
                    merge.Merge(function);
                    function = merge;
                }

                MergedLutFunction = function;

                return MergedLutFunction;
            }
        }

        private SampledFunction MergedLutFunction
        {
            get { return mergedLutFunction; }
            set
            {
                // The reference check keeps the setter from disposing a function that is assigned
                // again to itself.
                if (!ReferenceEquals(mergedLutFunction, value))
                {
                    if (mergedLutFunction != null)
                        mergedLutFunction.Dispose();

                    mergedLutFunction = value;
                }
            }
        }

        /// <summary>
        /// colorScale
        /// </summary>
        protected ColorScale ColorScale
        {
            get { return colorScale; }
        }

        /// <summary>
        /// gamma
        /// </summary>
        protected GammaCorrection Gamma
        {
            get
            {
                return this.gamma;
            }
        }

        private bool GammaChanged
        {
            get
            {
                //Don't bother checking anything if we don't want to apply GammaCorrection
                //Ignore internal state
                if (gamma == null)
                    return gammaState.Defined;
                else
                    return !gamma.IsConsolidated(gammaState);
            }
        }

        /// <summary>
        /// lookupTable
        /// </summary>
        protected Array LookupTable
        {
            get
            {
                int size = 1 << In.SampleDepth;   // In.SampleDepth defines the number of lookups
                ImageType thisType = ImageTypeOut;
                // The cached table is reused only if its size, output depth and output type are
                // unchanged, gamma and both lut models are still consolidated, and histogram
                // equalization is off. Equalization always forces a rebuild because its result
                // carries no consolidation state.
                if (lookupTable != null && lookupTable.Length == size && this.lookupTableDepth == DepthOut && this.lookupTableOutType == thisType && !GammaChanged &&
                    !lutModel.HistogramEqualize && lutModel.IsConsolidated(lutState) &&
                    (modalityLutModel == null || modalityLutModel.IsConsolidated(modalityLutState)))
                        return lookupTable;

                int rasterSize = RasterScale.Length;
                this.lookupTableDepth = DepthOut;
                this.lookupTableOutType = thisType;

                SampledFunction theLutFunction = LutFunction;

                if (rawLut == null || rawLut.Length != size)
                {
                    ReleaseRawLut();
                    rawLut = (int[])ArrayFactory.Create(typeof(int), size);
                }

                // low and high are the output indices for the black and white levels. For example,
                // with a 256-entry raster scale, BlackLevel 0.1 and WhiteLevel 0.9 give low 26 and
                // high 230.
                int low = (int)System.Math.Round((rasterSize - 1) * lutModel.BlackLevel);
                int high = (int)System.Math.Round((rasterSize - 1) * lutModel.WhiteLevel);

                // unit is the step between input samples in normalized space. For a 12-bit input,
                // size is 4096 and unit is 1/4095.
                float unit = 1.0f / (size - 1);
                float range = (lutModel.WhiteLevel - lutModel.BlackLevel) * (rasterSize - 1);
                // The y offset equals -Black/(White-Black), so the black level maps to zero after
                // the range is normalized.
                PointF largeRange = new PointF(0, -lutModel.BlackLevel / (lutModel.WhiteLevel - lutModel.BlackLevel));

                // rawLut holds an index into RasterScale for every input sample. The copy loops
                // below rely on each value lying in [0, rasterSize-1].
                theLutFunction.Resample(rawLut, size, low, high, 0, unit, range, largeRange);

                if (lookupTableOutType == ImageType.IntRGB || lookupTableOutType == ImageType.IntBGR || lookupTableOutType == ImageType.IntARGB ||
                    lookupTableOutType == ImageType.Byte3RGBPi || lookupTableOutType == ImageType.Byte3RGBBi)
                {
                    if (lookupTable == null || lookupTable.GetType() != typeof(uint[]) || lookupTable.Length != size)
                    {
                        ReleaseLookupTable();
                        lookupTable = ArrayFactory.Create(typeof(uint), size);
                    }

                    // The colour path reads RasterScale as uint[], so the raster scale for every
                    // RGB output type must be built as packed ARGB values.
                    uint[] src = (uint[])RasterScale;
                    uint[] dst = (uint[])lookupTable;
                    for (int i = 0; i < size; i++)
                        dst[i] = src[rawLut[i]];
                }
                else if (lookupTableOutType == ImageType.ByteGray)
                {
                    if (lookupTable == null || lookupTable.GetType() != typeof(byte[]) || lookupTable.Length != size)
                    {
                        ReleaseLookupTable();
                        lookupTable = ArrayFactory.Create(typeof(byte), size);
                    }

                    byte[] src = (byte[])RasterScale;
                    byte[] dst = (byte[])lookupTable;
                    for (int i = 0; i < size; i++)
                        dst[i] = src[rawLut[i]];
                }
                else if (lookupTableOutType == ImageType.ShortGray)
                {
                    if (lookupTable == null || lookupTable.GetType() != typeof(ushort[]) || lookupTable.Length != size)
                    {
                        ReleaseLookupTable();
                        lookupTable = ArrayFactory.Create(typeof(ushort), size);
                    }

                    ushort[] src = (ushort[])RasterScale;
                    ushort[] dst = (ushort[])lookupTable;
                    for (int i = 0; i < size; i++)
                        dst[i] = src[rawLut[i]];
                }
                else
                {
                    throw new System.NotImplementedException("imageTypeOut:" + lookupTableOutType);
                }

                return lookupTable;
            }
        }

        /// <summary> get the imageType of first rendering step </summary>
        private ImageType FirstRenderersImageType
        {
            get {
                IRenderer firstRenderer = Source;
                if (firstRenderer == null)
                    return ImageType.Undefined;
                return firstRenderer.ImageTypeIn; }
        }

        /// <summary> Construct a new rasterRenderer without caching of resources </summary>
        public RasterRenderer()
            : this(false)
        {
        }

        /// <summary> Constructor building a new rasterRenderer </summary>
        /// <param name="enableCache">if true cache may be used internally to
        /// allocate renderer resources
        /// </param>
        public RasterRenderer(bool enableCache)
            : base(enableCache)
        {
            //Initialize these to undefined consolidation states.  This will force them to be calculated the first time the app attempts to use them
            lutState = TimeStamp.Undefined;
            modalityLutState = TimeStamp.Undefined;
            gammaState = TimeStamp.Undefined;
        }

        /// <summary>
        /// </summary>
        protected override void ComposeInput()
        {
            // Contrast stretch depends on statistics from the input. If the input is invalid, the
            // cached table is dropped so it is rebuilt from fresh statistics.
            if (lutModel != null && lutModel.ContrastStretch)
            {
                IRenderer input = In as IRenderer;
                bool inIsValid = true;
                if (input != null)
                    inIsValid = input.Valid;
                if (!inIsValid)
                {
                    //If our input is invalid, our output is, so we can't retrieve statistics
                    //later, so avoid that problem by releasing our lookuptable
                    ReleaseLookupTable();
                }
            }
            base.ComposeInput();
        }

        /// <summary>
        /// </summary>
        protected override void ComposeDone()
        {
            if (lutModel != null)
            {
                //The lut function is now cached and need-to-be consolidated value removed from memory
                //So, commit our stats based function
                if (lutModel.ContrastStretch)
                    lutModel.AppliedContrastStretchValues = contrastStretchValues;

                lutState = lutModel.Consolidate();
            }

            if (modalityLutModel != null)
                modalityLutState = modalityLutModel.Consolidate();
            else
                modalityLutState = TimeStamp.Undefined;   //In order to take advantage of caching, be sure to mark our state as undefined if we're not using a modality lut.  we WANT to match the null condition

            if (gamma != null)
                gammaState = gamma.Consolidate();

            //Make sure we don't keep things in memory that we don't need to.
            lutModel = null;
            modalityLutModel = null;
            gamma = null;

            //Call the base class
            base.ComposeDone();
        }

        /// <summary>
        /// </summary>
        public override bool SetParameter(object parm)
        {
            // The modality lut is checked before ILutModel. A type that implements both is handled
            // as a modality lut only.
            if (parm is IModalityLutModel)
            {
                modalityLutModel = (IModalityLutModel)parm;
                if (!modalityLutModel.IsConsolidated(modalityLutState))
                    Valid = false;
                return true;
            }

            if (parm is ILutModel)
            {
                lutModel = (ILutModel)parm;
                if (!lutModel.IsConsolidated(lutState))
                {
                    //colorScale must be handled separately
                    //because the raw lut can remain the same
                    if (!ReferenceEquals(colorScale, lutModel.ColorScale))
                    {
                        colorScale = lutModel.ColorScale;
                        ReleaseRasterScale();
                    }

                    Valid = false;
                }

                return true;
            }

            // The GrayPixelDepth and Color branches fall through to base.SetParameter. The lut,
            // modality and gamma branches return true without delegating.
            if (parm is GrayPixelDepth)
            {
                if (!Compare.Equals(this.grayDepth, parm))
                {
                    grayDepth = (GrayPixelDepth)parm;
                    ReleaseRasterScale();
                    Valid = false;
                }
            }
            else if (parm is GammaCorrection)
            {
                //If we changed something but haven't reconsolidated, mark us invalid
                gamma = (GammaCorrection)parm;
                if (!gamma.IsConsolidated(gammaState))
                    Valid = false;

                //Set lazy preferential on if we're using a large gamma value.
                if (gamma.Size > 64)
                    gamma.LazyMergePreferred = true;

                return true;
            }
            else if (parm is Color)
                BackColor = (Color)parm;

            // Nothing else was done. Delegate to base.
            return base.SetParameter(parm);
        }

        /// <summary> Perform implementation specific rendering </summary>
        /// <returns> true when render succeeded, false when render has failed
        /// </returns>
        protected override bool Render()
        {
            bool ok = false;

            CreateOut(In, In.Size, true);

            if (this.Out != null)
            {
                // When a background colour is set, only the visible part of the image data is
                // looked up, and the rest of the output is filled with the background value.
                if (!BackColor.IsEmpty)
                {
                    //Limit to the visible portion of the window
                    RectangleF visibleInRect = WindowIn;
                    visibleInRect.Intersect(ImageDataRect);
                    // X and Y are rounded to the nearest pixel, while width and height are
                    // truncated.
                    Rectangle drawRect = new Rectangle((int)(visibleInRect.X + 0.5f), (int)(visibleInRect.Y + 0.5f), (int)visibleInRect.Width, (int)visibleInRect.Height);

                    LookUp(Out, drawRect.Location, drawRect);
                    PixelFiller.FillBackground(GetBackColorValue(Out.BitsStored, ImageTypeOut, BackColor),
                                    Out.Pixels, Out.Size, new Rectangle(Point.Empty, Out.Size), drawRect);
                } 
                else
                    LookUp(Out, Point.Empty, new Rectangle(Point.Empty, Out.Size));


                ok = true;
            }

            return ok;
        }

        private void LookUp(IPixMap dstPixMap, Point dstPosition, Rectangle srcRect)
        {
            // An empty or inverted rectangle, for example when the window does not overlap the
            // image, makes the lookup do nothing.
            if (srcRect.Width <= 0 || srcRect.Height <= 0)
                return;

            PixelLookUp.LookUp(ImageTypeIn, In.Pixels, In.Size, In.BitsStored, srcRect, ImageTypeOut, dstPixMap.Pixels, dstPixMap.Size, dstPosition, LookupTable);
        }
        /// <summary>
        /// createOut
        /// </summary>
        protected override void CreateOut(IPixMap template, Size aSize, bool setComposed)
        {
            if (template == null)
                throw new System.Exception("template == null");
            if (IsTransparent)
                Out = null;

            int depthOut;
            int bitsPerSample;
            int numberOfSamples;
            int depth = DepthOut;
            ImageType imageType = ImageTypeOut;

            switch (imageType)
            {
                case (ImageType.ByteGray):
                    depthOut = 8;
                    numberOfSamples = 1;
                    break;

                case (ImageType.ShortGray):
                    depthOut = 16;
                    numberOfSamples = 1;
                    break;

                case (ImageType.Byte3RGBPi):    // pixel interleaved
                    depthOut = 8;
                    numberOfSamples = 3;
                    break;

                case (ImageType.Byte3RGBBi):    // band interleaved (planar)
                    depthOut = 8;
                    numberOfSamples = 3;
                    break;

                case (ImageType.IntRGB):
                case (ImageType.IntBGR):
                    depthOut = 32;
                    numberOfSamples = 3;
                    break;

                default:
                    depthOut = 32;
                    numberOfSamples = 4;
                    break;
            }
            bitsPerSample = depthOut / numberOfSamples;

            IPixMap oldOut = Out;

            // preparing memory space
            if (imageType == ImageType.ShortGray ||
                imageType == ImageType.ByteGray ||
                imageType == ImageType.IntRGB ||
                imageType == ImageType.IntBGR ||
                imageType == ImageType.IntARGB
                )
            {
                if (PixMapFactory.IsCompatible(oldOut, aSize, depth, depthOut, numberOfSamples, SampleMode.Packed))
                {
                    oldOut.CellWidth = template.CellWidth;
                    oldOut.CellSizeRatio = template.CellSizeRatio;
                    ((IConsolidate)oldOut).DeConsolidate();
                }
                else
                {
                    VolatilePixMap pixmapOut = new VolatilePixMap(aSize.Width, aSize.Height, depth, depthOut, numberOfSamples, SampleMode.Packed, template.CellWidth, template.CellSizeRatio, null);
                    pixmapOut.CacheEnabled = CacheEnabled;
                    Out = pixmapOut;
                }
            }
            else if (imageType == ImageType.Byte3RGBPi)
            {
                if (PixMapFactory.IsCompatible(oldOut, aSize, depth, 8, 3, SampleMode.PixelInterleaved))
                {
                    oldOut.CellWidth = template.CellWidth;
                    oldOut.CellSizeRatio = template.CellSizeRatio;
                    ((IConsolidate)oldOut).DeConsolidate();
                }
                else
                {
                    VolatilePixMap pixmapOut = new VolatilePixMap(aSize.Width, aSize.Height, 8, 8, numberOfSamples, SampleMode.PixelInterleaved, template.CellWidth, template.CellSizeRatio, null);
                    pixmapOut.CacheEnabled = CacheEnabled;
                    Out = pixmapOut;
                }
            }
            else if (imageType == ImageType.Byte3RGBBi)
            {
                if (PixMapFactory.IsCompatible(oldOut, aSize, depth, 8, 3, SampleMode.BandInterleaved))
                {
                    oldOut.CellWidth = template.CellWidth;
                    oldOut.CellSizeRatio = template.CellSizeRatio;
                    ((IConsolidate)oldOut).DeConsolidate();
                }
                else
                {
                    VolatilePixMap pixmapOut = new VolatilePixMap(aSize.Width, aSize.Height, 8, 8, numberOfSamples, SampleMode.BandInterleaved, template.CellWidth, template.CellSizeRatio, null);
                    pixmapOut.CacheEnabled = CacheEnabled;
                    Out = pixmapOut;
                }
            }
            else
            {
                throw new System.NotImplementedException("Cannot create pixmapOut: PixelDepth = " + depth);
            }

            if (setComposed)
            {
                object pixmap = Out;
                if (pixmap is ICompose && !((ICompose)pixmap).IsComposed())
                    ((ICompose)pixmap).Compose();
            }
        }

        #region Statistics/Histogram
        private RectangleF HistogramRegion
        {
            get {
                RectangleF imageArea = ImageDataRect;
                // Inflate takes away its amount from each side, so a twentieth of the width per
                // side trims 5 percent on each border. If the trimmed area would be under a pixel,
                // the full area is used instead.
                imageArea.Inflate(-imageArea.Width / 20, -imageArea.Height / 20);  // remove 5 percent at each border
                if (imageArea.Width < 1 || imageArea.Height < 1) imageArea = ImageDataRect;

                RectangleF visibleArea = WindowIn;
                visibleArea.Inflate(-visibleArea.Width / 10, -visibleArea.Height / 10);    // remove 10 percent at each border
                if (visibleArea.Width < 1 || visibleArea.Height < 1) visibleArea = WindowIn;

                visibleArea.Intersect(imageArea);

                return visibleArea;
            }
        }

        /// <summary>
        /// performStatistics
        /// </summary>
        protected override void PerformStatistics()
        {
            if (!In.IsAccessed())
                throw new System.InvalidOperationException("Input-renderer is not accessed");
            RectangleF clip = HistogramRegion;

            if (clip.Width < 1 || clip.Height < 1)
            {
                //
                // if there is nothing to calculate on, just set the values to what may be the safest set (no contrast and no brightness)
                // Calculating a histogram on such a small region may give bogus results because of floating point precision.
                //
                if (contrastStretchValues == null)
                    contrastStretchValues = new float[] { -1, -1 };
                return;
            }

            IPixMap input = In;
            Rectangle discreteClip = RoundToDiscreteRectangle(clip, input.Size);

            PixelHistogram histogram = new PixelHistogram(input, discreteClip, true, false);
            PixelStatistics statistics = histogram.PixelStatistics;

            float min;
            float max;

            min = statistics.Percent01;
            max = statistics.Percent99;

            // If the 1st and 99th percentiles are equal, the plain minimum and maximum are used
            // instead.
            if (Compare.Equals(min, max))  // percentile calculation failed
            {
                histogram = new PixelHistogram(input, discreteClip, false, false);
                statistics = histogram.PixelStatistics;

                min = statistics.Minimum;
                max = statistics.Maximum;
            }

            int max_value = (1 << input.SampleDepth) - 1;
            float center = (min + (max - min) / 2) / max_value;
            // The window and centre are normalized to [0, 1]. For example, at 12 bits, min 1000
            // and max 3000 give window ≈ 0.488 and centre ≈ 0.488.
            float window = (max - min) / max_value;

            float minimumWindow = 0.1f / max_value;
            // A lower bound on window keeps the contrast formula finite on flat images, where max
            // equals min.
            if (window < minimumWindow) window = minimumWindow; // some images only have one level, so there is no contrast information
                                                                      // If the image has a very low contrast that is calculated by 2 * window / window, then
                                                                      // set the minimimum contrast factor as accordingly

            float preContrast = 4 * (float)System.Math.Atan(1 / window) / (float)System.Math.PI - 1;
            float preBrightness = (1 - 2 * center) / (1 + window);

            contrastStretchValues = new float[] { preContrast, preBrightness };
        }

        private SampledFunction HistogramFunction()
        {
            PixelHistogram histogram = new PixelHistogram(In, true, false);
            SampledFunction histrgramFunction = histogram.Function;
            // Both end bins are set to the minimum so that padding at the extreme values does not
            // dominate the equalization curve.
            histrgramFunction[0] = histrgramFunction.MinimumY;
            histrgramFunction[(1 << In.SampleDepth) - 1] = histrgramFunction.MinimumY;
            histrgramFunction.Normalize(1.0f, histogram.PixelStatistics.Maximum / ((1 << In.SampleDepth) - 1));

            return histrgramFunction;
        }
        #endregion

        private object rawLutKey;
        private Array lookupTable;
        private object lookupTableKey;
        private SampledFunction mergedLutFunction;

        private int lookupTableDepth;
        private ImageType lookupTableOutType;

        private int[] rawLut;
        private float[] contrastStretchValues;

        private ColorScale colorScale = null;
        private GammaCorrection gamma = null;
        private TimeStamp lutState;
        private TimeStamp modalityLutState;
        private TimeStamp gammaState;
        private GrayPixelDepth grayDepth = null;
       /// <summary>
        /// Access/DeAccess support for caching
        /// </summary>
        public override void Access()
        {
            if (!IsAccessed())
            {
                // Cached arrays are reclaimed from Trash on first access. If Trash has already
                // dropped an entry, the array stays null and is rebuilt.
                lookupTable = Trash.Remove(lookupTableKey) as Array;
                rawLut = Trash.Remove(rawLutKey) as int[];
                rasterScale = Trash.Remove(rasterScaleKey) as Array;
            }

            base.Access();
        }

        /// <summary>
        /// </summary>
        public override void DeAccess()
        {
            base.DeAccess();

            // Arrays are given to Trash only after the last DeAccess, so they can be reclaimed
            // under memory pressure.
            if (!IsAccessed())
            {
                if (lookupTable != null)
                {
                    lookupTableKey = Trash.Put(lookupTable);
                    lookupTable = null;
                }

                if (rawLut != null)
                {
                    rawLutKey = Trash.Put(rawLut);
                    rawLut = null;
                }

                if (rasterScale != null)
                {
                    rasterScaleKey = Trash.Put(rasterScale);
                    rasterScale = null;
                }
            }
        }

        private void ReleaseResources()
        {
            ReleaseRawLut();
            ReleaseLookupTable();
            ReleaseRasterScale();
        }

        private void ReleaseRawLut()
        {
            // The array is retrieved from Trash first so that a parked array also goes back to
            // ArrayFactory.
            if (rawLut == null)
                rawLut = Trash.Remove(rawLutKey) as int[];

            if (rawLut != null)
            {
                ArrayFactory.ReUse(rawLut);
                rawLut = null;
            }
        }

        /// <summary>
        /// </summary>
        protected virtual void ReleaseLookupTable()
        {
            if (lookupTable == null)
                lookupTable = Trash.Remove(lookupTableKey) as Array;

            if (lookupTable != null)
            {
                ArrayFactory.ReUse(lookupTable);
                lookupTable = null;
            }

            // The merged function is disposed with the table because the table was derived from
            // it.
            if (mergedLutFunction != null)
            {
                mergedLutFunction.Dispose();
                mergedLutFunction = null;
            }
        }

        private void ReleaseRasterScale()
        {
            if (rasterScale == null)
                rasterScale = Trash.Remove(rasterScaleKey) as Array;
            if (rasterScale != null)
            {
                ArrayFactory.ReUse(rasterScale);
                rasterScale = null;
            }
        }

        /// <summary>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed)
                ReleaseResources();
            base.Dispose(disposing);
        }

        /// <summary>
        /// IntARGB is not treated as colour here, so window/level is applied to ARGB input.
        /// </summary>
        private static bool IsColorImage(ImageType type)
        {
            switch (type)
            {
                case ImageType.IntRGB:
                case ImageType.IntBGR:
                case ImageType.Byte3RGBPi:
                case ImageType.Byte3RGBBi:
                    return true;
            }

            return false;
        }
    }
}
