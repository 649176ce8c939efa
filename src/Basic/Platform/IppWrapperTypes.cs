using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	/// <summary>
	/// Size of an image region in pixels, as passed to the library.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IppiSize
	{
		public int Width;
		public int Height;

		public IppiSize(int width, int height)
		{
			Width = width;
			Height = height;
		}

		public IppiSize(Size size) : this(size.Width, size.Height)
		{
		}
	}

	/// <summary>
	/// Rectangle of an image region in pixels, as passed to the library.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IppiRect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public IppiRect(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public IppiRect(Rectangle rect) : this(rect.X, rect.Y, rect.Width, rect.Height)
		{
		}
	}

	/// <summary>
	/// Pixel position, as passed to the library.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IppiPoint
	{
		public int X;
		public int Y;

		public IppiPoint(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	/// <summary>
	/// Opaque FFT specification owned by the library; only pointers to it are used.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct IppsFFTSpec_R_32f
	{
	}

	/// <summary>
	/// Copy of the library's version record: four ints, four target characters, then pointers to
	/// the name, version and build date strings.
	/// </summary>
	public struct IppLibraryVersion
	{
		public int major;
		public int minor;
		public int majorBuild;
		public int build;
		public string targetCpu;
		public char[] name;
		public char[] version;
		public char[] buildDate;

		public unsafe IppLibraryVersion(int* record)
		{
			major = record[0];
			minor = record[1];
			majorBuild = record[2];
			build = record[3];
			targetCpu = new string((sbyte*)(record + 4), 0, 4).TrimEnd('\0');
			// The string pointers follow the 20 bytes above, aligned to the pointer size.
			IntPtr* strings = (IntPtr*)((byte*)record + ((20 + IntPtr.Size - 1) / IntPtr.Size) * IntPtr.Size);
			name = (Marshal.PtrToStringAnsi(strings[0]) ?? "").ToCharArray();
			version = (Marshal.PtrToStringAnsi(strings[1]) ?? "").ToCharArray();
			buildDate = (Marshal.PtrToStringAnsi(strings[2]) ?? "").ToCharArray();
		}
	}

	public static partial class IppWrapper
	{
		/// <summary>
		/// Interpolation modes of the resize functions.
		/// </summary>
		public enum IppiHintAlg
		{
			ippNearest = 1,
			ippLinear = 2,
			ippCubic = 4
		}

		/// <summary>
		/// Fills rect in the three planes of band-interleaved RGB: R, then G, then B.
		/// </summary>
		private static unsafe void FillRGBBi(uint backgroundValue, byte[] pixels, Size size, Rectangle rect)
		{
			IppiSize ippRoiSize = new IppiSize(rect.Width, rect.Height);
			int offset = (rect.Y * size.Width) + rect.X;
			int planeSize = size.Width * size.Height;
			fixed (byte* ptr = pixels)
			{
				for (int band = 0; band < 3; band++)
				{
					// Band 0 takes bits 16..23 (R), band 2 bits 0..7 (B).
					byte value = (byte)((backgroundValue >> (16 - 8 * band)) & 0xFF);
					IppStatus ippStatus = ippiSet_8u_C1R(value, ptr + band * planeSize + offset, size.Width, ippRoiSize);
					if (ippStatus != IppStatus.ippStsNoErr)
					{
						JLog.Error = ippGetStatusString(ippStatus);
					}
				}
			}
		}

		/// <summary>
		/// Reverses the four bytes of every pixel in rect, so bytes A, R, G, B become B, G, R, A.
		/// </summary>
		private static void ARGB2BGRA(uint[] pixels, Size size, Rectangle rect)
		{
			for (int y = rect.Y; y < rect.Bottom; y++)
			{
				for (int i = y * size.Width + rect.X, end = i + rect.Width; i < end; i++)
				{
					uint p = pixels[i];
					pixels[i] = (p >> 24) | ((p >> 8) & 0x0000FF00) | ((p << 8) & 0x00FF0000) | (p << 24);
				}
			}
		}

		/// <summary>
		/// Packed RGB to packed RGB: each channel goes through its own byte of the uint lut entries
		/// (no lut: unchanged). The library has no three-channel palette call, so this is managed.
		/// </summary>
		public static void LookUpRGBToRGB(Array srcPixels, Size srcSize, int srcDepth, Rectangle srcRect,
			Array dstPixels, Size dstSize, Point dstPos, Array lut)
		{
			byte[] lutA, lutR, lutG, lutB;
			if (lut != null)
			{
				CreateRGBLuts((uint[])lut, out lutA, out lutR, out lutG, out lutB);
			}
			else
			{
				lutA = lutR = lutG = lutB = UnityLut;
			}
			int mask = (1 << srcDepth) - 1;
			byte[] src = (byte[])srcPixels;
			byte[] dst = (byte[])dstPixels;
			for (int y = 0; y < srcRect.Height; y++)
			{
				int s = ((srcRect.Y + y) * srcSize.Width + srcRect.X) * 3;
				int d = ((dstPos.Y + y) * dstSize.Width + dstPos.X) * 3;
				for (int end = s + srcRect.Width * 3; s < end; )
				{
					dst[d++] = lutR[src[s++] & mask];
					dst[d++] = lutG[src[s++] & mask];
					dst[d++] = lutB[src[s++] & mask];
				}
			}
			if (lut != null)
			{
				ArrayFactory.ReUse(lutA);
				ArrayFactory.ReUse(lutR);
				ArrayFactory.ReUse(lutG);
				ArrayFactory.ReUse(lutB);
			}
		}

		/// <summary>
		/// XRGB to XRGB into raw memory: the four bytes of each pixel (B, G, R, A in memory) go
		/// through the matching bytes of the uint lut entries (no lut: unchanged).
		/// </summary>
		public static unsafe void LookUpXRGBToXRGB(Array srcPixels, Size srcSize, Rectangle srcRect,
			uint* dstPtr, int dstPitchInBytes, Point dstPos, Array lut)
		{
			byte[] lutA, lutR, lutG, lutB;
			if (lut != null)
			{
				CreateRGBLuts((uint[])lut, out lutA, out lutR, out lutG, out lutB);
			}
			else
			{
				lutA = lutR = lutG = lutB = UnityLut;
			}
			int srcOffset = (srcRect.Y * srcSize.Width) + srcRect.X;
			int dstOffset = (dstPos.Y * dstPitchInBytes) + (dstPos.X * 4);
			IppiSize ippRoiSize = new IppiSize(srcRect.Width, srcRect.Height);
			fixed (uint* s = (uint[])srcPixels)
			{
				fixed (byte* a = lutA, r = lutR, g = lutG, b = lutB)
				{
					byte*[] lutPointer = new byte*[] { b, g, r, a };
					fixed (byte** pLUT = lutPointer)
					{
						IppStatus ippStatus = ippiLUTPalette_8u_C4R((byte*)(s + srcOffset), srcSize.Width * 4,
							(byte*)dstPtr + dstOffset, dstPitchInBytes, ippRoiSize, pLUT, 8);
						if (ippStatus != IppStatus.ippStsNoErr)
						{
							JLog.Error = ippGetStatusString(ippStatus);
						}
					}
				}
			}
			if (lut != null)
			{
				ArrayFactory.ReUse(lutA);
				ArrayFactory.ReUse(lutR);
				ArrayFactory.ReUse(lutG);
				ArrayFactory.ReUse(lutB);
			}
		}
	}
}
