using System;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    /// <summary>
    /// Transposes span arrays. If the width of the spans is smaller than NrOfSpans, a transposed 
    /// image is created,
    /// </summary>
    public class SpanTransposer
    {
        #region private constructor.

        /// <summary>
        /// Only static members are used, so no instances are created.
        /// </summary>
        private SpanTransposer()
        {
        }
        #endregion private constructor

        /// <summary>
        /// Transposes span arrays
        /// </summary>
        /// <param name="nrOfSpans">Number of spans</param>
        /// <param name="src">source values</param>
        /// <param name="dst">destination keeper of values</param>
        /// <param name="srcBegin">Begin index of source</param>
        /// <param name="srcEnd">end index of source</param>
        /// <param name="srcRowLength">length of each row of source</param>
        /// <param name="dstBegin">destination begin index</param>
        /// <param name="dstRowLength">row length of destination.</param>
        protected internal static void Transpose(int nrOfSpans, Array src, Array
            dst, int srcBegin, int srcEnd, int srcRowLength,
            int dstBegin, int dstRowLength)
        {
            // Dispatch is on the exact array type; dst must have the same element type or the cast
            // throws.
            if (src.GetType() == typeof(Byte[]))
            {
               Transpose(nrOfSpans, (Byte[])src, (Byte[])dst, srcBegin, srcEnd, srcRowLength, dstBegin, dstRowLength);
            }
            else if (src.GetType() == typeof(UInt16[]) )
            {
               Transpose(nrOfSpans, (UInt16[])src, (UInt16[])dst, srcBegin, srcEnd, srcRowLength, dstBegin, dstRowLength);
            }
            else if (src.GetType() == typeof(UInt32[]))
            {
               Transpose(nrOfSpans, (UInt32[])src, (UInt32[])dst, srcBegin, srcEnd, srcRowLength, dstBegin, dstRowLength);
            }
            else
            {
               // Arrays of any other element type are rejected.
               throw new ArgumentException("invalid pixelType");
            }
         }

        /// <summary>
        /// Transposes span arrays
        /// </summary>
        /// <param name="nrOfSpans">Number of spans</param>
        /// <param name="src">source values</param>
        /// <param name="dst">destination keeper of values</param>
        /// <param name="srcBegin">Begin index of source</param>
        /// <param name="srcEnd">end index of source</param>
        /// <param name="srcRowLength">length of each row of source</param>
        /// <param name="dstBegin">destination begin index</param>
        /// <param name="dstRowLength">row length of destination.</param>
        protected internal static void Transpose(int nrOfSpans, Byte[] src, Byte[]
            dst, int srcBegin, int srcEnd, int srcRowLength,
            int dstBegin, int dstRowLength)
        {
            // Each span is one source row that becomes one destination column: the elements of a
            // row are written dstRowLength apart, and the next span starts one element to the
            // right.
            for (int span = 0; span < nrOfSpans; span++)
            {
                int i = srcBegin;
                int j = dstBegin;
                // Every span has the same length srcEnd - srcBegin, because both bounds advance by
                // srcRowLength.
                while (i < srcEnd)
                {
                    dst[j] = src[i];
                    i ++;
                    j += dstRowLength;
                }
                srcBegin += srcRowLength;
                srcEnd += srcRowLength;
                dstBegin ++;
            }
        }
          /// <summary>
        /// Transposes span arrays
        /// </summary>
        /// <param name="nrOfSpans">Number of spans</param>
        /// <param name="src">source values</param>
        /// <param name="dst">destination keeper of values</param>
        /// <param name="srcBegin">Begin index of source</param>
        /// <param name="srcEnd">end index of source</param>
        /// <param name="srcRowLength">length of each row of source</param>
        /// <param name="dstBegin">destination begin index</param>
        /// <param name="dstRowLength">row length of destination.</param>
        protected internal static void Transpose(int nrOfSpans, UInt16[] src, UInt16[]
            dst, int srcBegin, int srcEnd, int srcRowLength,
            int dstBegin, int dstRowLength)
        {
            for (int span = 0; span < nrOfSpans; span++)
            {
                int i = srcBegin;
                int j = dstBegin;
                while (i < srcEnd)
                {
                    dst[j] = src[i];
                    i++;
                    j += dstRowLength;
                }
                srcBegin += srcRowLength;
                srcEnd += srcRowLength;
                dstBegin++;
            }
        }
        /// <summary>
        /// Transposes span arrays
        /// </summary>
        /// <param name="nrOfSpans">Number of spans</param>
        /// <param name="src">source values</param>
        /// <param name="dst">destination keeper of values</param>
        /// <param name="srcBegin">Begin index of source</param>
        /// <param name="srcEnd">end index of source</param>
        /// <param name="srcRowLength">length of each row of source</param>
        /// <param name="dstBegin">destination begin index</param>
        /// <param name="dstRowLength">row length of destination.</param>
        protected internal static void Transpose(int nrOfSpans, UInt32[] src, UInt32[]
            dst, int srcBegin, int srcEnd, int srcRowLength,
            int dstBegin, int dstRowLength)
        {
            for (int span = 0; span < nrOfSpans; span++)
            {
                int i = srcBegin;
                int j = dstBegin;
                while (i < srcEnd)
                {
                    dst[j] = src[i];
                    i++;
                    j += dstRowLength;
                }
                srcBegin += srcRowLength;
                srcEnd += srcRowLength;
                dstBegin++;
            }             
        }
    }
}
