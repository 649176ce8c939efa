/*
 * Computes a running box sum along one row: each output is the sum of runLength masked source
 * samples centred on the matching source position. Positions before srcMin take the sample at
 * srcMin, and positions at or after srcMax take the sample at srcMax - 1. The public Sum picks a
 * typed routine by array type, and each typed routine updates one sum by removing one sample and
 * adding one per output. Outputs are raw sums, not averages.
 */
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    public class SpanRunningSum
    {
        private SpanRunningSum()
        {

        }


        /// <summary>
        /// Dispatches on the exact runtime array type; any other array type, uint[] included,
        /// throws NotImplementedException.
        /// </summary>
        public static void Sum(Array srcPixels, int srcBegin, int srcMin, int srcMax, int runLength, uint[] dstPixels, int dstBegin, int dstEnd, int logDepth)
        {
            if (srcPixels.GetType() == typeof (byte[]))
            {
                Sum((byte[]) srcPixels, srcBegin, srcMin, srcMax, runLength, dstPixels, dstBegin, dstEnd, logDepth);
            }
            else if (srcPixels.GetType() == typeof (ushort[]))
            {
                Sum((ushort[]) srcPixels, srcBegin, srcMin, srcMax, runLength, dstPixels, dstBegin, dstEnd, logDepth);
            }
            else
            {
                throw new NotImplementedException();
            }
        }


        private static void Sum(byte[] srcPixels, int srcBegin, int srcMin, int srcMax, int runLength, uint[] dstPixels, int dstBegin, int dstEnd, int logDepth)
        {
            byte mask = (byte) ((1 << logDepth) - 1);
            // The output count sets the source span: outputs for dstBegin..dstEnd correspond to
            // sources srcBegin..srcBegin + count. An empty or negative count returns at once.
            int srcDstCount = dstEnd - dstBegin;
            if (srcDstCount <= 0)
            {
                return;
            }

            int srcEnd = srcBegin + srcDstCount;
            // The window for output x covers x - minLength + 1 through x + maxLength, which is
            // runLength samples: runLength 5 gives x-2..x+2, runLength 4 gives x-1..x+2.
            int minLength = (runLength + 1) >> 1;
            int maxLength = runLength >> 1;

            int srcMinLength = srcBegin - minLength, srcMaxLength = srcBegin + maxLength;
            int sc = 0, srcMinLength2 = srcMinLength;
            uint minPixel = (uint) srcPixels[srcMin] & (uint) mask;
            uint maxPixel = (uint) srcPixels[srcMax - 1] & (uint) mask;
            // Seeds sc with the window one step left of srcBegin, so each loop below removes one
            // sample and adds one before writing.
            while (srcMinLength2 < srcMaxLength)
            {
                if (srcMinLength2 < srcMin)
                {
                    sc += (int) minPixel;
                }
                else if (srcMinLength2 < srcMax)
                {
                    sc += srcPixels[srcMinLength2] & mask;
                }
                else
                {
                    sc += (int) maxPixel;
                }
                srcMinLength2++;
            }

            int srcX;
            // Left edge, where the leaving sample lies before srcMin and counts as minPixel.
            // Example: samples 10, 20, 30, srcMin 0, srcMax 3, runLength 3: the seed is 30, then
            // outputs 40 and 60.
            for (srcX = srcBegin; srcX < Math.Min(srcMin + minLength, srcEnd); srcX++)
            {
                sc -= (int) minPixel;
                sc += (int) ((srcMaxLength < srcMax) ? (uint) srcPixels[srcMaxLength++] & (uint) mask : maxPixel);
                dstPixels[dstBegin++] = (uint) sc;
                srcMinLength++;
            }

            for (; srcX < Math.Min(srcEnd, srcMax - maxLength); srcX++)
            {
                sc = sc + (srcPixels[srcMaxLength++] & mask) - (srcPixels[srcMinLength++] & mask);
                dstPixels[dstBegin++] = (uint) sc;
            }

            // Right edge, where the entering sample is clamped to maxPixel. Continuing the
            // example, the third output is 60 + 30 - 10 = 80.
            for (; srcX < srcEnd; srcX++)
            {
                sc = (int) (sc + maxPixel - (srcPixels[srcMinLength++] & mask));
                dstPixels[dstBegin++] = (uint) sc;
            }
        }


        /// <summary>
        /// Same algorithm for ushort samples; the mask allows up to 16 bits per sample.
        /// </summary>
        private static void Sum(ushort[] srcPixels, int srcBegin, int srcMin, int srcMax, int runLength, uint[] dstPixels, int dstBegin, int dstEnd, int logDepth)
        {
            ushort mask = (ushort) ((1 << logDepth) - 1);
            int srcDstCount = dstEnd - dstBegin;
            if (srcDstCount <= 0)
            {
                return;
            }

            int srcEnd = srcBegin + srcDstCount;
            int minLength = (runLength + 1) >> 1;
            int maxLength = runLength >> 1;

            int srcMinLength = srcBegin - minLength, srcMaxLength = srcBegin + maxLength;
            int sc = 0, srcMinLength2 = srcMinLength;
            uint minPixel = (uint) srcPixels[srcMin] & (uint) mask;
            uint maxPixel = (uint) srcPixels[srcMax - 1] & (uint) mask;
            while (srcMinLength2 < srcMaxLength)
            {
                if (srcMinLength2 < srcMin)
                {
                    sc += (int) minPixel;
                }
                else if (srcMinLength2 < srcMax)
                {
                    sc += srcPixels[srcMinLength2] & mask;
                }
                else
                {
                    sc += (int) maxPixel;
                }
                srcMinLength2++;
            }

            int srcX;
            for (srcX = srcBegin; srcX < Math.Min(srcMin + minLength, srcEnd); srcX++)
            {
                sc -= (int) minPixel;
                sc += (int) ((srcMaxLength < srcMax) ? (uint) srcPixels[srcMaxLength++] & (uint) mask : maxPixel);
                dstPixels[dstBegin++] = (uint) sc;
                srcMinLength++;
            }

            for (; srcX < Math.Min(srcEnd, srcMax - maxLength); srcX++)
            {
                sc = sc + (srcPixels[srcMaxLength++] & mask) - (srcPixels[srcMinLength++] & mask);
                dstPixels[dstBegin++] = (uint) sc;
            }

            for (; srcX < srcEnd; srcX++)
            {
                sc = (int) (sc + maxPixel - (srcPixels[srcMinLength++] & mask));
                dstPixels[dstBegin++] = (uint) sc;
            }
        }
    }
}
