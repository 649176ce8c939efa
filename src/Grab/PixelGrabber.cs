using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Grab
{
	/// <summary>
	/// Represent a pixel container and a pixel sink(reader).
	/// </summary>
	/// <remarks>
	/// The PixelGrabber class uses an IPixelSink to
	/// receive pixel data from a Bitmap object, and a property for retrieving
	/// pixels from that Bitmap.
	/// 
	/// The default sink converts a bitmap to a 1-dimensional array of
	/// pixels as unsigned 32 bit integer, where all of the bits are used.
	/// </remarks>
	public class PixelGrabber
	{
		class DefaultPixelSink : IPixelSink
		{
			private PixelGrabber     pixelGrabber;
			private System.Array     pixels;

			public DefaultPixelSink(PixelGrabber pg)
			{
				this.pixelGrabber		 = pg;
			}

			virtual public System.Array Pixels
			{
				get 
				{
					return pixels;
				}
			}	
			
			/// <summary>
			/// Copies a rectangle of source pixels into the pixel array.
			/// </summary> 
			virtual public void Push(int srcX, int srcY, int srcWidth, int srcHeight,
									 System.Array srcPixels,int startIndex, int scanSize)
			{
				lock (this) 
				{
					// Sized from the first push to the full bitmap, using the element type of the
					// pushed array.
					if (pixels==null)
					{
						pixels = (System.Array)ArrayFactory.Create(
							srcPixels.GetType().GetElementType(),
							pixelGrabber.Width * pixelGrabber.Height);
					}
					if (pixels!=null) 
					{
						// Rows are copied one at a time so a partial rectangle lands at its place
						// in the full-width array; scanSize is the source row stride.
						int destOffset = srcY * pixelGrabber.Width + srcX;
						for (int j = srcHeight ; j > 0; j--) 
						{
							System.Array.Copy(srcPixels, startIndex, pixels, destOffset, srcWidth);
							startIndex  += scanSize;
							destOffset  += pixelGrabber.Width;
						}
					}
				}
			}
		}


		private Bitmap				bitmap;
		
		private PixelFormat			format;

		private IPixelSink			pixelSink;

		private bool				grabbed = false;


		/// <summary>
		/// The sink that receives the grabbed pixels.
		/// </summary>
		public IPixelSink PixelSink
		{
			get 
			{
				lock (this) 
				{
					if (pixelSink == null) 
					{
						// Goes through the setter, so a sink set later replaces the default and
						// Pixels then returns null.
						PixelSink = new DefaultPixelSink(this);
					}
					return pixelSink;
				}
			}
			set 
			{
				this.pixelSink = value;
			}
		}

		/// <summary>
		/// PixelFormat.
		/// </summary>
		public virtual PixelFormat Format
		{
			get
			{
				return format;
			}
			set
			{
				if (this.format != value)
				{
					// A format change forces a new grab, but the default sink keeps its first
					// array and writes over it.
					this.grabbed = false;
					this.format = value;
				}
			}
		}

		/// <summary>
		/// Width
		/// </summary>
		/// <returns></returns>
		public virtual int Width
		{
			get
			{
				
				if (bitmap != null) 
				{
					return this.bitmap.Width;
				}
				// -1 means there is no bitmap; the default sink would then size its array from
				// these values.
				return -1;
			}
		}

		/// <summary>
		/// Height
		/// </summary>
		/// <returns></returns>
		public virtual int Height
		{
			get
			{
				if (bitmap != null) 
				{
					return this.bitmap.Height;
				}
				return -1;
			}
		}

		/// <summary>
		/// Pixels
		/// </summary>
		/// <returns></returns>
		public virtual System.Array Pixels
		{
			get
			{ 
				lock (this) 
				{
					GrabPixels();
					if (PixelSink is DefaultPixelSink) 
					{
						return ((DefaultPixelSink)PixelSink).Pixels;
					}
					return null;
				}
			}
		}

		protected internal int imageWidth = -1;


		protected internal int imageHeight = -1;

		public PixelGrabber(Bitmap ip, PixelFormat fmt)
		{
			bitmap = ip;
			Format = fmt;
		}

		/// <summary>
		/// The grabPixels method retrieves the pixels from the Bitmap object
		/// and pushes them into the pixel sink.
		/// </summary>
		/// <remarks>
		/// Grabs a slice of pixels (rectangle).
		/// </remarks>
		/// <returns>true.</returns>
		private unsafe bool GrabPixels()
		{
			if (!grabbed && bitmap != null)
			{
		
				Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

				// The format passed here decides the pixel layout, so every element is one 32-bit
				// value only when a 32 bpp format is used.
				BitmapData bitmapData = 
					bitmap.LockBits(rect, ImageLockMode.ReadOnly, this.Format);
				
				uint * p = (uint *)(void*)bitmapData.Scan0;
				int count = bitmapData.Width * bitmapData.Height;
				uint[] pixels = (uint[]) ArrayFactory.Create(typeof(UInt32), count);
				// Reads the pixels as one run, which assumes the stride equals the width times 4
				// with no row padding; that holds for 32 bpp formats.
				for (int i=0;i<count;i++) 
				{
					pixels[i]=*p++;
				}
				// Unlocks before pushing, so a slow or failing sink cannot leave the bitmap
				// locked.
				bitmap.UnlockBits(bitmapData);
				try 
				{
					PixelSink.Push(rect.X, rect.Y, rect.Width, rect.Height,pixels,0, rect.Width);
				}
				catch(Exception e)
				{
					JLog.Error=e;
				}
				// Marked grabbed even when the push failed, so the failure is not retried until
				// the format changes.
				grabbed = true;
			}
			return grabbed;
		}
	}
}
