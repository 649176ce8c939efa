/*
 * Thresholds a Bitmap, or one frame of an ICodec, into a two-level OverlayBitMap and writes that
 * overlay's bits to a stream. Write first gathers the size, depth and pixels. It then reduces
 * multi-sample codec data to a form the threshold loops can read. Finally it sets each overlay
 * cell whose value is above the midpoint of the sample range. For codecs, Ok is set to true first
 * and tested after each read, so the first failing read ends in an IOException naming what failed.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Grab;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Codec
{
	/// <summary>
	/// A encoder for bitmap stream encoder output from BitMap and ICodec instances.
	/// </summary>
	public class BitMapEncoder
	{
		/// <summary>
		/// Either a Bitmap or an ICodec; any other type makes Write throw.
		/// </summary>
		private object source;

		/// <summary>
		/// Frame to get from ICodec sources.
		/// </summary>
		protected internal int frame;

		/// <summary>
		/// Constructs a BitMapEncoder with a frame and a source.
		/// </summary>
		/// <param name="aFrame"></param>
		/// <param name="aSource"></param>
		public BitMapEncoder(int aFrame, object aSource)
		{
			frame = aFrame;
			source = aSource;

		}

		/// <summary>
		/// Writes the source to output stream.
		/// </summary>
		/// <param name="output"></param>
		public virtual void Write(Stream output)
		{
			Array pixels; 
			int xSize = 0; 
			int ySize = 0;
			int bitsAllocated = 0;
			if (source is Bitmap) 
			{
				BitmapGrabber ig = new BitmapGrabber((Bitmap)source, PixelFormat.Format32bppPArgb);
				pixels=ig.Pixels;
				xSize = ((Bitmap)source).Width;
				ySize = ((Bitmap)source).Height;
				bitsAllocated = 8;
			}
			else if (source is ICodec) 
			{
				((ICodec)source).Ok=true;
				System.Drawing.Size s = ((ICodec)source).Size;
				xSize = s.Width;
				ySize = ((ICodec)source).Size.Height;
				if (((ICodec)source).Ok==false) 
				{
					throw new IOException("Cannot decode size "+Utils.Id(source));
				}
				// The threshold comes from the bits stored, not allocated: 12 stored bits give a
				// midpoint of 2048.
				bitsAllocated = ((ICodec)source).BitsStored;
				if (((ICodec)source).Ok==false) 
				{
					throw new IOException("Cannot decode bitsStored "+Utils.Id(source));
				}
				int samplesPerPixel = ((ICodec)source).SamplesPerPixel;
				if (((ICodec)source).Ok==false) 
				{
					throw new IOException("Cannot decode samplesPerPixel "+Utils.Id(source));
				}
				pixels = ((ICodec)source).GetPixels(frame);
				if (((ICodec)source).Ok==false) 
				{
					throw new IOException("Cannot read pixels "+Utils.Id(source));
				}
				// 8-bit colour is repacked; 16-bit colour is reduced to one averaged sample per
				// pixel.
				if (bitsAllocated == 8 && samplesPerPixel > 1) 
				{ //convert to packed index pixels
					if (((ICodec)source).BandInterleaved) 
					{
						pixels = PixelUtils.ConvertBandInterleavedToPacked((byte[])pixels);
					}
					else 
					{
						pixels = PixelUtils.ConvertPixelInterleavedToPacked((byte[])pixels);
					}

				}
				else if (samplesPerPixel > 1 && pixels is UInt16[]) 
				{
					pixels = AverageSamples((UInt16[])pixels, samplesPerPixel, ((ICodec)source).BandInterleaved);
				}
			}
			else 
			{
				throw new Exception(Utils.Id(source) + " not supported");
			}

			OverlayBitMap  overlay = new OverlayBitMap(xSize, ySize);

			overlay.Clear(0);
			// This is the midpoint of the sample range, so 8 bits give 128. A value must exceed
			// it, so a sample of exactly 128 leaves the cell at 0.
			int center = (1 << (bitsAllocated-1 ));
			if (pixels.GetType() == typeof(Byte[])) 
			{
				for (int r = 0; r < ySize; r++) 
				{
					for (int c = 0; c < xSize; c++) 
					{
						// Row-major index: row r starts at r * xSize.
						int p = (((Byte[])pixels)[r * xSize + c] ) ;
						if (p > center) overlay[r, c] = 1;
					}
				}	
			}
			else if (pixels.GetType() == typeof(UInt16[])) 
			{
				for (int r = 0; r < ySize; r++) 
				{
					for (int c = 0; c < xSize; c++) 
					{
						int p = (int)(((UInt16[])pixels)[r * xSize + c]);
						if (p > center) overlay[r, c] = 1;
					}
				}	
			}
			else if (pixels.GetType() == typeof(UInt32[])) 
			{
				// 32-bit pixels hold packed colour, so each one is reduced to an 8-bit gray and
				// compared with 128.
				center=0x80;
				for (int r = 0; r < ySize; r++) 
				{
					for (int c = 0; c < xSize; c++) 
					{
						UInt32 p = (((UInt32[])pixels)[r * xSize + c]);
						int g = ColorUtils.GetGray(p, 8);
						if (g > center) overlay[r, c] = 1;
					}
				}	
			}
			else 
			{
				throw new Exception( Utils.Id(source)+" Unsupported pixel format:"+Utils.Id(pixels));
			}
			byte[] bits = overlay.Bits;
			output.Write(bits, 0, bits.Length);
		}

		private static UInt16[] AverageSamples(UInt16[] src, int samplesPerPixel, bool bandInterleaved)
		{
			// n is the pixel count. Band-interleaved data stores each sample plane of n values in
			// turn, while pixel-interleaved data keeps each pixel's samples together.
			int n = src.Length / samplesPerPixel;
			UInt16[] dst = new UInt16[n];
			for (int i = 0; i < n; i++) 
			{
				int sum = 0;
				for (int s = 0; s < samplesPerPixel; s++) 
				{
					sum += bandInterleaved ? src[s * n + i] : src[i * samplesPerPixel + s];
				}
				// Integer division truncates, so samples 100, 100 and 101 average to 100.
				dst[i] = (UInt16)(sum / samplesPerPixel);
			}
			return dst;
		}

	}
}
