using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
	/// <summary>
	/// Represents a colorscale built of red, green, blue components;
	/// The scale's values are normalized to the range [0, 1];
	/// they can be retrieved by the this indexer.
	/// All parameters in the class are in 8-bit [0, 255].
	/// </summary>
	public sealed class ColorScale : ICloneable, IDisposable
	{
		#region Private members
		/// <summary>
		/// ColorScale name
		/// </summary>
		private string name;
		/// <summary>
		/// RGB samples hold values 0..255 keyed by position. All three channels are created
		/// together, so testing red alone tells whether the scale is empty.
		/// </summary>
		private SampledFunction red;
		private SampledFunction green;
		private SampledFunction blue;
		private bool hls;
		/// <summary>
		/// The HLS functions are derived from the RGB samples. They are dropped on every change and
		/// rebuilt lazily.
		/// </summary>
		private SampledFunction hue;
		private SampledFunction lightness;
		private SampledFunction saturation;
		#endregion

		#region Public properties
		/// <summary>
		/// true if this scale is empty
		/// </summary>
		public bool IsEmpty
		{
			get { return red == null && green == null && blue == null; }
		}

		/// <summary>
		/// Gets the positions.
		/// </summary>
		/// <returns></returns>
		public float[] GetPositions()
		{
			// The scale must not be empty. All channels share the positions of the red samples.
			int size = red.Size;
			float[] values = new float[size];
			for (int i = 0; i < size; i++)
			{
				values[i] = red.Samples[i].X;
			}
			return values;
		}

		/// <summary>
		/// Re-scales the X axis in this scale
		/// </summary>
		/// <param name="offset">The x-offset.</param>
		/// <param name="scale">The x scaling factor</param>
		public void ReScaleX(float offset, float scale)
		{
			if (red != null)
			{
				// Green and blue are non-null whenever red is, because the indexer creates all
				// three together.
				red.ReScaleX(offset, scale);
				green.ReScaleX(offset, scale);
				blue.ReScaleX(offset, scale);
			}
			
			// accumulate the re-scaling
			offsetX += offset*scaleX;
			scaleX *= scale;
			ClearHLSCache();
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="ColorScale"/> is hls.
		/// </summary>
		/// <value><c>true</c> if hls; otherwise, <c>false</c>.</value>
		public bool HLS
		{
			get { return hls; }
			set { hls = value; }
		}
		#endregion

		#region ColorScale constructors
		/// <summary>
		/// Initializes this ColorScale empty
		/// </summary>
		public ColorScale(bool isHls) : this(Color.Empty, Color.Empty, isHls)
		{
		}

		/// <summary>
		/// Initializes this ColorScale with 'low' mapped
		/// to index [0] and 'high' to index [255]
		/// </summary>
		/// <param name="low">The lowest value</param>
		/// <param name="high">The highest value</param>
		public ColorScale(Color low, Color high) : this(low, high, false)
		{
		}

		/// <summary>
		/// Initializes this ColorScale witgh 'low' mapped
		/// to index [0] and 'high' to index [255]
		/// </summary>
		/// <param name="low">The lowest value</param>
		/// <param name="high">The highest value</param>
		/// <param name="isHls">The isHls.</param>
		public ColorScale(Color low, Color high, bool isHls)
		{
			hls = isHls;
			name = null;
			red = null;
			green = null;
			blue = null;
			hue = null;
			lightness = null;
			saturation = null;
			offsetX = 0;
			scaleX = 1;
			// The setter ignores Color.Empty, so ColorScale(bool) leaves the scale empty.
			this[0] = low;
			this[1] = high;
		}
		#endregion

		#region index operators
		/// <summary>
		/// Gets or sets the <see cref="Color"/> with the specified normalized position.
		/// </summary>
		public Color this[float normalizedPosition]
		{
			get
			{
				if (IsEmpty)
				{
					return Color.Empty;
				}

				// A position out of range is only logged; the lookup still goes ahead.
				if (!Utils.IsBounded(offsetX, normalizedPosition, offsetX + scaleX))
				{
					JLog.Error = string.Format(@"normalizedPosition:{0} out of bounds ({1}, {2})", normalizedPosition,
											   offsetX, offsetX + scaleX);
				}

				Color color;
				if (HLS)
				{
					ComposeHLSCache();
					// ColorHLS starts with alpha 1, so colours from the HLS path are always
					// opaque.
					color = new ColorHLS(hue[normalizedPosition], lightness[normalizedPosition], saturation[normalizedPosition]).Color;
				}
				else
				{
					// Each channel is interpolated separately and then rounded to the nearest
					// byte.
					color = Color.FromArgb((int)Math.Round(red[normalizedPosition]),
					                       (int)Math.Round(green[normalizedPosition]),
					                       (int)Math.Round(blue[normalizedPosition]));
				}
				return color;
			}
			set
			{
				// Assigning an empty colour is a no-op; it does not clear anything.
				if (value.IsEmpty)
				{
					return;
				}

				if (!Utils.IsBounded(offsetX, normalizedPosition, offsetX + scaleX))
				{
					JLog.Error = string.Format(@"normalizedPosition:{0} out of bounds ({1}, {2})", normalizedPosition,
											   offsetX, offsetX + scaleX);
				}

				if (red == null)
				{
					red = new SampledFunction();
				}

				if (green == null)
				{
					green = new SampledFunction();
				}

				if (blue == null)
				{
					blue = new SampledFunction();
				}

				red[normalizedPosition] = value.R;
				green[normalizedPosition] = value.G;
				blue[normalizedPosition] = value.B;

				// The derived HLS functions no longer match the RGB samples.
				ClearHLSCache();
			}
		}
		#endregion

		/// <summary>
		/// Clears the HLS cache.
		/// </summary>
		private void ClearHLSCache()
		{
			if (hue != null)
			{
				hue.Dispose();
				hue = null;
			}

			if (lightness != null)
			{
				lightness.Dispose();
				lightness = null;
			}

			if (saturation != null)
			{
				saturation.Dispose();
				saturation = null;
			}
		}

		/// <summary>
		/// Composes the HLS cache.
		/// </summary>
		private void ComposeHLSCache()
		{
			// The cache is rebuilt only when all three HLS functions are null, as ClearHLSCache
			// leaves them.
			if (hue == null && lightness == null && saturation == null)
			{
				hue = new SampledFunction();
				lightness = new SampledFunction();
				saturation = new SampledFunction();

				PointF[] redSamples = red.Samples;
				PointF[] greenSamples = green.Samples;
				PointF[] blueSamples = blue.Samples;
				int size = red.Size;
				for (int i = 0; i < size; i++)
				{
					// Each RGB sample is truncated to an integer, then converted to HLS at the
					// same position.
					Color rgbColor = Color.FromArgb((int)redSamples[i].Y, (int)greenSamples[i].Y, (int)blueSamples[i].Y);
					ColorHLS hlsColor = new ColorHLS(rgbColor);
					float position = redSamples[i].X;
					hue[position] = hlsColor.Hue;
					lightness[position] = hlsColor.Lightness;
					saturation[position] = hlsColor.Saturation;
				}
			}
		}

		/// <summary>
		/// Transforms this ColorScale into an array of uints.
		/// Each element in the array represents the color map argb value
		/// </summary>
		/// <returns>color map</returns>
		/// <param name="scaleLength">The scale len.</param>
		public uint[] ToArgb(int scaleLength)
		{
			if (IsEmpty)
			{
				return null;
			}

			// For a table of 256 entries, delta is 1/255, so the last entry samples position 1.
			float delta = 1f/(scaleLength - 1);
			
			// The temporary sample buffers go back to the pool; the returned table does not.
			uint[] argb = (uint[])ArrayFactory.Create(typeof(uint), scaleLength);
			if (HLS)
			{
				ComposeHLSCache();

				float[] huesamples = (float[])ArrayFactory.Create(typeof(float), scaleLength);
				hue.Resample(huesamples, scaleLength, 0, 360, 0, delta, 1, PointF.Empty);

				float[] lightnesssamples = (float[])ArrayFactory.Create(typeof(float), scaleLength);
				lightness.Resample(lightnesssamples, scaleLength, 0, 1, 0, delta, 1, PointF.Empty);

				float[] saturationsamples = (float[])ArrayFactory.Create(typeof(float), scaleLength);
				saturation.Resample(saturationsamples, scaleLength, 0, 1, 0, delta, 1, PointF.Empty);

				// Resample
				for (uint i = 0; i < scaleLength; i++)
				{
					ColorHLS hlsColor = new ColorHLS(huesamples[i], lightnesssamples[i], saturationsamples[i]);
					// Converts RGB value to ARGB value (always opaque)
					argb[i] = unchecked((uint) (0xff000000 | (uint) (hlsColor.ToArgb() & 0x00ffffff)));
				}

				ArrayFactory.ReUse(huesamples);
				ArrayFactory.ReUse(lightnesssamples);
				ArrayFactory.ReUse(saturationsamples);
			}
			else
			{
				// Resample RGB
				byte[] redsamples = (byte[])ArrayFactory.Create(typeof(byte), scaleLength);
				red.Resample(redsamples, scaleLength, 0, 255, 0, delta, 1, PointF.Empty);

				byte[] greensamples = (byte[])ArrayFactory.Create(typeof(byte), scaleLength);
				green.Resample(greensamples, scaleLength, 0, 255, 0, delta, 1, PointF.Empty);

				byte[] bluesamples = (byte[])ArrayFactory.Create(typeof(byte), scaleLength);
				blue.Resample(bluesamples, scaleLength, 0, 255, 0, delta, 1, PointF.Empty);

				// Resample
				for (uint i = 0; i < scaleLength; i++)
				{
					// Converts RGB value to ARGB value (always opaque)
					argb[i] = unchecked((uint)(
						(uint)0xff << 24 |
						((uint)redsamples[i]) << 16 |
						((uint)greensamples[i]) << 8 |
						((uint)bluesamples[i])));
				}

				ArrayFactory.ReUse(redsamples);
				ArrayFactory.ReUse(greensamples);
				ArrayFactory.ReUse(bluesamples);
			}

			return argb;
		}
		#region ICloneable implementation
		/// <summary>
		/// Creates a copy of this instance with cloned sampled functions
		/// </summary>
		/// <returns>A copy of this instance.</returns>
		public object Clone()
		{
			// MemberwiseClone shares the function references, so each one is cloned. Otherwise
			// disposing one copy would dispose the other's data. The disposed flag is copied as it
			// stands.
			ColorScale copy = (ColorScale)MemberwiseClone();
			if (red != null)
			{
				copy.red = red.Clone() as SampledFunction;
			}
			if (green != null)
			{
				copy.green = green.Clone() as SampledFunction;
			}
			if (blue != null)
			{
				copy.blue = blue.Clone() as SampledFunction;
			}
			if (hue != null)
			{
				copy.hue = hue.Clone() as SampledFunction;
			}
			if (lightness != null)
			{
				copy.lightness = lightness.Clone() as SampledFunction;
			}
			if (saturation != null)
			{
				copy.saturation = saturation.Clone() as SampledFunction;
			}
			return copy;
		}
		#endregion

		#region Equals methods
		/// <summary>
		/// Determines whether the specified object is equal to the current
		/// <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified object is equal to the current
		/// <see cref="T:System.Object"/>; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param>
		public override bool Equals(object obj)
		{
			ColorScale other = obj as ColorScale;
			if (other == null)
			{
				return false;
			}
			else if (ReferenceEquals(this, other) || ( IsEmpty && other.IsEmpty ))
			{
				return true;
			}
			else
			{
				// Only the RGB functions, the HLS flag and the name are compared; offsetX and
				// scaleX are not.
				return !IsEmpty && !other.IsEmpty &&
				       hls.Equals(other.hls) &&
				       red.Equals(other.red) &&
				       green.Equals(other.green) &&
				       blue.Equals(other.blue) &&
				       Compare.Equals(name, other.name);
			}
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		public override int GetHashCode()
		{
			if (!IsEmpty)
			{
				return red.GetHashCode() ^ green.GetHashCode() ^ blue.GetHashCode();
			}
			else
			{
				return base.GetHashCode();
			}
		}
		#endregion

		#region ToString methods
		/// <summary>
		/// String representation of this object.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ObjectInfo.ToString(this);
		}
		#endregion

		#region Dispose members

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
		public bool IsDisposed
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
			// Repeated calls do nothing after the first.
			if (!IsDisposed)
			{
				// resource cleanup
				if (red != null)
				{
					red.Dispose();
					red = null;
				}

				if (green != null)
				{
					green.Dispose();
					green = null;
				}

				if (blue != null)
				{
					blue.Dispose();
					blue = null;
				}

				if (hue != null)
				{
					hue.Dispose();
					hue = null;
				}

				if (lightness != null)
				{
					lightness.Dispose();
					lightness = null;
				}

				if (saturation != null)
				{
					saturation.Dispose();
					saturation = null;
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
		~ColorScale()
		{
			// An exception escaping a finalizer would end the process, so it is logged instead.
			try 
			{ 
				Dispose(false); 
			}
			catch(Exception ex)
			{
				JLog.Error = ex;
			}
		}

		#endregion

		#region private variables
		/// <summary>
		/// Valid positions lie in [offsetX, offsetX + scaleX], which starts as [0, 1].
		/// </summary>
		float offsetX;
		float scaleX;
		#endregion
	}
}
