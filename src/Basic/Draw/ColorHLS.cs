using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
	/// <summary>
	/// Class for transforming RGB triple values to an HLS triple (hue, lightness,
	/// saturation).
	/// </summary>
	public sealed class ColorHLS
	{
		#region members
		/// <summary>
		/// Hue is in degrees, 0 up to 360. Lightness, saturation and alpha are fractions from 0 to
		/// 1, which is what the Color setter produces.
		/// </summary>
		private float hue;
		private float lightness;
		private float saturation;
		private float alpha;
		#endregion

		#region properties
		/// <summary>
		/// Gets or sets the hue.
		/// </summary>
		/// <value>The hue.</value>
		public float Hue
		{
			get { return hue; }
			set { hue = value; }
		}

		/// <summary>
		/// Gets or sets the lightness.
		/// </summary>
		/// <value>The lightness.</value>
		public float Lightness
		{
			get { return lightness; }
			set { lightness = value; }
		}

		/// <summary>
		/// Gets or sets the saturation.
		/// </summary>
		/// <value>The saturation.</value>
		public float Saturation
		{
			get { return saturation; }
			set { saturation = value; }
		}

		/// <summary>
		/// Gets or sets the alpha.
		/// </summary>
		/// <value>The alpha.</value>
		public float Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		/// <summary>
		/// The RGB char triplet from this HLS
		/// </summary>
		/// <value>The color.</value>
		public Color Color
		{
			get
			{
				float r, g, b;
				ConvertHLStoRGB(hue, lightness, saturation, out r, out g, out b);
				// Each component is scaled to 0..255 and truncated, so 0.5 becomes 127.
				// Color.FromArgb throws for results outside 0..255, so every component must stay
				// within 0..1.
				return Color.FromArgb((int)(alpha * 255), (int)(r * 255),
					(int)(g * 255), (int)(b * 255));
			}
			set
			{
				// Normalize the 8-bit channels to 0..1 before converting.
				float r = value.R/255f;
				float g = value.G/255f;
				float b = value.B/255f;
				ConvertRGBtoHLS(r, g, b, out hue, out lightness, out saturation);
				alpha = value.A/255f;
			}
		}
		#endregion

		#region constructors
		/// <summary>
		/// Initializes this HLS with h = 0, l = 0, s = 0
		/// </summary>
		public ColorHLS() : this(0, 0, 0)
		{
		}

		/// <summary>
		/// Initializes this HLS with the specified h, l and s
		/// </summary>
		/// <param name="h">The hue</param>
		/// <param name="l">The lightness</param>
		/// <param name="s">The saturation</param>
		public ColorHLS(float h, float l, float s)
		{
			hue = h;
			lightness = l;
			saturation = s;
			alpha = 1;
		}
		
		/// <summary>
		/// Initializes the hls with color
		/// </summary>
		/// <param name="c">Color to transform to hls</param>
		public ColorHLS(Color c)
		{
			// The Color setter fills hue, lightness, saturation and alpha, so no field is left at
			// its default.
			Color = c;
		}
		#endregion

		#region Conversion methods
		/// <summary>
		/// Gets the aRGB representation of the color
		/// </summary>
		/// <returns></returns>
		public int ToArgb()
		{
			float r, g, b;
			ConvertHLStoRGB(hue, lightness, saturation, out r, out g, out b);
			// Packs the components as AARRGGBB. With alpha 1, 255 << 24 sets the sign bit, so
			// opaque colours give a negative int.
			return (int)(alpha * 255) << 24 | (int)(r * 255) << 16 | (int)(g * 255) << 8 | (int)(b * 255);
		}
		
		/// <summary>
		/// Converts an RGB value to an HLS using the standard transformation values
		/// </summary>
		/// <param name="r">The red value</param>
		/// <param name="g">The green value</param>
		/// <param name="b">The blue value</param>
		/// <param name="h">The resulting hue</param>
		/// <param name="l">The resulting lightness</param>
		/// <param name="s">The resulting saturation</param>
		private static void ConvertRGBtoHLS(float r, float g, float b, out float h, out float l, out float s)
		{
			float max = Math.Max(Math.Max(r, g), b);
			float min = Math.Min(Math.Min(r, g), b);

			// An achromatic colour has no defined hue, so hue and saturation are 0 and lightness
			// is the common value.
			if (Compare.Equals(max, min))
			{
				h = 0;
				l = max;
				s = 0;
				return;
			}

			float n1;
			float l_m_s = (max + min)/2.0f;
			// The saturation formula depends on which half the lightness is in. For example, max 1
			// and min 0.5 give lightness 0.75 and saturation 0.5 / (2 - 1.5) = 1.
			if (l_m_s < 0.5f)
			{
				n1 = (max - min)/(max + min);
			}
			else
			{
				n1 = (max - min)/(2f - (max + min));
			}
			
			// These are each channel's distance below the maximum, scaled by the range. The hue is
			// read from the two channels that are not the maximum.
			float d1 = ((max - r)/(max - min));
			float d2 = ((max - g)/(max - min));
			float d3 = ((max - b)/(max - min));

			float hue;

			// On ties, red is checked first, then green. With r = g = 1 and b = 0, the red branch
			// gives hue 60.
			if (r == max)
				hue = d3 - d2;
			else if (g == max)
				hue = 2f + (d1 - d3);
			else if (b == max)
				hue = 4f + (d2 - d1);
			else
				hue = 0;

			// Sextant units become degrees. The magenta side comes out negative and is wrapped
			// into 0..360.
			hue *= 60;

			if (hue < 0)
				hue += 360;

			h = hue;
			l = l_m_s;
			s = n1;
		}

		/// <summary>
		/// Converts an HLS value to an RGB using the standard conversion values
		/// </summary>
		/// <param name="h">The hue</param>
		/// <param name="l">The lightness</param>
		/// <param name="s">The saturation</param>
		/// <param name="r">The resulting red value</param>
		/// <param name="g">The resulting green value</param>
		/// <param name="b">The resulting blue value</param>
		private static void ConvertHLStoRGB(float h, float l, float s, out float r, out float g, out float b)
		{
			// With zero saturation every channel equals the lightness, whatever the hue.
			if (Compare.Equals(s, 0))
			{
				r = l;
				g = l;
				b = l;
				return;
			}

			float l_m_s;
			// l_m_s is the largest component value and l_p_s the smallest. For example, l = 0.5
			// and s = 1 give 1 and 0.
			if (l <= 0.5f)
			{
				l_m_s = l*(1f + s);
			}
			else
			{
				l_m_s = l + s - l*s;
			}

			float l_p_s = 2*l - l_m_s;

			// Red is sampled 120 degrees ahead of the hue and blue 120 degrees behind it.
			r = ComponentValue(l_p_s, l_m_s, h + 120);
			g = ComponentValue(l_p_s, l_m_s, h);
			b = ComponentValue(l_p_s, l_m_s, h - 120);
		}

		/// <summary>
		/// Evaluates the value for a component
		/// </summary>
		/// <param name="n1">The first component value</param>
		/// <param name="n2">The second component value</param>
		/// <param name="hue">The hue</param>
		/// <returns></returns>
		private static float ComponentValue(float n1, float n2, float hue)
		{
			// Only one turn is corrected, so the hue passed in must lie within -360..720.
			if (hue > 360)
				hue -= 360;
			if (hue < 0)
				hue += 360;
			float value;
			// The component ramps up over 0..60, holds its maximum to 180, ramps down over
			// 180..240 and holds its minimum after that.
			if (hue < 60)
			{
				value = n1 + (n2 - n1)*hue/60.0f;
			}
			else if (hue < 180)
				value = n2;
			else if (hue < 240)
				value = n1 + (n2 - n1)*(240 - hue)/60.0f;
			else
				value = n1;

			return value;
		}

		/// <summary>
		/// Determines whether the specified object is equal to this one.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>
		/// true if the specified object is equal to this one; otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			ColorHLS other = obj as ColorHLS;
			return other != null &&
				Compare.Equals(other.Hue, Hue) &&
				Compare.Equals(other.Lightness, Lightness) &&
				Compare.Equals(other.Saturation, Saturation) &&
				Compare.Equals(other.Alpha, Alpha);
		}

		/// <summary>
		/// Provides a hash function for this type.
		/// </summary>
		/// <returns>This object's hash code.</returns>
		public override int GetHashCode()
		{
			// The hash is built from the sum, so colours whose four components add up to the same
			// total share a hash.
			return (Hue + Lightness + Saturation + Alpha).GetHashCode();
		}
		#endregion

		#region ToString methods
		/// <summary>
		/// String representation of this object.
		/// </summary>
		/// <returns>
		/// String that represents this <see cref="ColorHLS"/>.
		/// </returns>
		public override string ToString()
		{
			return ObjectInfo.ToString(this);
		}
		#endregion
	}
}
