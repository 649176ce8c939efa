#region Using directives
using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Utility class that provides methods for conversion between
    /// pixels of different pixel types like conversion between 
    /// components of same pixel type, conversion between pixel interleaved
    /// and band interleaved images, conversion between packed and pixel
    /// interleaved images, etc.
    /// </summary>
    public static class PixelUtils
    {
        /// <summary>
        /// None color (not found color)
        /// </summary>
        public const int NONE = -1;

        /// <summary>
        /// Red color
        /// </summary>
        public const int RED = 0;

        /// <summary>
        /// Green color
        /// </summary>
        public const int GREEN = 1;

        /// <summary>
        /// Blue color
        /// </summary>
        public const int BLUE = 2;

        /// <summary>
        /// Hue color
        /// </summary>
        public const int HUE = 3;

        /// <summary>
        /// Lightness color
        /// </summary>
        public const int LIGHTNESS = 4;

        /// <summary>
        /// Saturation color
        /// </summary>
        public const int SATURATION = 5;

		/// <summary>
		/// Contains look up table for gray 8 to gray 8.
		/// </summary>
		private static byte[] gray8Lookup;

        /// <summary>
        /// Contains look up table for gray to RGB.
        /// </summary>
        private static uint[] grayToRGBLookup;

        /// <summary>
        /// Contains look up table for gray 12 to RGB.
        /// </summary>
        private static uint[] shortGrayToRGBLookup;

        /// <summary>
        /// Contains look up table for RGB 565 to RGB.
        /// </summary>
        private static uint[] rgb565Palette;

        /// <summary>
        /// Contains look up table for RGB 565 to 16 bit R,G,B.
        /// </summary>
        private static ushort[][] rgb565Palette16Bit;

		/// <summary>
		/// Gets the look up table for gray 8 to gray 8
		/// </summary>
		public static byte[] Gray8Lookup
		{
			// Lazily built identity table: entry i holds i. The build is unsynchronised, so
			// concurrent first calls may each create a table.
			get
			{
                if (gray8Lookup == null)
                {
                    gray8Lookup = new byte[256];
                    for (uint i = 0; i < 256; i++)
                    {
                        gray8Lookup[i] = (byte)i;
                    }
                }

                return gray8Lookup;
			}
		}

        /// <summary>
        /// Gets the look up table for gray8 to RGB
        /// </summary>
        public static uint[] Gray8ToRGBLookup
        {
            get
            {
                if (grayToRGBLookup == null)
                {
                    grayToRGBLookup = new uint[256];
                    for(uint i = 0; i < 256; ++i)
                    {
                        // Copies i into the B, G and R bytes with alpha fixed at 0xFF. For
                        // example, 0x80 becomes 0xFF808080.
                        grayToRGBLookup[i] = 0xFF000000 | i | (i << 8) | (i << 16);
                    }
                }

                return grayToRGBLookup;
            }
        }
        /// <summary>
        /// Gets the look up table for gray12 to RGB
        /// </summary>
        public static uint[] Gray12ToRGBLookup
        {
            get
            {
                if (shortGrayToRGBLookup == null)
                {
                    shortGrayToRGBLookup = new uint[4096];
                    for(uint i = 0; i < 4096; ++i)
                    {
                        // Keeps the top 8 of the 12 bits. For example, 4095 >> 4 is 255, and
                        // values 0 to 15 all map to black.
                        uint v = (i >> 4);
                        shortGrayToRGBLookup[i] = 0xFF000000 | v | (v << 8) | (v << 16);
                    }
                }

                return shortGrayToRGBLookup;
            }
        }
        
        /// <summary>
        /// Gets RGB 565 palette
        /// </summary>
        public static uint[] RGB565Palette
        {
            get
            {
                if(rgb565Palette == null)
                {
                    // The table has one entry for every 16 bit 565 code, so any ushort can index
                    // it directly.
                    rgb565Palette = new uint[65536];
                    for(uint i = 0; i < 65536; ++i)
                    {
                        // Be careful to keep precise division just above multiplication
                        // by some factor.
                        uint r = ((i & 0xF800) >> 11) * 0xFF / 0x1F;
                        // Multiplying before dividing stretches the full field range to 0..255.
                        // For example, green 63 * 255 / 63 gives 255 and red 16 * 255 / 31 gives
                        // 131; dividing first would truncate to 0 or 1.
                        uint g = ((i & 0x7E0) >> 5) * 0xFF / 0x3F;
                        uint b = (i & 0x1F) * 0xFF / 0x1F;

                        rgb565Palette[i] = 0xFF000000 | (r << 16) | (g << 8) | (b);
                    }
                }
            
                return rgb565Palette;
            }
        }

        /// <summary>
        /// Gets RGB 565 16 bit palette
        /// </summary>
        public static ushort[][] RGB565Palette16Bit
        {
            get
            {
                if(rgb565Palette16Bit == null)
                {
                    rgb565Palette16Bit = new ushort[3][];
                    rgb565Palette16Bit[0] = new ushort[65536];
                    rgb565Palette16Bit[1] = new ushort[65536];
                    rgb565Palette16Bit[2] = new ushort[65536];
                
                    for(uint i = 0; i < 65536; ++i)
                    {
                        // Be careful to keep precise division just above multiplication
                        // by some factor.
                        rgb565Palette16Bit[0][i] = (ushort)(((i & 0xF800) >> 11) * 0xFFFF / 0x1F);
                        rgb565Palette16Bit[1][i] = (ushort)(((i & 0x7E0) >> 5) * 0xFFFF / 0x3F);
                        rgb565Palette16Bit[2][i] = (ushort)((i & 0x1F) * 0xFFFF / 0x1F);
                    }
                }
            
                return rgb565Palette16Bit;
            }
        }
        
        #region METHODS FOR PROCESSING PIXELS


        /// <summary>
        /// Returns the specified color component of which every pixel represents
        /// the value of corresponding color.
        /// </summary>
        /// <param name="color">Color of the component, i.e. RED, BLUE or GREEN</param>
        /// <param name="srcPixels">Array of pixels</param>
        /// <param name="imageType">Type of the image whose pixels are passed i.e. Byte3RGBPi or IntRGB</param>
        /// <returns>Component for specified color</returns>
        public static byte[] GetComponent(int color, Array srcPixels, ImageType imageType)
        {
            byte[] dstPixels;
            
            if (imageType == ImageType.IntRGB)
            {
                if(color == RED || color == GREEN || color == BLUE)
                {
                    int bitShift;
                    
                    switch(color)
                    {
                        case RED: bitShift = 16; break;
                        case GREEN: bitShift = 8; break;
                        case BLUE: bitShift = 0; break;
                        default: bitShift = 0; break;
                    }
                    
                    uint[] srcData = (uint[])srcPixels;
                    // IntRGB input must be a uint[] and Byte3RGBPi input a byte[]; any other array
                    // type makes the cast throw.
                    dstPixels = (byte[])ArrayFactory.Create(typeof(byte), srcData.Length);
                                        
                    for(int i = 0; i < srcData.Length; ++i)
                    {
                        dstPixels[i] = (byte) ((srcData[i] >> bitShift) & 0xFF);
                    }
                }
                else
                {
                    float rFactor, gFactor, bFactor;
                    switch(color)
                    {
                        case LIGHTNESS:
                            rFactor = 0.299f;
                            gFactor = 0.587f;
                            bFactor = 0.114f;
                            break;
                        default:						
                            throw new NotImplementedException("Unsupported color: " + color);
                    }
                    
                    uint[] srcData = (uint[])srcPixels;
                    dstPixels = (byte[])ArrayFactory.Create(typeof(byte), srcData.Length);
                    
                    for(int i = 0; i < srcData.Length; ++i)
                    {
                        // The round trip through int leaves the bits unchanged. Only the low 24
                        // bits feed the luminance weights, and alpha is ignored.
                        uint v = (uint)((int)srcData[i]);
                        dstPixels[i] = (byte)(
                                    rFactor * ((v >> 16) & 0xFF) + 
                                    gFactor * ((v >>  8) & 0xFF) +
                                    bFactor * ((v      ) & 0xFF)
                                    );
                    }
                }
            }
            else if (imageType == ImageType.Byte3RGBPi)
            {
                if(color == RED || color == GREEN || color == BLUE)
                {
                    int colorOffset;
                    switch(color)
                    {
                        case RED: colorOffset = 0; break;
                        case GREEN: colorOffset = 1; break;
                        case BLUE: colorOffset = 2; break;
                        default: colorOffset = 0; break;
                    }
                    
                    byte[] srcData = (byte[]) srcPixels;
                    // Any trailing bytes past a multiple of 3 are dropped. For a 7 byte source
                    // this gives 2 output bytes, and the loop stops writing at j = 2.
                    dstPixels = (byte[])ArrayFactory.Create(typeof(byte), srcData.Length/3);
                    
                    // Starting at the channel offset and stepping by 3 reads one byte per RGB
                    // triple. The loop is bounded by the output length, so a partial trailing
                    // triple is never read.
                    for(int i = colorOffset, j = 0; j < dstPixels.Length; i += 3)
                    {
                        dstPixels[j] = srcData[i];
                        j++;
                    }		
                }
                else
                {
                    float rFactor, gFactor, bFactor;
                    switch(color)
                    {
                        case LIGHTNESS:
                            rFactor = 0.299f;
                            gFactor = 0.587f;
                            bFactor = 0.114f;
                            break;
                        default:						
                            throw new NotImplementedException("Unsupported color: " + color);
                    }
                    
                    byte[] srcData = (byte[]) srcPixels;
                    dstPixels = (byte[])ArrayFactory.Create(typeof(byte), srcData.Length/3);
                    
                    // The loop is bounded by the output length, so a partial trailing triple is
                    // never read.
                    for(int i = 0, j = 0; j < dstPixels.Length ; ++j)
                    {
                        byte r = srcData[i++];
                        byte g = srcData[i++];
                        byte b = srcData[i++];
                        dstPixels[j] = (byte)(rFactor * r + gFactor * g + bFactor * b);
                    }
                }
            }
            else
            {
                throw new NotImplementedException("Unsupported image type: " + imageType);
            }
            
            return dstPixels;
        }

        /// <summary>
        /// Changes the specified color component based on color component information.
        /// The destination pixels fill reside their original color and their hues information.
        /// </summary>
        /// <param name="color">Color of the component</param>
        /// <param name="colorComponent">Component for specified color</param>
        /// <param name="dstPixels">Destination pixels</param>
        /// <param name="imageType">Type of image</param>
        public static void SetComponent(int color, byte[] colorComponent, Array dstPixels, ImageType imageType)
        {
            if (imageType == ImageType.IntRGB)
            {
                int bitShift;

                switch (color)
                {
                    case RED: bitShift = 16; break;
                    case GREEN: bitShift = 8; break;
                    case BLUE: bitShift = 0; break;
                    default:
                        throw new NotImplementedException("Unsupported color: " + color);
                }

                // Clears only the target channel's byte; the other channels and alpha keep their
                // values.
                uint mask = ~(0xFFU << bitShift);

                uint[] dstData = (uint[])dstPixels;
                // colorComponent must be at least as long as dstData, one byte per pixel.
                for (int i = 0, mi = dstData.Length; i < mi; ++i)
                {
                    dstData[i] = (dstData[i] & mask) | ((uint)colorComponent[i] << bitShift);
                }
            }
            else if (imageType == ImageType.Byte3RGBPi)
            {
                int colorOffset;

                switch (color)
                {
                    case RED: colorOffset = 0; break;
                    case GREEN: colorOffset = 1; break;
                    case BLUE: colorOffset = 2; break;
                    default:
                        throw new NotImplementedException("Unsupported color: " + color);
                }

                byte[] dstData = (byte[])dstPixels;
                // j counts whole RGB triples, so colorComponent needs one byte per triple.
                for (int i = colorOffset, j = 0, mi = dstData.Length / 3 * 3; i < mi; i += 3, ++j)
                {
                    dstData[i] = colorComponent[j];
                }
            }
            else
            {
                throw new NotImplementedException("Unsupported image type: " + imageType);
            }
        }

        /// <summary>
        /// Inverts the pixel intensities
        /// </summary>
        /// <param name="pixels">The pixel array</param>
        /// <param name="maxValue">Contains the max value which is used to invert the pixels</param>
        public static void Invert(Array pixels, int maxValue)
        {
            // Arrays of any other element type are left unchanged without an error.
            Type type = pixels.GetType();
            if (type == typeof(byte[]))
            {
                byte[] pixelsArray = (byte[])pixels;
                for (int i = 0, mi = pixelsArray.Length; i < mi; ++i)
                {
                    // Results are truncated to the element width. For example, maxValue 255 maps
                    // 10 to 245, but a pixel above maxValue wraps around instead of going
                    // negative.
                    pixelsArray[i] = (byte)(maxValue - pixelsArray[i]);
                }
            }
            else if (type == typeof(ushort[]))
            {
                ushort[] pixelsArray = (ushort[])pixels;
                for (int i = 0, mi = pixelsArray.Length; i < mi; ++i)
                {
                    pixelsArray[i] = (ushort)(maxValue - pixelsArray[i]);
                }
            }
            else if (type == typeof(uint[]))
            {
                uint[] pixelsArray = (uint[])pixels;
                for (int i = 0, mi = pixelsArray.Length; i < mi; ++i)
                {
                    pixelsArray[i] = (uint)(maxValue - pixelsArray[i]);
                }
            }
        }
        
        
		/// <summary>
		/// Converts the specified band interleaved pixels into pixel interleaved pixels.
		/// </summary>
		/// <param name="srcPixels">Band interleaved pixels</param>
		/// <returns>Pixel interleaved pixels</returns>
		public static byte[] ConvertBandToPixelInterleaved(byte[] srcPixels)
		{
			return ConvertBandToPixelInterleaved(srcPixels, srcPixels.Length);
		}
        
		/// <summary>
		/// Converts the specified band interleaved pixels into pixel interleaved pixels.
		/// </summary>
		/// <param name="srcPixels">Band interleaved pixels</param>
		/// <param name="srcSize">Valid size of the buffer</param>
		/// <returns>Pixel interleaved pixels</returns>
		public static byte[] ConvertBandToPixelInterleaved(byte[] srcPixels, int srcSize)
		{
			int dstSize = srcSize;
			// pi is the number of pixels; each band, R, G and B, holds pi bytes in order.
			int pi = dstSize / 3;
			if(dstSize % 3 != 0)
			{
				dstSize = pi * 3; // Ignore extra bytes at this stage
			}

            byte[] dstPixels = (byte[])ArrayFactory.Create(typeof(byte), dstSize);
			
			// Band layout RRR GGG BBB is woven into RGB RGB RGB. For example, with pi = 2, source
			// indices 0,2,4 and 1,3,5 land at 0,1,2 and 3,4,5.
			for(int i = 0, j = pi, k = 2*pi; i < pi*3; i += 3)
			{
				dstPixels[i] = srcPixels[i/3];
				dstPixels[i+1] = srcPixels[j++];
				dstPixels[i+2] = srcPixels[k++];
			}
			return dstPixels;		
		}
        
		/// <summary>
		/// Converts the specified pixel interleaved pixels into band interleaved pixels.
		/// </summary>
		/// <param name="srcPixels">Pixel interleaved pixels</param>
		/// <returns>Band interleaved pixels</returns>
		public static byte[] ConvertPixelToBandInterleaved(byte[] srcPixels)
		{
			return ConvertPixelToBandInterleaved(srcPixels, srcPixels.Length);
		}
        
		/// <summary>
		/// Converts the specified pixel interleaved pixels into band interleaved pixels.
		/// </summary>
		/// <param name="srcPixels">Pixel interleaved pixels</param>
		/// <param name="srcSize">Valid size of the buffer</param>
		/// <returns>Band interleaved pixels</returns>
		public static byte[] ConvertPixelToBandInterleaved(byte[] srcPixels, int srcSize)
		{
			int dstSize = srcSize;
			int pi = dstSize / 3;
			if(dstSize % 3 != 0)
			{
				dstSize = pi * 3; // Ignore extra bytes at this stage
			}

            byte[] dstPixels = (byte[])ArrayFactory.Create(typeof(byte), dstSize);
			
			// This is the inverse of the band-to-pixel weave, using the same pi-sized bands.
			for(int i = 0, j = pi, k = 2*pi; i < dstSize; i += 3)
			{
                dstPixels[i/3] = srcPixels[i];
                dstPixels[j++] = srcPixels[i+1];
				dstPixels[k++] = srcPixels[i+2];
			}
			return dstPixels;
		}
		
		/// <summary>
		/// Converts the specified pixel interleaved pixels into packed pixels.
		/// </summary>
		/// <param name="srcPixels">Pixel interleaved pixels</param>
		/// <returns>Packed pixels</returns>
		public static uint[] ConvertPixelInterleavedToPacked(byte[] srcPixels)
		{
			uint[] dstPixels = (uint[])ArrayFactory.Create(typeof(uint), srcPixels.Length/3);
			for(int i = 0; i < dstPixels.Length; ++i)
			{
				int j = i * 3;
				// R goes to bits 16-23, G to bits 8-15 and B to bits 0-7; the alpha byte is left
				// at zero.
				dstPixels[i] = (uint)((srcPixels[j] << 16) | (srcPixels[j+1] << 8) | (srcPixels[j+2]));
			}

			return dstPixels;
		}

		/// <summary>
		/// Converts the specified band interleaved pixels into packed pixels.
		/// </summary>
		/// <param name="srcPixels">Band interleaved pixels</param>
		/// <returns>Packed pixels</returns>
		public static uint[] ConvertBandInterleavedToPacked(byte[] srcPixels)
		{
			uint[] dstPixels = (uint[])ArrayFactory.Create(typeof(uint), srcPixels.Length/3);
			int length = srcPixels.Length/3;
			int j = 2*length;
			for(int i = 0; i < dstPixels.Length; ++i)
			{
				// Reads index i from each of the three pi-long bands: R at i, G at length + i, B
				// at 2*length + i.
				dstPixels[i] = (uint)((srcPixels[i] << 16) | (srcPixels[length + i] << 8) | (srcPixels[j + i]));
            }

			return dstPixels;
		}

		/// <summary>
		/// Converts the specified packed pixels into pixel interleaved pixels.
		/// </summary>
		/// <param name="srcPixels">Packed pixels</param>
		/// <returns>Pixel interleaved pixels</returns>
		public static byte[] ConvertPackedToPixelInterleaved(uint[] srcPixels)
		{
            // Alpha is discarded; only the three low bytes are written.
            byte[] dstPixels = (byte[])ArrayFactory.Create(typeof(byte), srcPixels.Length * 3);
			
			for(int i = 0; i < srcPixels.Length; ++i)
            {
                int j = i * 3;
                dstPixels[j] = (byte)((srcPixels[i] >> 16) & 0xFF);
                dstPixels[j + 1] = (byte)((srcPixels[i] >> 8) & 0xFF);
                dstPixels[j + 2] = (byte)((srcPixels[i]) & 0xFF);
            }

            return dstPixels;
		}
        
		/// <summary>
		/// This is repacking of BGRX uint[] values into a BGRX byte[] array.
		/// </summary>
		/// <param name="srcPixels">Packed (32-bit) pixels</param>
		/// <returns>BGRXBGRX array</returns>
		public static byte[] ConvertPackedToByteArray(uint[] srcPixels)
		{
			byte[] dstPixels = (byte[])ArrayFactory.Create(typeof(byte), srcPixels.Length*4);
			// The copy uses the machine's byte order. On little-endian hardware a 0xAARRGGBB value
			// becomes B, G, R, A in memory.
			Buffer.BlockCopy(srcPixels, 0, dstPixels, 0, dstPixels.Length);

            return dstPixels;
		}
        
		/// <summary>
		/// Converts the specified BGRX pixels into packed pixels.
		/// </summary>
		/// <param name="bgraPixels">BGRX pixels</param>
		/// <returns>Packed 32 bit pixels</returns>
		public static uint[] ConvertByteArrayToPacked(byte[] bgraPixels)
		{
            uint[] dstPixels = (uint[])ArrayFactory.Create(typeof(uint), bgraPixels.Length/4);
			// Trailing bytes that do not fill a whole uint are dropped by the division above.
			// BlockCopy with the full length would then overrun dstPixels.
			Buffer.BlockCopy(bgraPixels, 0, dstPixels, 0, dstPixels.Length * 4);
	
			return dstPixels;
		}

		/// <summary>
		/// Converts BGRX pixels into RGB (without alpha channel) pixels..
		/// </summary>
		/// <param name="srcPixels">BGRX pixels</param>
		/// <returns>RGB pixels</returns>
		public static byte[] ConvertBGRX8ToRGB8(byte[] srcPixels)
		{
            // Buffer size is supposed to be multiple of 4
            // Still it is assumed that it may not be in it.
			int dstSize = ((srcPixels.Length / 4)) * 3;
			byte[] dstPixels = (byte[])ArrayFactory.Create(typeof(byte), dstSize);

			// Might miss few pixels - but they should typically be alpha values
            for (int i = 0, mi = dstSize/3; i < mi; ++i)
            {
                // Takes bytes 2, 1 and 0 of each 4 byte group to reorder BGRX to RGB; byte 3 is
                // skipped.
                dstPixels[i * 3 + 0] = srcPixels[i * 4 + 2];
                dstPixels[i * 3 + 1] = srcPixels[i * 4 + 1];
                dstPixels[i * 3 + 2] = srcPixels[i * 4 + 0];
            }
			
			return dstPixels;
		}

		/// <summary>
		/// Converts specified RGB565 pixels to pixel interleaved pixels.
		/// </summary>
		/// <param name="srcPixels">Pixels in RGB565 format</param>
		/// <returns>Pixel interleaved pixels</returns>
		public static byte[] ConvertRGB565ToPixelInterleaved(ushort[] srcPixels)
		{
            byte[] dstPixels = (byte[])ArrayFactory.Create(typeof(byte), srcPixels.Length * 3);
            uint[] rgb565Palette = PixelUtils.RGB565Palette;
            for(int i = 0; i < srcPixels.Length; ++i)
            {
                int index = i * 3;
                // Each 565 code is expanded through the shared palette, which is built on first
                // use.
                uint argb = rgb565Palette[srcPixels[i]];
                dstPixels[index] = (byte)((argb & 0xFF0000) >> 16);
                dstPixels[index + 1] = (byte)((argb & 0x00FF00) >> 8);
                dstPixels[index + 2] = (byte)((argb & 0x0000FF));
            }
            return dstPixels;
		}

		/// <summary>
		/// Converts specified RGB565 pixels to IntRGB pixels.
		/// </summary>
		/// <param name="srcPixels">Pixels in RGB565 format</param>
		/// <returns>Packed pixels</returns>
        public static uint[] ConvertRGB565ToIntRGB(ushort[] srcPixels)
        {
            uint[] dstPixels = (uint[])ArrayFactory.Create(typeof(uint), srcPixels.Length);
            uint[] rgb565Palette = PixelUtils.RGB565Palette;
            for (int i = 0; i < srcPixels.Length; ++i)
            {
                dstPixels[i] = rgb565Palette[srcPixels[i]];
            }

            return dstPixels;
        }

		/// <summary>
		/// Converts specified IntRGB pixels to RGB565 pixels.
		/// </summary>
		/// <param name="srcPixels">Packed pixels</param>
		/// <returns>Pixels in RGB565 format</returns>
        public static ushort[] ConvertIntRGBToRGB565(uint[] srcPixels)
        {
            ushort[] dstPixels = (ushort[])ArrayFactory.Create(typeof(ushort), srcPixels.Length);
            for(int i = 0, mi = srcPixels.Length; i < mi; ++i)
            {
                uint intRGBPixel = srcPixels[i];
                // Each channel keeps its top bits: 5 for red, 6 for green, 5 for blue. For
                // example, 0x00FF8040 becomes red 0xF800, green 0x0400 and blue 0x0008, giving
                // 0xFC08.
                uint red = (intRGBPixel >> 8) & 0x0000F800;
                uint green = (intRGBPixel >> 5) & 0x000007E0;
                uint blue = (intRGBPixel >> 3) & 0x0000001F;
                dstPixels[i] = (ushort)(red | green | blue);
            }

            return dstPixels;
        }

		/// <summary>
		/// Converts the YBR422 (YCbCr422) pixel to RGB8 pixels.
		/// </summary>
		/// <param name="ybrSamples">YBR sample (YCbCR sample)</param>
		/// <param name="size">Filter area size</param>
		/// <returns>RGB8 pixels</returns>
        public static byte[] ConvertYBR422ToRGB8(byte[] ybrSamples, Size size)
        {
            return ConvertYBR422ToRGB8(ybrSamples, ybrSamples.Length, size);
        }

		/// <summary>
		/// Converts the YBR422 (YCbCr422) pixel to RGB8 pixels.
		/// </summary>
		/// <param name="ybrSamples">YBR sample (YCbCR sample)</param>
		/// <param name="ybrSamplesSize">Valid size in ybrSamples</param>
		/// <param name="size">Filter area size</param>
		/// <returns>RGB8 pixels</returns>
        public static byte[] ConvertYBR422ToRGB8(byte[] ybrSamples, int ybrSamplesSize, Size size)
        {
            // Each pixel pair shares one Cb and one Cr, so a row holds 2 bytes per pixel, plus one
            // extra for an odd width. For example, width 3 uses 3 Y + 2 Cb + 2 Cr = 7 bytes.
            int ybrDataRowSize = size.Width*2 + (size.Width & 1);
            // Only whole rows are converted; a partial trailing row is ignored.
            int rowCount = ybrSamplesSize / ybrDataRowSize;

            byte[] rgb8Pixels = (byte[])ArrayFactory.Create(typeof(byte), size.Width * 3 * rowCount);
            int yi = 0;
            int di = 0;
            for(int i = 0; i < rowCount; ++i)
            {
                int cb = 0, cr = 0;

                for (int j = 0; j < size.Width; ++j)
                {
                    int y = ybrSamples[yi++];
                    // Byte order per pair is Y0 Cb Cr Y1. The chroma read with an even pixel is
                    // reused for the following odd one.
                    if (((j & 1) == 0))
                    {
                        cb = ybrSamples[yi++];
                        cr = ybrSamples[yi++];
                    }

                    // Results are clamped to 0..255 below, because strong chroma can push them
                    // outside a byte.
                    int v = (int)(y + 1.402 * (cr - 128));
                    int u = (int)(y - 0.34414 * (cb - 128) - 0.71414 * (cr - 128));
                    int w = (int)(y + 1.772 * (cb - 128));
                    
                    v = Utils.Bound(0, v, 255);
                    u = Utils.Bound(0, u, 255);
                    w = Utils.Bound(0, w, 255);

                    rgb8Pixels[di++] = (byte)(v & 0xFF);
                    rgb8Pixels[di++] = (byte)(u & 0xFF);
                    rgb8Pixels[di++] = (byte)(w & 0xFF);
                }
            }

            return rgb8Pixels;
        }
        
		/// <summary>
		/// Converts the RGB8 pixels to YBR422 (YCbCr422) pixels.
		/// </summary>
		/// <param name="rgb8Pixels">RGB8 pixels</param>
		/// <param name="size">Filter area size</param>
		/// <returns>YBR422 (YCbCr422) pixels</returns>
        public static byte[] ConvertRGB8ToYBR422(byte[] rgb8Pixels, Size size)
        {
            int rgb8PixelsSize = rgb8Pixels.Length;
            int rowCount = rgb8PixelsSize / (size.Width * 3);
            // The row size must match the formula in ConvertYBR422ToRGB8 so the two methods
            // round-trip.
            int ybr422RowsRowSize = size.Width * 2 + (size.Width & 1);
            int ybr422RowsSize = ybr422RowsRowSize * rowCount;

            byte[] ybr422Pixels = (byte[])ArrayFactory.Create(typeof(byte), ybr422RowsSize);
            int yi = 0;
            int di = 0;
            
            for (int i = 0; i < rowCount; ++i)
            {
                for (int j = 0; j < size.Width; ++j)
                {
                    int r = rgb8Pixels[di++];
                    int g = rgb8Pixels[di++];
                    int b = rgb8Pixels[di++];

                    int y = (int)(0.299 * r + 0.587 * g + 0.114 * b);
                    y = Utils.Bound(0, y, 255);
                    ybr422Pixels[yi++] = (byte)(y & 0xFF);

                    // Chroma is taken from each even pixel only; the odd pixel's colour
                    // contributes only to its luma.
                    if(((j & 1) == 0))
                    {
                        int cb = (int)(-0.1687 * r - 0.3313 * g + 0.5 * b + 128);
                        cb = Utils.Bound(0, cb, 255);

                        int cr = (int)(0.5 * r - 0.4187 * g - 0.0813 * b + 128);
                        cr = Utils.Bound(0, cr, 255);

                        ybr422Pixels[yi++] = (byte)(cb & 0xFF);
                        ybr422Pixels[yi++] = (byte)(cr & 0xFF);
                    }
                }
            }

            return ybr422Pixels;
        }

		/// <summary>
		/// Converts the YBR444 (YCbCr444) pixel to RGB8 pixels.
		/// </summary>
		/// <param name="ybrSamples">YBR sample (YCbCR sample)</param>
		/// <param name="size">Filter area size</param>
		/// <returns>RGB8 pixels</returns>
        public static byte[] ConvertYBR444ToRGB8(byte[] ybrSamples, Size size)
        {
            return ConvertYBR444ToRGB8(ybrSamples, ybrSamples.Length, size);
        }
        
		/// <summary>
		/// Converts the YBR444 (YCbCr444) pixel to RGB8 pixels.
		/// </summary>
		/// <param name="ybrSamples">YBR sample (YCbCR sample)</param>
		/// <param name="ybrSamplesSize">Valid size in ybrSamples</param>
		/// <param name="size">Filter area size</param>
		/// <returns>RGB8 pixels</returns>
        public static byte[] ConvertYBR444ToRGB8(byte[] ybrSamples, int ybrSamplesSize, Size size)
        {
            int ybr444RowSize = size.Width*3;
            int rowCount = ybrSamplesSize / ybr444RowSize;

            // The output is the same size as the input (3 bytes per pixel), including any bytes in
            // a trailing partial row, which stay zero.
            byte[] rgb8PixelsSize = (byte[])ArrayFactory.Create(typeof(byte), ybrSamplesSize);
            int yi = 0;
            int di = 0;
            for (int i = 0; i < rowCount; ++i)
            {
                for (int j = 0; j < size.Width; ++j)
                {
                    int y = ybrSamples[yi++];
                    int cb = ybrSamples[yi++];
                    int cr = ybrSamples[yi++];
                    
                    int v = (int)(y + 1.402 * (cr - 128));
                    int u = (int)(y - 0.34414 * (cb - 128) - 0.71414 * (cr - 128));
                    int w = (int)(y + 1.772 * (cb - 128));
                    
                    v = Utils.Bound(0, v, 255);
                    u = Utils.Bound(0, u, 255);
                    w = Utils.Bound(0, w, 255);

                    rgb8PixelsSize[di++] = (byte)(v & 0xFF);
                    rgb8PixelsSize[di++] = (byte)(u & 0xFF);
                    rgb8PixelsSize[di++] = (byte)(w & 0xFF);
                }
            }

            return rgb8PixelsSize;
        }
        
		/// <summary>
		/// Converts the RGB8 pixels to YBR444 (YCbCr444) pixels.
		/// </summary>
		/// <param name="rgb8Pixels">RGB8 pixels</param>
		/// <param name="size">Filter area size</param>
		/// <returns>YBR444 (YCbCr444) pixels</returns>
        public static byte[] ConvertRGB8ToYBR444(byte[] rgb8Pixels, Size size)
        {
            int rgb8PixelsSize = rgb8Pixels.Length;
            int rowCount = rgb8PixelsSize / (size.Width * 3);
            byte[] ybr444PixelsSize = (byte[])ArrayFactory.Create(typeof(byte), rgb8PixelsSize);
            int yi = 0;
            int di = 0;
            
            for (int i = 0; i < rowCount; ++i)
            {
                for (int j = 0; j < size.Width; ++j)
                {
                    int r = rgb8Pixels[di++];
                    int g = rgb8Pixels[di++];
                    int b = rgb8Pixels[di++];
                  
                    int y = (int)(0.299 * r + 0.587 * g + 0.114 * b);
                    y = Utils.Bound(0, y, 255);
                    ybr444PixelsSize[yi++] = (byte)(y & 0xFF);

                    int cb = (int)(-0.1687*r - 0.3313*g + 0.5*b + 128);
                    cb = Utils.Bound(0, cb, 255);
                    ybr444PixelsSize[yi++] = (byte)(cb & 0xFF);

                    int cr = (int)(0.5*r - 0.4187*g - 0.0813*b + 128);
                    cr = Utils.Bound(0, cr, 255);
                    ybr444PixelsSize[yi++] = (byte)(cr & 0xFF);
                }
            }

            return ybr444PixelsSize;
        }

		/// <summary>
		/// Converts RGB8 pixels to Gray8 pixels.
		/// </summary>
		/// <param name="rgb8Pixels">RGB8 pixels</param>
		/// <param name="size">Filter area size</param>
		/// <returns>Gray8 pixels</returns>
        public static byte[] ConvertRGB8ToGray8(byte[] rgb8Pixels, Size size)
        {
            int rgb8PixelsSize = rgb8Pixels.Length;
            int rowCount = rgb8PixelsSize / (size.Width * 3);
            // The size is one byte per source triple; bytes past the last whole row stay zero.
            byte[] gray8Pixels = (byte[])ArrayFactory.Create(typeof(byte), rgb8PixelsSize/3);
            int yi = 0;
            int di = 0;
            
            for (int i = 0; i < rowCount; ++i)
            {
                for (int j = 0; j < size.Width; ++j)
                {
                    int r = rgb8Pixels[di++];
                    int g = rgb8Pixels[di++];
                    int b = rgb8Pixels[di++];
                    
                    int y = ColorUtils.GetGray((byte)r, (byte)g, (byte)b, 8);
                    y = Utils.Bound(0, y, 255);
                    gray8Pixels[yi++] = (byte)(y & 0xFF); 
                }
            }

            return gray8Pixels;
        }

        #endregion
    }

}
