// Part of the stand-in for the platform's tool box assembly (ViewingTools.ToolBox): the "GL Trafos"
// window of MAPUtil.ShowLut, the gray-level transform of each image from its presentation's LutModel.
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.View;

namespace ViewingTools.ToolBox
{
	/// <summary>
	/// For each image: window centre and width, contrast and brightness, and the LUT curve (input
	/// 0..1 across, output 0..1 up).
	/// </summary>
	internal class LutWindow : AreaWindow
	{
		public LutWindow(Form form) : base(form, "GL Trafos", 250, 0)
		{
		}

		/// <summary>The settings line of an area's LUT, as the window shows it.</summary>
		private static string Describe(ILutModel lut)
		{
			return string.Format("window {0:0.000} / {1:0.000}  contrast {2:0.000}  brightness {3:0.000}{4}{5}",
				lut.WindowCenter, lut.WindowWidth, lut.Contrast, lut.Brightness,
				lut.Invert ? "  inverted" : "", lut.ContrastStretch ? "  stretched" : "");
		}

		protected override void DrawArea(Graphics g, ViewArea area, int index, Point text, Rectangle plot)
		{
			ILutModel lut = area.GetPresentationModel(null).Lut;
			using (Brush brush = new SolidBrush(this.ForeColor))
			{
				g.DrawString((index + 1) + ": " + Describe(lut), this.Font, brush, text);
			}
			PointF[] curve = new PointF[65];
			for (int i = 0; i < curve.Length; i++)
			{
				float x = i / (curve.Length - 1f);
				float y = Math.Max(0f, Math.Min(1f, lut.LutFunction[x]));
				curve[i] = new PointF(plot.X + x * plot.Width, plot.Bottom - y * plot.Height);
			}
			g.DrawLines(Pens.White, curve);
		}
	}
}
