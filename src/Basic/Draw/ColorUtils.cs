using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
	/// <summary>
	/// Color related utility functions
	/// </summary>
	public sealed class ColorUtils
	{
		#region Content color methods

		/// <summary>
		/// Gets random recognizable color.
		/// </summary>
		public static Color RandomColor
		{
			get
			{
				unchecked{
					// A new Random is seeded on each call, and Next's upper bound is exclusive, so
					// 0xffffff itself is never produced. Alpha is always opaque.
					uint hashcode = (uint)new Random(DateTime.UtcNow.Millisecond 
						+ TimeStamp.Next.GetHashCode()).Next(0x00ffffff);
					Color rc = Color.FromArgb((int)(0xff000000 | hashcode));
					return rc;
				}
			}
		}

		/// <summary>
		/// Gets random transparent color.
		/// </summary>
		public static Color RandomTransparentColor
		{
			get
			{
				// The alpha comes from Next(0x100), so it covers 0..255.
				Color rc = Color.FromArgb(Utils.Random.Next(0x100), RandomColor);
				return rc;
			}
		}
		#endregion

		#region Constructors
		private ColorUtils()
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// computes color 'Complement' [complementary color] to color 'c' 
		/// </summary>
		/// <param name="c">color to complement</param>
		/// <returns>complementary color</returns>
		public static Color Complement(Color c)
		{
			// Each channel is inverted; the result is always opaque, whatever the input alpha.
			return Color.FromArgb(~c.R & 0xff, ~c.G & 0xff, ~c.B & 0xff);
		}

		/// <summary>
		/// computes contrasting color to color 'c' -- same as hls color with reflected lightness
		/// </summary>
		/// <param name="c">color to found contrast to</param>
		/// <returns>contrasting color</returns>
		public static Color Contrast(Color c)
		{
			ColorHLS hls = new ColorHLS(c);
			// Lightness is shifted by one half and wrapped, so 0.3 becomes 0.8 and 0.7 becomes
			// 0.2.
			float l = hls.Lightness + 0.5f;
			if (l > 1f)
				l--;
			hls.Lightness = l;
			return hls.Color;
		}

		/// <summary>
		/// Creates shadow color according to input 'mainColor'
		/// </summary>
		/// <param name="mainColor">Color to calculate shadow of.</param>
		/// <returns>Shadow color.</returns>
		public static Color CreateShadowColor(Color mainColor)
		{
			int alpha = mainColor.A & 0xff;
			Color shadowColor;

			// Opaque input gets plain black or white; otherwise the shadow carries the input
			// alpha.
			if (alpha == 0xff)
			{
				// Colours with 8-bit luma above 128 get a black shadow, darker ones a white
				// shadow.
				if (GetGray(mainColor, 8) > 128)
					shadowColor = Color.Black;
				else
					shadowColor = Color.White;
			}
			else
			{
				if (GetGray(mainColor, 8) > 128)
					shadowColor = Color.FromArgb(alpha, Color.Black);
				else
					shadowColor = Color.FromArgb(alpha, Color.White);
			}
			return shadowColor;
		}

		/// <summary>
		/// Gets the shadow color.
		/// </summary>
		/// <returns></returns>
		public static Color CreateShadowColor(Brush brush)
		{
			Color main;
			if (brush is SolidBrush)
			{
				main = ((SolidBrush)brush).Color;
			}
			else if (brush is HatchBrush)
			{
				main = ((HatchBrush)brush).ForegroundColor;
			}
			else if (brush is LinearGradientBrush)
			{
				// Only the first gradient colour is used.
				main = ((LinearGradientBrush)brush).LinearColors[0];
			}
			else
			{
				// Brush types other than these three give Color.Empty.
				return Color.Empty;
			}
			return CreateShadowColor(main);
		}

		/// <summary>
		/// Gets the color of the brush.
		/// </summary>
		/// <param name="brush">The brush.</param>
		/// <returns></returns>
		public static Color GetColor(Brush brush)
		{
			Color color = Color.Empty;
			if (brush is SolidBrush)
			{
				color = ((SolidBrush)brush).Color;
			}
			else if (brush is HatchBrush)
			{
				color = ((HatchBrush)brush).ForegroundColor;
			}
			else if (brush is LinearGradientBrush)
			{
				color = ((LinearGradientBrush)brush).LinearColors[0];
			}
			return color;
		}

		/// <summary>
		/// Gets the color from a pen
		/// </summary>
		/// <param name="pen">pen to get color from</param>
		/// <returns>color</returns>
		public static Color GetColor(Pen pen)
		{
			Color c;
			// Pens that are not solid-colour take their colour from the brush.
			if (pen.PenType == PenType.SolidColor)
				c = pen.Color;
			else
				c = GetColor(pen.Brush);
			return c;
		}

		/// <summary>
		/// Computes similarity as the sum of absolute component differences between color A and color B
		/// </summary>
		/// <param name="colorA">known color</param>
		/// <param name="colorB">known color</param>
		/// <returns>similarity</returns>
		public static int ColorMatchScore(Color colorA, Color colorB)
		{
			// create score
			int score = colorA.R - colorB.R;
			int green = colorA.G - colorB.G;
			int blue = colorA.B - colorB.B;
			// The score is the sum of the absolute channel differences, from 0 to 765; 0 means the
			// RGB values match. Alpha is ignored.
			if (score < 0)
				score = -score;
			if (green < 0)
				score -= green;
			else
				score += green;
			if (blue < 0)
				score -= blue;
			else
				score += blue;
			return score;
		}

		/// <summary>
		/// Returns a new color whose lightness is multiplied by the given factor,
		/// clamped to the range 0 .. 1.
		/// Factors above 1 give a brighter color, factors below 1 a darker color.
		/// </summary>
		/// <param name="c">The color.</param>
		/// <param name="factor">The lightness factor.</param>
		/// <returns></returns>
		public static Color Brighter(Color c, float factor)
		{
			ColorHLS hls = new ColorHLS(c);
			// Black stays black for any factor, because its lightness is 0.
			float lightness = (hls.Lightness * factor);
			if (lightness > 1.0f)
			{
				lightness = 1.0f;
			}
			else if (lightness < 0.0f)
			{
				lightness = 0.0f;
			}
			hls.Lightness = lightness;
			return hls.Color;
		}

		/// <summary>
		/// Gets gray value of the color.
		/// </summary>
		/// <param name="c">Color to get the value from.</param>
		/// <param name="bits">Value resolution, e.g. 8 to get values in range from 0 to 255.</param>
		/// <returns>Gray value corresponding to color.</returns>
		public static int GetGray(Color c, int bits)
		{
			return GetGray((uint)c.ToArgb(), bits);
		}
		
		/// <summary>
		/// Gets gray value of the color.
		/// </summary>
		/// <param name="xrgb">Argb color (eventually Xrgb).</param>
		/// <param name="bits">Value resolution, e.g. 8 to get values in range from 0 to 255.</param>
		/// <returns>Gray value corresponding to color.</returns>
		public static int GetGray(uint xrgb, int bits)
		{
			// Weighted luma of the RGB bytes, truncated to an integer; alpha is ignored.
			int gray = (int)(0.299f * ((xrgb >> 16) & 0xff) + 0.587f * ((xrgb >> 8) & 0xff) + 0.114f * (xrgb & 0xff));
			
			// Scale gray value w.r.t. desired bit resolution
			if (bits > 8)
			{
				// Shifting rescales the 8-bit value. 255 at 16 bits gives 65280; at 4 bits it
				// gives 15.
				gray = gray << (bits - 8);
			}
			else if (bits < 8)
			{
				gray = gray >> (8 - bits);
			}
			return gray;
		}
		
		/// <summary>
		/// Gets gray value of a RGB color.
		/// </summary>
		/// <param name="r">R component.</param>
		/// <param name="g">G component.</param>
		/// <param name="b">B component.</param>
		/// <param name="bits">Value resolution, e.g. 8 to get values in range from 0 to 255.</param>
		/// <returns>Gray value corresponding to color.</returns>
		public static int GetGray(byte r, byte g, byte b, int bits)
		{
			int gray = (int)(0.299f * r + 0.587f * g + 0.114f * b);
			
			// Scale gray value with respect desired bit resolution
			if (bits > 8)
			{
				gray = gray << (bits - 8);
			}
			else if (bits < 8)
			{
				gray = gray >> (8 - bits);
			}
			return gray;
		}
		
		/// <summary>
		/// Indicates whether a color represents gray shades.
		/// </summary>
		/// <param name="c">Color to verify.</param>
		/// <returns>True if the color is gray.</returns>
		public static bool IsGray(Color c)
		{
			// Alpha is ignored; only equal RGB channels count as gray.
			return (c.R == c.G) && (c.R == c.B);
		}
		#endregion
	}
}
