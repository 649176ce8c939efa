using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Grab
{
	/// <summary>
	/// A pixel grabber for {System.Drawing.Bitmap} instances.
	/// </summary>
	/// <remarks>
	/// Examples of usage is to control the opaqueness of a poxmap represented by the alpha channel.
	/// Specifies the bitmap instance to be inspected.
	/// </remarks>
	public sealed class BitmapGrabber 
	{
		private Bitmap bitmap;

		/// <summary>
		/// The grabber is held weakly, so its pixel array can be collected and grabbed again on the
		/// next call.
		/// </summary>
		private WeakReference pixelGrabberReference;

		private PixelFormat format;

		private PixelGrabber Grabber
		{
			get 
			{
				PixelGrabber grabber = null;
				if (pixelGrabberReference != null && pixelGrabberReference.IsAlive) 
				{
					grabber = (PixelGrabber) pixelGrabberReference.Target;
				}
				if (grabber == null && bitmap != null) 
				{
					try 
					{
						grabber = new PixelGrabber(bitmap, format);
						pixelGrabberReference = new WeakReference(grabber, false);
					}
					catch 
					{ 
						JLog.Error="bitmap fetch failed";
					}
				}
				return grabber;
			}
		}

		/// <summary>
		/// Represents the unsigned pixels.
		/// </summary>
		/// <returns>UInt32[,]</returns>
		public Array Pixels
		{
			get 
			{ 
				Array result = null;
				PixelGrabber g = Grabber;
				if (g != null) 
				{
					result = g.Pixels;
				}
				return result;
			}
		}

		/// <summary>
		/// Create a PixelGrabber on a BitMap.
		/// </summary>
		/// <remarks>
		/// Specifies the bitmap instance to be inspected.
		/// </remarks>
		/// <param name="aBitmap"></param>
		/// <param name="fmt"></param>
		public BitmapGrabber(Bitmap aBitmap, PixelFormat fmt) 
		{
			bitmap = aBitmap;
			format=fmt;
		}


		/// <summary>
		/// Returns the pixels as 8 bit gray values shifted down to the given depth.
		/// </summary>
		/// <param name="depth"></param>
		/// <returns></returns>
		public byte[] GetPixelsByteGray(int depth)
		{
			PixelGrabber g = Grabber;
			if (g != null) 
			{
				// Changing the format only forces a new grab if it differs from the one in use;
				// pixels already held by the sink stay.
				g.Format=PixelFormat.Format32bppPArgb;
			}
			uint[] pixels=(uint[])Pixels;
			// Throws if no pixels could be grabbed, since the array is null then.
			int n=pixels.Length;
			byte[] bytes = (byte[])ArrayFactory.Create(typeof(Byte), n);
			// depth must be 8 or less; for example depth 4 shifts right by 4, so gray 255 becomes
			// 15.
			int shift = 8-depth;
			for (int i=0;i<n;i++) 
			{
				bytes[i]=(byte)(ColorGray.ToGray(pixels[i]).Value>>shift);
			}
			// Hands the grabbed array back to the factory and drops the cached grabber, so a later
			// call grabs a fresh array.
			ArrayFactory.ReUse(pixels);
			pixelGrabberReference = null;
			return bytes;
		}

		/// <summary>
		/// Returns the pixels as 16 bit gray values shifted up to the given depth.
		/// </summary>
		/// <param name="depth"></param>
		/// <returns></returns>
		public UInt16[] GetPixelsShortGray(int depth)
		{
			PixelGrabber g = Grabber;
			if (g != null) 
			{
				g.Format=PixelFormat.Format32bppPArgb;
			}
			uint[] pixels=(uint[])Pixels;
			int n=pixels.Length;
			UInt16[] shorts = (UInt16[])ArrayFactory.Create(typeof(UInt16), n);
			// Equal to depth - 8, so depth 12 shifts left by 4 (255 becomes 4080); depth must be
			// at least 8.
			int shift = 8-(16-depth);
			for (int i=0;i<n;i++) 
			{
				shorts[i]=(UInt16)(ColorGray.ToGray(pixels[i]).Value<<shift);
			}
			ArrayFactory.ReUse(pixels);
			pixelGrabberReference = null;
			return shorts;
		}
	}
}
