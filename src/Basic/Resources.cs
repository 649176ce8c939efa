/*
 * Supplies display metrics as static, lazily computed values: the primary screen size, a UI scale
 * factor, vertical and horizontal resolution in dots per inch, and the pixel size in millimetres
 * derived from those resolutions. The static constructor first reads an optional scale factor from
 * the application settings, and any error there is logged while the lazy default takes over.
 * ScreenSize and ScaleFactor keep their first result, but the resolutions are measured again on
 * each read.
 */
using System;
using System.Configuration;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;

using JLog = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	public sealed class Resources
	{
		/// <summary>
		/// -1 means not yet computed; any value at or below zero, including one set through the
		/// setter or read from config, makes the getter compute it again.
		/// </summary>
		private static float scaleFactor = -1;
		private static Size screenSize = Size.Empty;
		
		#region Constructors
		
		static Resources()
		{
			try
			{
				Config();
			}
			catch (Exception e)
			{
				JLog.Error = e;
			}
		}
		#endregion Constructors
		
		#region Properties
		
		public static Size ScreenSize
		{
			get
			{
				if (screenSize.IsEmpty) {
					// Just take the size of the main screen.
					// If the main screen is set to the right of a second screen then
					// we will get the total width of both the screens.
					screenSize = Screen.PrimaryScreen.Bounds.Size;
				}
				return screenSize;

			}
		}
		
		public static float ScaleFactor
		{
			get
			{
				if (scaleFactor <= 0) {
					try {
						// Width relative to a 1280-pixel reference, e.g. 1024 / 1280 = 0.8, passed
						// to Utils.Bound with 0.4 and 1.0; if this throws, the factor falls back
						// to 1.
						scaleFactor = Utils.Bound(0.4f, ScreenSize.Width / 1280.0f, 1.0f);
					}
					catch {
						scaleFactor = 1f;
					}
				}
				return scaleFactor;
			}
			set {
				scaleFactor = value;
			}
		}
		
		public static float ResolutionVertical
		{
			get
			{
				// An active form gives the real DPI of its Graphics; otherwise a 15-inch screen
				// height is assumed, e.g. 1200 pixels / 15 = 80 dots per inch.
				if (Form.ActiveForm != null) {
					Graphics g = Form.ActiveForm.CreateGraphics();
					float res = g.DpiY;
					g.Dispose();
					return res;
				}
				float res4 = 0.0f;
				float assumeMaxScreenSize = 15.0f;
				JLog.Info = "Assume Vertical screen size:"+assumeMaxScreenSize+" Inch.";

				try {
					res4 = ScreenSize.Height/assumeMaxScreenSize;
				}
				catch {
					res4 = 72.27f;
				}
				return res4;

			}
		}
		
		public static float ResolutionHorizontal
		{
			get
			{
				// Without an active form, a 17-inch width is assumed, e.g. 1920 / 17 ≈ 112.9 dots
				// per inch.
				if (Form.ActiveForm != null) {
					Graphics g = Form.ActiveForm.CreateGraphics();
					float res = g.DpiX;
					g.Dispose();
					return res;
				}
				float res4 = 0.0f;
				float assumeMaxScreenSize = 17.0f;
				JLog.Info = "Assume Horizontal screen size:" + assumeMaxScreenSize + " Inch.";

				try
				{
					res4 = ScreenSize.Width / assumeMaxScreenSize;
				}
				catch
				{
					res4 = 72.27f;
				}
				return res4;

			}
		}
		
		public static float VerticalPixelSize
		{
			get
			{
				float resVert = ResolutionVertical;
				// Dots per inch to millimetres per pixel: 96 / 25.4 ≈ 3.78 pixels per millimetre,
				// so one pixel is about 0.265 mm.
				float pixelVert = resVert / 25.4f;
				return 1.0f / pixelVert;
			}
		}
		
		public static float HorizontalPixelSize
		{
			get
			{
				float resHori = ResolutionHorizontal;
				float pixelHori = resHori / 25.4f;
				return 1.0f / pixelHori;
			}
		}
		
		#endregion Properties
		
		#region Methods
		
		private Resources()
		{
		}

		public static int Scale(int val)
		{
			// Rounds after scaling: 15 at a factor of 0.8 gives 12.
			return (int) Math.Round(val * ScaleFactor);
		}

		public static float Scale(float val)
		{
			return val * ScaleFactor;
		}

		public static Size Scale(Size val)
		{
			return new Size(Scale(val.Width), Scale(val.Height));
		}

		public static string Info
		{
			get
			{

				string info = "Resources Info:\n";
				info += "    ScaleFactor:" + ScaleFactor + "\n"
				+ "    ScreenSize:" + ScreenSize + "\n"
				+ "    ResolutionVertical:" + ResolutionVertical + " ppi\n"
				+ "    ResolutionHorizontal:" + ResolutionHorizontal + " ppi\n"
				+ "    VerticalPixelSize:" + VerticalPixelSize + " mm\n"
				+ "    HorizontalPixelSize:" + HorizontalPixelSize + " mm\n\n";
				return info;
			}
		}

		private static void Config()
		{
			// Parsed with the invariant culture, so the decimal separator is a dot; a value that
			// fails to parse throws, and the static constructor logs it.
			string s = ConfigurationManager.AppSettings["Resources.scaleFactor"];
			if (s != null)
				scaleFactor = (float)double.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
		}

		#endregion Methods
		
	}

}
