using System;
using System.Configuration;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Static cache of fonts and of the preferred font settings; the preferred font is rebuilt
    /// lazily after any setting changes.
    /// </summary>
    public static class FontFactory
	{
		static int preferredFontSize;
		static string preferredFontName;
		static FontStyle preferredFontStyle;
		static Font preferredFont;
		static string[] fontList;
		/// <summary>
		/// Initializes the <see cref="FontFactory"/> class.
		/// </summary>
        static FontFactory()
        {
            // Defaults first, so a missing or unreadable configuration still leaves a usable size
            // and style.
            preferredFontSize = 8;
            preferredFontStyle = FontStyle.Regular;

            // A failure in Config (for example a non-numeric size) is logged and must not stop the
            // type from initializing.
            try
            {
                Config();
            }
            catch (Exception e)
            {
                JLog.Error = e;
            }
        }

		#region font retrieval

		public static int PreferredFontSize
		{
			get
			{
				return FontFactory.preferredFontSize;
			}
			set
			{
				FontFactory.preferredFontSize = value;
				// Clearing the cached font makes PreferredFont rebuild with the new size on next
				// access.
				FontFactory.preferredFont = null;
			}
		}

		public static FontStyle PreferredFontStyle
		{
			get
			{
				return FontFactory.preferredFontStyle;
			}
			set
			{
				FontFactory.preferredFontStyle = value;
				FontFactory.preferredFont = null;
			}
		}

		public static string PreferredFontName
		{
			get
			{
				// Resolved once: the generic sans-serif family if installed, otherwise the first
				// installed family.
				if (FontFactory.preferredFontName == null)
				{
					string fontName = FontFamily.GenericSansSerif.Name;

					if (IsAvailable(fontName))
					{
						FontFactory.preferredFontName = fontName;
					}
					else
					{
						JLog.Info = "Font not available: " + fontName;
						// Throws if no font families are installed at all.
						FontFactory.preferredFontName = FontList[0];
						FontFactory.preferredFont = null;
					}
					JLog.Info = "PreferredFontName = " + FontFactory.preferredFontName;
				}
				return FontFactory.preferredFontName;
			}
			set
			{
				FontFactory.preferredFontName = value;
				FontFactory.preferredFont = null;
			}
		}

		public static Font PreferredFont
		{
			get
			{
				if (FontFactory.preferredFont == null)
				{
					FontFactory.preferredFont = Create(PreferredFontName, PreferredFontSize, PreferredFontStyle);
				}
				return FontFactory.preferredFont;
			}
		}

		/// <summary>
		/// Bold and italic are not cached here; each call goes through Create, which may return a
		/// cached Font.
		/// </summary>
		public static Font PreferredBoldFont
		{
			get
			{
                return Create(PreferredFontName, PreferredFontSize, FontStyle.Bold);
			}
		}

		public static Font PreferredItalicFont
		{
			get
			{
                return Create(PreferredFontName, PreferredFontSize, FontStyle.Italic);
			}
		}

		public static bool IsAvailable(string name)
		{
			// Exact, case-sensitive comparison against installed family names.
			foreach (string availableName in FontList)
				if (availableName == name) 
					return true;
			return false;
		}

		public static string[] FontList
        {
            get
            {
                // The installed family list is read once and kept for the life of the process.
                if (FontFactory.fontList == null)
                {
                    FontFamily[] families = FontFamily.Families;
                    int count = families.Length;
                    string[] names = new string[count];
                    for (int i = 0; i < count; i++)
                    {
                        names[i] = families[i].Name;
                    }
                    FontFactory.fontList = names;
                }
                return FontFactory.fontList;
            }
        }

		public static string FontInfo
		{
			get
			{
				string info = ObjectInfo.ToString(FontFactory.PreferredFont);
				return info;
			}
		}

		public static int GetPreferredFontSize( int inc )
		{
			// The increment is added before scaling, so it is in unscaled units.
			return Resources.Scale(preferredFontSize+inc);
		}

		/// <summary>
		/// Create font based on given name and style. The 'size' parameter IS in pixels.
		/// </summary>
		/// <param name="name">Font name.</param>
		/// <param name="size">Font size in pixels.</param>
		/// <param name="style">Font style.</param>
		/// <returns>Font of persistent style.</returns>
		public static Font CreatePixel( string name, float size, FontStyle style )
		{
			// Sizes below one pixel are raised to one.
			if (size < 1f) size = 1f;

			// Locking on the type serializes all font creation against the shared cache.
			lock (typeof(FontFactory))
			{
				try
				{
					// before doing any costly font lookup, attempt to find the
					// requested font in the persistent cache
					string key = CreateFontKey(true, name, size, style);
					Font font = (Font) Trash.Get( key );
					if (font != null)
					{
						return font;
					}

					// Note: it's unexpected for Font.Create to fail or fallback -
					//       therefore we check and fallback here.
					if (IsAvailable(name))
						font = new Font(name, size, style, GraphicsUnit.Pixel);
					else
						font = new Font(PreferredFontName, size, style, GraphicsUnit.Pixel);

					// the font we got might be the ne we requested or a
					// different value due to system fallback in this case
					// we can't decide wheter to cache the font only if the
					// font name differs or if the size differs or if the
					// style differs - pretty confusing stuff...
					string returnKey = CreateFontKey(true, font.Name, font.Size, font.Style);
					// Only fonts that came back exactly as requested are cached, so a fallback
					// font is never stored under the requested key.
					if (returnKey.Equals(key))
					{
						Trash.Put( key, font, 4 );
					}
					return font;
				}
				catch (Exception icne)
				{
					JLog.Error = icne;
					// Any failure yields the preferred font rather than null.
					return PreferredFont;
				}
			}
		}

		/// <summary>
		/// Creates the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="pointSize">Size of the point.</param>
		/// <param name="style">The style.</param>
		/// <returns></returns>
		public static Font Create( string name, float pointSize, FontStyle style )
		{
			// Sizes below one point are raised to one.
			if (pointSize < 1f) pointSize = 1f;
			
			lock (typeof(FontFactory))
			{
				try
				{
					// Point and pixel fonts share the cache but differ by key prefix.
					string key = CreateFontKey(false, name, pointSize, style);
					Font font = (Font) Trash.Get( key );
					if (font != null)
					{
						return font;
					}

					// Note: it's unexpected for Font.Create to fail or fallback -
					//       therefore we check and fallback here.
					if (IsAvailable(name))
						font = new Font(name, pointSize, style, GraphicsUnit.Point);
					else
						font = new Font(PreferredFontName, pointSize, style, GraphicsUnit.Point);

					// the font we got might be the ne we requested or a
					// different value due to system fallback in this case
					// we can't decide wheter to cache the font only if the
					// font name differs or if the size differs or if the
					// style differs - pretty confusing stuff...
					string returnKey = CreateFontKey(false, font.Name, font.Size, font.Style);
					if (returnKey.Equals(key))
					{
						Trash.Put( key, font, 4 );
					}

					return font;
				}
				catch (Exception ie)
				{
					JLog.Error = ie;
					return PreferredFont;
				}
			}
		}

		private static string CreateFontKey( bool pixelSize, string name, float size, FontStyle style )
		{
			string styleStr = "style" + ((int)style).ToString();
			// Size is keyed in hundredths, truncated: 8.5 gives "size850", while 8.505 and 8.509
			// both give "size850".
			string sizeStr = "size" + ((int)(size * 100)).ToString(); // for the sake of sub-point sizes
			// Example: pixel font "Arial" at 12, bold, gives "pixel-Arialsize1200style1".
			return (pixelSize ? "pixel-" : "") + name + sizeStr + styleStr;
		}

		#endregion font retrieval

		/// <summary>
		/// Reads the preferred font settings from the application configuration.
		/// </summary>
		private static void Config()
		{
			string str = ConfigurationManager.AppSettings["FontFactory.preferredFontSize"];
			if (str != null)
			{
				// int.Parse throws on malformed values; the static constructor logs that and keeps
				// the defaults.
				FontFactory.preferredFontSize = int.Parse(str);
			}
			str = ConfigurationManager.AppSettings["FontFactory.preferredFontStyle"];
			if (str != null)
			{
				if (Compare.EqualsIgnoreCase(str, "ITALIC"))
				{
					FontFactory.preferredFontStyle = FontStyle.Italic;
				}
				else if (Compare.EqualsIgnoreCase(str, "BOLD"))
				{
					FontFactory.preferredFontStyle = FontStyle.Bold;
				}
				else
				{
					// Any unrecognized style text falls back to Regular.
					FontFactory.preferredFontStyle = FontStyle.Regular;
				}
			}
			str = ConfigurationManager.AppSettings["FontFactory.preferredFontName"];
			if (str != null)
			{
				FontFactory.preferredFontName = str;
			}
		}
    }
}
