using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Holds a horizontal and vertical offset as floats. All comparisons go through Compare.Equals
    /// rather than the == operator.
    /// </summary>
    public sealed class PixelShift
    {
        #region Private Fields 
        private float shiftX;
        private float shiftY;
        #endregion
        /// <summary>
        /// Gets and sets shift X
        /// </summary>
        public float ShiftX
        {
            get
            {
                return shiftX;
            }
            set
            {
                shiftX = value;
            }
        }

        /// <summary>
        /// Gets and sets shift Y
        /// </summary>
        public float ShiftY
        {
            get
            {
                return shiftY;
            }
            set
            {
                shiftY = value;
            }
        }

        /// <summary>
        /// Returns if shifts are empty
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // A new instance, built with the default constructor, is empty because both fields
                // start at zero.
                return Compare.Equals(shiftX, 0f) && Compare.Equals(shiftY, 0f);
            }
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public PixelShift()
        {
        }

		/// <summary>
		///  Creates a new instance of this class using x and y shifts.
		/// </summary>
		/// <param name="xShift">Horizontal shift</param>
		/// <param name="yShift">Vertical shift</param>
        public PixelShift(float xShift, float yShift)
        {
            shiftX = xShift;
            shiftY = yShift;
        }

        #region HASHCODE AND EQUALS

        /// <summary>
        /// Checks equality of two shift points
        /// </summary>
        /// <param name="obj">An instance of PixelShift class to be compared to this instance</param>
        /// <returns>Return true if the points are equal</returns>
        public override bool Equals(object obj)
        {
            return (obj is PixelShift) && Compare.Equals(ShiftX, ((PixelShift)obj).ShiftX) 
                && Compare.Equals(ShiftY, ((PixelShift)obj).ShiftY);
        }

        /// <summary>
        /// Returns the hash code.
        /// </summary>
        /// <returns>Hash code for this object</returns>
        public override int  GetHashCode()
        {
            // The hash sums both parts, so shifts that swap X and Y get the same hash code.
            return this.ShiftX.GetHashCode() + ShiftY.GetHashCode();
        }
        #endregion

    }
}
