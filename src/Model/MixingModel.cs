/*
 * Holds the settings for mixing a mask into an image: the mask UIDs, subtraction, mask and mix
 * operations, an offset, rescale and landmark factors, a shift and three LUT arrays. Each setter
 * stores its value and calls NotifyChange, so listeners such as an owning presentation model see
 * the change. Most setters skip the call when the value is unchanged, the three LUT setters always
 * notify, and Enabled never does. The model counts as empty until it holds mask UIDs, so a new
 * instance from Empty, which is built fresh on each read, reports IsEmpty.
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

    ///<summary> Mixing : Model </summary>
    ///<since> 1.0.0. </since>
    public class MixingModel :
        AbstractModel,
        IMixingModel
    {
        ///<inherit/>
        public static MixingModel Empty { get { return new MixingModel(); } }

        /// <summary>
        /// Null or empty means no mask is set; IsEmpty reads only this field, so none of the other
        /// settings make the model non-empty.
        /// </summary>
        private string[] maskUids;

        /// <summary>
        /// Starts at 1.0 rather than the double default of 0, while the landmark factor keeps the
        /// float default of 0.
        /// </summary>
        private double rescaleFactor =1.0;
        /// <summary>
        /// SizeF.Empty is (0, 0), so a new model carries no shift.
        /// </summary>
        private SizeF shiftA = SizeF.Empty;
        private SubtractionType subtractionType;
        private MaskOperation maskOperation;
        private MixOperation mixOperation;
        /// <summary>
        /// Unsigned, so a negative offset cannot be stored.
        /// </summary>
        private uint offset;
        private float landMarkFactor;
        private Array gainLutData;
        private Array contrastImageLutData;
        private Array maskImageLutData;

        /// <summary>Constructor</summary>
        /// <since>1.0.9.1</since> 
        public MixingModel()
        {
        }

        /// <summary>If mixing model is not set, function returns true.</summary>
        public override bool IsEmpty
        {
            get
            {
                // Utils.IsNullOrEmpty decides on maskUids alone, so setting operations, factors or
                // LUTs does not change the result.
                return Utils.IsNullOrEmpty(maskUids);
            }
        }

        /// <summary>Gets or sets whether mixing is enabled.</summary>
        public bool Enabled
        {
            // An auto property, so toggling Enabled raises no change notification, unlike every
            // other setting here.
            get;
            set;
        }

        /// <summary>Gets or sets the Mask UIDs.</summary>
        public string[] MaskUids
        {
            get
            {
                return maskUids;
            }
            set
            {
                // Compares array references only: changing elements of the array already held and
                // assigning it again raises no notification.
                if (maskUids != value)
                {
                    maskUids = value;
                    NotifyChange();
                }
            }
        }

        /// <inherit />
        public SubtractionType SubtractionType
        {
            get
            {
                return subtractionType;
            }
            set
            {
                if (subtractionType != value)
                {
                    subtractionType = value;
                    NotifyChange();
                }
            }
        }

        /// <inherit />
        public MaskOperation MaskOperation
        {
            get
            {
                return maskOperation;
            }
            set
            {
                if (maskOperation != value)
                {
                    maskOperation = value;
                    NotifyChange();
                }
            }
        }

        /// <inherit />
        public MixOperation MixOperation
        {
            get
            {
                return mixOperation;
            }
            set
            {
                if (mixOperation != value)
                {
                    mixOperation = value;
                    NotifyChange();
                }
            }
        }

        /// <inherit />
        public uint Offset
        {
            get
            {
                return offset;
            }
            set
            {
                if (offset != value)
                {
                    offset = value;
                    NotifyChange();
                }
            }
        }

        /// <inherit />
        public double RescaleFactor
        {
            get
            {
                return rescaleFactor;
            }
            set
            {
                // Only a value that Compare.Equals reports as different is stored and notified;
                // assigning the same value again is silent.
                if (!Compare.Equals(rescaleFactor, value))
                {
                    rescaleFactor = value;
                    NotifyChange();
                }
            }
        }

        /// <inherit />
        public float LandMarkFactor
        {
            get
            {
                return landMarkFactor;
            }
            set
            {
                if (!Compare.Equals(landMarkFactor, value))
                {
                    landMarkFactor = value;
                    NotifyChange();
                }
            }
        }

        /// <inherit />
        public SizeF ShiftA
        {
            get
            {
                return shiftA;
            }
            set
            {
                if (!Compare.Equals(shiftA, value))
                {
                    shiftA = value;
                    NotifyChange();
                }
            }
        }

        /// <summary>Gets or sets the gain LUT data.</summary>
        public Array GainLutData
        {
            get
            {
                return gainLutData;
            }
            // No equality check here: every assignment, even of the array already held or of null,
            // calls NotifyChange.
            set
            {
                gainLutData = value;
                NotifyChange();
            }
        }

        /// <summary>Gets or sets the image contrast LUT data.</summary>
        public Array ContrastImageLutData
        {
            get
            {
                return contrastImageLutData;
            }
            set
            {
                contrastImageLutData = value;
                NotifyChange();
            }
        }

        /// <summary>Gets or sets the mask contrast LUT data.</summary>
        public Array MaskImageLutData
        {
            get
            {
                return maskImageLutData;
            }
            set
            {
                maskImageLutData = value;
                NotifyChange();
            }
        }
    }
}
