/*
 * Holds the parameters of a spatial filter on top of AbstractFilterModel: gain, offset,
 * convolution factor, kernel size and filter type. Each setter stores a changed value and calls
 * NotifyChange, and KernelSize first rejects invalid sizes with an ArgumentException. The model
 * reports empty while the base is empty and either the gain is zero or no kernel size was set,
 * which is how a new instance starts.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using System;
    using System.Drawing;
    using Basic;
    using Basic.Interfaces;
    using Basic.Constants;
    using Interfaces;
    using Basic.Log;

    /// <summary>The model subjected to filtering during visualization.</summary>
    public class SpatialEnhancementModel :
        AbstractFilterModel,
        ISpatialEnhancementModel
    {
        private float gain;
        private Size kernelSize;
        private FilterType type;
        /// <summary>
        /// Offset starts at 0.5 and the convolution factor at 1.0, while the gain starts at 0,
        /// which with the empty kernel keeps a new model empty.
        /// </summary>
        private float offset = 0.5f;
        private float convolutionFactor = 1.0f;

        /// <summary>Constructor</summary>
        /// <since>1.0.9.1</since> 
        public SpatialEnhancementModel()
            : base()
        {
            gain = 0;
            kernelSize = Size.Empty;
            type = FilterType.NonAdaptive;
        }

        ///<inherit/>
        public static AbstractFilterModel Empty { get { return new SpatialEnhancementModel(); } }

        ///<inherit />
        public override bool IsEmpty
        {
            get
            {
                // Example: gain 2 with kernel (5, 5) is not empty; gain 2 with no kernel set is
                // empty, provided base.IsEmpty is true.
                return base.IsEmpty && (Compare.Equals(gain, 0.0f) || kernelSize.IsEmpty);
            }
        }

        ///<inheritdoc />
        public virtual float Gain
        {
            get
            {
                return gain;
            }
            set
            {
                if (!Compare.Equals(gain, value))
                {
                    gain = value;
                    NotifyChange();
                }
            }
        }

        /// <summary>Gets or sets the offset value for filter</summary>
        public virtual float Offset
        {
            get
            {
                return offset;
            }
            set
            {
                if (!Compare.Equals(offset, value))
                {
                    offset = value;
                    NotifyChange();
                }
            }
        }

        /// <summary>Gets or sets the convolution factors for the different filters</summary>
        public virtual float ConvolutionFactor
        {
            get
            {
                return convolutionFactor;
            }
            set
            {
                if (!Compare.Equals(convolutionFactor, value))
                {
                    convolutionFactor = value;
                    NotifyChange();
                }
            }

        }

        /// <summary>Gets or sets the kernel size.</summary>
        public virtual Size KernelSize
        {
            get
            {
                return kernelSize;
            }
            set
            {
                // Both dimensions must be odd and at most 255, the width at least 3 and the height
                // at least 1. Example: (5, 3) passes, (4, 3) throws because 4 is even, and (1, 1)
                // throws because the width is below 3.
                if ((value.Width < 3) || (value.Height < 1) || (value.Width > 255) || (value.Height > 255)
                    || ((value.Width & 1) == 0) || ((value.Height & 1) == 0))
                    throw new ArgumentException("Invalid kernel size " + value.Width + " ," + value.Height);

                // Size.Empty can never be assigned, since 0 fails the checks above, so once set
                // the kernel stays non-empty.
                if ((value.Width != kernelSize.Width) || (value.Height != kernelSize.Height))
                {
                    kernelSize = value;
                    NotifyChange();
                }
            }
        }

        /// <summary>Gets or sets the filter type.</summary>
        public virtual FilterType FilterType
        {
            get
            {
                return type;
            }
            set
            {
                if (value != type)
                {
                    type = value;
                    NotifyChange();
                }
            }
        }
    }
}
