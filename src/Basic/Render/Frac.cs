using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    /// <summary>
    /// Fixed point integer arithmentic, using the upper 16 bits for the
    /// integer part and the lower 16 bits for the fractional part
    /// </summary>
    public sealed class Frac
    {
        ///<summary>
        /// value corresponding to 0.5
        ///</summary>
        public const int HALF = 32769;
        
        /// <summary>
        /// value corresponding to 1.0
        /// </summary>
        public const int ONE = 65536;

        /// <summary>
        /// Keeps the low 16 bits, the fractional part.
        /// </summary>
        private const int MASK = 0xffff;

        private Frac()
        {
            // prevent creation of this class
        }

        /// <summary>
        /// Returns fixed-point representation of the supplied value.
        /// Value is floored after multiplying by 65536.
        /// </summary>
        /// <param name="d">floating point value</param>
        /// <returns>fixed point representation</returns>
        public static int FromFloat(float d)
        {
            // Floors toward negative infinity: e.g. 1.5f gives 98304 and -0.25f gives -16384.
            return (int)Math.Floor(d * 65536.0f);
        }

        /// <summary>
        /// Returns the integer part from the fixed point value.
        /// </summary>
        /// <param name="fr">fixed point value</param>
        /// <returns>integer part</returns>
        public static int Integer(int fr)
        {
            // An arithmetic shift, so negative values floor: e.g. -16384 (-0.25) gives -1.
            return (fr) >> 16;
        }
        
        /// <summary>
        /// returns the fractional part of the fixed point value.
        /// </summary>
        /// <param name="fr">fixed point value</param>
        /// <returns>the fractional part as an integer in the range [0,0xffff]</returns>
        public static int Fraction(int fr)
        {
            // For negative values the fraction is measured upward from the floored integer: -16384
            // gives 49152 (0.75 above -1).
            return fr & MASK;
        }
    }
}
