/*
 * Element-wise conversions on primitive integer arrays used as sample buffers: copying between
 * element types with a bit shift, byte-order reversal, bitwise complement, filling, bit-order
 * reversal of bytes, reinterpreting signed and unsigned arrays of equal width, clamping floats
 * into unsigned arrays, and moving packed 8- or 16-bit samples between offset-binary and
 * two's-complement form in place. Methods taking Array dispatch on its exact runtime type, and an
 * unhandled element type ends in NotImplementedException, except that Shift returns without
 * writing for a source type outside its list. The float conversions and the single-argument
 * reinterpreting overloads return arrays made through ArrayFactory.Create.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Holds no state apart from the lazily built bit-reversal table used by Flip.
    /// </summary>
    public static class DataConverter
    {
        static DataConverter()
        {
        }

        /// <summary>
        /// Copies length elements from srcArray at srcStart into dstArray at dstStart, reading each
        /// source element as unsigned (8-bit kinds masked with 0xff, 16-bit kinds with 0xffff),
        /// shifting it left by shift bits when shift is positive and right by -shift bits
        /// otherwise, then casting it to the destination element type. Indices are not checked
        /// first, so a range past either array ends in IndexOutOfRangeException after the earlier
        /// elements were written. The shifts act on 32-bit values, so C# uses only the low five
        /// bits of the count.
        /// </summary>
        public static void Shift(Array srcArray, int srcStart, Array dstArray, int dstStart, int length, int shift)
        {
            // Returns at once when both arguments are one array and shift is zero; the two start
            // offsets are not compared, so nothing moves even if they differ.
            if (ReferenceEquals(srcArray, dstArray) && 0 == shift)
            {
                return;
            }
            // GetType on a null array throws NullReferenceException; the comparisons below match
            // exact array types only, so a float[] or a two-dimensional array matches no branch.
            Type srcType = srcArray.GetType();
            Type dstType = dstArray.GetType();
            if (typeof (sbyte[]) == srcType)
            {
                sbyte[] prm_sByte = (sbyte[]) srcArray;
                if (typeof (sbyte[]) == dstType)
                {
                    sbyte[] dst_sByte = (sbyte[]) dstArray;
                    // A zero shift takes the else branch, where >> 0 copies the masked value
                    // unchanged.
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // Masking first turns negative sources positive: -128 reads as 128,
                            // shifted left by 1 gives 256, and the sbyte cast keeps only the low
                            // eight bits, 0, in the default unchecked context.
                            dst_sByte[dstStart + lft] = (sbyte) ((prm_sByte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            // The right shift brings in zeros because the value was masked: -1
                            // reads as 255 and with shift = -4 gives 15.
                            dst_sByte[dstStart + rgt] = (sbyte) ((prm_sByte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (byte[]) == dstType)
                {
                    byte[] dst_byte = (byte[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // Values above 255 after the shift lose their high bits in the byte
                            // cast: 0x81 (-127) shifted left by 1 gives 0x102, stored as 0x02.
                            dst_byte[dstStart + lft] = (byte) ((prm_sByte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_byte[dstStart + rgt] = (byte) ((prm_sByte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (short[]) == dstType)
                {
                    short[] dst_short = (short[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // A 16-bit destination keeps shifts that fit: -1 reads as 255 and
                            // shifted left by 4 stores 4080.
                            dst_short[dstStart + lft] = (short) ((prm_sByte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_short[dstStart + rgt] = (short) ((prm_sByte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (ushort[]) == dstType)
                {
                    ushort[] dst_uShort = (ushort[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_uShort[dstStart + lft] = (ushort) ((prm_sByte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uShort[dstStart + rgt] = (ushort) ((prm_sByte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (int[]) == dstType)
                {
                    int[] dst_int = (int[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // No cast is needed because the shifted value is already an int; -1
                            // shifted left by 24 stores 0xFF000000, which is negative as an int.
                            dst_int[dstStart + lft] = ((prm_sByte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_int[dstStart + rgt] = ((prm_sByte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (uint[]) == dstType)
                {
                    uint[] dst_uInt = (uint[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // The int result is reinterpreted as uint, so the same 255 << 24 case
                            // stores 4278190080.
                            dst_uInt[dstStart + lft] = (uint) ((prm_sByte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uInt[dstStart + rgt] = (uint) ((prm_sByte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else
                {
                    // Destination types outside the six integer arrays are rejected with
                    // Utils.Id(dstArray) as the message.
                    throw new NotImplementedException(Utils.Id(dstArray));
                }
            }
            else if (typeof (short[]) == srcType)
            {
                short[] prm_short = (short[]) srcArray;
                if (typeof (sbyte[]) == dstType)
                {
                    sbyte[] dst_sByte = (sbyte[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // Left shifts into an 8-bit destination keep only the low eight bits,
                            // so 0x0081 shifted left by 1 stores 0x02.
                            dst_sByte[dstStart + lft] = (sbyte) ((prm_short[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            // Sixteen-bit sources are masked with 0xffff, so short -1 reads as
                            // 65535; shifting right by 8 gives 255, which the sbyte cast stores as
                            // -1.
                            dst_sByte[dstStart + rgt] = (sbyte) ((prm_short[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (byte[]) == dstType)
                {
                    byte[] dst_byte = (byte[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_byte[dstStart + lft] = (byte) ((prm_short[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            // Narrowing a sample: 0x0ABC with shift = -4 stores 0xAB.
                            dst_byte[dstStart + rgt] = (byte) ((prm_short[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (short[]) == dstType)
                {
                    short[] dst_short = (short[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_short[dstStart + lft] = (short) ((prm_short[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            // The right shift works on the masked value, so short -32768 (0x8000)
                            // shifted right by 1 stores 0x4000 rather than a sign-extended 0xC000.
                            dst_short[dstStart + rgt] = (short) ((prm_short[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (ushort[]) == dstType)
                {
                    ushort[] dst_uShort = (ushort[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_uShort[dstStart + lft] = (ushort) ((prm_short[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uShort[dstStart + rgt] = (ushort) ((prm_short[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (int[]) == dstType)
                {
                    int[] dst_int = (int[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // Short -1 reads as 65535, and shifted left by 16 it stores
                            // 0xFFFF0000, negative as an int.
                            dst_int[dstStart + lft] = ((prm_short[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_int[dstStart + rgt] = ((prm_short[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (uint[]) == dstType)
                {
                    uint[] dst_uInt = (uint[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_uInt[dstStart + lft] = (uint) ((prm_short[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uInt[dstStart + rgt] = (uint) ((prm_short[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(Utils.Id(dstArray));
                }
            }
            else if (typeof (byte[]) == srcType)
            {
                // Masking a byte with 0xff leaves it unchanged, so byte and sbyte sources with the
                // same bit patterns give the same results.
                byte[] prm_byte = (byte[]) srcArray;
                if (typeof (sbyte[]) == dstType)
                {
                    sbyte[] dst_sByte = (sbyte[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_sByte[dstStart + lft] = (sbyte) ((prm_byte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_sByte[dstStart + rgt] = (sbyte) ((prm_byte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (byte[]) == dstType)
                {
                    byte[] dst_byte = (byte[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_byte[dstStart + lft] = (byte) ((prm_byte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_byte[dstStart + rgt] = (byte) ((prm_byte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (short[]) == dstType)
                {
                    short[] dst_short = (short[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // Widening with a left shift: 0xAB shifted left by 8 stores 0xAB00,
                            // which is negative as a short.
                            dst_short[dstStart + lft] = (short) ((prm_byte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_short[dstStart + rgt] = (short) ((prm_byte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (ushort[]) == dstType)
                {
                    ushort[] dst_uShort = (ushort[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_uShort[dstStart + lft] = (ushort) ((prm_byte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uShort[dstStart + rgt] = (ushort) ((prm_byte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (int[]) == dstType)
                {
                    int[] dst_int = (int[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_int[dstStart + lft] = ((prm_byte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_int[dstStart + rgt] = ((prm_byte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else if (typeof (uint[]) == dstType)
                {
                    uint[] dst_uInt = (uint[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_uInt[dstStart + lft] = (uint) ((prm_byte[srcStart + lft]&0xff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uInt[dstStart + rgt] = (uint) ((prm_byte[srcStart + rgt]&0xff) >> -shift);
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(Utils.Id(dstArray));
                }
            }
            else if (typeof (ushort[]) == srcType)
            {
                // Masking a ushort with 0xffff leaves it unchanged, so short and ushort sources
                // with the same bits give the same results.
                ushort[] prm_uShort = (ushort[]) srcArray;
                if (typeof (sbyte[]) == dstType)
                {
                    sbyte[] dst_sByte = (sbyte[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_sByte[dstStart + lft] = (sbyte) ((prm_uShort[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_sByte[dstStart + rgt] = (sbyte) ((prm_uShort[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (byte[]) == dstType)
                {
                    byte[] dst_byte = (byte[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_byte[dstStart + lft] = (byte) ((prm_uShort[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_byte[dstStart + rgt] = (byte) ((prm_uShort[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (short[]) == dstType)
                {
                    short[] dst_short = (short[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_short[dstStart + lft] = (short) ((prm_uShort[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_short[dstStart + rgt] = (short) ((prm_uShort[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (ushort[]) == dstType)
                {
                    ushort[] dst_uShort = (ushort[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_uShort[dstStart + lft] = (ushort) ((prm_uShort[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uShort[dstStart + rgt] = (ushort) ((prm_uShort[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (int[]) == dstType)
                {
                    int[] dst_int = (int[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            dst_int[dstStart + lft] = ((prm_uShort[srcStart + lft]&0xffff) << shift);
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_int[dstStart + rgt] = ((prm_uShort[srcStart + rgt]&0xffff) >> -shift);
                        }
                    }
                }
                else if (typeof (uint[]) == dstType)
                {
                    uint[] dst_uInt = (uint[]) dstArray;
                    if (0 < shift) // left
                    {
                        for (int lft = 0; lft < length; lft++)
                        {
                            // Masking with 0xffffu makes the arithmetic unsigned 32-bit, so the
                            // result is already uint and needs no cast; the bits match the
                            // int-based paths above.
                            dst_uInt[dstStart + lft] = (prm_uShort[srcStart + lft]&0xffffu) << shift;
                        }
                    }
                    else // right
                    {
                        for (int rgt = 0; rgt < length; rgt++)
                        {
                            dst_uInt[dstStart + rgt] = (uint) ((prm_uShort[srcStart + rgt]&0xffffu) >> -shift);
                        }
                    }
                }
                else
                {
                    throw new NotImplementedException(Utils.Id(dstArray));
                }
            }
            else if (typeof (int[]) == srcType)
            {
                // Both 32-bit source kinds are rejected, with Utils.Id(srcArray) as the message.
                throw new NotImplementedException(Utils.Id(srcArray));
            }
            else if (typeof (uint[]) == srcType)
            {
                throw new NotImplementedException(Utils.Id(srcArray));
            }
        }

        /// <summary>
        /// Reverses the byte order of each element in place; 8-bit arrays are left unchanged, since
        /// a single byte has no order to reverse, and element types other than the six integer
        /// arrays throw NotImplementedException.
        /// </summary>
        public static void Swap(Array array)
        {
            Type type = array.GetType();
            if (typeof (sbyte[]) == type)
            {
                // no op
            }
            else if (typeof (byte[]) == type)
            {
                // no op
            }
            else if (typeof (short[]) == type)
            {
                short[] prm = (short[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    // Reading through ushort makes >> 8 bring in zeros: 0x1234 becomes 0x3412, and
                    // 0xFF00 (short -256) becomes 0x00FF.
                    ushort val = (ushort) prm[i];
                    prm[i] = (short) ((val >> 8)&0x00ff | (val << 8)&0xff00);
                }
            }
            else if (typeof (ushort[]) == type)
            {
                ushort[] prm = (ushort[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    ushort val = prm[i];
                    prm[i] = (ushort) ((val >> 8)&0x00ff | (val << 8)&0xff00);
                }
            }
            else if (typeof (int[]) == type)
            {
                int[] prm = (int[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    unchecked
                    {
                        // The unchecked block lets the negative int become uint here and lets the
                        // swapped value go back to int with its bit pattern kept when the top bit
                        // is set, as when 0x000000FF swaps to 0xFF000000.
                        uint val = (uint) prm[i];
                        prm[i] =
                            (int)
                            (((val) << 24)&0xff000000 |
                             ((val) << 8)&0x00ff0000 | ((val) >> 8)&0x0000ff00 | ((val) >> 24)&0x000000ff);
                    }
                }
            }
            else if (typeof (uint[]) == type)
            {
                uint[] prm = (uint[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    uint val = prm[i];
                    // Each mask keeps one byte after its shift: 0x11223344 becomes 0x44332211.
                    prm[i] = ((val) << 24)&0xff000000 | ((val) << 8)&0x00ff0000 | ((val) >> 8)&0x0000ff00 | ((val) >> 24)&0x000000ff;
                }
            }
            else
            {
                throw new NotImplementedException(Utils.Id(array));
            }
        }

        /// <summary>
        /// Replaces each element with its bitwise complement in place, e.g. byte 0x0F becomes 0xF0
        /// and int 0 becomes -1; unsupported types throw NotImplementedException.
        /// </summary>
        public static void Invert(Array array)
        {
            Type type = array.GetType();
            if (typeof (sbyte[]) == type)
            {
                sbyte[] prm = (sbyte[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    // ~ on an sbyte yields an int, so the cast narrows it back; the low eight bits
                    // are exactly the complement.
                    prm[i] = (sbyte) ~prm[i];
                }
            }
            else if (typeof (byte[]) == type)
            {
                byte[] prm = (byte[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    prm[i] = (byte) ~prm[i];
                }
            }
            else if (typeof (short[]) == type)
            {
                short[] prm = (short[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    prm[i] = (short) ~prm[i];
                }
            }
            else if (typeof (ushort[]) == type)
            {
                ushort[] prm = (ushort[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    prm[i] = (ushort) ~prm[i];
                }
            }
            else if (typeof (int[]) == type)
            {
                int[] prm = (int[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    prm[i] = ~prm[i];
                }
            }
            else if (typeof (uint[]) == type)
            {
                uint[] prm = (uint[]) array;
                for (int i = 0; i < prm.Length; i++)
                {
                    prm[i] = ~prm[i];
                }
            }
            else
            {
                throw new NotImplementedException(Utils.Id(array));
            }
        }

        /// <summary>
        /// Passes the array to ArrayFactory.Fill with val cast to its element type; the casts keep
        /// the low bits in the default unchecked context, so val 0x1FF becomes 0xFF for a byte[]
        /// and -1 becomes 0xFFFF for a ushort[].
        /// </summary>
        public static void Clear(Array array, int val)
        {
            Type type = array.GetType();
            if (typeof (sbyte[]) == type)
            {
                ArrayFactory.Fill((sbyte[]) array, (sbyte) val);
            }
            else if (typeof (byte[]) == type)
            {
                ArrayFactory.Fill((byte[]) array, (byte) val);
            }
            else if (typeof (short[]) == type)
            {
                ArrayFactory.Fill((short[]) array, (short) val);
            }
            else if (typeof (ushort[]) == type)
            {
                ArrayFactory.Fill((ushort[]) array, (ushort) val);
            }
            else if (typeof (int[]) == type)
            {
                ArrayFactory.Fill((int[]) array, val);
            }
            else if (typeof (uint[]) == type)
            {
                ArrayFactory.Fill((uint[]) array, (uint) val);
            }
            else
            {
                throw new NotImplementedException(Utils.Id(array));
            }
        }

        /// <summary>
        /// Table of the 256 bit-reversed byte values, created on the first Flip(byte) call and
        /// reused after that.
        /// </summary>
        private static byte[] flipTable;

        /// <summary>
        /// Builds the table on first use, then each call is one lookup.
        /// </summary>
        public static byte Flip(byte b)
        {
            if (null == flipTable)
            {
                flipTable = new byte[0x100];
                byte bit0 = 0x01;
                for (int i = 0; i < 0x100; i++)
                {
                    // Each term moves one bit to its mirror position (bit 7 to bit 0, bit 6 to bit
                    // 1, and so on), so 0x06 (00000110) maps to 0x60 (01100000) and 0x01 maps to
                    // 0x80.
                    flipTable[i] = (byte) (
                        ((i >> 7)&bit0) | ((i >> 5)&(bit0 << 1)) | ((i >> 3)&(bit0 << 2)) | ((i >> 1)&(bit0 << 3)) |
                        ((i << 7)&(bit0 << 7)) | ((i << 5)&(bit0 << 6)) | ((i << 3)&(bit0 << 5)) | ((i << 1)&(bit0 << 4)));
                }
            }
            return flipTable[b&0xff];
        }

        /// <summary>
        /// Reverses the bit order of every byte in place through the table.
        /// </summary>
        public static void Flip(byte[] array)
        {
            int limit = array.Length;
            for (int i = 0; i < limit; i++)
            {
                array[i] = Flip(array[i]);
            }
        }

        /// <summary>
        /// Signed bytes are reinterpreted as byte, flipped, and reinterpreted back, so -128 (0x80)
        /// becomes 1.
        /// </summary>
        public static void Flip(sbyte[] array)
        {
            int limit = array.Length;
            for (int i = 0; i < limit; i++)
            {
                array[i] = (sbyte) Flip((byte) array[i]);
            }
        }

        /// <summary>
        /// sbyte[] and short[] input gives a new unsigned array with the same bit patterns (-1
        /// becomes 255 or 65535); byte[] and ushort[] input is returned as the same instance, so
        /// callers cannot count on a copy. Other types throw NotImplementedException with no
        /// message.
        /// </summary>
        public static Array ToUnsigned(Array signed)
        {
            Type signedType = signed.GetType();
            if (typeof (sbyte[]) == signedType)
            {
                return ToUnsigned((sbyte[]) signed);
            }
            else if (typeof (short[]) == signedType)
            {
                return ToUnsigned((short[]) signed);
            }
            else if (typeof (byte[]) == signedType)
            {
                return signed;
            }
            else if (typeof (ushort[]) == signedType)
            {
                return signed;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Mirrors ToUnsigned(Array): byte[] and ushort[] are copied bit for bit into new signed
        /// arrays (200 becomes -56), while sbyte[] and short[] come back as the same instance.
        /// </summary>
        public static Array ToSigned(Array unsigned)
        {
            Type unsignedType = unsigned.GetType();
            if (typeof (byte[]) == unsignedType)
            {
                return ToSigned((byte[]) unsigned);
            }
            else if (typeof (ushort[]) == unsignedType)
            {
                return ToSigned((ushort[]) unsigned);
            }
            else if (typeof (sbyte[]) == unsignedType)
            {
                return unsigned;
            }
            else if (typeof (short[]) == unsignedType)
            {
                return unsigned;
            }
            else
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Copies bit patterns element by element over signed.Length, so a shorter unsigned array
        /// throws IndexOutOfRangeException partway through and a longer one keeps its extra
        /// elements.
        /// </summary>
        public static void ToUnsigned(sbyte[] signed, byte[] unsigned)
        {
            // The length match is passed to JLog.Assert before the copy starts.
            JLog.Assert = signed.Length == unsigned.Length;
            int limit = signed.Length;
            for (int i = 0; i < limit; i++)
            {
                unsigned[i] = (byte) signed[i];
            }
        }

        /// <summary>
        /// Here the loop runs over unsigned.Length, so a shorter signed array is the one that
        /// throws.
        /// </summary>
        public static void ToSigned(byte[] unsigned, sbyte[] signed)
        {
            JLog.Assert = signed.Length == unsigned.Length;
            int limit = unsigned.Length;
            for (int i = 0; i < limit; i++)
            {
                signed[i] = (sbyte) unsigned[i];
            }
        }

        /// <summary>
        /// The 16-bit form of the reinterpreting copy: short -1 becomes 65535.
        /// </summary>
        public static void ToUnsigned(short[] signed, ushort[] unsigned)
        {
            JLog.Assert = signed.Length == unsigned.Length;
            int limit = signed.Length;
            for (int i = 0; i < limit; i++)
            {
                unsigned[i] = (ushort) signed[i];
            }
        }

        /// <summary>
        /// Ushort 40000 becomes short -25536; the loop runs over unsigned.Length.
        /// </summary>
        public static void ToSigned(ushort[] unsigned, short[] signed)
        {
            JLog.Assert = signed.Length == unsigned.Length;
            int limit = unsigned.Length;
            for (int i = 0; i < limit; i++)
            {
                signed[i] = (short) unsigned[i];
            }
        }

        /// <summary>
        /// Allocates a byte array of the input's length through ArrayFactory.Create and fills it
        /// with the two-array overload.
        /// </summary>
        private static byte[] ToUnsigned(sbyte[] signed)
        {
            int limit = signed.Length;
            byte[] unsigned = (byte[]) ArrayFactory.Create(typeof (byte), limit);
            ToUnsigned(signed, unsigned);
            return unsigned;
        }

        /// <summary>
        /// Same pattern as the private ToUnsigned(sbyte[]), in the other direction.
        /// </summary>
        private static sbyte[] ToSigned(byte[] unsigned)
        {
            int limit = unsigned.Length;
            sbyte[] signed = (sbyte[]) ArrayFactory.Create(typeof (sbyte), limit);
            ToSigned(unsigned, signed);
            return signed;
        }

        private static ushort[] ToUnsigned(short[] signed)
        {
            int limit = signed.Length;
            ushort[] unsigned = (ushort[]) ArrayFactory.Create(typeof (ushort), limit);
            ToUnsigned(signed, unsigned);
            return unsigned;
        }

        private static short[] ToSigned(ushort[] unsigned)
        {
            int limit = unsigned.Length;
            short[] signed = (short[]) ArrayFactory.Create(typeof (short), limit);
            ToSigned(unsigned, signed);
            return signed;
        }

        /// <summary>
        /// Clamps each float into 0..255: negatives become 0, anything above 255 becomes 255, and
        /// the conversion truncates toward zero, so 12.9 gives 12 and -0.5 gives 0.
        /// </summary>
        public static byte[] ToByte(float[] array)
        {
            int limit = array.Length;
            byte[] byteArray = (byte[]) ArrayFactory.Create(typeof (byte), limit);
            for (int i = 0; i < limit; i++)
            {
                if (array[i] < 0)
                {
                    byteArray[i] = (byte) (0);
                }
                else
                {
                    byteArray[i] = (byte) Math.Min(255, array[i]);
                }
            }
            return byteArray;
        }

        /// <summary>
        /// Same clamping with 65535 as the upper bound: 70000 gives 65535 and 12.9 gives 12.
        /// </summary>
        public static ushort[] ToUInt16(float[] array)
        {
            int limit = array.Length;
            ushort[] ushortArray = (ushort[]) ArrayFactory.Create(typeof (ushort), limit);
            for (int i = 0; i < limit; i++)
            {
                if (array[i] < 0)
                {
                    ushortArray[i] = (ushort) (0);
                }
                else
                {
                    ushortArray[i] = (ushort) Math.Min(0xffff, array[i]);
                }
            }
            return ushortArray;
        }

        /// <summary>
        /// Negatives become 0; other values pass through Math.Min against 0xffffffff and are
        /// truncated, so 3.99 gives 3.
        /// </summary>
        public static uint[] ToUInt32(float[] array)
        {
            int limit = array.Length;
            uint[] uintArray = (uint[]) ArrayFactory.Create(typeof (uint), limit);
            for (int i = 0; i < limit; i++)
            {
                if (array[i] < 0)
                {
                    uintArray[i] = 0;
                }
                else
                {
                    uintArray[i] = (uint) Math.Min(0xffffffff, array[i]);
                }
            }
            return uintArray;
        }

        /// <summary>
        /// Rewrites packed samples in place from offset binary to two's complement within
        /// bitsStored bits, by subtracting 2^(bitsStored-1) and masking to bitsStored bits. With
        /// bitsAllocated 8, each byte is one sample; with 16, each pair is one sample stored low
        /// byte first, so the array length must be even or the read at i + 1 throws
        /// IndexOutOfRangeException. Any other bitsAllocated throws.
        /// </summary>
        public static void ToSigned(byte[] bulk, int bitsAllocated, int bitsStored)
        {
            if (8 == bitsAllocated)
            {
                byte half = (byte) (1 << (bitsStored - 1));
                byte mask = (byte) ((1 << bitsStored) - 1);
                for (long i = 0; i < bulk.LongLength; i++)
                {
                    // With bitsStored 8, half is 128 and mask is 0xFF: 200 becomes 72, and 0
                    // becomes 0x80 (-128 as a signed byte).
                    bulk[i] = (byte)((bulk[i] - half) & mask);
                }
            }
            else if (16 == bitsAllocated)
            {
                ushort half = (ushort) (1 << (bitsStored - 1));
                ushort mask = (ushort) ((1 << bitsStored) - 1);
                for (long i = 0; i < bulk.LongLength; i += 2)
                {
                    ushort val = (ushort) (bulk[i + 1] << 8 | bulk[i]);
                    // With bitsStored 12, half is 2048 and mask is 0x0FFF: 0x0FFF becomes 0x07FF
                    // (2047) and 0x0000 becomes 0x0800 (-2048 in 12 bits); the mask leaves the
                    // bits above bitsStored at zero, so results are not sign-extended to 16 bits.
                    short r = (short) ((val - half) & mask);
                    // Written back low byte first, matching the order in which it was read.
                    bulk[i] = (byte)(r & 0xff);
                    bulk[i + 1] = (byte)((r >> 8) & 0xff);
                }
            }
            else
            {
                // Only 8- and 16-bit allocations are handled.
                throw new Exception("Invalid bitsAllocated: " + bitsAllocated);
            }
        }

        /// <summary>
        /// Reverses the bulk ToSigned by adding 2^(bitsStored-1) and masking to bitsStored bits,
        /// with the same layout and bitsAllocated rules.
        /// </summary>
        public static void ToUnsigned(byte[] bulk, int bitsAllocated, int bitsStored)
        {
            if (8 == bitsAllocated)
            {
                byte half = (byte) (1 << (bitsStored - 1));
                byte mask = (byte) ((1 << bitsStored) - 1);
                for (long i = 0; i < bulk.LongLength; i++)
                {
                    // With bitsStored 8: 72 becomes 200, and 0x80 becomes 256 & 0xFF = 0.
                    bulk[i] = (byte)((bulk[i] + half) & mask);
                }
            }
            else if (16 == bitsAllocated)
            {
                ushort half = (ushort) (1 << (bitsStored - 1));
                ushort mask = (ushort) ((1 << bitsStored) - 1);
                for (long i = 0; i < bulk.LongLength; i += 2)
                {
                    // Reading the pair as short and masking after the addition makes sign-extended
                    // and masked input give the same result: with bitsStored 12, both 0xF800 and
                    // 0x0800 (-2048) become 0, and 0x07FF becomes 0x0FFF.
                    short val = (short) (bulk[i + 1] << 8 | bulk[i]);
                    ushort r = (ushort) ((val + half) & mask);
                    bulk[i] = (byte)(r & 0xff);
                    bulk[i + 1] = (byte)((r >> 8) & 0xff);
                }
            }
            else
            {
                throw new Exception("Invalid bitsAllocated: " + bitsAllocated);
            }
        }
    }
}
