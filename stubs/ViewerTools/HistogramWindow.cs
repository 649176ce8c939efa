// Part of the stand-in for the platform's tool box assembly (ViewingTools.ToolBox): the "Histogram"
// window of MAPUtil.ShowHistogram, the PixelHistogram of each image shown.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.View;

namespace ViewingTools.ToolBox
{
	/// <summary>
	/// For each image: the counts of its pixel values (values across, counts up, scaled to the
	/// largest bin) and their minimum, maximum and mean. Each image is counted once.
	/// </summary>
	internal class HistogramWindow : AreaWindow
	{
		private readonly Dictionary<IImageModel, PixelHistogram> histograms = new Dictionary<IImageModel, PixelHistogram>();

		public HistogramWindow(Form form) : base(form, "Histogram", 1000, 360)
		{
		}

		/// <summary>The histogram of an area's image, counted on first use.</summary>
		private PixelHistogram GetHistogram(ViewArea area)
		{
			IImageModel image = area.GetImageModel(null);
			PixelHistogram histogram;
			if (!this.histograms.TryGetValue(image, out histogram))
			{
				histogram = new PixelHistogram(image, false, false);
				this.histograms[image] = histogram;
			}
			return histogram;
		}

		protected override void DrawArea(Graphics g, ViewArea area, int index, Point text, Rectangle plot)
		{
			PixelHistogram histogram = this.GetHistogram(area);
			PixelStatistics statistics = histogram.PixelStatistics;
			using (Brush brush = new SolidBrush(this.ForeColor))
			{
				g.DrawString(string.Format("{0}: min {1}  max {2}  mean {3:0.0}  ({4} samples)", index + 1,
					statistics.Minimum, statistics.Maximum, statistics.Mean, statistics.Samples), this.Font, brush, text);
			}
			float range = 1 << area.GetImageModel(null).SampleDepth;
			float top = histogram.Function.MaximumY;
			foreach (PointF sample in histogram.Function.Samples)
			{
				float x = plot.X + sample.X / range * plot.Width;
				g.DrawLine(Pens.White, x, plot.Bottom, x, plot.Bottom - sample.Y / top * plot.Height);
			}
		}

		protected override void Dispose(bool disposing)
		{
			foreach (PixelHistogram histogram in this.histograms.Values)
			{
				histogram.Dispose();
			}
			this.histograms.Clear();
			base.Dispose(disposing);
		}
	}
}
