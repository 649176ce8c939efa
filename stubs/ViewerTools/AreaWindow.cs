// Part of the stand-in for the platform's tool box assembly (ViewingTools.ToolBox): the window its
// LUT and histogram tools share, one row for each view area of a form that shows an image.
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.View;
using Zentevik.EvvaVex.Private.Viewing.Display.Viewer;

namespace ViewingTools.ToolBox
{
	/// <summary>
	/// Draws a row for each view area of the form that shows an image, and draws them anew every
	/// refresh period, so the rows follow the areas' images and settings while it is open.
	/// </summary>
	internal abstract class AreaWindow : EasyForm
	{
		private readonly Form form;
		private readonly Timer timer = new Timer();

		protected AreaWindow(Form form, string title, int refresh, int top)
		{
			this.form = form;
			this.Owner = form;
			this.Text = title;
			this.ClientSize = new Size(420, 320);
			MAPUtil.Place(this, form, top);
			this.ForeColor = MIPColors.BUTTON_FOREGROUND;
			this.DoubleBuffered = true;
			this.ResizeRedraw = true;
			this.timer.Interval = refresh;
			this.timer.Tick += delegate { this.Invalidate(); };
			this.timer.Start();
		}

		/// <summary>The view areas of the form that show an image, in grid order.</summary>
		private ViewArea[] Areas
		{
			get { return Array.FindAll(ViewerTools.GetViewAreas(this.form), area => area.Selectable); }
		}

		/// <summary>Draws the row of one area; text goes at the top, plot is the area below it.</summary>
		protected abstract void DrawArea(Graphics g, ViewArea area, int index, Point text, Rectangle plot);

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			ViewArea[] areas = this.Areas;
			int height = this.ClientSize.Height / Math.Max(1, areas.Length);
			for (int i = 0; i < areas.Length; i++)
			{
				Rectangle plot = new Rectangle(8, i * height + 24, this.ClientSize.Width - 16, height - 32);
				using (Pen pen = new Pen(MIPColors.SPLITTER))
				{
					e.Graphics.DrawRectangle(pen, plot);
				}
				this.DrawArea(e.Graphics, areas[i], i, new Point(8, i * height + 4), plot);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.timer.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
