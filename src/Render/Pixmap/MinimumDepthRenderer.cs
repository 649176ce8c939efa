/*
 * Raises the bit depth of single-sample gray images to a required minimum by shifting input values
 * into a deeper output; any other input passes through untouched. The minimum arrives through
 * SetParameter, and only a change of it invalidates the renderer. Render decides whether to
 * convert. CreateOut chooses 8 or 16 allocated bits from the larger of the minimum and the input
 * depth. ImageTypeOut reports the gray type that goes with the minimum.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    public class MinimumDepthRenderer : AbstractRenderer
    {
        public MinimumDepthRenderer() : this(false) { }

        public MinimumDepthRenderer(bool enableCache) : base(enableCache)
        {
            minimumDepth = null;
        }

        public override bool SetParameter(object parm)
        {
            if (parm is MinimumGrayPixelDepth)
            {
                MinimumDepth = (MinimumGrayPixelDepth)parm;
                return true;
            }
            else
            {
                return base.SetParameter(parm);
            }
        }

        protected override bool Render()
        {
            IPixMap input = In;
            int inputBits = input.BitsStored;
            // There is no conversion when the input is not gray, no minimum is set, the input
            // already has the required depth, or it has several samples. Returning false leaves
            // the input as output.
            if (!HasGrayInput || minimumDepth == null || minimumDepth.Value <= inputBits || input.NrOfSamples != 1)
            {
                return false;
            }
            CreateOut(input, input.Size, true);
            IPixMap output = Out;
            Array inputArray = input.Pixels;
            int outputBits = output.BitsStored;
            Array outputArray = output.Pixels;
            // For 8 stored input bits and a minimum of 12, the output stores 12 bits, so shift is
            // 12 - 8 = 4.
            int shift = outputBits - inputBits;
            DataConverter.Shift(inputArray, 0, outputArray, 0, outputArray.Length, shift);
            return true;
        }

        public override ImageType ImageTypeOut
        {
            get
            {
                // The getter stores the chosen type through the ImageTypeOut setter before
                // returning it, so reading the property changes state.
                if (HasGrayInput && minimumDepth != null)
                {
                    // An input deeper than the minimum uses the pass-through path and keeps its own
                    // type; otherwise the output type follows the required minimum.
                    if (minimumDepth.Value <= 8 || ImageTypeIn == ImageType.IntGray)
                    {
                        ImageTypeOut = ImageTypeIn;
                    }
                    else
                    {
                        ImageTypeOut = ImageType.ShortGray;
                    }
                }
                return base.ImageTypeOut;
            }
        }

        private bool HasGrayInput => ImageTypeIn == ImageType.ByteGray || ImageTypeIn == ImageType.ShortGray || ImageTypeIn == ImageType.IntGray;

        /// <summary>
        /// Expects minimumDepth to be set, since its value is read without a check; Render calls
        /// this only after checking it.
        /// </summary>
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
            if (samples > 1)
            {
                throw new Exception("RGB images not supported");
            }
            // For example, a minimum of 10 over an 8-bit template gives 10 stored bits in 16
            // allocated, while a minimum of 6 over an 8-bit template keeps 8 in 8.
            int minBits = Math.Max(minimumDepth.Value, template.BitsStored);
            int bitsAllocated = minBits > 8 ? 16 : 8;
            SampleMode sampleMode = template.SampleMode;
            if (bitsAllocated == 8)
            {
                ImageTypeOut = ImageType.ByteGray;
            }
            else
            {
                ImageTypeOut = ImageType.ShortGray;
            }
            IPixMap output = Out;
            // An existing output of matching shape is reused and marked changed with DeConsolidate
            // instead of being reallocated.
            if (!PixMapFactory.IsCompatible(output, aSize, minBits, bitsAllocated, samples, sampleMode))
            {
                VolatilePixMap target = new VolatilePixMap(aSize.Width, aSize.Height, minBits, bitsAllocated, samples, sampleMode, template.CellWidth, template.CellSizeRatio, null);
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
                IPixMap pixmap = Out;
                if (pixmap is ICompose compose && !compose.IsComposed())
                {
                    compose.Compose();
                }
            }
        }

        private MinimumGrayPixelDepth minimumDepth;

        private MinimumGrayPixelDepth MinimumDepth
        {
            get
            {
                return minimumDepth;
            }
            set
            {
                // Setting an equal value keeps the current output valid.
                if (!Compare.Equals(minimumDepth, value))
                {
                    minimumDepth = value;
                    Valid = false;
                }
            }
        }
    }
}
