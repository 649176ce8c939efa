/*
 * Copies a span of source pixels onto a destination pixel row, treating every source pixel whose
 * low srcDepth bits are all zero as a hole that leaves the destination untouched. Each routine
 * walks src from srcBegin up to srcEnd and moves a destination position in step with it. The
 * stencilValue argument chooses what is written over nonzero source pixels: a fixed colour taken
 * from a Pixel, a top-bit inversion of the existing destination for a ContrastPixel, a
 * full-or-zero threshold of the destination for a BWContrastPixel, or, when null, the source value
 * itself converted to the destination format. Routines differ by element type and by destination
 * layout: one element per pixel, three interleaved bytes per pixel, or three bands bandOffset
 * apart. The XBGR routines hand any non-null stencil case to the XRGB routines, because those
 * cases only test the source for nonzero.
 */
using System;

using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    public class SpanMerger
    {
        /// <summary>
        /// Private, so the class is never instantiated; every routine is static and keeps no state
        /// between calls.
        /// </summary>
        private SpanMerger()
        {

        }


        /// <summary>
        /// Byte source to byte destination, one element per pixel. The span is
        /// src[srcBegin..srcEnd), and dst is written from dstBegin for the same count, so dst must
        /// hold that many entries there. An empty span (srcBegin &gt;= srcEnd) writes nothing. A
        /// non-null stencilValue that is none of the three handled kinds also writes nothing.
        /// </summary>
        protected internal static void Stencil8(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            // Each mask keeps the low depth bits, e.g. depth 4 gives 0x0F and depth 8 gives 0xFF.
            // Only the masked source bits decide whether a pixel is drawn, so bits above srcDepth
            // never count.
            byte sMask = (byte) ((1 << srcDepth) - 1);
            byte dMask = (byte) ((1 << dstDepth) - 1);

            if (stencilValue != null)
            {
                // The three kinds are tested in order with is, so a type that matches more than
                // one test takes the first branch that matches.
                if (stencilValue is Pixel)
                {
                    // The fill value is computed once, before the loop, at the destination depth
                    // and clipped to it, so every drawn pixel gets the same value.
                    byte gray = (byte) (((Pixel) stencilValue).GetGray(dstDepth) & dMask);

                    while (srcBegin < srcEnd)
                    {
                        byte sv = (byte) (src[srcBegin++] & sMask);
                        if (sv != 0)
                        {
                            // Zero source pixels skip the write, but dstBegin still advances below
                            // so src and dst stay aligned.
                            dst[dstBegin] = gray;
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is ContrastPixel)
                {
                    // (dMask >> 1) + 1 is the top bit of the destination depth: dstDepth 8 gives
                    // dMask 255 and 128. XOR with it turns 200 into 72 and 72 into 200, so drawing
                    // the same stencil twice restores the destination.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = (uint) (src[srcBegin++] & sMask);
                        if (sv != 0)
                        {
                            // Masking after the XOR keeps the result within dstDepth bits even if
                            // the existing entry had bits above them.
                            dst[dstBegin] = (byte) ((dst[dstBegin] ^ gray) & dMask);
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is BWContrastPixel)
                {
                    // Same midpoint as the contrast case, used here as a threshold on the existing
                    // destination value.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = (uint) (src[srcBegin++] & sMask);
                        if (sv != 0)
                        {
                            // Values below the midpoint become the maximum dMask, values at or
                            // above it become 0: for dstDepth 8, 100 becomes 255 and 128 becomes
                            // 0.
                            dst[dstBegin] = ((dst[dstBegin] & dMask) < gray) ? dMask : (byte) 0;
                        }
                        dstBegin++;
                    }
                }
            }
            else
            {
                // Null stencil: the source value is moved up by the depth difference so its top
                // bit lands on the destination's top bit. With srcDepth 1 and dstDepth 8 the shift
                // is 7, so a source 1 is written as 128.
                int shift = dstDepth - srcDepth;
                while (srcBegin < srcEnd)
                {
                    byte sv = (byte) (src[srcBegin++] & sMask);
                    if (sv != 0)
                    {
                        dst[dstBegin] = (byte) (sv << shift);
                    }
                    dstBegin++;
                }
            }
        }


        /// <summary>
        /// Same rules as Stencil8, but the destination holds ushort elements, so fill values and
        /// dMask can use up to 16 bits.
        /// </summary>
        protected internal static void Stencil8To16(byte[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            byte sMask = (byte) ((1 << srcDepth) - 1);
            ushort dMask = (ushort) ((1 << dstDepth) - 1);

            if (stencilValue != null)
            {
                if (stencilValue is Pixel)
                {
                    // The fill value is computed once and clipped to dMask, so with dstDepth 16 it
                    // may use the full 0..0xFFFF range.
                    ushort gray = (ushort) (((Pixel) stencilValue).GetGray(dstDepth) & dMask);

                    while (srcBegin < srcEnd)
                    {
                        byte sv = (byte) (src[srcBegin++] & sMask);
                        if (sv != 0)
                        {
                            dst[dstBegin] = gray;
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is ContrastPixel)
                {
                    // With dstDepth 16, dMask is 0xFFFF and the toggled bit is 0x8000, so 0x1234
                    // becomes 0x9234.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = (uint) (src[srcBegin++] & sMask);
                        if (sv != 0)
                        {
                            dst[dstBegin] = (ushort) ((dst[dstBegin] ^ gray) & dMask);
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is BWContrastPixel)
                {
                    // The threshold for dstDepth 16 is 0x8000: smaller existing values become
                    // 0xFFFF, the rest become 0.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = (uint) (src[srcBegin++] & sMask);
                        if (sv != 0)
                        {
                            dst[dstBegin] = ((dst[dstBegin] & dMask) < gray) ? dMask : (ushort) 0;
                        }
                        dstBegin++;
                    }
                }
            }
            else
            {
                // With srcDepth 8 and dstDepth 16 the shift is 8, so a source 0xAB is written as
                // 0xAB00.
                int shift = dstDepth - srcDepth;
                while (srcBegin < srcEnd)
                {
                    byte sv = (byte) (src[srcBegin++] & sMask);
                    if (sv != 0)
                    {
                        dst[dstBegin] = (ushort) (sv << shift);
                    }
                    dstBegin++;
                }
            }
        }


        protected internal static void Stencil8To32(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil8ToRGB8PI(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil8ToRGB8BI(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil8ToXRGB(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil8ToXBGR(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil16To8(ushort[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil16(ushort[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil16To32(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil16ToRGB8PI(ushort[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil16ToRGB8BI(ushort[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil16ToXRGB(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil16ToXBGR(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil32To8(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil32To16(uint[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil32(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil32ToRGB8PI(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil32ToRGB8BI(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil32ToXRGB(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void Stencil32ToXBGR(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8PITo8(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8PITo16(byte[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8PITo32(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8PI(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8PIToRGB8BI(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8PIToXRGB(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8PIToXBGR(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8BITo8(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8BITo16(byte[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8BITo32(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8BIToRGB8PI(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8BI(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8BIToXRGB(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        protected internal static void StencilRGB8BIToXBGR(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        /// <summary>
        /// Packed uint source to one byte per destination pixel. The stencil branches match
        /// Stencil8 because they only test whether the masked source is nonzero; only the null
        /// branch reads the source value.
        /// </summary>
        protected internal static void StencilXRGBTo8(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            // With srcDepth 24 the mask is 0x00FFFFFF. Bits above the low 24 are dropped, so a
            // pixel with only those upper bits set counts as a hole.
            uint sMask = (uint) ((1 << srcDepth) - 1);
            byte dMask = (byte) ((1 << dstDepth) - 1);

            if (stencilValue != null)
            {
                if (stencilValue is Pixel)
                {
                    // The fill gray comes from the Pixel at the destination depth and is clipped
                    // once, before the loop.
                    byte gray = (byte) (((Pixel) stencilValue).GetGray(dstDepth) & dMask);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = gray;
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is ContrastPixel)
                {
                    // Inverts the destination's top bit where the source is nonzero, as in
                    // Stencil8; for dstDepth 8 the toggled bit is 128.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = (byte) ((dst[dstBegin] ^ gray) & dMask);
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is BWContrastPixel)
                {
                    // Thresholds the existing destination at its midpoint, as in Stencil8: values
                    // below it become dMask, the rest become 0.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = ((dst[dstBegin] & dMask) < gray) ? dMask : (byte) 0;
                        }
                        dstBegin++;
                    }
                }
            }
            else
            {
                // Null stencil: each nonzero source pixel is turned into one gray level.
                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // The level comes from ColorUtils.GetGray on the masked packed value at
                        // dstDepth, then is clipped to dMask so it fits the destination depth.
                        dst[dstBegin] = (byte) (ColorUtils.GetGray(sv, dstDepth) & dMask);
                    }

                    dstBegin++;
                }
            }
        }


        /// <summary>
        /// Same as StencilXRGBTo8, but the destination holds ushort elements, so gray values and
        /// dMask can use up to 16 bits.
        /// </summary>
        protected internal static void StencilXRGBTo16(uint[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            uint sMask = (uint) ((1 << srcDepth) - 1);
            ushort dMask = (ushort) ((1 << dstDepth) - 1);

            if (stencilValue != null)
            {
                if (stencilValue is Pixel)
                {
                    ushort gray = (ushort) (((Pixel) stencilValue).GetGray(dstDepth) & dMask);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = gray;
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is ContrastPixel)
                {
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = (ushort) ((dst[dstBegin] ^ gray) & dMask);
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is BWContrastPixel)
                {
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = ((dst[dstBegin] & dMask) < gray) ? dMask : (ushort) 0;
                        }
                        dstBegin++;
                    }
                }
            }
            else
            {
                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // As in the byte routine, the gray is requested at dstDepth and clipped to
                        // dMask before it is stored.
                        dst[dstBegin] = (ushort) (ColorUtils.GetGray(sv, dstDepth) & dMask);
                    }
                    dstBegin++;
                }
            }
        }


        protected internal static void StencilXRGBTo32(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        /// <summary>
        /// Packed uint source to a destination that stores each pixel as three consecutive bytes.
        /// </summary>
        protected internal static void StencilXRGBToRGB8PI(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            uint sMask = (uint) ((1 << srcDepth) - 1);
            byte dMask = (byte) ((1 << dstDepth) - 1);

            // dstBegin arrives as a pixel index and becomes a byte offset: pixel 5 starts at byte
            // 15. srcBegin is not scaled because the source keeps one element per pixel.
            dstBegin *= 3;
            if (stencilValue != null)
            {
                if (stencilValue is Pixel)
                {
                    // Each of Red, Green and Blue is clipped to dMask once, then the three are
                    // written in that order to every drawn pixel.
                    byte r = (byte) (((Pixel) stencilValue).Red & dMask);
                    byte g = (byte) (((Pixel) stencilValue).Green & dMask);
                    byte b = (byte) (((Pixel) stencilValue).Blue & dMask);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin++] = r;
                            dst[dstBegin++] = g;
                            dst[dstBegin++] = b;
                        }
                        else
                        {
                            // A hole skips the whole triple, so the next source pixel still maps
                            // to the next destination pixel.
                            dstBegin += 3;
                        }
                    }
                }
                else if (stencilValue is ContrastPixel)
                {
                    // The same top-bit value flips each of the three bytes independently; for
                    // dstDepth 8, 0x10 0x90 0xFF becomes 0x90 0x10 0x7F.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = (byte) ((dst[dstBegin] ^ gray) & dMask);
                            dstBegin++;
                            dst[dstBegin] = (byte) ((dst[dstBegin] ^ gray) & dMask);
                            dstBegin++;
                            dst[dstBegin] = (byte) ((dst[dstBegin] ^ gray) & dMask);
                            dstBegin++;
                        }
                        else
                        {
                            dstBegin += 3;
                        }
                    }
                }
                else if (stencilValue is BWContrastPixel)
                {
                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            // The three existing bytes are read before any of them is overwritten,
                            // because the new value depends on all three.
                            byte r = dst[dstBegin], g = dst[dstBegin + 1], b = dst[dstBegin + 2];

                            // This threshold uses one gray level computed from all three channels
                            // at depth 8, so every drawn pixel ends as three equal bytes.
                            int gray = ColorUtils.GetGray(r, g, b, 8);
                            // A gray of 128 or less yields dMask in every channel, anything
                            // brighter yields 0.
                            byte c = (byte) ((gray <= 128) ? dMask : 0);

                            dst[dstBegin] = c;
                            dstBegin++;
                            dst[dstBegin] = c;
                            dstBegin++;
                            dst[dstBegin] = c;
                            dstBegin++;
                        }
                        else
                        {
                            dstBegin += 3;
                        }
                    }
                }
            }
            else
            {
                // Null stencil: the packed source value is split into three bytes.
                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // Bits 16 to 23 go first, then bits 8 to 15, then bits 0 to 7: sv
                        // 0x00336699 with dstDepth 8 writes 0x33, 0x66, 0x99.
                        dst[dstBegin++] = (byte) (((sv >> 16)) & dMask);
                        dst[dstBegin++] = (byte) (((sv >> 8)) & dMask);
                        dst[dstBegin++] = (byte) (((sv)) & dMask);
                    }
                    else
                    {
                        dstBegin += 3;
                    }
                }
            }
        }


        /// <summary>
        /// Packed uint source to a banded destination: the three channel values of one pixel sit
        /// bandOffset apart in the same array. dstBegin indexes the first band and moves by one per
        /// pixel, so it is not scaled.
        /// </summary>
        protected internal static void StencilXRGBToRGB8BI(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue, int bandOffset)
        {
            uint sMask = (uint) ((1 << srcDepth) - 1);
            byte dMask = (byte) ((1 << dstDepth) - 1);

            // Precomputed offset of the third band. With bandOffset 100 and dstBegin 7, a pixel
            // writes indices 7, 107 and 207.
            int bandOffset2 = bandOffset + bandOffset;

            if (stencilValue != null)
            {
                if (stencilValue is Pixel)
                {
                    // Each of Red, Green and Blue is clipped to dMask once and stored in bands 0,
                    // 1 and 2 of every drawn pixel.
                    byte r = (byte) (((Pixel) stencilValue).Red & dMask);
                    byte g = (byte) (((Pixel) stencilValue).Green & dMask);
                    byte b = (byte) (((Pixel) stencilValue).Blue & dMask);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = r;
                            dst[dstBegin + bandOffset] = g;
                            dst[dstBegin + bandOffset2] = b;
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is ContrastPixel)
                {
                    // The same top-bit inversion is applied to the pixel's entry in each of the
                    // three bands.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = (byte) ((dst[dstBegin] ^ gray) & dMask);
                            dst[dstBegin + bandOffset] = (byte) ((dst[dstBegin + bandOffset] ^ gray) & dMask);
                            dst[dstBegin + bandOffset2] = (byte) ((dst[dstBegin + bandOffset2] ^ gray) & dMask);
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is BWContrastPixel)
                {
                    // Unlike the interleaved routine, each band is thresholded on its own value,
                    // so a pixel can end with some channels at dMask and others at 0.
                    uint gray = (uint) ((dMask >> 1) + 1);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = ((dst[dstBegin] & dMask) < gray) ? dMask : (byte) 0;
                            dst[dstBegin + bandOffset] = ((dst[dstBegin + bandOffset] & dMask) < gray) ? dMask : (byte) 0;
                            dst[dstBegin + bandOffset2] = ((dst[dstBegin + bandOffset2] & dMask) < gray) ? dMask : (byte) 0;
                        }
                        dstBegin++;
                    }
                }
            }
            else
            {
                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // Unpacks in the same order as the interleaved routine: bits 16 to 23 go
                        // to band 0, bits 8 to 15 to band 1, bits 0 to 7 to band 2.
                        dst[dstBegin] = (byte) (((sv >> 16)) & dMask);
                        dst[dstBegin + bandOffset] = (byte) (((sv >> 8)) & dMask);
                        dst[dstBegin + bandOffset2] = (byte) (((sv)) & dMask);
                    }
                    dstBegin++;
                }
            }
        }


        /// <summary>
        /// Packed uint source to packed uint destination, one element per pixel.
        /// </summary>
        protected internal static void StencilXRGB(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            uint sMask = (uint) ((1 << srcDepth) - 1);
            uint dMask = (uint) ((1 << dstDepth) - 1);

            if (stencilValue != null)
            {
                if (stencilValue is Pixel)
                {
                    // The byte casts keep the low 8 bits of each channel before they are shifted
                    // into place.
                    byte r = (byte) ((Pixel) stencilValue).Red;
                    byte g = (byte) ((Pixel) stencilValue).Green;
                    byte b = (byte) ((Pixel) stencilValue).Blue;

                    // Packs the colour as 0x00RRGGBB clipped by dMask. With dstDepth 24, red 0x12,
                    // green 0x34 and blue 0x56 give 0x00123456.
                    uint pixel = (uint) (((r << 16) | (g << 8) | (b)) & dMask);

                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        if (sv != 0)
                        {
                            dst[dstBegin] = pixel;
                        }
                        dstBegin++;
                    }
                }
                else if (stencilValue is ContrastPixel)
                {
                    throw new NotImplementedException("bekijk het maar");
                }
                else if (stencilValue is BWContrastPixel)
                {
                    while (srcBegin < srcEnd)
                    {
                        uint sv = src[srcBegin++] & sMask;
                        // & binds tighter than |, so this is the dMask-limited RGB bits with the
                        // top byte set. With dstDepth 24 that is 0xFFFFFFFF.
                        uint c = 0x00FFFFFF & dMask | 0xFF000000;
                        if (sv != 0)
                        {
                            // The existing destination pixel is masked and reduced to one gray
                            // level at depth 8.
                            uint gray = dst[dstBegin] & dMask;
                            uint gray2 = (uint) ColorUtils.GetGray(gray, 8);
                            // A gray above 128 gives 0xFF000000, anything else gives c, so every
                            // drawn pixel ends as one of those two values.
                            dst[dstBegin] = (gray2 > 128) ? 0xFF000000 : c;
                        }
                        dstBegin++;
                    }
                }
            }
            else
            {
                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // Null stencil: the masked source is copied with its top byte forced to
                        // 0xFF.
                        dst[dstBegin] = 0xFF000000 | (sv & dMask);
                    }
                    dstBegin++;
                }
            }
        }


        protected internal static void StencilXRGBToXBGR(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }


        /// <summary>
        /// The XBGR word is passed through as it is; no channel swap is done before the gray
        /// conversion.
        /// </summary>
        protected internal static void StencilXBGRTo8(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            StencilXRGBTo8(src, srcBegin, srcEnd, srcDepth, dst, dstBegin, dstDepth, stencilValue);
        }


        /// <summary>
        /// Passes the span through to the 16-bit XRGB routine with no channel swap.
        /// </summary>
        protected internal static void StencilXBGRTo16(uint[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            StencilXRGBTo16(src, srcBegin, srcEnd, srcDepth, dst, dstBegin, dstDepth, stencilValue);
        }


        protected internal static void StencilXBGRTo32(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            StencilXRGBTo32(src, srcBegin, srcEnd, srcDepth, dst, dstBegin, dstDepth, stencilValue);
        }


        /// <summary>
        /// A non-null stencil only tests the source for nonzero, so channel order does not matter
        /// and the XRGB routine is reused. Only the null branch needs its own unpack order.
        /// </summary>
        protected internal static void StencilXBGRToRGB8PI(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            if (stencilValue != null)
            {
                StencilXRGBToRGB8PI(src, srcBegin, srcEnd, srcDepth, dst, dstBegin, dstDepth, stencilValue);
            }
            else
            {
                // Pixel index to byte offset, as in the XRGB routine. It is done only in this
                // branch because the other branch scales inside the callee, and scaling here as
                // well would offset it twice.
                dstBegin *= 3;

                uint sMask = (uint) ((1 << srcDepth) - 1);
                byte dMask = (byte) ((1 << dstDepth) - 1);

                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // The order is reversed from the XRGB unpack, low byte first: sv
                        // 0x00998877 writes 0x77, 0x88, 0x99.
                        dst[dstBegin++] = (byte) (((sv)) & dMask);
                        dst[dstBegin++] = (byte) (((sv >> 8)) & dMask);
                        dst[dstBegin++] = (byte) (((sv >> 16)) & dMask);
                    }
                    else
                    {
                        dstBegin += 3;
                    }
                }
            }
        }


        /// <summary>
        /// Banded counterpart of the routine above. Stencil cases go to the XRGB routine, and only
        /// the null branch swaps the channel order.
        /// </summary>
        protected internal static void StencilXBGRToRGB8BI(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue, int bandOffset)
        {
            if (stencilValue != null)
            {
                StencilXRGBToRGB8BI(src, srcBegin, srcEnd, srcDepth, dst, dstBegin, dstDepth, stencilValue, bandOffset);
            }
            else
            {
                uint sMask = (uint) ((1 << srcDepth) - 1);
                byte dMask = (byte) ((1 << dstDepth) - 1);

                int bandOffset2 = bandOffset + bandOffset;

                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // The low byte goes to band 0 and bits 16 to 23 go to band 2, the reverse
                        // of the XRGB banded unpack.
                        dst[dstBegin] = (byte) (((sv)) & dMask);
                        dst[dstBegin + bandOffset] = (byte) (((sv >> 8)) & dMask);
                        dst[dstBegin + bandOffset2] = (byte) (((sv >> 16)) & dMask);
                    }
                    dstBegin++;
                }
            }
        }


        /// <summary>
        /// Packed XBGR to packed XRGB. As in the other XBGR routines, stencil cases go to the XRGB
        /// routine because they never read source channels.
        /// </summary>
        protected internal static void StencilXBGRToXRGB(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            if (stencilValue != null)
            {
                StencilXRGB(src, srcBegin, srcEnd, srcDepth, dst, dstBegin, dstDepth, stencilValue);
            }
            else
            {
                uint sMask = (uint) ((1 << srcDepth) - 1);
                uint dMask = (uint) ((1 << dstDepth) - 1);

                while (srcBegin < srcEnd)
                {
                    uint sv = src[srcBegin++] & sMask;
                    if (sv != 0)
                    {
                        // Swaps bytes 0 and 2 and keeps byte 1, dropping the top byte: 0x00112233
                        // becomes 0x332211, and with dstDepth 24 the stored pixel is 0xFF332211.
                        uint rgb = ((sv & 0xFF) << 16) | (sv & 0xFF00) | ((sv >> 16) & 0xFF);
                        dst[dstBegin] = 0xFF000000 | (rgb & dMask);
                    }
                    dstBegin++;
                }
            }
        }


        protected internal static void StencilXBGR(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] dst, int dstBegin, int dstDepth, AbstractPixel stencilValue)
        {
            throw new NotImplementedException("bekijk het maar");
        }
    }
}
