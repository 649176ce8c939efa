namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render
{
    using System;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
    
    
    /// <summary>
    /// This class contains methods to do look up operations of a span from a source to a destination.
    /// The span is passed as a chunk of physical memory. Each method in this class processes
    /// (looks up from source to destination) a span in onem dimension only.
    /// </summary>
    public class SpanLookUp
    {
        
        /// <summary>
        /// Prevent instantiation, because this class provides only static methods.
        /// </summary>
        private SpanLookUp()
        {
        }
        
        #region GroupTypeMonochrome1
        #region Source 8bit
        #region Destination 8bit
        /// <summary>
        /// 8bit xbytevalue to 8bit byte lookup
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination  start position</param>
        protected internal static void LookUp8(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] lut, byte[] dst, int dstBegin)
        {
            // The mask keeps only the low srcDepth bits, so a sample always indexes within the
            // first 2^srcDepth table entries; srcDepth 6 gives 0x3F and a byte of 0xC5 looks up
            // entry 0x05. A srcDepth of 8 or more gives 0xFF after the byte cast.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            // A null table means pass-through: the masked sample is written as is.
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                // identity function
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = (byte)(src[srcBegin++] & pixelMask);
                }
            }
        }
        
        /// <summary>
        /// 8bit xbytevalue to 8bit byte lookup
        /// </summary>
        /// <param name="srcPtr">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dstPtr">destination pointer</param>
        /// <param name="dstBeginInBytes">destination start position offset</param>
        protected unsafe internal static void LookUp8Unsafe(byte* srcPtr, int srcBegin, int srcEnd, int srcDepth, byte* lut, byte* dstPtr, int dstBeginInBytes)
        {
            // Same mask as the array version; the table behind lut must hold at least 2^srcDepth
            // bytes because nothing here checks its length.
            byte pixelMask = (byte)((1 << srcDepth) - 1);
            if (lut != null)
            {
                int i;
                // n is the pixel count; srcEnd equal to srcBegin writes nothing, and a smaller
                // srcEnd also writes nothing because the loop runs only while i < n.
                int n = srcEnd - srcBegin;
                // srcBegin is an element index into srcPtr, but dstBeginInBytes is a byte offset;
                // for this byte-to-byte case the two units happen to coincide.
                byte* srcPtrLocal = srcPtr + srcBegin;
                byte* dstPtrLocal = dstPtr + dstBeginInBytes;
                for (i = 0; i < n; i++)
                {
                    *dstPtrLocal++ = lut[*srcPtrLocal++ & pixelMask];
                }
            }
            else
            {
                // identity function
                int i;
                int n = srcEnd - srcBegin;
                byte* srcPtrLocal = srcPtr + srcBegin;
                byte* dstPtrLocal = dstPtr + dstBeginInBytes;
                for (i = 0; i < n; i++)
                {
                    *dstPtrLocal++ = (byte)(*srcPtrLocal++ & pixelMask);
                }
            }
        }
        #endregion Destination 8bit
        
        #region Destination 16bit
        /// <summary>
        /// 8bit byte value to 16bit short lookup
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destinanation start position</param>
        protected internal static void LookUp8To16(byte[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] lut, ushort[] dst, int dstBegin)
        {
            // The mask width follows the source sample size; srcDepth 8 gives 0xFF, so the table
            // needs 256 entries.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                // identity function
                while (srcBegin < srcEnd)
                {
                    // Without a table the masked byte is widened to 16 bits with its value
                    // unchanged; 0xC5 stays 0x00C5.
                    dst[dstBegin++] = (ushort)(src[srcBegin++] & pixelMask);
                }
            }
        }
        #endregion Destination 16bit
        
        #region Destination 32bit
        /// <summary>
        /// 8bit byte value to 32bit unsigned int lookup
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp8To32(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] lut, uint[] dst, int dstBegin)
        {
            // srcDepth selects how many low bits index the table; 4 bits gives mask 0x0F and a
            // 16-entry table.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                // identity function
                while (srcBegin < srcEnd)
                {
                    // Without a table the masked byte is zero-extended into the 32-bit slot, so
                    // the upper 24 bits are always zero.
                    dst[dstBegin++] = (uint)src[srcBegin++] & (uint)pixelMask;
                }
            }
        }
        #endregion Destination 32bit
        
        #region Destination RGB8PI
        /// <summary>
        /// 8bit byte value to 8bit RGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbLut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp8ToRGB8PI(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin)
        {
            // The mask is built before dstBegin is scaled, and both branches read source samples
            // by pixel index while writing three bytes per pixel.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            /* the factor 3 is introduced because we are working with byte arrays. 
            * every color component is a distict array occupying a stride of 3. */
            dstBegin *= 3;
            if (xrgbLut != null)
            {
                uint xrgbValue;
                while (srcBegin < srcEnd)
                {
                    // The table entry is read as 0x00RRGGBB and split into bytes in R, G, B order;
                    // 0x00112233 writes 0x11, 0x22, 0x33.
                    xrgbValue = xrgbLut[src[srcBegin++] & pixelMask];
                    dst[dstBegin++] = (byte)((xrgbValue >> 16) & 0xFF);
                    dst[dstBegin++] = (byte)((xrgbValue >> 8) & 0xFF);
                    dst[dstBegin++] = (byte)(xrgbValue & 0xFF);
                }
            }
            else
            {
                // identity function
                byte y;
                while (srcBegin < srcEnd)
                {
                    // Without a table the gray value is repeated into all three channels, giving a
                    // neutral RGB triple.
                    y = (byte)((uint)src[srcBegin++] & (uint)pixelMask);
                    dst[dstBegin++] = y;
                    dst[dstBegin++] = y;
                    dst[dstBegin++] = y;
                }
            }
        }
        
        /// <summary>
        /// 8bit byte value to 8bit RGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbLut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        /// <param name="bandOffset">Destination channel offset</param>
        protected internal static void LookUp8ToRGB8BI(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin, int bandOffset)
        {
            // Band-separated output: dstBegin stays a pixel index and each channel lives
            // bandOffset bytes further on, so dst must hold at least dstBegin + 2*bandOffset +
            // count bytes.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint xrgbValue;
                while (srcBegin < srcEnd)
                {
                    xrgbValue = xrgbLut[src[srcBegin++] & pixelMask];
                    // R goes to the first band, G one bandOffset later and B two bandOffsets
                    // later; with bandOffset 100 and dstBegin 5 the bytes land at 5, 105 and 205.
                    dst[dstBegin] = (byte)((xrgbValue >> 16) & 0xFF);
                    dst[dstBegin + bandOffset] = (byte)((xrgbValue >> 8) & 0xFF);
                    dst[dstBegin + bandOffset + bandOffset] = (byte)(xrgbValue & 0xFF);
                    dstBegin++;
                }
            }
            else
            {
                // identity function
                byte y;
                while (srcBegin < srcEnd)
                {
                    // The pass-through path copies the raw byte without applying pixelMask, unlike
                    // the table path above.
                    y = src[srcBegin++];
                    dst[dstBegin] = y;
                    dst[dstBegin + bandOffset] = y;
                    dst[dstBegin + bandOffset + bandOffset] = y;
                    dstBegin++;
                }
            }
        }
        #endregion Destination RGB8PI                
        
        #region Destination XRGB
        /// <summary>
        /// 8bit byte value to 4x8bit XRGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbLut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp8ToXRGB(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // Table entries are stored directly as 32-bit pixels, so whatever top byte the table
            // holds is written unchanged.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = xrgbLut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                // A null table is rejected with an exception instead of being passed through.
                throw new NotImplementedException("null lut");
            }
        }
        
        /// <summary>
        /// 8bit byte value to 4x8bit XRGB
        /// </summary>
        /// <param name="srcPtr">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbPtr">lookup table</param>
        /// <param name="dstPtr">destination pointer</param>
        /// <param name="dstBeginInBytes">destination start position offset</param>
        protected unsafe internal static void LookUp8ToXRGBUnsafe(byte* srcPtr, int srcBegin, int srcEnd, int srcDepth, uint* xrgbPtr, uint* dstPtr, int dstBeginInBytes)
        {
            // The mask limits the index into xrgbPtr to 2^srcDepth entries; the table memory must
            // cover that range.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            if (xrgbPtr != null)
            {
                int i;
                int n = srcEnd - srcBegin;
                byte* srcPtrLocal = srcPtr + srcBegin;
                // The offset is added in bytes before the cast back to uint*, so a pixel index
                // must be multiplied by 4 by the caller; 10 pixels in means dstBeginInBytes 40.
                uint* dstPtrLocal = (uint*)((byte*)dstPtr + dstBeginInBytes);
                for (i = 0; i < n; i++)
                {
                    *dstPtrLocal++ = xrgbPtr[*srcPtrLocal++ & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination XRGB
        #region Destination XBGR
        /// <summary>
        /// 8bit byte value to 4x8bit XBGR
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbLut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp8ToXBGR(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // The mask is applied to the source sample, not to the table value.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint xrgb;
                uint temp;
                while (srcBegin < srcEnd)
                {
                    xrgb = xrgbLut[src[srcBegin++] & pixelMask];
                    // The low and high colour bytes swap places while G stays put: table entry
                    // 0x00112233 becomes 0x00332211.
                    temp = ((xrgb >> 16) & 0x000000FF) | (xrgb & 0x0000FF00) | ((xrgb << 16) & 0x00FF0000);
                    // The top byte is always forced to 0xFF, whatever the table entry held there.
                    dst[dstBegin++] = 0xFF000000 | temp;
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination XBGR
        #endregion Source 8bit
        
        #region Source 16bit
        #region Destination 8bit
        /// <summary>
        /// 16bit short value to 8bit byte
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp16To8(ushort[] src, int srcBegin, int srcEnd, int srcDepth, byte[] lut, byte[] dst, int dstBegin)
        {
            // The mask is 16 bits wide, so srcDepth 12 gives 0x0FFF and the byte table needs 4096
            // entries.
            ushort pixelMask = (ushort) ((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        
        /// <summary>
        /// 16bit short value to 8bit byte
        /// </summary>
        /// <param name="srcPtr">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dstPtr">destination pointer</param>
        /// <param name="dstBeginInBytes">destination start position offset</param>
        protected unsafe internal static void LookUp16To8Unsafe(ushort* srcPtr, int srcBegin, int srcEnd, int srcDepth, byte* lut, byte* dstPtr, int dstBeginInBytes)
        {
            // srcDepth decides the table size the caller must provide; 2^srcDepth bytes starting
            // at lut.
            ushort pixelMask = (ushort)((1 << srcDepth) - 1);
            if (lut != null)
            {
                int i;
                // number counts 16-bit samples; srcPtr + srcBegin advances by srcBegin ushorts,
                // i.e. 2*srcBegin bytes.
                int number = srcEnd - srcBegin;
                ushort* srcPtrLocal = srcPtr + srcBegin;
                byte* dstPtrLocal = dstPtr + dstBeginInBytes;
                for (i = 0; i < number; i++)
                {
                    *dstPtrLocal++ = lut[*srcPtrLocal++ & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion
        #region Destination 16bit
        /// <summary>
        /// 16bit short value to 16bit short
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp16(ushort[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] lut, ushort[] dst, int dstBegin)
        {
            // Each 16-bit sample, masked to srcDepth bits, selects a 16-bit output; 10 bits means
            // a 1024-entry table.
            ushort pixelMask = (ushort) ((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 16bit
        #region Destination 32bit
        /// <summary>
        /// 16bit short value to 32bit unsigned int
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp16To32(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] lut, uint[] dst, int dstBegin)
        {
            // Same masking as the other 16-bit sources; the uint table needs 2^srcDepth entries.
            ushort pixelMask = (ushort) ((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 32bit
        #region Destination RGB8PI
        /// <summary>
        /// 16bit short value to 8bit RGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp16ToRGB8PI(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin)
        {
            // The mask is built before dstBegin is scaled from pixels to bytes.
            ushort pixelMask = (ushort) ((1 << srcDepth) - 1);
            /* the factor 3 is introduced because we are working with byte arrays. 
            * every color component is a distict array occupying a stride of 3. */
            dstBegin *= 3;
            if (xrgbLut != null)
            {
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    // Each table entry is split as 0x00RRGGBB into consecutive R, G, B bytes.
                    xrgb = xrgbLut[src[srcBegin++] & pixelMask];
                    dst[dstBegin++] = (byte)((xrgb >> 16) & 0xFF);
                    dst[dstBegin++] = (byte)((xrgb >> 8) & 0xFF);
                    dst[dstBegin++] = (byte)(xrgb & 0xFF);
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        
        /// <summary>
        /// 16bit short value to 8 bit RGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        /// <param name="bandOffset">Destination channel offset</param>
        protected internal static void LookUp16ToRGB8BI(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin, int bandOffset)
        {
            // Band-separated output: channels are bandOffset bytes apart and dstBegin advances one
            // byte per pixel.
            ushort pixelMask = (ushort) ((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = xrgbLut[src[srcBegin++] & pixelMask];
                    // R, G and B go to dstBegin, dstBegin + bandOffset and dstBegin +
                    // 2*bandOffset.
                    dst[dstBegin] = (byte)((xrgb >> 16) & 0xFF);
                    dst[dstBegin + bandOffset] = (byte)((xrgb >> 8) & 0xFF);
                    dst[dstBegin + bandOffset + bandOffset] = (byte)(xrgb & 0xFF);
                    dstBegin++;
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination RGB8PI
        #region Destination XRGB
        /// <summary>
        /// 16bit short value to 4x8bit XRGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbLut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp16ToXRGB(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // The 32-bit table value is copied unchanged, so its top byte reaches the output as
            // stored.
            ushort pixelMask = (ushort) ((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = xrgbLut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        
        /// <summary>
        /// 16bit short value to 4x8bit XRGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbLut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected unsafe internal static void LookUp16ToXRGBUnsafe(ushort* srcPtr, int srcBegin, int srcEnd, int srcDepth, uint* xrgbPtr, uint* dstPtr, int dstBeginInBytes)
        {
            // The mask sets how many xrgbPtr entries can be reached; 12 bits means 4096 uint
            // entries.
            ushort pixelMask = (ushort)((1 << srcDepth) - 1);
            if (xrgbPtr != null)
            {
                int i;
                int n = srcEnd - srcBegin;
                ushort* srcPtrLocal = srcPtr + srcBegin; ;
                // The offset is in bytes, not uint elements, so the caller passes pixel index
                // times 4.
                uint* dstPtrLocal = (uint*)((byte*)dstPtr + dstBeginInBytes);
                for (i = 0; i < n; i++)
                {
                    *dstPtrLocal++ = xrgbPtr[*srcPtrLocal++ & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination XRGB
        #region Destination XBGR
        /// <summary>
        /// 16bit short value to 4x8bit XBGR
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="xrgbLut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp16ToXBGR(ushort[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // The masked 16-bit sample indexes the table; the entry is then byte-swapped as in the
            // 8-bit XBGR routine.
            ushort pixelMask = (ushort) ((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint xrgb;
                uint temp;
                while (srcBegin < srcEnd)
                {
                    xrgb = xrgbLut[src[srcBegin++] & pixelMask];
                    // Table entry 0x00112233 becomes 0x00332211 before the top byte is set to
                    // 0xFF.
                    temp = ((xrgb >> 16) & 0x000000FF) | (xrgb & 0x0000FF00) | ((xrgb << 16) & 0x00FF0000);
                    dst[dstBegin++] = 0xFF000000 | temp;
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination XBGR
        #endregion Source 16bit
        #region Source 32bit
        #region Destination 8bit
        /// <summary>
        /// 32bit unsigned int value to 8bit byte
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp32To8(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] lut, byte[] dst, int dstBegin)
        {
            // A 32-bit mask: srcDepth 16 gives 0x0000FFFF, so the table needs 65536 entries. The
            // shift is done on int, and C# takes the shift count modulo 32, so srcDepth 32 yields
            // a mask of 0.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 8bit
        #region Destination 16bit
        /// <summary>
        /// 32bit unsigned int value to 16bit unsigned short
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp32To16(uint[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] lut, ushort[] dst, int dstBegin)
        {
            // As with the other 32-bit sources, the table length must be at least 2^srcDepth.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 16bit
        #region Destination 32bit
        /// <summary>
        /// 32bit unsigned int value to 32bit unsigned int 
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp32(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] lut, uint[] dst, int dstBegin)
        {
            // The uint table is indexed by the masked uint sample; the index is taken as an
            // unsigned 32-bit value.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    dst[dstBegin++] = lut[src[srcBegin++] & pixelMask];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 32bit
        #region Destination RGB8PI
        /// <summary>
        /// 32bit unsigned int value to 8bit RGB (24bit pixel interleaved)
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUp32ToRGB8PI(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin)
        {
            // The mask is built before the destination index is scaled to bytes.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            /* the factor 3 is introduced because we are working with byte arrays. 
            * every color component is a distict array occupying a stride of 3. */
            dstBegin *= 3;
            if (xrgbLut != null)
            {
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    // The entry is split as 0x00RRGGBB into R, G, B bytes.
                    xrgb = xrgbLut[src[srcBegin++] & pixelMask];
                    dst[dstBegin++] = (byte)((xrgb >> 16) & 0xFF);
                    dst[dstBegin++] = (byte)((xrgb >> 8) & 0xFF);
                    dst[dstBegin++] = (byte)(xrgb & 0xFF);
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination RGB8PI
        #endregion Source 32bit
        #endregion GroupTypeMonochrome1
        
        #region GroupTypeRGB8PI
        #region Source 8bit
        #region Destination 8bit
        /// <summary>
        /// 8bit RGB value to 8bit byte
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpRGB8PITo8(byte[] src, int srcBegin, int srcEnd, int srcDepth, byte[] lut, byte[] dst, int dstBegin)
        {
            // Begin and end arrive as pixel indices and become byte indices into the
            // three-bytes-per-pixel source; pixels 2..5 become bytes 6..15.
            srcBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            srcEnd *= 3;
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    // Source bytes are taken in R, G, B order for each pixel.
                    byte r = src[srcBegin++];
                    byte g = src[srcBegin++];
                    byte b = src[srcBegin++];
                    // The gray key from ColorUtils.GetGray must stay within the table length,
                    // because it indexes lut directly.
                    int key = ColorUtils.GetGray(r, g, b, srcDepth);
                    dst[dstBegin++] = lut[key];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 8bit
        #region Destination 16bit
        /// <summary>
        /// 8bit RGB value to 16bit unsigned short
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpRGB8PITo16(byte[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] lut, ushort[] dst, int dstBegin)
        {
            // Pixel indices are scaled to byte positions; the destination keeps one 16-bit value
            // per pixel and is not scaled.
            srcBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            srcEnd *= 3;
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    byte r = src[srcBegin++];
                    byte g = src[srcBegin++];
                    byte b = src[srcBegin++];
                    // The gray key indexes a 16-bit table, so the table must cover every value
                    // GetGray can return at this srcDepth.
                    int key = ColorUtils.GetGray(r, g, b, srcDepth);
                    dst[dstBegin++] = lut[key];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 16bit
        #region Destination RGB8PI
        /// <summary>
        /// 8bit RGB value to 8bit RGB (24bit pixel interleaved) 
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpRGB8PI(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin)
        {
            // The same mask is applied both to the source byte used as an index and to the byte
            // taken from the table entry.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            srcBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            srcEnd *= 3;
            // Source and destination both hold three bytes per pixel, so both indices are scaled
            // by 3.
            dstBegin *= 3;

            if (xrgbLut != null)
            {
                while (srcBegin < srcEnd)
                {
                    // Each channel does its own table lookup and takes its own byte of the result:
                    // R from bits 16..23, G from 8..15, B from 0..7.
                    dst[dstBegin++] = (byte)((xrgbLut[src[srcBegin++] & pixelMask] >> 16) & pixelMask);
                    dst[dstBegin++] = (byte)((xrgbLut[src[srcBegin++] & pixelMask] >> 8) & pixelMask);
                    dst[dstBegin++] = (byte)((xrgbLut[src[srcBegin++] & pixelMask]) & pixelMask);
                }
            }
            else
            {
                // identity function
                while (srcBegin < srcEnd)
                {
                    // Pass-through copies all three channel bytes unchanged, without masking.
                    dst[dstBegin++] = src[srcBegin++];
                }
            }
        }
        #endregion Destination RGB8PI
        
        #region Destination RGB8BI
        /// <summary>
        /// 8bit RGB value to 8bit RGB (24bit band interleaved)
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        /// <param name="bandOffset">Destination channel offset</param>
        protected internal static void LookUpRGB8PIToRGB8BI(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin, int bandOffset)
        {
            // Only the source is scaled to bytes; the band-separated destination keeps one byte
            // per pixel in each band.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            srcBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            srcEnd *= 3;

            if (xrgbLut != null)
            {
                while (srcBegin < srcEnd)
                {
                    // Each channel byte indexes the table and the matching byte of the entry goes
                    // to its band; bands are bandOffset bytes apart.
                    dst[dstBegin] = (byte)((xrgbLut[src[srcBegin++] & pixelMask] >> 16) & pixelMask);
                    dst[dstBegin + bandOffset] = (byte)((xrgbLut[src[srcBegin++] & pixelMask] >> 8) & pixelMask);
                    dst[dstBegin + bandOffset + bandOffset] = (byte)((xrgbLut[src[srcBegin++] & pixelMask]) & pixelMask);
                    dstBegin++;
                }
            }
            else
            {
                // identity function
                while (srcBegin < srcEnd)
                {
                    // Pass-through reads R, G, B in turn and writes them to the three bands at
                    // dstBegin, dstBegin + bandOffset and dstBegin + 2*bandOffset.
                    dst[dstBegin] = src[srcBegin++];
                    dst[dstBegin + bandOffset] = src[srcBegin++];
                    dst[dstBegin + bandOffset + bandOffset] = src[srcBegin++];
                    dstBegin++;
                }
            }
        }
        #endregion Destination RGB8BI
        #region Destination XRGB
        /// <summary>
        /// 8bit RGB value to 4x8bit XRGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpRGB8PIToXRGB(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // Source positions are pixel indices scaled to bytes; the destination keeps one uint
            // per pixel.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            srcBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            srcEnd *= 3;
            if (xrgbLut != null)
            {
                uint r, g, b;
                while (srcBegin < srcEnd)
                {
                    // One table serves all three channels; each lookup keeps only its own
                    // channel's byte of the entry.
                    r = xrgbLut[src[srcBegin++] & pixelMask] & 0x00FF0000;
                    g = xrgbLut[src[srcBegin++] & pixelMask] & 0x0000FF00;
                    b = xrgbLut[src[srcBegin++] & pixelMask] & 0x000000FF;
                    // The top byte is always 0xFF; R=0x11, G=0x22, B=0x33 yields 0xFF112233.
                    dst[dstBegin++] = 0xFF000000 | r | g | b;
                }
            }
            else
            {
                // identity function
                uint r, g, b;
                while (srcBegin < srcEnd)
                {
                    // Pass-through packs the bytes as 0xFFRRGGBB.
                    r = ((uint)src[srcBegin++] & 0x000000FF) << 16 & 0x00FF0000;
                    g = ((uint)src[srcBegin++] & 0x000000FF) << 8 & 0x0000FF00;
                    b = ((uint)src[srcBegin++] & 0x000000FF) & 0x000000FF;
                    dst[dstBegin++] = 0xFF000000 | r | g | b;
                }
            }
        }
        
        /// <summary>
        /// 8bit RGB value to 4x8bit XRGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected unsafe internal static void LookUpRGB8PIToXRGBUnsafe(byte* srcPtr, int srcBegin, int srcEnd, int srcDepth, uint* xrgbPtr, uint* dstPtr, int dstBeginInBytes)
        {
            byte pixelMask = (byte)((1 << srcDepth) - 1);
            if (xrgbPtr != null)
            {
                int i, n;
                // Only the source start is scaled by 3, because each pixel is three bytes; n stays
                // a pixel count, so the loop consumes 3*n bytes and writes n uint values.
                byte* srcPtrLocal = srcPtr + srcBegin * 3;
                // dstBeginInBytes is a byte offset even though dstPtr points to uint, so it must
                // be a multiple of 4 to keep the writes aligned with whole pixels.
                uint* dstPtrLocal = (uint *)((byte *)dstPtr + dstBeginInBytes);
                uint r, g, b;
                // n is computed from the unscaled indices, so it counts pixels.
                n = srcEnd - srcBegin;
                for (i = 0; i < n; i++)
                {
                    // Each of the three source bytes indexes xrgbPtr and keeps its own channel
                    // byte of the entry.
                    r = xrgbPtr[*srcPtrLocal++ & pixelMask] & 0x00FF0000;
                    g = xrgbPtr[*srcPtrLocal++ & pixelMask] & 0x0000FF00;
                    b = xrgbPtr[*srcPtrLocal++ & pixelMask] & 0x000000FF;
                    *dstPtrLocal++ = 0xFF000000 | r | g | b;
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination XRGB
        #region Destination XBGR
        /// <summary>
        /// 8bit RGB value to 4x8bit XBGR
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpRGB8PIToXBGR(byte[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // The XBGR result puts R in the low byte and B in bits 16..23.
            byte pixelMask = (byte) ((1 << srcDepth) - 1);
            srcBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            srcEnd *= 3;
            if (xrgbLut != null)
            {
                uint r, g, b;
                while (srcBegin < srcEnd)
                {
                    // Bits are moved so R=0x11, G=0x22, B=0x33 packs as 0xFF332211.
                    r = (xrgbLut[src[srcBegin++] & pixelMask] & 0x00FF0000) >> 16;
                    g = xrgbLut[src[srcBegin++] & pixelMask] & 0x0000FF00;
                    b = (xrgbLut[src[srcBegin++] & pixelMask] & 0x000000FF) << 16;
                    dst[dstBegin++] = 0xFF000000 | r | g | b;
                }
            }
            else
            {
                // identity function
                uint r, g, b;
                while (srcBegin < srcEnd)
                {
                    // Pass-through packs the bytes with R low and B high: R=0x11, G=0x22, B=0x33
                    // gives 0xFF332211.
                    r = (uint)src[srcBegin++] & 0x000000FF;
                    g = ((uint)src[srcBegin++] << 8) & 0x0000FF00;
                    b = ((uint)src[srcBegin++] << 16) & 0x00FF0000;
                    dst[dstBegin++] = 0xFF000000 | r | g | b;
                }
            }
        }
        #endregion Destination XBGR
        #endregion Source 8bit
        #region Source 32bit
        #region Destination 8bit
        /// <summary>
        /// 32bit XRGB to 8bit RGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXRGBTo8(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] lut, byte[] dst, int dstBegin)
        {
            // With srcDepth 24 the mask is 0x00FFFFFF and drops the top byte before the gray
            // conversion.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    // ColorUtils.GetGray is given the whole masked pixel and depth 8; the returned
                    // key indexes lut directly.
                    int key = ColorUtils.GetGray(src[srcBegin++] & pixelMask, 8);
                    dst[dstBegin++] = lut[key];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 8bit
        #region Destination 16bit
        /// <summary>
        /// 32bit XRGB value to 16bit unsigned short
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXRGBTo16(uint[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] lut, ushort[] dst, int dstBegin)
        {
            // Same masking and gray conversion as the 8-bit-output version, but the table holds
            // 16-bit values.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    int key = ColorUtils.GetGray(src[srcBegin++] & pixelMask, 8);
                    dst[dstBegin++] = lut[key];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 16bit
        #region Destination RGB8PI
        /// <summary>
        /// 32bit XRGB value to 8bit RGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXRGBToRGB8PI(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin)
        {
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            // The destination becomes a byte index, three bytes per pixel.
            dstBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            if (xrgbLut != null)
            {
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // Each channel byte of the source indexes the table and takes the matching
                    // byte of the entry; the table therefore needs 256 entries.
                    dst[dstBegin++] = (byte)((xrgbLut[((xrgb >> 16) & 0xFF)] >> 16) & 0xFF); // R
                    dst[dstBegin++] = (byte)((xrgbLut[((xrgb >> 8) & 0xFF)] >> 8) & 0xFF);   // G
                    dst[dstBegin++] = (byte)((xrgbLut[((xrgb) & 0xFF)]) & 0xFF);            // B
                }
            }
            else
            {
                // identity function
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // Pass-through splits 0x00RRGGBB into R, G, B bytes.
                    dst[dstBegin++] = (byte)((xrgb >> 16) & 0xFF); // R
                    dst[dstBegin++] = (byte)((xrgb >> 8) & 0xFF);  // G 
                    dst[dstBegin++] = (byte)((xrgb) & 0xFF);      // B
                }
            }
        }
        #endregion Destination RGB8PI
        #region Destination XRGB
        /// <summary>
        /// 32bit XRGB to 4x8bit XRGB 
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXRGB(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // srcDepth 24 gives mask 0x00FFFFFF, so the source's top byte never reaches the
            // output.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint r, g, b, xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // Each channel byte indexes the same table and keeps its own byte of the
                    // entry.
                    r = xrgbLut[(xrgb >> 16) & 0xFF] & 0x00FF0000; // R
                    g = xrgbLut[(xrgb >> 8) & 0xFF] & 0x0000FF00;  // G 
                    b = xrgbLut[xrgb & 0xFF] & 0x000000FF;        // B
                    // The top byte is always set to 0xFF.
                    dst[dstBegin++] = 0xFF000000 | r | g | b;   // X
                }
            }
            else
            {
                // identity function
                uint pixel;
                while (srcBegin < srcEnd)
                {
                    pixel = src[srcBegin++] & pixelMask;
                    // Pass-through keeps the masked RGB bits and forces the top byte to 0xFF;
                    // 0x00123456 becomes 0xFF123456.
                    dst[dstBegin++] = 0xFF000000 | pixel;
                }
            }
        }
        
        /// <summary>
        /// 32bit XRGB value to 4x8bit XRGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected unsafe internal static void LookUpXRGBUnsafe(byte* srcPtr, int srcBegin, int srcEnd, int srcDepth, uint* xrgbPtr, uint* dstPtr, int dstBeginInBytes)
        {
            byte *srcPtrLocal;
            uint *dstPtrLocal;
            if (xrgbPtr != null)
            {
                int number;
                int i;
                number = srcEnd - srcBegin;
                // The source is addressed in 4-byte pixels, so srcBegin is scaled by 4 through the
                // int pointer and then read back one byte at a time; srcBegin 5 starts 20 bytes
                // in.
                srcPtrLocal = (byte*)((int*)srcPtr + srcBegin);
                // dstBeginInBytes is a byte offset; the caller converts a pixel index by
                // multiplying by 4.
                dstPtrLocal = (uint*)((byte*)dstPtr + dstBeginInBytes);
                uint r, g, b, A;
                for (i = 0; i < number; i++)
                {
                    // warning endianess byte order might be different here.
                    r = xrgbPtr[*srcPtrLocal++] & 0x000000FF; // B
                    g = xrgbPtr[*srcPtrLocal++] & 0x0000FF00; // G
                    b = xrgbPtr[*srcPtrLocal++] & 0x00FF0000; // R
                    // The fourth source byte goes to the top byte of the output unchanged, so
                    // alpha is carried through rather than forced to 0xFF as in the array
                    // versions.
                    A = *srcPtrLocal++;                       // A
                    *dstPtrLocal++ = (A << 24) | b | g | r;
                }
            }
            else
            {
                int number = srcEnd - srcBegin;
                srcPtrLocal = (byte *)((int *)srcPtr + srcBegin);
                dstPtrLocal = ((uint*)((byte*)dstPtr + dstBeginInBytes));
                uint R, G, B, A;
                for (int i = 0; i < number; i++)
                {
                    // warning endianess byte order might be different here.
                    R = *srcPtrLocal++;
                    G = *srcPtrLocal++;
                    B = *srcPtrLocal++;
                    // Byte 0 goes to the low byte and byte 2 to bits 16..23; on a little-endian
                    // machine that rebuilds the same 32-bit value the source held, e.g. bytes 11
                    // 22 33 44 give 0x44332211.
                    A = *srcPtrLocal++;
                    *dstPtrLocal++ = (A << 24) | (B << 16) | (G << 8) | R;
                }
            }
        }
        #endregion Destination XRGB
        #region Destination XBGR
        /// <summary>
        /// 32bit XRGB value to 4x8bit XBGR
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXRGBToXBGR(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            // The same mask and per-channel lookup as LookUpXRGB, followed by a swap of R and B.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint r, g, b, xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    r = xrgbLut[(xrgb >> 16) & 0xFF] & 0x00FF0000; // R
                    g = xrgbLut[(xrgb >> 8) & 0xFF] & 0x0000FF00;  // G 
                    b = xrgbLut[xrgb & 0xFF] & 0x000000FF;        // B
                    // R moves to the low byte and B to bits 16..23; R=0x11, G=0x22, B=0x33 gives
                    // 0xFF332211.
                    dst[dstBegin++] = 0xFF000000 | (r >> 16) | g | (b << 16);   // X
                }
            }
            else
            {
                // identity function
                uint value;
                while (srcBegin < srcEnd)
                {
                    value = src[srcBegin++] & pixelMask;
                    // Pass-through swaps the outer colour bytes: 0x00112233 becomes 0xFF332211.
                    dst[dstBegin++] = 0xFF000000 | ((value >> 16) & 0x000000FF) | (value & 0x0000FF00) | ((value << 16) & 0x00FF0000);
                }
            }
        }
        
        /// <summary>
        /// 32bit XRGB value to 4x8bit XBGR (with respect to endianess)
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected unsafe internal static void LookUpXRGBToXBGRUnsafe(byte* srcPtr, int srcBegin, int srcEnd, int srcDepth, uint* xrgbPtr, uint* dstPtr, int dstBeginInBytes)
        {
            byte *srcPtrLocal;
            uint *dstPtrLocal;
            if (xrgbPtr != null)
            {
                int number;
                int i;
                number = srcEnd - srcBegin;
                // Same 4-byte source addressing as the XRGB version; srcBegin counts pixels, not
                // bytes.
                srcPtrLocal = (byte*)((int*)srcPtr + srcBegin);
                // dstBeginInBytes is a byte offset; the caller converts a pixel index by
                // multiplying by 4.
                dstPtrLocal = (uint*)((byte*)dstPtr + dstBeginInBytes);
                uint r, g, b, A;
                for (i = 0; i < number; i++)
                {
                    r = xrgbPtr[*srcPtrLocal++] & 0x00FF0000; // B
                    g = xrgbPtr[*srcPtrLocal++] & 0x0000FF00; // G
                    b = xrgbPtr[*srcPtrLocal++] & 0x000000FF; // R
                    // The fourth source byte becomes the output's top byte unchanged, so alpha is
                    // not forced to 0xFF here either.
                    A = *srcPtrLocal++;

                    *dstPtrLocal++ = (A << 24) | b | g | r;
                }
            }
            else
            {
                int number = srcEnd - srcBegin;
                srcPtrLocal = (byte*)((int*)srcPtr + srcBegin);
                dstPtrLocal = ((uint*)((byte*)dstPtr + dstBeginInBytes));
                uint R, G, B, A;
                for (int i = 0; i < number; i++)
                {
                    // warning endianess byte order might be different here.
                    R = *srcPtrLocal++;
                    G = *srcPtrLocal++;
                    B = *srcPtrLocal++;
                    // Bytes 0 and 2 trade places relative to the XRGB copy: bytes 11 22 33 44 give
                    // 0x44112233.
                    A = *srcPtrLocal++;
                    *dstPtrLocal++ = (A << 24) | (R << 16) | (G << 8) | B;
                }
            }
        }
        #endregion Destination XBGR
        #endregion Source 32bit
        #endregion GroupTypeRGB8PI
        #region GroupTypeRGBX/BGRX
        #region Source 8bit
        #region Destination 8bit
        /// <summary>
        /// 4x8bit XRGB to 8bit byte
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXBGRTo8(uint[] src, int srcBegin, int srcEnd, int srcDepth, byte[] lut, byte[] dst, int dstBegin)
        {
            // The low byte is read as b and bits 16..23 as r, and they are passed to GetGray in
            // that order.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    uint xrgb = src[srcBegin++] & pixelMask;
                    byte b = (byte)((xrgb) & 0xFF);
                    byte g = (byte)((xrgb >> 8) & 0xFF);
                    byte r = (byte)((xrgb >> 16) & 0xFF);
                    // The key from GetGray indexes lut directly, so the table must cover its full
                    // range.
                    int key = ColorUtils.GetGray(b, g, r, 8);
                    dst[dstBegin++] = lut[key];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 8bit
        #region Destination 16bit
        /// <summary>
        /// 4x8bit XRGB value to 16bit unsigned short
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXBGRTo16(uint[] src, int srcBegin, int srcEnd, int srcDepth, ushort[] lut, ushort[] dst, int dstBegin)
        {
            // Same unpacking and gray conversion as the 8-bit-output version, writing 16-bit
            // values.
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (lut != null)
            {
                while (srcBegin < srcEnd)
                {
                    uint xrgb = src[srcBegin++] & pixelMask;
                    byte b = (byte)((xrgb) & 0xFF);
                    byte g = (byte)((xrgb >> 8) & 0xFF);
                    byte r = (byte)((xrgb >> 16) & 0xFF);
                    int key = ColorUtils.GetGray(b, g, r, 8);
                    dst[dstBegin++] = lut[key];
                }
            }
            else
            {
                throw new NotImplementedException("null lut");
            }
        }
        #endregion Destination 16bit
        #region Destination RGB8PI
        /// <summary>
        /// 4x8bit XRGB value to 8bit RGB
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXBGRToRGB8PI(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, byte[] dst, int dstBegin)
        {
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            // The destination becomes a byte index, three bytes per pixel.
            dstBegin *= 3; // nescessary because the first parameters beginPos and endPox are in a "virtual colorspace", which is not there in imagedata
            if (xrgbLut != null)
            {
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // Bytes are written low byte first: the source's bits 0..7, then 8..15, then
                    // 16..23.
                    dst[dstBegin++] = (byte)((xrgbLut[((xrgb) & 0xFF)]) & 0xFF);           // B
                    dst[dstBegin++] = (byte)((xrgbLut[((xrgb >> 8) & 0xFF)] >> 8) & 0xFF);  // G
                    dst[dstBegin++] = (byte)((xrgbLut[((xrgb >> 16) & 0xFF)] >> 16) & 0xFF);// R
                }
            }
            else
            {
                // identity function
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // Pass-through 0x00112233 writes 0x33, 0x22, 0x11.
                    dst[dstBegin++] = (byte)((xrgb) & 0xFF);       // B
                    dst[dstBegin++] = (byte)((xrgb >> 8) & 0xFF);  // G 
                    dst[dstBegin++] = (byte)((xrgb >> 16) & 0xFF); // R
                }
            }
        }
        #endregion Destination RGB8PI
        #region Destination XRGB
        /// <summary>
        /// 4x8bit XRGB to 4x8bit XRGB 
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXBGRToXRGB(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint b, g, r, xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // Each channel byte indexes the same table and keeps the byte selected by that
                    // line's mask; the three results are ORed under a 0xFF top byte.
                    b = xrgbLut[(xrgb >> 16) & 0xFF] & 0x000000FF; // B
                    g = xrgbLut[(xrgb >> 8) & 0xFF] & 0x0000FF00;  // G 
                    r = xrgbLut[xrgb & 0xFF] & 0x00FF0000;        // R
                    dst[dstBegin++] = 0xFF000000 | r | g | b;   // X
                }
            }
            else
            {
                // identity function
                uint xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // Pass-through forces the top byte to 0xFF and swaps the outer colour
                    // bytes.
                    dst[dstBegin++] = 0xFF000000 | ((xrgb >> 16) & 0x000000FF) | (xrgb & 0x0000FF00) | ((xrgb << 16) & 0x00FF0000);
                }
            }
        }
        #endregion Destination XRGB
        #region Destination XBGR
        /// <summary>
        /// 4x8bit XRGB to 4x8bit XBGR
        /// </summary>
        /// <param name="src">pointer</param>
        /// <param name="srcBegin">begin index</param>
        /// <param name="srcEnd">end index</param>
        /// <param name="srcDepth">bits per sample</param>
        /// <param name="lut">lookup table</param>
        /// <param name="dst">destination pointer</param>
        /// <param name="dstBegin">destination start position</param>
        protected internal static void LookUpXBGR(uint[] src, int srcBegin, int srcEnd, int srcDepth, uint[] xrgbLut, uint[] dst, int dstBegin)
        {
            uint pixelMask = (uint)((1 << srcDepth) - 1);
            if (xrgbLut != null)
            {
                uint r, g, b, xrgb;
                while (srcBegin < srcEnd)
                {
                    xrgb = src[srcBegin++] & pixelMask;
                    // The bytes kept here are shifted into place on the next lines: the low entry
                    // byte goes up to bits 16..23 and bits 16..23 come down to the low byte.
                    r = xrgbLut[(xrgb >> 16) & 0xFF] & 0x000000FF; // R
                    g = xrgbLut[(xrgb >> 8) & 0xFF] & 0x0000FF00;  // G 
                    b = xrgbLut[xrgb & 0xFF] & 0x00FF0000;        // B
                    // xrgb is reused to hold the repacked colour before the 0xFF top byte is added.
                    xrgb = (b >> 16) | g | (r << 16);
                    dst[dstBegin++] = 0xFF000000 | xrgb;   // X
                }
            }
            else
            {
                // identity function
                uint value;
                while (srcBegin < srcEnd)
                {
                    value = src[srcBegin++] & pixelMask;
                    // Pass-through forces the top byte to 0xFF without reordering the channels.
                    dst[dstBegin++] = 0xFF000000 | value;
                }
            }
        }
        #endregion Destination XBGR
        #endregion Source 8bit
        #endregion GroupTypeRGBX/BGRX
    }
}
