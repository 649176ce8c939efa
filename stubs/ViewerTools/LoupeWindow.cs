// Part of the stand-in for the platform's tool box assembly (ViewingTools.ToolBox): the "Loupe"
// window of MAPUtil.ShowLoupe, the image under the cursor magnified as it is on screen.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.View;
using Zentevik.EvvaVex.Private.Viewing.Display.Viewer;

namespace ViewingTools.ToolBox
{
	/// <summary>
	/// Every tick, copies the screen around the cursor while it is over a view area of the form
	/// (only the part inside that area) and shows it Zoom times larger, pixels as squares.
	/// </summary>
	internal class LoupeWindow : EasyForm
	{
		private const int Zoom = 4;

		private readonly Form form;
		private readonly Timer timer = new Timer();
		private Bitmap view;

		public LoupeWindow(Form form)
		{
			this.form = form;
			this.Owner = form;
			this.Text = "Loupe x" + Zoom;
			this.ClientSize = new Size(240, 240);
			MAPUtil.Place(this, form, 720);
			this.DoubleBuffered = true;
			this.timer.Interval = 100;
			this.timer.Tick += delegate { this.Magnify(Cursor.Position); };
			this.timer.Start();
		}

		/// <summary>Copies the view around the screen point if it lies on a view area of the form.</summary>
		private void Magnify(Point cursor)
		{
			foreach (ViewArea area in ViewerTools.GetViewAreas(this.form))
			{
				Rectangle bounds = area.RectangleToScreen(area.ClientRectangle);
				if (area.Visible && bounds.Contains(cursor))
				{
					Size size = new Size(this.ClientSize.Width / Zoom, this.ClientSize.Height / Zoom);
					Rectangle around = new Rectangle(cursor.X - size.Width / 2, cursor.Y - size.Height / 2, size.Width, size.Height);
					Rectangle inside = Rectangle.Intersect(around, bounds);
					Bitmap bitmap = new Bitmap(size.Width, size.Height);
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						g.Clear(Color.Black);
						g.CopyFromScreen(inside.Location, new Point(inside.X - around.X, inside.Y - around.Y), inside.Size);
					}
					this.view?.Dispose();
					this.view = bitmap;
					this.Invalidate();
					return;
				}
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (this.view != null)
			{
				e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
				e.Graphics.PixelOffsetMode = PixelOffsetMode.Half;
				e.Graphics.DrawImage(this.view, new Rectangle(0, 0, this.view.Width * Zoom, this.view.Height * Zoom));
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.timer.Dispose();
				this.view?.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
