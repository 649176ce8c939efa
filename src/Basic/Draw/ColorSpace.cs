using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
	/// <summary>
	/// Quantized RGB color space mapping colors to color map indices.
	/// </summary>
	public class ColorSpace : IDisposable
	{
		public virtual int MapLength
		{
			get
			{
				// The default 6 x 6 x 6 space has 216 entries.
				return redSpace*greenSpace*blueSpace;
			}
		}

		public ColorSpace()
			: this(6, 6, 6)
		{
		}

		public ColorSpace(int aRedSpace, int aGreenSpace, int aBlueSpace)
		{
			redSpace = aRedSpace;
			greenSpace = aGreenSpace;
			blueSpace = aBlueSpace;
		}

		public virtual int GetMapIndexFor(Color c)
		{
			if(redLut == null)
			{
				ComposeLuts();
			}

			int red = c.R;
			int green = c.G;
			int blue = c.B;
			// The lookup tables are built on first use. The index is the sum of the red, green and
			// blue level offsets.
			return redLut[red] + greenLut[green] + blueLut[blue];
		}

		/// <summary>
		/// Gets index of color map corresponding to the given color components
		/// </summary>
		/// <param name="red">red 8 bit value</param>
		/// <param name="green">green 8 bit value</param>
		/// <param name="blue">blue 8 bit value</param>
		/// <returns>color map index corresponding to the color</returns>
		public virtual int GetMapIndexFor(int red, int green, int blue)
		{
			if(redLut == null)
			{
				ComposeLuts();
			}

			// The components must be 0..255 or the table lookup throws.
			return redLut[red] + greenLut[green] + blueLut[blue];
		}

		public virtual Color GetColorAt(int index)
		{
			// Get rgb values indexed by index
			float[] rgb = GetRGBAt(index);

			// Return the color at index "color map index"
			int red = (int)Math.Round(rgb[0]*255d);
			int green = (int)Math.Round(rgb[1]*255d);
			int blue = (int)Math.Round(rgb[2]*255d);
			return Color.FromArgb(red, green, blue);
		}

		private float[] GetRGBAt(int index)
		{
			// The position across the whole map picks the red level. For 6 x 6 x 6, index 215
			// gives position 1, red 6/5, which is clamped to 1.
			float position = ((float)index)/(MapLength - 1);

			float redFactor = ((float)greenSpace)*((float)blueSpace);
			// Removing whole red blocks leaves the offset within the green-blue block.
			while(index >= redFactor)
			{
				index = (int)(index - redFactor);
			}

			float greenPosition = ((float)index)/(redFactor - 1);

			float greenFactor = ((float)blueSpace);
			while(index >= greenFactor)
			{
				index = (int)(index - greenFactor);
			}

			float bluePosition = ((float)index)/(greenFactor - 1);
			float[] rgb = new float[3];
			// Each value is truncated to a level and then normalized. The top position yields
			// space/(space-1), so it is clamped below.
			rgb[0] = ((float)(int)(position*redSpace))/((redSpace - 1));
			rgb[1] = ((float)(int)(greenPosition*greenSpace))/((greenSpace - 1));
			rgb[2] = ((float)(int)(bluePosition*blueSpace))/((blueSpace - 1));
			if(rgb[0] > 1.0)
			{
				rgb[0] = 1.0f;
			}
			if(rgb[1] > 1.0)
			{
				rgb[1] = 1.0f;
			}
			if(rgb[2] > 1.0)
			{
				rgb[2] = 1.0f;
			}
			return rgb;
		}

		private void ComposeLuts()
		{
			redLut = (int[])ArrayFactory.Create(typeof(int), 256);
			greenLut = (int[])ArrayFactory.Create(typeof(int), 256);
			blueLut = (int[])ArrayFactory.Create(typeof(int), 256);
			// The 256 byte values are split into redSpace buckets, measured at each value's
			// centre. With 6 levels, 255 gives 255.5 * 6 / 256 = 5.99, which truncates to 5, and 5
			// * 36 = 180.
			float factor = redSpace/((float)256);
			for(int count = 0; count < 256; count++)
			{
				redLut[count] = ((int)((count + 0.5)*factor))*(blueSpace*greenSpace);
			}

			factor = greenSpace/((float)256);
			for(int count = 0; count < 256; count++)
			{
				greenLut[count] = ((int)((count + 0.5)*factor))*(blueSpace);
			}

			factor = blueSpace/((float)256);
			for(int count = 0; count < 256; count++)
			{
				blueLut[count] = ((int)((count + 0.5)*factor));
			}
		}

		int redSpace; 
		int greenSpace; 
		int blueSpace;

		int[] redLut; 
		int[] greenLut; 
		int[] blueLut;

		#region IDisposable Members

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Returns whether the object has been disposed
		/// </summary>
		protected bool IsDisposed
		{
			get { return disposed; }
		}
		private bool disposed = false;

		/// <summary>
		/// To be called by Dispose and Finalize
		/// </summary>
		/// <param name="disposing">True if explicitly disposing.</param>
		private void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				// resource cleanup
				if (redLut != null)
				{
					// The tables go back to the shared pool.
					ArrayFactory.ReUse(redLut);
					redLut = null;
				}

				if (greenLut != null)
				{
					ArrayFactory.ReUse(greenLut);
					greenLut = null;
				}

				if (blueLut != null)
				{
					ArrayFactory.ReUse(blueLut);
					blueLut = null;
				}

				// Tell the GC that the Finalize process no longer needs to be run.
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}

				disposed = true;
			}
		}

		/// <summary>
		/// Finalizers called by the GC thread
		/// </summary>
		~ColorSpace()
		{
			Dispose(false);
		}
		#endregion
	}
}
