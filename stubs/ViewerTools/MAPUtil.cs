// Stand-in for the platform's tool box assembly (ViewingTools.ToolBox.MAPUtil): the tool windows the
// viewer opens by name through ExternalTools.MAPUtilInvoke for the images shown in a form: the
// gray-level transforms ("GL Trafos"), the histograms and the loupe (Ctrl+L).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ViewingTools.ToolBox
{
	/// <summary>
	/// Opens the tool windows for the view areas of a form.
	/// </summary>
	public static class MAPUtil
	{
		/// <summary>Shows the LUT (window, contrast, brightness) of each image shown in form.</summary>
		public static void ShowLut(Form form)
		{
			new LutWindow(form).Show();
		}

		/// <summary>Shows the pixel histogram of each image shown in form.</summary>
		public static void ShowHistogram(Form form)
		{
			new HistogramWindow(form).Show();
		}

		/// <summary>Shows the image of form under the cursor, magnified.</summary>
		public static void ShowLoupe(Form form)
		{
			new LoupeWindow(form).Show();
		}

		/// <summary>Puts a tool window right of form, top pixels below its top, kept on the screen.</summary>
		internal static void Place(Form window, Form form, int top)
		{
			Rectangle screen = Screen.FromControl(form).WorkingArea;
			window.StartPosition = FormStartPosition.Manual;
			window.Location = new Point(Math.Max(screen.Left, Math.Min(form.Right, screen.Right - window.Width)),
				Math.Max(screen.Top, Math.Min(form.Top + top, screen.Bottom - window.Height)));
		}
	}
}
