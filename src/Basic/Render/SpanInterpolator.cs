namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

    /// <summary>
    /// A tool class for various kinds of span interpolation methods.
    /// </summary>
    public class SpanInterpolator
    {
        /// <summary>
        /// The constructor is private because the class only holds static methods and is never
        /// instantiated.
        /// </summary>
        private SpanInterpolator()
        {
        }

        /// <summary>
        /// Interpolates a pixel span using a nearest neighbor and 8 bit pixel type.
        /// </summary>
        /// <param name="srcPixels">The gray data with 8 bit depth from source buffer.</param>
        /// <param name="dstPixels">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcXFrac">The fraction in x dimension.</param>
        /// <param name="srcStepXFrac">The fraction step size in x dimension.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void Replicate8(byte[] srcPixels, byte[] dstPixels, int srcBegin, int srcXFrac, int srcStepXFrac, int dstBegin, int dstEnd)
        {
            // Shift to next pixel boundary and make sure the index of the last dstPixels is within the range.
            srcXFrac += Frac.HALF;

            while (dstBegin < dstEnd)
            {
                // The upper 16 bits of srcXFrac give the source pixel relative to srcBegin. The
                // caller must keep srcXFrac plus the steps below the point where the index leaves
                // the source array.
                dstPixels[dstBegin++] = (byte) srcPixels[srcBegin + (srcXFrac >> 16)];
                srcXFrac += srcStepXFrac;
            }
        }

        /// <summary>
        ///  Interpolates a pixel span using a nearest neighbor and short pixel type.
        /// </summary>
        /// <param name="srcPixels">The gray data with 16 bit depth from source buffer.</param>
        /// <param name="dstPixels">The gray data with 16 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcXFrac">The fraction in x dimension.</param>
        /// <param name="srcStepXFrac">The fraction step size in x dimension.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void Replicate16(
            ushort[] srcPixels,
            ushort[] dstPixels,
            int srcBegin,
            int srcXFrac,
            int srcStepXFrac,
            int dstBegin,
            int dstEnd)
        {
            // Shift to next pixel boundary and make sure the index of the last dstPixels is within the range.
            srcXFrac += Frac.HALF;

            while (dstBegin < dstEnd)
            {
                dstPixels[dstBegin++] = (ushort) srcPixels[srcBegin + (srcXFrac >> 16)];
                srcXFrac += srcStepXFrac;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a nearest neighbor and ulong pixel type.
        /// </summary>
        /// <param name="srcPixels">The gray data with 32 bit depth from source buffer.</param>
        /// <param name="dstPixels">The gray data with 32 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcXFrac">The fraction in x dimension.</param>
        /// <param name="srcStepXFrac">The fraction step size in x dimension.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void Replicate32(
            uint[] srcPixels,
            uint[] dstPixels,
            int srcBegin,
            int srcXFrac,
            int srcStepXFrac,
            int dstBegin,
            int dstEnd)
        {
            // Shift to next pixel boundary and make sure the index of the last dstPixels is within the range.
            srcXFrac += Frac.HALF;

            while (dstBegin < dstEnd)
            {
                dstPixels[dstBegin++] = srcPixels[srcBegin + (srcXFrac >> 16)];
                srcXFrac += srcStepXFrac;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 3bytes <c>Replicate8</c>.
        /// </summary>
        /// <param name="srcPixels">The RGB data with 8 bit depth from source buffer.</param>
        /// <param name="dstPixels">The RGB data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcXFrac">The fraction in x dimension.</param>
        /// <param name="srcStepXFrac">The fraction step size in x dimension.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void ReplicateRGB8(byte[] srcPixels, byte[] dstPixels, int srcBegin, int srcXFrac, int srcStepXFrac, int dstBegin, int dstEnd)
        {
            // The start and end positions are given in pixels; scaling them by three turns them
            // into byte indices, because each pixel takes three consecutive bytes.
            srcBegin *= 3;
            dstBegin *= 3;
            dstEnd *= 3;

            // Shift to next pixel boundary and make sure the index of the last dstPixels is within the range.
            srcXFrac += Frac.HALF;

            while(dstBegin < dstEnd)
            {
                // The integer part of the fixed-point position is a pixel count, so it is scaled
                // by three to reach the first byte of that pixel. All three channels come from the
                // same source pixel.
                int srcPos = (srcXFrac >> 16) * 3;
                dstPixels[dstBegin++] = srcPixels[srcBegin + srcPos++];
                dstPixels[dstBegin++] = srcPixels[srcBegin + srcPos++];
                dstPixels[dstBegin++] = srcPixels[srcBegin + srcPos];

                // The step is added once per destination pixel, not once per byte, so every
                // channel of a pixel shares one sample position.
                srcXFrac += srcStepXFrac;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a 4bytes <c>Replicate32</c>.
        /// </summary>
        /// <param name="srcPixels">The RGB data with 24 bit depth from source buffer.</param>
        /// <param name="dstPixels">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcXFrac">The fraction in x dimension.</param>
        /// <param name="srcStepXFrac">The fraction step size in x dimension.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void ReplicateRGB24(
            uint[] srcPixels,
            uint[] dstPixels,
            int srcBegin,
            int srcXFrac,
            int srcStepXFrac,
            int dstBegin,
            int dstEnd)
        {
            // Shift to next pixel boundary and make sure the index of the last dstPixels is within the range.
            srcXFrac += Frac.HALF;

            while(dstBegin < dstEnd)
            {
                dstPixels[dstBegin++] = srcPixels[srcBegin + (srcXFrac >> 16)];
                srcXFrac += srcStepXFrac;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and byte pixel type.
        /// </summary>
        /// <param name="src">The gray data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void Linear8(byte[] src, float[] dst,
            int srcBegin, short[] srcOffsets, float[] srcFracs,
            int dstBegin, int dstEnd, int logDepth)
        {
            // The mask keeps only the low logDepth bits of each sample. With logDepth 8 it is 255,
            // and with logDepth 6 it is 63.
            byte mask = (byte)((1 << logDepth) - 1);
            int spanIndex = 0;
            int srcIndex = 0;
            int src1 = 0;
            // The starting value of -2 cannot equal a real offset, so the first pass through the
            // loop always reads the samples. It also stops the "next pixel" shortcut from firing
            // on the first pass when offsets are zero or above.
            short lastSrcOffset = -2;

            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                // When several destination pixels map to the same source pair (upscaling), both
                // samples are reused and only the fraction changes.
                if (srcOffset != lastSrcOffset)
                {
                    int srcPos = srcBegin + srcOffset;

                    // When the offset moves forward by exactly one, the old right-hand sample
                    // becomes the new left-hand sample, which saves one array read.
                    srcIndex = (srcOffset == lastSrcOffset + 1) ? src1 : (src[srcPos] & mask);
                    // This reads srcPos + 1, so every offset must leave one more sample inside the
                    // source array.
                    src1 = src[srcPos + 1] & mask;
                    lastSrcOffset = srcOffset;
                }
                float frac = srcFracs[spanIndex++];

                // This is a plain lerp between the two neighbours. For example, with samples 10
                // and 20 and frac 0.25, the result is 12.5. It stays as a float so the vertical
                // pass can do the rounding.
                dst[dstBegin++] = srcIndex + (src1 - srcIndex) * frac;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and byte pixel type, unsafe version.
        /// </summary>
        /// <param name="src">The gray data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static unsafe void Linear8Unsafe(byte[] src, float[] dst,
            int srcBegin, short[] srcOffsets, float[] srcFracs,
            int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte) ((1 << logDepth) - 1);
            // The pointer loop runs on a count rather than on positions, from dstBegin on.
            int length = dstEnd - dstBegin;

            // All four arrays are pinned for the whole loop so the garbage collector cannot move
            // them while raw pointers are live. There are no bounds checks inside, so offsets and
            // lengths must already be valid.
            fixed (short* soPtr = srcOffsets)
            fixed (float* sfPtr = srcFracs)
            fixed (byte* srcPtr = src)
            fixed (float* dstPtr = dst)
            {
                float* sfp = sfPtr;
                short* sop = soPtr;
                float* dp = dstPtr + dstBegin;

                byte* srcIndex = srcPtr + srcBegin;
                for (int i = 0; i < length; i++)
                {
                    // get the offset from non-zero-base source begin
                    byte* sp = srcIndex + *sop++;
                    // The neighbour at sp + 1 is read without a range check, so the last offset
                    // must leave one extra byte inside src.
                    int si = *sp & mask;
                    int si1 = *(sp + 1) & mask;
                    *dp++ = si + (si1 - si)*(*sfp++);
                }
            }
        }

        /// <summary>
        /// Helper method for <c>Linear8EV</c>.
        /// </summary>
        /// <param name="v">Value that needs to be converted to a multiple of 4.</param>
        private static int MultipleOf4(int v)
        {
            // Clearing the two low bits rounds down to a multiple of 4. For example, 13 becomes 12
            // and 7 becomes 4.
            return v & ~0x03;
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and byte pixel type, extreme version.
        /// </summary>
        /// <param name="src">The gray data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void Linear8EV(byte[] src, float[] dst,
            int srcBegin, short[] srcOffsets, float[] srcFracs,
            int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte)((1 << logDepth) - 1);
            int spanIndex = 0;

            // The unrolled block needs at least four pixels. Shorter spans go straight to the
            // single-pixel loop at the end.
            if (3 < (dstEnd - dstBegin)) // only loop if sufficient # of iterations 
            {
                float p1, p2, p3, p4;

                // maxIndex is the start of the last full group of four. The loop stops before it
                // because the final group, already loaded, is written after the loop. For 10
                // pixels from 0, maxIndex is 4: the loop writes 0–3, the code after the loop
                // writes 4–7, and the tail writes 8–9.
                int maxIndex = dstBegin + MultipleOf4(dstEnd - dstBegin) - 4;

                // The first group of four is loaded before the loop. Each pass then computes the
                // current group while it loads the next one (software pipelining).
                short offset1 = srcOffsets[0];
                short offset2 = srcOffsets[1];
                short offset3 = srcOffsets[2];
                short offset4 = srcOffsets[3];

                float frac1 = srcFracs[0];
                float frac2 = srcFracs[1];
                float frac3 = srcFracs[2];
                float frac4 = srcFracs[3];

                int srcPos = srcBegin + offset1;
                int index1 = src[srcPos] & mask;
                int next1 = src[srcPos + 1] & mask;
                srcPos = srcBegin + offset2;
                int index2 = src[srcPos] & mask;
                int next2 = src[srcPos + 1] & mask;
                srcPos = srcBegin + offset3;
                int index3 = src[srcPos] & mask;
                int next3 = src[srcPos + 1] & mask;
                srcPos = srcBegin + offset4;
                int index4 = src[srcPos] & mask;
                int next4 = src[srcPos + 1] & mask;

                spanIndex += 4;

                while (dstBegin < maxIndex)
                {
                    p1 = index1 + (next1 - index1) * frac1;
                    p2 = index2 + (next2 - index2) * frac2;
                    p3 = index3 + (next3 - index3) * frac3;
                    p4 = index4 + (next4 - index4) * frac4;

                    // This loads the next group's offsets and fractions before the current results
                    // are stored. The reads are only made while a further full group exists, so
                    // they stay inside srcOffsets and srcFracs.
                    offset1 = srcOffsets[spanIndex];
                    offset2 = srcOffsets[spanIndex + 1];
                    offset3 = srcOffsets[spanIndex + 2];
                    offset4 = srcOffsets[spanIndex + 3];

                    frac1 = srcFracs[spanIndex];
                    frac2 = srcFracs[spanIndex + 1];
                    frac3 = srcFracs[spanIndex + 2];
                    frac4 = srcFracs[spanIndex + 3];

                    srcPos = srcBegin + offset1;
                    index1 = src[srcPos] & mask;
                    next1 = src[srcPos + 1] & mask;
                    srcPos = srcBegin + offset2;
                    index2 = src[srcPos] & mask;
                    next2 = src[srcPos + 1] & mask;
                    srcPos = srcBegin + offset3;
                    index3 = src[srcPos] & mask;
                    next3 = src[srcPos + 1] & mask;
                    srcPos = srcBegin + offset4;
                    index4 = src[srcPos] & mask;
                    next4 = src[srcPos + 1] & mask;

                    dst[dstBegin] = p1;
                    dst[dstBegin + 1] = p2;
                    dst[dstBegin + 2] = p3;
                    dst[dstBegin + 3] = p4;

                    spanIndex += 4;
                    dstBegin += 4;
                }

                // The last loaded group has not been written yet. It is finished here, outside the
                // loop, so the loop never reads a fifth group beyond the aligned part.
                p1 = index1 + (next1 - index1)*frac1;
                p2 = index2 + (next2 - index2) * frac2;
                p3 = index3 + (next3 - index3) * frac3;
                p4 = index4 + (next4 - index4) * frac4;

                dst[dstBegin] = p1;
                dst[dstBegin + 1] = p2;
                dst[dstBegin + 2] = p3;
                dst[dstBegin + 3] = p4;

                dstBegin += 4;
            }

            // The tail handles the last zero to three pixels, or the whole span when it is shorter
            // than four pixels. spanIndex continues from where the unrolled part stopped.
            while (dstBegin < dstEnd)
            {
                short offset = srcOffsets[spanIndex];
                float frac = srcFracs[spanIndex];

                int srcPos = srcBegin + offset;
                int index = src[srcPos];
                int next = src[srcPos + 1];
                float point = index + (next - index) * frac;

                dst[dstBegin] = point;

                spanIndex++;
                dstBegin++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and short pixel type.
        /// </summary>
        /// <param name="src">The gray data with 16 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 16 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(65536) = 16)</param>
        public static void Linear16(
            ushort[] src,
            float[] dst,
            int srcBegin,
            short[] srcOffsets,
            float[] srcFracs,
            int dstBegin,
            int dstEnd,
            int logDepth)
        {
            ushort mask = (ushort)((1 << logDepth) - 1);
            int spanIndex = 0;
            int srcIndex = 0;
            int src1 = 0;
            // The starting value of -2 cannot equal a real offset, so the first pass always reads
            // both samples.
            short lastSrcOffset = -2;

            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                if (srcOffset != lastSrcOffset)
                {
                    // When the offset moves forward by exactly one, the previous right-hand sample
                    // is reused as the new left-hand sample.
                    srcIndex = (srcOffset == lastSrcOffset + 1) ? src1 : (src[srcBegin + srcOffset] & mask);
                    src1 = src[srcBegin + srcOffset + 1] & mask;
                    lastSrcOffset = srcOffset;
                }
                float frac = srcFracs[spanIndex];

                dst[dstBegin] = srcIndex + (src1 - srcIndex)*frac;

                spanIndex++;
                dstBegin++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and ulong pixel type.
        /// </summary>
        /// <param name="src">The gray data with 32 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 32 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(4294967296) = 32)</param>
        public static void Linear32(
            uint[] src,
            float[] dst,
            int srcBegin,
            short[] srcOffsets,
            float[] srcFracs,
            int dstBegin,
            int dstEnd,
            int logDepth)
        {
            uint mask = (uint) ((1UL << logDepth) - 1);
            int spanIndex = 0;

            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                float frac = srcFracs[spanIndex];

                // Each sample is converted to float before the difference is taken, so two
                // unsigned values never subtract into a wrap-around.
                float val = src[srcBegin + srcOffset] & mask;
                float val1 = src[srcBegin + srcOffset + 1] & mask;

                dst[dstBegin] = val + (val1 - val)*frac;

                spanIndex++;
                dstBegin++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and 3bytes Linear8.
        /// </summary>
        /// <param name="src">The RGB data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The RGB data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void LinearRGB8(byte[] src, float[] dst,
            int srcBegin, short[] srcOffsets, float[] srcFracs,
            int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte) ((1 << logDepth) - 1);
            // srcBegin, dstBegin and dstEnd are given in pixels and scaled here to byte indices of
            // interleaved three-byte pixels. srcOffsets stay in pixels and are scaled inside the
            // loop.
            srcBegin *= 3;
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            while(dstBegin < dstEnd)
            {
                int srcOffset = srcOffsets[spanIndex]*3;
                float frac = srcFracs[spanIndex];

                int srcPos = srcBegin + srcOffset;
                int index = src[srcPos] & mask;
                // The right-hand neighbour of a channel is three bytes further on, in the same
                // channel of the next pixel. Offsets therefore need one full pixel of room after
                // them.
                int next = src[srcPos + 3] & mask;

                dst[dstBegin++] = index + (next - index) * frac;

                index = src[srcPos + 1] & mask;
                next = src[srcPos + 4] & mask;

                dst[dstBegin++] = index + (next - index) * frac;

                index = src[srcPos + 2] & mask;
                next = src[srcPos + 5] & mask;

                dst[dstBegin++] = index + (next - index) * frac;

                spanIndex ++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and 4bytes Linear32, unsafe version. 
        /// </summary>
        /// <param name="src">The RGB data with 24 bit depth from source buffer.</param>
        /// <param name="dst">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static unsafe void LinearRGB24Unsafe(uint[] src, float[] dst,
            int srcBegin, short[] srcOffsets, float[] srcFracs,
            int dstBegin, int dstEnd)
        {
            // Only the destination is expanded to three floats per pixel. The source stays one
            // uint per pixel, and srcBegin counts uints.
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            // Only src is pinned, because it is the only array read through a pointer. dst and the
            // offset tables use normal indexed access.
            fixed (uint* srcPtr = src)
            {
                uint* srcIndex = srcPtr + srcBegin;
                int red, green, blue;
                int nextRed = 0, nextGreen = 0, nextBlue = 0, lastSrcOffset = 0;
                bool first = true;

                while (dstBegin < dstEnd)
                {
                    int srcOffset = srcOffsets[spanIndex];
                    // The next pixel starts four bytes further on. Its bytes are read in memory
                    // order, which on a little-endian platform is blue, green, red, with the top
                    // byte skipped.
                    byte* nextPtr = (byte*)(srcIndex + srcOffset) + 4;

                    // The first pixel, and any jump other than one step forward, needs a fresh
                    // read of both pixels. A one-step advance reuses the previous right-hand pixel
                    // as the new left-hand pixel.
                    if (first || (srcOffset - lastSrcOffset != 1))
                    {
                        // This reads the pixel as bytes in low-to-high order, so blue comes first.
                        // The output below is still written as red, green, blue.
                        byte* sp = (byte*)(srcIndex + srcOffset);
                        blue = *sp++;
                        nextBlue = *nextPtr++;
                        green = *sp++;
                        nextGreen = *nextPtr++;
                        red = *sp;
                        nextRed = *nextPtr;

                        first = false;
                    }
                    else
                    {
                        blue = nextBlue;
                        nextBlue = *nextPtr++;
                        green = nextGreen;
                        nextGreen = *nextPtr++;
                        red = nextRed;
                        nextRed = *nextPtr;
                    }
                    float frac = srcFracs[spanIndex];

                    // Channels are written red, green, blue. This matches the order used by
                    // LinearRGB24 and the vertical RGB24 passes.
                    dst[dstBegin++] = red + (nextRed - red)*frac;
                    dst[dstBegin++] = green + (nextGreen - green)*frac;
                    dst[dstBegin++] = blue + (nextBlue - blue)*frac;

                    lastSrcOffset = srcOffset;
                    spanIndex++;
                }
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear algorithm and 4bytes Linear32, safe version. 
        /// </summary>
        /// <param name="src">The RGB data with 24 bit depth from source buffer.</param>
        /// <param name="dst">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of the source case.</param>
        /// <param name="srcOffsets">The array of offset from <c>srcBegin</c>.</param>
        /// <param name="srcFracs">The array of fraction from <c>srcBegin</c>.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void LinearRGB24(uint[] src, float[] dst,
            int srcBegin, short[] srcOffsets, float[] srcFracs,
            int dstBegin, int dstEnd)
        {
            // Each channel of the packed pixel is 8 bits: red in bits 16–23, green in bits 8–15
            // and blue in bits 0–7. The top byte is ignored.
            uint mask = 255;
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            while(dstBegin < dstEnd)
            {
                int srcOffset = srcOffsets[spanIndex];
                float frac = srcFracs[spanIndex];
                uint index = src[srcBegin + srcOffset];
                // This reads the next packed pixel, so every offset needs one more pixel inside
                // src after it.
                uint next = src[srcBegin + srcOffset + 1];

                int red = (int)(index >> 16) & (int)mask;
                int nextRed = (int)(next >> 16) & (int)mask;
                dst[dstBegin++] = red + (nextRed - red)*frac;

                int green = (int)(index >> 8) & (int)mask;
                int nextGreen = (int)(next >> 8) & (int)mask;
                dst[dstBegin++] = green + (nextGreen - green)*frac;

                int blue = (int)(index & mask);
                int nextBlue = (int)(next & mask);
                dst[dstBegin++] = blue + (nextBlue - blue)*frac;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional algorithm and byte pixel type. 
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="fracY">The fraction in y dimension.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void Linear8(float[] srcBegin0, float[] srcBegin1, float fracY,
            byte[] dst, int dstBegin, int dstEnd)
        {
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];

                // Adding 0.5 before the cast rounds to nearest for values that are not negative,
                // because the cast truncates toward zero. For example, 12.5 becomes 13. There is
                // no clamping here, so inputs must already lie within range.
                dst[dstBegin++] = (byte)(index0 + (index1 - index0) * fracY + 0.5f);

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional algorithm and short pixel type. 
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="fracY">The fraction in y dimension.</param>
        /// <param name="dst">The gray data with 16 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void Linear16(float[] srcBegin0, float[] srcBegin1, float fracY,
            ushort[] dst, int dstBegin, int dstEnd)
        {
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];

                // Adding 0.5 before the cast rounds to nearest, because the cast truncates. Inputs
                // are expected to lie within the ushort range.
                dst[dstBegin++] = (ushort)(index0 + (index1 - index0) * fracY + 0.5f);

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional algorithm and ulong pixel type. 
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="fracY">The fraction in y dimension.</param>
        /// <param name="dst">The gray data with 32 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void Linear32(float[] srcBegin0, float[] srcBegin1, float fracY,
            uint[] dst, int dstBegin, int dstEnd)
        {
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];

                // Adding 0.5 before the cast rounds to nearest, because the cast truncates.
                dst[dstBegin++] = (uint)(index0 + (index1 - index0) * fracY + 0.5f);

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional algorithm and RGB data with 8 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="fracY">The fraction in y dimension.</param>
        /// <param name="dst">The RGB data with 8 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void LinearRGB8(float[] srcBegin0, float[] srcBegin1, float fracY,
            byte[] dst, int dstBegin, int dstEnd)
        {
            // The float rows hold one value per channel, so the position is scaled to channels.
            // Each pass through the loop handles a single channel, not a whole pixel.
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                
                dst[dstBegin++] = (byte)(index0 + (index1 - index0) * fracY + 0.5f);

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional algorithm and RGB data with 24 bit depth. 
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="fracY">The fraction in y dimension.</param>
        /// <param name="dst">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void LinearRGB24(float[] srcBegin0, float[] srcBegin1, float fracY, uint[] dst, int dstBegin, int dstEnd)
        {
            // The float rows hold three channels per pixel, while dst holds one packed uint per
            // pixel. spanIndex moves by three for each destination pixel.
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float r0 = srcBegin0[spanIndex];
                float r1 = srcBegin1[spanIndex];
                uint r = (uint)(r0 + (r1 - r0) * fracY + 0.5f);
                spanIndex++;

                float g0 = srcBegin0[spanIndex];
                float g1 = srcBegin1[spanIndex];
                uint g = (uint)(g0 + (g1 - g0) * fracY + 0.5f);
                spanIndex++;

                float b0 = srcBegin0[spanIndex];
                float b1 = srcBegin1[spanIndex];
                uint b = (uint)(b0 + (b1 - b0) * fracY + 0.5f);
                spanIndex++;

                // The channels are repacked as red in bits 16–23, green in bits 8–15 and blue in
                // bits 0–7, matching how LinearRGB24 unpacks them. Each rounded channel must
                // already be in 0–255, or it spills into the next channel.
                dst[dstBegin++] = (r << 16) | (g << 8) | b;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 4 neighbor pixels cubic algorithm and gray data with 8 bit depth.
        /// </summary>
        /// <param name="src">The gray data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the cubic coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void Cubic8(byte[] src, float[] dst,
            int srcBegin, short[] srcOffsets, SpanCubicCoefficients[] srcCoeffs,
            int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte)((1 << logDepth) - 1);
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                SpanCubicCoefficients coeffs = srcCoeffs[spanIndex];

                // The cubic kernel uses the pixel before the offset and two after it. Each offset
                // therefore needs one sample before it and two after it inside src, for four
                // samples from srcOffset - 1 to srcOffset + 2.
                int srcPos = srcBegin + (srcOffset - 1);
                float index0 = src[srcPos++] & mask;
                float index1 = src[srcPos++] & mask;
                float index2 = src[srcPos++] & mask;
                float index3 = src[srcPos] & mask;

                // The result stays as an unclamped float. Cubic weights can overshoot the input
                // range, and the vertical pass clamps the final value.
                dst[dstBegin++] = index0 * coeffs.C0
                    + index1 * coeffs.C1
                    + index2 * coeffs.C2
                    + index3 * coeffs.C3;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 4 neighbor pixels cubic algorithm and gray data with 16 bit depth.
        /// </summary>
        /// <param name="src">The gray data with 16 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 16 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the cubic coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(65536) = 16)</param>
        public static void Cubic16(ushort[] src, float[] dst,
            int srcBegin, short[] srcOffsets, SpanCubicCoefficients[] srcCoeffs,
            int dstBegin, int dstEnd, int logDepth)
        {
            ushort mask = (ushort)((1 << logDepth) - 1);
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                SpanCubicCoefficients coeffs = srcCoeffs[spanIndex];

                // The four taps span from srcOffset - 1 to srcOffset + 2, so the array must have
                // room on both sides of every offset.
                int srcPos = srcBegin + (srcOffset - 1);
                float index0 = src[srcPos++] & mask;
                float index1 = src[srcPos++] & mask;
                float index2 = src[srcPos++] & mask;
                float index3 = src[srcPos] & mask;

                dst[dstBegin++] = index0 * coeffs.C0
                    + index1 * coeffs.C1
                    + index2 * coeffs.C2
                    + index3 * coeffs.C3;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 4 neighbor pixels cubic algorithm and gray data with 32 bit depth.
        /// </summary>
        /// <param name="src">The gray data with 32 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 32 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the cubic coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(4294967296) = 32)</param>
        public static void Cubic32(uint[] src, float[] dst, int srcBegin, short[] srcOffsets, SpanCubicCoefficients[] srcCoeffs, 
            int dstBegin, int dstEnd, int logDepth)
        {
            uint mask = (uint)((1UL << logDepth) - 1);
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                SpanCubicCoefficients coeffs = srcCoeffs[spanIndex];

                // The four taps span from srcOffset - 1 to srcOffset + 2, so the array must have
                // room on both sides of every offset.
                int srcPos = srcBegin + (srcOffset - 1);
                float index0 = src[srcPos++] & mask;
                float index1 = src[srcPos++] & mask;
                float index2 = src[srcPos++] & mask;
                float index3 = src[srcPos] & mask;

                dst[dstBegin++] = index0 * coeffs.C0
                    + index1 * coeffs.C1
                    + index2 * coeffs.C2
                    + index3 * coeffs.C3;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 4 neighbor pixels cubic algorithm 
        /// and 3byte cubic method.
        /// </summary>
        /// <param name="src">The RGB data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The RGB data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the cubic coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void CubicRGB8(byte[] src, float[] dst, 
            int srcBegin, short[] srcOffsets, SpanCubicCoefficients[] srcCoeffs, 
            int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte)((1 << logDepth) - 1);
            // srcBegin, dstBegin and dstEnd are converted from pixels to byte indices of
            // interleaved three-byte pixels.
            srcBegin *= 3;
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float coeff0 = srcCoeffs[spanIndex].C0;
                float coeff1 = srcCoeffs[spanIndex].C1;
                float coeff2 = srcCoeffs[spanIndex].C2;
                float coeff3 = srcCoeffs[spanIndex].C3;

                int srcOffset = srcOffsets[spanIndex] * 3;
                // The four taps start one pixel (three bytes) before the offset and step one pixel
                // at a time. Each of the four positions is then moved forward by one byte per
                // channel.
                int srcPos = srcOffset - 3;
                int srcPos1 = srcOffset;
                int srcPos2 = srcOffset + 3;
                int srcPos3 = srcOffset + 6;
                // The first set of reads uses channel 0 of each tap pixel. The post-increments
                // move all four positions on to channel 1.
                float index0 = src[srcBegin + srcPos++] & mask;
                float index1 = src[srcBegin + srcPos1++] & mask;
                float index2 = src[srcBegin + srcPos2++] & mask;
                float index3 = src[srcBegin + srcPos3++] & mask;

                dst[dstBegin++] = index0 * coeff0
                    + index1 * coeff1
                    + index2 * coeff2
                    + index3 * coeff3;

                index0 = src[srcBegin + srcPos++] & mask;
                index1 = src[srcBegin + srcPos1++] & mask;
                index2 = src[srcBegin + srcPos2++] & mask;
                index3 = src[srcBegin + srcPos3++] & mask;

                dst[dstBegin++] = index0 * coeff0
                    + index1 * coeff1
                    + index2 * coeff2
                    + index3 * coeff3;

                // The last channel reads without incrementing, because the positions are rebuilt
                // from srcOffsets on the next pass.
                index0 = src[srcBegin + srcPos] & mask;
                index1 = src[srcBegin + srcPos1] & mask;
                index2 = src[srcBegin + srcPos2] & mask;
                index3 = src[srcBegin + srcPos3] & mask;

                dst[dstBegin++] = index0 * coeff0
                    + index1 * coeff1
                    + index2 * coeff2
                    + index3 * coeff3;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 4 neighbor pixels cubic algorithm 
        /// and 4byte cubic32 method.
        /// </summary>
        /// <param name="src">The RGB data with 24 bit depth from source buffer.</param>
        /// <param name="dst">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the cubic coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void CubicRGB24(uint[] src, float[] dst,
            int srcBegin, short[] srcOffsets, SpanCubicCoefficients[] srcCoeffs,
            int dstBegin, int dstEnd)
        {
            uint mask = 255;
            // Only the destination is expanded to three floats per pixel. The source keeps one
            // packed uint per pixel.
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float coeff0 = srcCoeffs[spanIndex].C0;
                float coeff1 = srcCoeffs[spanIndex].C1;
                float coeff2 = srcCoeffs[spanIndex].C2;
                float coeff3 = srcCoeffs[spanIndex].C3;

                int srcOffset = srcOffsets[spanIndex];
                // The four taps cover the packed pixels from srcOffset - 1 to srcOffset + 2.
                uint index0 = src[srcBegin + srcOffset - 1];
                uint index1 = src[srcBegin + srcOffset];
                uint index2 = src[srcBegin + srcOffset + 1];
                uint index3 = src[srcBegin + srcOffset + 2];

                float red0 = (index0 >> 16) & mask;
                float red1 = (index1 >> 16) & mask;
                float red2 = (index2 >> 16) & mask;
                float red3 = (index3 >> 16) & mask;

                dst[dstBegin++] = red0 * coeff0
                    + red1 * coeff1
                    + red2 * coeff2
                    + red3 * coeff3;

                float green0 = (index0 >> 8) & mask;
                float green1 = (index1 >> 8) & mask;
                float green2 = (index2 >> 8) & mask;
                float green3 = (index3 >> 8) & mask;

                dst[dstBegin++] = green0 * coeff0
                    + green1 * coeff1
                    + green2 * coeff2
                    + green3 * coeff3;

                float blue0 = index0 & mask;
                float blue1 = index1 & mask;
                float blue2 = index2 & mask;
                float blue3 = index3 & mask;

                dst[dstBegin++] = blue0 * coeff0
                    + blue1 * coeff1
                    + blue2 * coeff2
                    + blue3 * coeff3;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional 4 neighbor pixels cubic algorithm and gray data with 8 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcBegin2">The source span in third row.</param>
        /// <param name="srcBegin3">The source span in fourth row.</param>
        /// <param name="srcCoeff">Float data with the cubic coefficients.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void Cubic8(
            float[] srcBegin0,
            float[] srcBegin1,
            float[] srcBegin2,
            float[] srcBegin3,
            SpanCubicCoefficients srcCoeff,
            byte[] dst,
            int dstBegin,
            int dstEnd,
            int logDepth)
        {
            // For the 8-bit case with logDepth 8, the clamp range is 0–255. Cubic weights can push
            // results outside the source range, so the clamp below is required before the
            // narrowing cast.
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;
            float coeff2 = srcCoeff.C2;
            float coeff3 = srcCoeff.C3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float index2 = srcBegin2[spanIndex];
                float index3 = srcBegin3[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + index2 * coeff2 + index3 * coeff3;
                // Adding 0.5 and truncating rounds to nearest for values that are not negative.
                // For negative overshoot, such as -0.7, the result truncates to 0 and the clamp
                // leaves it at 0.
                int valInt = (int)(val + 0.5f);

                // Without this clamp, a negative value or an overshoot above the mask would wrap
                // around in the byte cast. For example, 260 would become 4.
                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }

                dst[dstBegin++] = (byte)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional 4 neighbor pixels cubic algorithm and gray data with 16 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcBegin2">The source span in third row.</param>
        /// <param name="srcBegin3">The source span in fourth row.</param>
        /// <param name="srcCoeff">Float data with the cubic coefficients.</param>
        /// <param name="dst">The gray data with 16 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(65536) = 16)</param>
        public static void Cubic16(float[] srcBegin0, float[] srcBegin1, float[] srcBegin2, float[] srcBegin3, SpanCubicCoefficients srcCoeff, 
            ushort[] dst, int dstBegin, int dstEnd, int logDepth)
        {
            // The clamp range is 0 to 2^logDepth - 1. With logDepth 12, that is 0–4095.
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;
            float coeff2 = srcCoeff.C2;
            float coeff3 = srcCoeff.C3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float index2 = srcBegin2[spanIndex];
                float index3 = srcBegin3[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + index2 * coeff2 + index3 * coeff3;
                int valInt = (int)(val + 0.5f);

                // Values below zero or above the mask are clamped before the ushort cast, so they
                // cannot wrap around.
                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }

                dst[dstBegin++] = (ushort)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional 4 neighbor pixels cubic algorithm and gray data with 32 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcBegin2">The source span in third row.</param>
        /// <param name="srcBegin3">The source span in fourth row.</param>
        /// <param name="srcCoeff">Float data with the cubic coefficients.</param>
        /// <param name="dst">The gray data with 32 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(4294967296) = 32)</param>
        public static void Cubic32(float[] srcBegin0, float[] srcBegin1, float[] srcBegin2, float[] srcBegin3, SpanCubicCoefficients srcCoeff, 
            uint[] dst, int dstBegin, int dstEnd, int logDepth)
        {
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;
            float coeff2 = srcCoeff.C2;
            float coeff3 = srcCoeff.C3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float index2 = srcBegin2[spanIndex];
                float index3 = srcBegin3[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + index2 * coeff2 + index3 * coeff3;
                int valInt = (int)(val + 0.5f);

                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }
 
                dst[dstBegin++] = (uint)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional 4 neighbor pixels cubic algorithm and RGB data with 8 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcBegin2">The source span in third row.</param>
        /// <param name="srcBegin3">The source span in fourth row.</param>
        /// <param name="srcCoeff">Float data with the cubic coefficients.</param>
        /// <param name="dst">The RGB data with 8 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void CubicRGB8(
            float[] srcBegin0,
            float[] srcBegin1,
            float[] srcBegin2,
            float[] srcBegin3,
            SpanCubicCoefficients srcCoeff,
            byte[] dst,
            int dstBegin,
            int dstEnd,
            int logDepth)
        {
            // The float rows and dst both hold one value per channel, so positions are scaled to
            // channels and every channel is clamped on its own.
            dstBegin *= 3;
            dstEnd *= 3;
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;
            float coeff2 = srcCoeff.C2;
            float coeff3 = srcCoeff.C3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float index2 = srcBegin2[spanIndex];
                float index3 = srcBegin3[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + index2 * coeff2 + index3 * coeff3;
                int valInt = (int)(val + 0.5f);

                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }

                dst[dstBegin++] = (byte)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2diamentional 4 neighbor pixels cubic algorithm and RGB data with 24 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcBegin2">The source span in third row.</param>
        /// <param name="srcBegin3">The source span in fourth row.</param>
        /// <param name="srcCoeff">Float data with the cubic coefficients.</param>
        /// <param name="dst">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void CubicRGB24(
            float[] srcBegin0,
            float[] srcBegin1,
            float[] srcBegin2,
            float[] srcBegin3,
            SpanCubicCoefficients srcCoeff,
            uint[] dst,
            int dstBegin,
            int dstEnd)
        {
            // Each channel is clamped to 0–255 before packing, so an overshoot cannot spill into a
            // neighbouring channel.
            int mask = 0xff;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;
            float coeff2 = srcCoeff.C2;
            float coeff3 = srcCoeff.C3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float index2 = srcBegin2[spanIndex];
                float index3 = srcBegin3[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + index2 * coeff2 + index3 * coeff3;
                int val1 = (int)(val + 0.5f);

                if (val1 < 0)
                {
                    val1 = 0;
                }
                else if (mask < val1)
                {
                    val1 = mask;
                }

                spanIndex ++;

                index0 = srcBegin0[spanIndex];
                index1 = srcBegin1[spanIndex];
                index2 = srcBegin2[spanIndex];
                index3 = srcBegin3[spanIndex];
                val = index0 * coeff0 + index1 * coeff1 + index2 * coeff2 + index3 * coeff3;
                int val2 = (int)(val + 0.5f);

                if (val2 < 0)
                {
                    val2 = 0;
                }
                else if (mask < val2)
                {
                    val2 = mask;
                }

                spanIndex ++;

                index0 = srcBegin0[spanIndex];
                index1 = srcBegin1[spanIndex];
                index2 = srcBegin2[spanIndex];
                index3 = srcBegin3[spanIndex];
                val = index0 * coeff0 + index1 * coeff1 + index2 * coeff2 + index3 * coeff3;
                int val3 = (int)(val + 0.5f);

                if (val3 < 0)
                {
                    val3 = 0;
                }
                else if (mask < val3)
                {
                    val3 = mask;
                }

                spanIndex ++;

                // The channels are packed as red in bits 16–23, green in bits 8–15 and blue in
                // bits 0–7. The top byte stays zero.
                dst[dstBegin++] = (uint)((val1 << 16) | (val2 << 8) | val3);
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 neighbor pixels algorithm and byte pixel type.
        /// </summary>
        /// <param name="src">The gray data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the berry coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void Berry8(byte[] src, float[] dst,
            int srcBegin, short[] srcOffsets, SpanBerryCoefficients[] srcCoeffs,
            int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte)((1 << logDepth) - 1);
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                SpanBerryCoefficients coeffs = srcCoeffs[spanIndex];

                // The two taps are the pixel at the offset and the next one, so each offset needs
                // one more sample after it in src.
                int srcPos = srcBegin + srcOffset;
                float index0 = src[srcPos] & mask;
                float index1 = src[srcPos + 1] & mask;

                // The two weights come from the coefficient table unchanged. Nothing here requires
                // them to add up to 1, so the result can fall outside the source range, and the
                // vertical pass clamps it.
                dst[dstBegin++] = index0 * coeffs.C0
                    + index1 * coeffs.C1;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 neighbor pixels algorithm and short pixel type.
        /// </summary>
        /// <param name="src">The gray data with 16 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 16 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the berry coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(65536) = 16)</param>
        public static void Berry16(ushort[] src, float[] dst,
            int srcBegin, short[] srcOffsets, SpanBerryCoefficients[] srcCoeffs,
            int dstBegin, int dstEnd, int logDepth)
        {
            ushort mask = (ushort)((1 << logDepth) - 1);
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                SpanBerryCoefficients coeffs = srcCoeffs[spanIndex];

                int srcPos = srcBegin + srcOffset;
                float index0 = src[srcPos] & mask;
                float index1 = src[srcPos + 1] & mask;
                
                dst[dstBegin++] = index0 * coeffs.C0
                    + index1 * coeffs.C1;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 neighbor pixels algorithm and 32 bit ulong pixel type.
        /// </summary>
        /// <param name="src">The gray data with 32 bit depth from source buffer.</param>
        /// <param name="dst">The gray data with 32 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the berry coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(4294967296) = 32)</param>
        public static void Berry32(
            uint[] src,
            float[] dst,
            int srcBegin,
            short[] srcOffsets,
            SpanBerryCoefficients[] srcCoeffs,
            int dstBegin,
            int dstEnd,
            int logDepth)
        {
            uint mask = (uint) ((1UL << logDepth) - 1);
            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                short srcOffset = srcOffsets[spanIndex];
                SpanBerryCoefficients coeffs = srcCoeffs[spanIndex];

                int srcPos = srcBegin + srcOffset;
                float index0 = src[srcPos] & mask;
                float index1 = src[srcPos + 1] & mask;

                dst[dstBegin++] = index0 * coeffs.C0 + index1 * coeffs.C1;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 neighbor pixels algorithm 
        /// and 3byte berry8 method.
        /// </summary>
        /// <param name="src">The RGB data with 8 bit depth from source buffer.</param>
        /// <param name="dst">The RGB data with 8 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the berry coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void BerryRGB8(byte[] src, float[] dst,
            int srcBegin, short[] srcOffsets, SpanBerryCoefficients[] srcCoeffs,
            int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte)((1 << logDepth) - 1);
            srcBegin *= 3;
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0, index1;
                float coeff0 = srcCoeffs[spanIndex].C0;
                float coeff1 = srcCoeffs[spanIndex].C1;

                // The offset counts pixels, so it is scaled to bytes. The right-hand tap for each
                // channel is three bytes further on.
                int srcOffset = srcOffsets[spanIndex] * 3;
                int srcPos = srcOffset;
                index0 = src[srcBegin + srcPos] & mask;
                index1 = src[srcBegin + srcPos + 3] & mask;

                dst[dstBegin++] = index0 * coeff0
                    + index1 * coeff1;

                index0 = src[srcBegin + srcPos + 1] & mask;
                index1 = src[srcBegin + srcPos + 4] & mask;

                dst[dstBegin++] = index0 * coeff0
                    + index1 * coeff1;

                index0 = src[srcBegin + srcPos + 2] & mask;
                index1 = src[srcBegin + srcPos + 5] & mask;

                dst[dstBegin++] = index0 * coeff0
                    + index1 * coeff1;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 neighbor pixels algorithm 
        /// and 3byte berry32 method.
        /// </summary>
        /// <param name="src">The RGB data with 24 bit depth from source buffer.</param>
        /// <param name="dst">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="srcBegin">The start position of base index.</param>
        /// <param name="srcOffsets">Int data with offsets from the base index.</param>
        /// <param name="srcCoeffs">Float data with the berry coefficients.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void BerryRGB24(uint[] src, float[] dst,
            int srcBegin, short[] srcOffsets, SpanBerryCoefficients[] srcCoeffs,
            int dstBegin, int dstEnd)
        {
            uint mask = 255;
            dstBegin *= 3;
            dstEnd *= 3;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float coeff0 = srcCoeffs[spanIndex].C0;
                float coeff1 = srcCoeffs[spanIndex].C1;

                int srcOffset = srcOffsets[spanIndex];
                // The two taps are consecutive packed pixels, so each offset needs one more uint
                // after it in src.
                uint index0 = src[srcBegin + srcOffset];
                uint index1 = src[srcBegin + srcOffset + 1];

                float red0 = (index0 >> 16) & mask;
                float red1 = (index1 >> 16) & mask;

                dst[dstBegin++] = red0 * coeff0
                    + red1 * coeff1;

                float green0 = (index0 >> 8) & mask;
                float green1 = (index1 >> 8) & mask;

                dst[dstBegin++] = green0 * coeff0
                    + green1 * coeff1;

                float blue0 = index0 & mask;
                float blue1 = index1 & mask;

                dst[dstBegin++] = blue0 * coeff0
                    + blue1 * coeff1;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear diamentional 2 neighbor pixels algorithm and gray data with 8 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcCoeff">Float data with the berry coefficients.</param>
        /// <param name="dst">The gray data with 8 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void Berry8(float[] srcBegin0, float[] srcBegin1, SpanBerryCoefficients srcCoeff, 
            byte[] dst, int dstBegin, int dstEnd, int logDepth)
        {
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                // The 0.5 is added before truncation, so the cast rounds to nearest for values
                // that are not negative. For example, 99.6 becomes 100.
                float val = index0 * coeff0 + index1 * coeff1 + 0.5f;
                int valInt = (int)val;

                // Clamping to 0 and the mask keeps the byte cast from wrapping values that the
                // weights push out of range.
                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }

                dst[dstBegin++] = (byte)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 diamentional 2 neighbor pixels algorithm and gray data with 16 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcCoeff">Float data with the berry coefficients.</param>
        /// <param name="dst">The gray data with 16 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(65536) = 16)</param>
        public static void Berry16(float[] srcBegin0, float[] srcBegin1, SpanBerryCoefficients srcCoeff, 
            ushort[] dst, int dstBegin, int dstEnd, int logDepth)
        {
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + 0.5f;
                int valInt = (int)val;

                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }

                dst[dstBegin++] = (ushort)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 diamentional 2 neighbor pixels algorithm and gray data with 32 bit depth.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcCoeff">Float data with the berry coefficients.</param>
        /// <param name="dst">The gray data with 32 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(4294967296) = 32)</param>
        public static void BerrySpans32(float[] srcBegin0, float[] srcBegin1, SpanBerryCoefficients srcCoeff,
            uint[] dst, int dstBegin, int dstEnd, int logDepth)
        {
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + 0.5f;
                int valInt = (int)val;

                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }

                dst[dstBegin++] = (uint)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 diamentional 2 neighbor pixels algorithm and 3byte method.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcCoeff">Float data with the berry coefficients.</param>
        /// <param name="dst">The RGB data with 8 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        /// <param name="logDepth">The log depth. (log2(256) = 8)</param>
        public static void BerryRGB8(
            float[] srcBegin0,
            float[] srcBegin1,
            SpanBerryCoefficients srcCoeff,
            byte[] dst,
            int dstBegin,
            int dstEnd,
            int logDepth)
        {
            // The float rows and dst both hold one value per channel, so positions are scaled to
            // channels.
            dstBegin *= 3;
            dstEnd *= 3;
            int mask = (1 << logDepth) - 1;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + 0.5f;
                int valInt = (int)val;

                if (valInt < 0)
                {
                    valInt = 0;
                }
                else if (mask < valInt)
                {
                    valInt = mask;
                }

                dst[dstBegin++] = (byte)valInt;

                spanIndex++;
            }
        }

        /// <summary>
        /// Interpolates a pixel span using a linear 2 diamentional 2 neighbor pixels algorithm and 4byte method.
        /// </summary>
        /// <param name="srcBegin0">The source span in first row.</param>
        /// <param name="srcBegin1">The source span in second row.</param>
        /// <param name="srcCoeff">Float data with the berry coefficients.</param>
        /// <param name="dst">The RGB data with 24 bit depth to destination buffer.</param>
        /// <param name="dstBegin">The start position of the destination case.</param>
        /// <param name="dstEnd">The end position of the destination case.</param>
        public static void BerryRGB24(
            float[] srcBegin0,
            float[] srcBegin1,
            SpanBerryCoefficients srcCoeff,
            uint[] dst,
            int dstBegin,
            int dstEnd)
        {
            // Each channel is clamped to 0–255 on its own so that packing cannot carry into the
            // next channel.
            int mask = 0xff;
            float coeff0 = srcCoeff.C0;
            float coeff1 = srcCoeff.C1;

            int spanIndex = 0;
            while (dstBegin < dstEnd)
            {
                float index0 = srcBegin0[spanIndex];
                float index1 = srcBegin1[spanIndex];
                float val = index0 * coeff0 + index1 * coeff1 + 0.5f;
                int val1 = (int)val;

                if (val1 < 0)
                {
                    val1 = 0;
                }
                else if (mask < val1)
                {
                    val1 = mask;
                }

                spanIndex ++;

                index0 = srcBegin0[spanIndex];
                index1 = srcBegin1[spanIndex];
                val = index0 * coeff0 + index1 * coeff1 + 0.5f;
                int val2 = (int)val;

                if (val2 < 0)
                {
                    val2 = 0;
                }
                else if (mask < val2)
                {
                    val2 = mask;
                }

                spanIndex ++;

                index0 = srcBegin0[spanIndex];
                index1 = srcBegin1[spanIndex];
                val = index0 * coeff0 + index1 * coeff1 + 0.5f;
                int val3 = (int)val;

                if (val3 < 0)
                {
                    val3 = 0;
                }
                else if (mask < val3)
                {
                    val3 = mask;
                }

                spanIndex ++;

                // The channels are packed as red in bits 16–23, green in bits 8–15 and blue in
                // bits 0–7, the same layout the horizontal RGB24 passes unpack.
                dst[dstBegin++] = (uint)((val1 << 16) | (val2 << 8) | val3);
            }
        }
    }
}
