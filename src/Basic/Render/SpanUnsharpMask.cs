using System;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    /// <summary>
    /// Applies unsharp masking to spans of pixels.
    /// </summary>
    public static class SpanUnsharpMask
    {
        #region public static methods
        /// <summary>
        /// Non-adaptive unsharp masking.
        /// </summary>
        /// <param name="srcPixels">Source values</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">gain lut.</param>
        /// <param name="gainLutOrigin">origin in gain lut</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">start index of destination.</param>
        /// <param name="dstEnd">end index of destination.</param>
        public static void NonAdaptiveUnsharpMask(Array srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int dstDepth, Array dstPixels, int dstBegin, int dstEnd)
        {
            // Arrays other than Byte[] or UInt16[] are silently ignored, and the destination is
            // left untouched.
            if (srcPixels.GetType() == typeof(Byte[]))
            {
                NonAdaptiveUnsharpMask((Byte[])srcPixels, srcBegin, unsharpPixels, unsharpBegin, scale, gainLut, gainLutOrigin, dstDepth, (Byte[])dstPixels, dstBegin, dstEnd);
            }
            else if (srcPixels.GetType() == typeof(UInt16[]))
            {
                NonAdaptiveUnsharpMask((UInt16[])srcPixels, srcBegin, unsharpPixels, unsharpBegin, scale, gainLut, gainLutOrigin, dstDepth, (UInt16[])dstPixels, dstBegin, dstEnd);
            }
        }
        /// <summary>
        /// Non-adaptive unsharp masking.
        /// </summary>
        /// <param name="srcPixels">Source values.</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">Gain lut.</param>
        /// <param name="gainLutOrigin">Origin in gain lut.</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">Pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">Start index of destination.</param>
        /// <param name="dstEnd">End index of destination.</param>
        private static void NonAdaptiveUnsharpMask(Byte[] srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int dstDepth, Byte[] dstPixels, int dstBegin, int dstEnd)
        {
            // Always true, so Byte input always takes the pointer routine below, and the managed
            // loop serves as a reference only.
            bool doUnsafe = true; //unsafe code, using pointers
            if (doUnsafe)
            {
                unsafe
                {
                    // Pinning keeps the arrays from moving while raw pointers into them are in
                    // use.
                    fixed (Byte* tmpLp0 = srcPixels)
                    {
                        fixed (Byte* tmpLp1 = dstPixels)
                        {
                            fixed (UInt32* tmplp2 = unsharpPixels)
                            {
                                fixed (float* tmpLp3 = gainLut)
                                {
                                    NonAdaptiveUnsharpMaskUnsafe(tmpLp0,  srcBegin, tmplp2, unsharpBegin, 
                                        scale, tmpLp3, gainLut.Length, gainLutOrigin, dstDepth, tmpLp1, dstBegin, dstEnd);
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                // Masking to dstDepth bits keeps input values within the output range; e.g. depth
                // 8 gives mask 255.
                Byte mask = (Byte)((1 << dstDepth) - 1);
                // we now have the preconditional state, that all the source pixels are >= 0 or < 255
                int maxGainLutIndex = gainLut.Length - 1;
                while (dstBegin < dstEnd)
                {
                    int srcVal = srcPixels[srcBegin++] & mask;
                    // The LUT is indexed by the difference between the pixel and its scaled blur,
                    // shifted by gainLutOrigin so negative differences map to valid entries.
                    int sumIndex = gainLutOrigin + srcVal - (int)(scale * unsharpPixels[unsharpBegin++]);
                    // Clamping keeps large differences on the outermost LUT entries instead of
                    // reading outside the table.
                    if (sumIndex < 0)
                    {
                        sumIndex = 0;
                    }
                    if (sumIndex > maxGainLutIndex)
                    {
                        sumIndex = maxGainLutIndex;
                    }
                    // The LUT value is a correction added to the original pixel, and the result is
                    // then clamped to 0..mask.
                    int dstVal = srcVal + (int)gainLut[sumIndex];
                    if (dstVal < 0)
                    {
                        dstPixels[dstBegin++] = 0;
                    }
                    else if (mask < dstVal)
                    {
                        dstPixels[dstBegin++] = mask;
                    }
                    else
                    {
                        dstPixels[dstBegin++] = (Byte)dstVal;
                    }
                }
            }
        }
        /// <summary>
        /// Non-adaptive unsharp masking.
        /// </summary>
        /// <param name="srcPixels">Source values.</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">Gain lut.</param>
        /// <param name="gainLutOrigin">Origin in gain lut.</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">Pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">Start index of destination.</param>
        /// <param name="dstEnd">End index of destination.</param>
        private static void NonAdaptiveUnsharpMask(UInt16[] srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int dstDepth, UInt16[] dstPixels, int dstBegin, int dstEnd)
        {
            UInt16 mask = (UInt16)((1 << dstDepth) - 1);
            // we now have the preconditional state, that all the source pixels are >= 0 or < 2^dstDepth
            int maxGainLutIndex = gainLut.Length - 1;
            while (dstBegin < dstEnd)
            {
                int srcVal = srcPixels[srcBegin++] & mask;
                int sumIndex = gainLutOrigin + srcVal - (int)(scale * unsharpPixels[unsharpBegin++]);
                if (sumIndex < 0)
                {
                    sumIndex = 0;
                }
                if (sumIndex > maxGainLutIndex)
                {
                    sumIndex = maxGainLutIndex;
                }
                int dstVal = srcVal + (int)gainLut[sumIndex];
                if (dstVal < 0)
                {
                    dstPixels[dstBegin++] = 0;
                }
                else if (mask < dstVal)
                {
                    dstPixels[dstBegin++] = mask;
                }
                else
                {
                    dstPixels[dstBegin++] = (UInt16)dstVal;
                }
            }
        }
        /// <summary>
        /// Non-adaptive unsharp masking.
        /// </summary>
        /// <param name="srcPixels">Source values</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">gain lut.</param>
        /// <param name="gainLutLength">gain lut length.</param>
        /// <param name="gainLutOrigin">origin in gain lut</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">start index of destination.</param>
        /// <param name="dstEnd">end index of destination.</param>
        private unsafe static void NonAdaptiveUnsharpMaskUnsafe(Byte* srcPixels, int srcBegin, UInt32* unsharpPixels, int unsharpBegin, 
            float scale, float* gainLut, int gainLutLength, int gainLutOrigin, int dstDepth, Byte* dstPixels, int dstBegin, int dstEnd)
        {
            Byte mask = (Byte)((1 << dstDepth) -  1);
            // Bounds are relative to the origin, because lp3 points at gainLutOrigin; valid
            // offsets run from -gainLutOrigin to length - 1 - origin.
            int maxGainLutIndex = gainLutLength - 1 - gainLutOrigin;
            int nrOfPixels = dstEnd - dstBegin;
            Byte* lp1 = srcPixels + srcBegin;
            Byte* lp2 = dstPixels + dstBegin;
            // The pointer is moved to the origin so a signed difference can index it directly.
            float* lp3 = gainLut + gainLutOrigin;
            UInt32* lp4 = unsharpPixels + unsharpBegin; 
            for (int index = 0; index < nrOfPixels; index++)
            {
                 int srcVal = *lp1++ & mask;
                 int sumIndex = srcVal - (int)(scale * *lp4++);
                 // The same clamp as the managed version, expressed in origin-relative offsets.
                 if (sumIndex < -gainLutOrigin)
                 {
                     sumIndex = -gainLutOrigin;
                 }
                 else if (sumIndex > maxGainLutIndex)
                 {
                     sumIndex = maxGainLutIndex;
                 }
                 int dstVal = srcVal + (int)lp3[sumIndex];
                 if (dstVal < 0)
                 {
                     *lp2++ = 0;
                 }
                 else if (mask < dstVal)
                 {
                     *lp2++ = mask;
                 }
                 else
                 {
                     *lp2++ = (Byte)dstVal;
                 }
             }
        }
        /// <summary>
        /// A signal weighted unsharp mask always makes a blurred derivation of whatever image we put in.
        /// This means it will blur the input image with a certain blur filter, and then attemt to undo that blur.
        /// This decoding of the blurring takes away information, causing a relative infinite gain in the noise 
        /// contribution areas.
        /// We try to damp this gain by exploitation of the fact that the blurring adds information, where blurring
        /// windows are given a certain weighting based on the average distance to the edgels. For dark images,
        /// with a low maximum intensity value, this will be a relative high distance and as such the unsharp masking
        /// not will amplify the noise. For brighter images, this process will take action and decode the anisotropic blur.
        /// E.g. the more signal, the more unsharp gain.
        /// </summary>
        /// <param name="srcPixels">Source values.</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">Gain lut.</param>
        /// <param name="gainLutOrigin">Origin in gain lut.</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">Pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">Start index of destination.</param>
        /// <param name="dstEnd">End index of destination.</param>
        public static void SignalWeightedUnsharpMask(Array srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int dstDepth, Array dstPixels, int dstBegin, int dstEnd)
        {
            if (srcPixels.GetType() == typeof(Byte[]))
            {
                SignalWeightedUnsharpMask((Byte[])srcPixels, srcBegin, unsharpPixels, unsharpBegin, scale, gainLut, gainLutOrigin, dstDepth, (Byte[])dstPixels, dstBegin, dstEnd);
            }
            else if (srcPixels.GetType() == typeof(UInt16[]))
            {
                SignalWeightedUnsharpMask((UInt16[])srcPixels, srcBegin, unsharpPixels, unsharpBegin, scale, gainLut, gainLutOrigin, dstDepth, (UInt16[])dstPixels, dstBegin, dstEnd);
            }
        }
        /// <summary>
        /// A signal weighted unsharp mask always makes a blurred derivation of whatever image we put in.
        /// This means it will blur the input image with a certain blur filter, and then attemt to undo that blur.
        /// This decoding of the blurring takes away information, causing a relative infinite gain in the noise 
        /// contribution areas.
        /// We try to damp this gain by exploitation of the fact that the blurring adds information, where blurring
        /// windows are given a certain weighting based on the average distance to the edgels. For dark images,
        /// with a low maximum intensity value, this will be a relative high distance and as such the unsharp masking
        /// not will amplify the noise. For brighter images, this process will take action and decode the anisotropic blur.
        /// </summary>
        /// <param name="srcPixels">Source values.</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">Gain lut.</param>
        /// <param name="gainLutOrigin">Origin in gain lut.</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">Pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">Start index of destination.</param>
        /// <param name="dstEnd">End index of destination.</param>
        private static void SignalWeightedUnsharpMask(Byte[] srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int dstDepth, Byte[] dstPixels, int dstBegin, int dstEnd)
        {
            Byte mask = (Byte)((1 << dstDepth) - 1);
            while (dstBegin < dstEnd)
            {
                int srcVal = srcPixels[srcBegin++] & mask;
                // The index depends only on the pixel value, never on the blur, and it is not
                // clamped, so gainLut must hold gainLutOrigin + mask + 1 entries.
                int sumIndex = gainLutOrigin + srcVal;
                // The weight for this pixel level multiplies the detail term (pixel minus scaled
                // blur), so brighter pixels receive more sharpening when the LUT grows with level.
                int dstVal = srcVal + (int)(gainLut[sumIndex] * (srcVal - scale * unsharpPixels[unsharpBegin++]));
                if (dstVal < 0)
                {
                    dstPixels[dstBegin++] = 0;
                }
                else if (mask < dstVal)
                {
                    dstPixels[dstBegin++] = mask;
                }
                else
                {
                    dstPixels[dstBegin++] = (Byte)dstVal;
                }
            }
        }
        /// <summary>
        /// Signal weighted unsharp masking.
        /// </summary>
        /// <param name="srcPixels">Source values</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">gain lut.</param>
        /// <param name="gainLutOrigin">origin in gain lut</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">start index of destination.</param>
        /// <param name="dstEnd">end index of destination.</param>
        private static void SignalWeightedUnsharpMask(UInt16[] srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int dstDepth, UInt16[] dstPixels, int dstBegin, int dstEnd)
        {
            UInt16 mask = (UInt16)((1 << dstDepth) - 1);
            while (dstBegin < dstEnd)
            {
                int srcVal = srcPixels[srcBegin++] & mask;
                // Same rule as the Byte overload: the LUT must cover gainLutOrigin + mask, because
                // the index is not clamped.
                int dstVal = srcVal + (int)(gainLut[gainLutOrigin + srcVal] * (srcVal - scale * unsharpPixels[unsharpBegin++]));
                if (dstVal < 0)
                {
                    dstPixels[dstBegin++] = 0;
                }
                else if (mask < dstVal)
                {
                    dstPixels[dstBegin++] = mask;
                }
                else
                {
                    dstPixels[dstBegin++] = (UInt16)dstVal;
                }
            }
        }
        /// <summary>
        /// An harmonized unsharp mask always makes a blurred derivation of whatever image we put in.
        /// This means it will blur the input image with a certain blur filter, and then attemt to undo that blur.
        /// This decoding of the blurring takes away information, causing a relative infinite gain in the noise 
        /// contribution areas.
        /// We try to damp this gain by adding an offset comparable to a dithering factor in noisy areas.
        /// This way, some noise is added, but not enough to amplify to much. 
        /// E.g. the more signal, the more unsharp gain.
        /// </summary>
        /// <param name="srcPixels">Source values.</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">Gain lut.</param>
        /// <param name="gainLutOrigin">Origin in gain lut.</param>
        /// <param name="offset">dithering offset</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">Pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">Start index of destination.</param>
        /// <param name="dstEnd">End index of destination.</param>
        public static void HarmonizeUnsharpMask(Array srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, float scale, float[] gainLut, int gainLutOrigin, int offset, int dstDepth, 
            Array dstPixels, int dstBegin, int dstEnd)
        {
            if (srcPixels.GetType() == typeof(Byte[]))
            {
                HarmonizeUnsharpMask((Byte[])srcPixels, srcBegin, unsharpPixels, unsharpBegin, scale, gainLut, gainLutOrigin, offset, dstDepth, (Byte[])dstPixels, dstBegin, dstEnd);
            }
            else if (srcPixels.GetType() == typeof(UInt16[]))
            {
                HarmonizeUnsharpMask((UInt16[])srcPixels, srcBegin, unsharpPixels, unsharpBegin, scale, gainLut, gainLutOrigin, offset, dstDepth, (UInt16[])dstPixels, dstBegin, dstEnd);
            }
        }
        /// <summary>
        /// An harmonized unsharp mask always makes a blurred derivation of whatever image we put in.
        /// This means it will blur the input image with a certain blur filter, and then attemt to undo that blur.
        /// This decoding of the blurring takes away information, causing a relative infinite gain in the noise 
        /// contribution areas.
        /// We try to damp this gain by adding an offset comparable to a dithering factor in noisy areas.
        /// This way, some noise is added, but not enough to amplify to much.
        /// </summary>
        /// <param name="srcPixels">Source values.</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">Gain lut.</param>
        /// <param name="gainLutOrigin">Origin in gain lut.</param>
        /// <param name="offset">dithering offset</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">Pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">Start index of destination.</param>
        /// <param name="dstEnd">End index of destination.</param>
        private static void HarmonizeUnsharpMask(Byte[] srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int offset, int dstDepth, Byte[] dstPixels, int dstBegin, int dstEnd)
        {
            Byte mask = (Byte)((1 << dstDepth) - 1);
            int maxGainLutIndex = gainLut.Length - 1;
            while (dstBegin < dstEnd)
            {
                int srcVal = srcPixels[srcBegin++] & mask;
                int sumIndex = gainLutOrigin + srcVal - (int)(scale * unsharpPixels[unsharpBegin++]);
                if (sumIndex < 0)
                {
                    sumIndex = 0;
                }
                if (sumIndex > maxGainLutIndex)
                {
                    sumIndex = maxGainLutIndex;
                }
                // Unlike the non-adaptive variant, the LUT value replaces the pixel instead of
                // being added to it; only offset is added.
                int dstVal = (int)gainLut[sumIndex] + offset;
                if (dstVal < 0)
                {
                    dstPixels[dstBegin++] = 0;
                }
                else if (mask < dstVal)
                {
                    dstPixels[dstBegin++] = mask;
                }
                else
                {
                    dstPixels[dstBegin++] = (Byte)dstVal;
                }
            }
        }
        /// <summary>
        /// Harmonized unsharp masking.
        /// </summary>
        /// <param name="srcPixels">Source values.</param>
        /// <param name="srcBegin">begin index of pixels to unsharp mask</param>
        /// <param name="unsharpPixels">blurred pixels</param>
        /// <param name="unsharpBegin">begin position of blurred pixels</param>
        /// <param name="scale">scale factor for blurred values</param>
        /// <param name="gainLut">Gain lut.</param>
        /// <param name="gainLutOrigin">Origin in gain lut.</param>
        /// <param name="offset">offset</param>
        /// <param name="dstDepth">bit depth of output pixels</param>
        /// <param name="dstPixels">Pixels coming out of the algorithm.</param>
        /// <param name="dstBegin">Start index of destination.</param>
        /// <param name="dstEnd">End index of destination.</param>
        private static void HarmonizeUnsharpMask(UInt16[] srcPixels, int srcBegin, UInt32[] unsharpPixels, int unsharpBegin, 
            float scale, float[] gainLut, int gainLutOrigin, int offset, int dstDepth, UInt16[] dstPixels, int dstBegin, int dstEnd)
        {
            UInt16 mask = (UInt16)((1 << dstDepth) - 1);
            int maxGainLutIndex = gainLut.Length - 1;
            // we now have the preconditional state, that all the source pixels are >= 0 or < 2^dstDepth
            while (dstBegin < dstEnd)
            {
                int srcVal = srcPixels[srcBegin++] & mask;
                int sumIndex = gainLutOrigin + srcVal - (int)(scale * unsharpPixels[unsharpBegin++]);
                if (sumIndex < 0)
                {
                    sumIndex = 0;
                }
                if (sumIndex > maxGainLutIndex)
                {
                    sumIndex = maxGainLutIndex;
                }
                // The output is the LUT value plus offset, clamped to 0..mask, so the LUT must
                // hold absolute output levels.
                int dstVal = (int)gainLut[sumIndex] + offset;
                if (dstVal < 0)
                {
                    dstPixels[dstBegin++] = 0;
                }
                else if (mask < dstVal)
                {
                    dstPixels[dstBegin++] = mask;
                }
                else
                {
                    dstPixels[dstBegin++] = (UInt16)dstVal;
                }
            }
        }
        #endregion public static methods        
   }
}
