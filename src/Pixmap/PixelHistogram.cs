#region

using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	#region

	#endregion

	/// <summary>A histogram which analyzes the pixel data of a 'pixmap' in order to get some statistical information.</summary>
	public class PixelHistogram : IDisposable
	{
		/// <summary>default nr.</summary>
		private const int MAX_BINS = 4096;

		/// <summary>subsample grid.</summary>
		private const int SUBSAMPLE_GRID = 64;

		/// <summary>the number of samples in this histogram.</summary>
		private int numberOfSamples;

		private bool disposed;
		private uint[] bins;
		private int maximum;
		private int minimum;
		private int numberOfBins;
		/// <summary>
		/// Each bin covers 1 &lt;&lt; scaleShift pixel values; 16 bit data with 4096 bins gives
		/// shift 4, so 16 values per bin.
		/// </summary>
		private int scaleShift;
		private PixelStatistics statistics;

		/// <summary>read-only.</summary>
		public virtual PixelStatistics PixelStatistics
		{
			get
			{
				// Results are computed on first read and cached through the Valid flag.
				if (statistics.Valid) return statistics;
				// With no samples the statistics stay invalid and zero, which also avoids dividing
				// by zero below.
				if (numberOfSamples == 0) return statistics;
				statistics.Samples = numberOfSamples;

				//compute it.
				uint cum = 0;
				float tot = 0;
				int found = 0;
				for (int bin = 0; bin < numberOfBins; bin++)
				{
					// Mean and total are summed in bin units and are scaled back to pixel values
					// further down.
					tot += bin * (float) bins[bin];
					cum += bins[bin];

					float relbin = (float) cum/numberOfSamples;
					// Each percentile is the first bin where the running share rises above the
					// level; the found checks let each level be set only once and in rising order.
					if (found < 1 && 0.01 < relbin)
					{
						found = 1;
						statistics.Percent01 = bin;
					}
					if (found < 5 && 0.05 < relbin)
					{
						found = 5;
						statistics.Percent05 = bin;
					}
					if (found < 10 && 0.10 < relbin)
					{
						found = 10;
						statistics.Percent10 = bin;
					}
					if (found < 20 && 0.20 < relbin)
					{
						found = 20;
						statistics.Percent20 = bin;
					}
					if (found < 30 && 0.30 < relbin)
					{
						found = 30;
						statistics.Percent30 = bin;
					}
					if (found < 40 && 0.40 < relbin)
					{
						found = 40;
						statistics.Percent40 = bin;
					}
					if (found < 50 && 0.50 < relbin)
					{
						found = 50;
						statistics.Percent50 = bin;
					}
					if (found < 60 && 0.60 < relbin)
					{
						found = 60;
						statistics.Percent60 = bin;
					}
					if (found < 70 && 0.70 < relbin)
					{
						found = 70;
						statistics.Percent70 = bin;
					}
					if (found < 80 && 0.80 < relbin)
					{
						found = 80;
						statistics.Percent80 = bin;
					}
					if (found < 90 && 0.90 < relbin)
					{
						found = 90;
						statistics.Percent90 = bin;
					}
					if (found < 95 && 0.95 < relbin)
					{
						found = 95;
						statistics.Percent95 = bin;
					}
					if (found < 99 && 0.99 < relbin)
					{
						found = 99;
						statistics.Percent99 = bin;
					}
				}

				statistics.Minimum = minimum;
				statistics.Mean = tot/numberOfSamples;
				statistics.Total = tot;
				statistics.Maximum = maximum;

				// unscale
				float scale = 1 << scaleShift;
				statistics.Percent01 *= scale;
				statistics.Percent05 *= scale;
				statistics.Percent10 *= scale;
				statistics.Percent20 *= scale;
				statistics.Percent30 *= scale;
				statistics.Percent40 *= scale;
				statistics.Percent50 *= scale;
				statistics.Percent60 *= scale;
				statistics.Percent70 *= scale;
				statistics.Percent80 *= scale;
				statistics.Percent90 *= scale;
				statistics.Percent95 *= scale;
				statistics.Percent99 *= scale;
				statistics.Mean *= scale;
				statistics.Total *= scale;

				statistics.Valid = true;

				return statistics;
			}
		}

		/// <summary>read-only.</summary>
		public virtual SampledFunction Function
		{
			get
			{
				lock (this)
				{
					var function = new SampledFunction();

					for (int bin = 0; bin < numberOfBins; bin++)
						function[bin << scaleShift] = bins[bin];

					return function;
				}
			}
		}

		/// <summary>Constructs a histogram.</summary>
		/// <param name="pixmap">source data.</param>
		/// <param name="skipEdges">if the first and last bin need to be skipped.</param>
		/// <param name="subSample">if the histo should be subsampled.</param>
		public PixelHistogram(IPixMap pixmap, bool skipEdges, bool subSample) : this(pixmap, Rectangle.Empty, skipEdges, subSample, MAX_BINS)
		{
		}

		/// <summary>Constructs a histogram.</summary>
		/// <param name="pixmap">source data.</param>
		/// <param name="roi">the region of interest.</param>
		/// <param name="skipEdges">if the first and last bin need to be skipped.</param>
		/// <param name="subSample">if the histo should be subsampled.</param>
		public PixelHistogram(IPixMap pixmap, Rectangle roi, bool skipEdges, bool subSample) : this(pixmap, roi, skipEdges, subSample, MAX_BINS)
		{
		}

		/// <summary>Constructs a histogram for a given pixmap.</summary>
		/// <param name="pixmap">source data.</param>
		/// <param name="roi">the area to analyze. If <code>Rectangle.empty</code> the complete pixmap is used.</param>
		/// <param name="skipEdges">if the first and last bin need to be skipped.</param>
		/// <param name="subSample">if the histo should be subsampled.</param>
		/// <param name="maxBinCount">the maximum nr of bins to be used.</param>
		public PixelHistogram(IPixMap pixmap, Rectangle roi, bool skipEdges, bool subSample, int maxBinCount)
		{
			// An empty region means the whole pixmap.
			if (roi.IsEmpty)
				roi = new Rectangle(Point.Empty, pixmap.Size);

			statistics = new PixelStatistics();
			minimum = int.MaxValue;
			maximum = 0;

			// Access and DeAccess bracket the pixel read; an exception in between skips DeAccess.
			pixmap.Access();

			Array pixels = pixmap.Pixels;

			int bitsStored = pixmap.BitsStored;
			int sampleDepth = pixmap.SampleDepth;
			// Mask keeps only the sample bits; a depth of 12 gives 0xFFF.
			uint mask = (1u << sampleDepth) - 1;

			// determine the number of bins
			numberOfBins = 1 << sampleDepth;
			scaleShift = 0;

			// Halve the bins until they fit; 16 bits means 65536 bins, and 4 halvings reach 4096.
			while (numberOfBins > maxBinCount)
			{
				scaleShift++;
				numberOfBins >>= 1;
			}

			bins = (uint[]) ArrayFactory.Create(typeof (uint), numberOfBins);
			Basic.DataConverter.Clear(bins, 0);
			numberOfSamples = 0;

			int subsampleX = subSample ? Math.Max(1, roi.Width/SUBSAMPLE_GRID) : 1;
			int subsampleY = subSample ? Math.Max(1, roi.Height/SUBSAMPLE_GRID) : 1;

			int minX = roi.X;
			int minY = roi.Y;
			int width = roi.Width;
			int height = roi.Height;

			if (pixels.GetType() == typeof (byte[]))
			{
				var bytes = (byte[]) pixels;

				for (int y = minY; y < minY + height; y += subsampleY)
				{
					// Offsets assume one array element per pixel with rows of the full pixmap
					// width, even when a smaller region is analysed.
					int yOff = y*pixmap.Size.Width;

					for (int x = minX; x < minX + width; x += subsampleX)
					{
						int offset = yOff + x;

						uint val = bytes[offset] & mask;

						if (val > maximum) maximum = (int) val;
						if (val < minimum) minimum = (int) val;

						bins[val >> scaleShift]++;
						numberOfSamples++;
					}
				}
			}
			else if (pixels.GetType() == typeof (ushort[]))
			{
				var shorts = (ushort[]) pixels;

				for (int y = minY; y < minY + height; y += subsampleY)
				{
					int yOff = y*pixmap.Size.Width;

					for (int x = minX; x < minX + width; x += subsampleX)
					{
						int offset = yOff + x;

						uint val = shorts[offset] & mask;

						if (val > maximum) maximum = (int) val;
						if (val < minimum) minimum = (int) val;

						bins[val >> scaleShift]++;
						numberOfSamples++;
					}
				}
			}
			else if (pixels.GetType() == typeof (uint[]))
			{
				SampleMode sampleMode = pixmap.SampleMode;

				var ints = (uint[]) pixels;
				int bitOffset = 0;

				for (int y = minY; y < minY + height; y += subsampleY)
				{
					int yOff = y*pixmap.Size.Width;

					for (int x = minX; x < minX + width; x += subsampleX)
					{
						int offset = yOff + x;

						// For packed data the bit offset moves by one sample depth per pixel and
						// wraps to 0 once it reaches bitsStored.
						if (sampleMode==SampleMode.Packed)
						{
							bitOffset += sampleDepth;
							if (bitOffset >= bitsStored) bitOffset = 0;
						}

						uint val = (ints[offset] & (mask << bitOffset)) >> bitOffset;

						if (val > maximum) maximum = (int) val;
						if (val < minimum) minimum = (int) val;

						bins[val >> scaleShift]++;
						numberOfSamples++;
					}
				}
			}

			// Dropping bins 0, 1 and the last one removes background and saturated pixels from the
			// counts. The check needs more than 4 bins so small histograms keep their data.
			if (skipEdges && numberOfBins > 4)
			{
				// The sample count is reduced too, so the percentiles are shares of the remaining
				// pixels; minimum and maximum still include the dropped values.
				numberOfSamples -= (int) bins[0];
				bins[0] = 0;

				numberOfSamples -= (int) bins[1];
				bins[1] = 0;

				numberOfSamples -= (int) bins[numberOfBins - 1];
				bins[numberOfBins - 1] = 0;
			}

			pixmap.DeAccess();
		}


		/// <summary>Constructs a histogram.</summary>
		/// <param name="pixels">source data.</param>
		/// <param name="pixelDepth">the depth.</param>
		/// <param name="skipEdges">if the first and last bin need to be skipped.</param>
		public PixelHistogram(Array pixels, int pixelDepth, bool skipEdges) : this(pixels, pixelDepth, skipEdges, MAX_BINS)
		{
		}

		/// <summary>Constructs a histogram.</summary>
		/// <param name="pixels">source data.</param>
		/// <param name="pixelDepth">the depth.</param>
		/// <param name="skipEdges">if the first and last bin need to be skipped.</param>
		/// <param name="maxBinCount">the maximum nr of bins to be used.</param>
		public PixelHistogram(Array pixels, int pixelDepth, bool skipEdges, int maxBinCount)
		{
			statistics = new PixelStatistics();
			minimum = int.MaxValue;
			maximum = 0;

			// determine the number of bins
			uint mask = (1u << pixelDepth) - 1; // as unsigned int

			numberOfBins = 1 << pixelDepth;
			scaleShift = 0;

			while (numberOfBins > maxBinCount)
			{
				scaleShift++;
				numberOfBins >>= 1;
			}

			bins = (uint[]) ArrayFactory.Create(typeof (uint), numberOfBins);
			Basic.DataConverter.Clear(bins, 0);
			numberOfSamples = 0;

			// Array types other than byte, ushort and uint add no samples, which leaves the
			// statistics empty.
			if (pixels.GetType() == typeof (byte[]))
			{
				var bytes = (byte[]) pixels;

				foreach (byte value in bytes)
				{
					uint val = value & mask;

					if (val > maximum) maximum = (int) val;
					if (val < minimum) minimum = (int) val;

					bins[val >> scaleShift]++;
					numberOfSamples++;
				}
			}
			else if (pixels.GetType() == typeof (ushort[]))
			{
				var shorts = (ushort[]) pixels;

				foreach (ushort value in shorts)
				{
					uint val = value & mask;

					if (val > maximum) maximum = (int) val;
					if (val < minimum) minimum = (int) val;

					bins[val >> scaleShift]++;
					numberOfSamples++;
				}
			}
			else if (pixels.GetType() == typeof (uint[]))
			{
				var ints = (uint[]) pixels;

				foreach (uint value in ints)
				{
					uint val = value & mask;

					if (val > maximum) maximum = (int) val;
					if (val < minimum) minimum = (int) val;

					bins[val >> scaleShift]++;
					numberOfSamples++;
				}
			}

			if (skipEdges && numberOfBins > 4)
			{
				numberOfSamples -= (int) bins[0];
				bins[0] = 0;

				numberOfSamples -= (int) bins[1];
				bins[1] = 0;

				numberOfSamples -= (int) bins[numberOfBins - 1];
				bins[numberOfBins - 1] = 0;
			}
		}

		#region IDisposable Members

		/// <summary>Dispose the resources.</summary>
		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary><code>true</code> if disposed, <code>false</code> otherwise.</summary>
		protected bool IsDisposed
		{
			get { return disposed; }
		}

		/// <summary>Dispose the object.</summary>
		private void Dispose(bool disposing)
		{
			// Bins go back to the ArrayFactory pool once only; after that the histogram must not
			// be used.
			if (!IsDisposed)
			{
				if (bins != null)
				{
					ArrayFactory.ReUse(bins);
					bins = null;
				}

				if (disposing)
				{
					// Called only on explicit Dispose, because the finalizer path is already
					// running.
					GC.SuppressFinalize(this);
				}

				disposed = true;
			}
		}


		/// <summary>Tell the garbage collector that this object is freeable.</summary>
		~PixelHistogram()
		{
			Dispose(false);
		}

		#endregion
	}
}
