using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Class for holding raw value range
    /// </summary>
    public struct Range
    {
        /// <summary>
        /// Empty instance of range
        /// </summary>
        public static readonly Range Empty = new Range(0, 0);

        #region Private Fields
        private float low;
        private float high;

        #endregion

        #region Public Functions
        /// <summary>
        /// Gets low value
        /// </summary>
        public float Low
        {
            get
            {
                return this.low;
            }
            set
            {
                this.low = value;
            }
        }

        /// <summary>
        /// Gets High value
        /// </summary>
        public float High
        {
            get
            {
                return this.high;
            }
            set
            {
                this.high = value;
            }
        }

        /// <summary>
        /// Returns if band is empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // Compare.Equals is used instead of ==. Any range whose bounds are equal is empty,
                // not just zero to zero.
                return Compare.Equals(this.low, this.high);
            }
        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="aLow">Low value</param>
        /// <param name="aHigh">High value</param>
        public Range(float aLow, float aHigh)
        {
            this.low = aLow;
            this.high = aHigh;
        }
        #endregion
        #region HASHCODE AND EQUALS

        /// <summary>
        /// Checks equality of two Range instances
        /// </summary>
        /// <param name="obj">An instance of range class to be compared to this instance</param>
        /// <returns>Return true if the ranges are equal</returns>
        public override bool Equals(object obj)
        {
            if (obj is Range)
            {
                Range range = (Range)obj;
                return Compare.Equals(this.low, range.Low) && Compare.Equals(this.high, range.High);
            }
            return false;
        }

        /// <summary>
        /// Returns hash code
        /// </summary>
        /// <returns>Hash code fo this object</returns>
        public override int GetHashCode()
        {
            // Ranges with the same sum, such as (0,10) and (5,5), share a hash code. This is still
            // consistent with Equals.
            return (this.low + this.high).GetHashCode();
        }
        /// <summary>
        /// Overridden toString (Id(ClassName))
        /// </summary>
        /// <returns>String.</returns>
        public override string ToString()
        {
            return Utils.Id(this) + "(" + this.low + "," + this.high + ")";
        }
        #endregion

    }
}
