using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Tool;
using Zentevik.EvvaVex.Private.Viewing.Display.View;
using Zentevik.EvvaVex.Private.Viewing.Display.Viewer;
using ViewerControl = Zentevik.EvvaVex.Private.Viewing.Display.Viewer.Viewer;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tests
{
	/// <summary>The tool jobs of the viewer: print, info, exit, capture, gfx, log, full screen.</summary>
	public class ToolTests
	{
		/// <summary>A form holding a viewer with one solid bitmap, shown.</summary>
		private static Form ShowViewer(Color color, out ViewerControl viewer)
		{
			Bitmap bitmap = new Bitmap(40, 40);
			using (Graphics g = Graphics.FromImage(bitmap))
			{
				g.Clear(color);
			}
			Form form = new Form { ClientSize = new Size(200, 200) };
			viewer = new ViewerControl { Dock = DockStyle.Fill };
			form.Controls.Add(viewer);
			viewer.Init(bitmap);
			form.Show();
			Application.DoEvents();
			return form;
		}

		private static EventArgs Mouse(MouseButtons button, Point p)
		{
			return new MouseEventArgs(button, 1, p.X, p.Y, 0);
		}

		/// <summary>Feeds a press, a drag and a release to a fresh handler, as the pane does.</summary>
		private static void Drag(UIHandler handler, UIPane pane, Point from, Point to)
		{
			handler.UIPane = pane;
			handler.HandleEvent(typeof(Control).GetEvent("MouseDown"), Mouse(MouseButtons.Left, from));
			handler.HandleEvent(typeof(Control).GetEvent("MouseMove"), Mouse(MouseButtons.Left, to));
			handler.HandleEvent(typeof(Control).GetEvent("MouseUp"), Mouse(MouseButtons.Left, to));
		}

		private class PageDocument : ViewAreaPrintDocument
		{
			public PageDocument(ViewArea[] areas) : base(areas)
			{
			}
			public void PrintPage(PrintPageEventArgs page)
			{
				OnBeginPrint(new PrintEventArgs());
				OnPrintPage(page);
			}
		}

		[Fact]
		public void PrintViewAreasPutsTheDisplayedImageOnThePage()
		{
			Form form = ShowViewer(Color.Red, out ViewerControl viewer);
			Bitmap page = new Bitmap(200, 200);
			using (Graphics g = Graphics.FromImage(page))
			{
				g.Clear(Color.White);
				PrintPageEventArgs args = new PrintPageEventArgs(g, new Rectangle(20, 20, 160, 160), new Rectangle(0, 0, 200, 200), null);
				new PageDocument(ViewerTools.GetViewAreas(form)).PrintPage(args);
				Assert.False(args.HasMorePages);
			}
			form.Dispose();

			Assert.Equal(Color.Red.ToArgb(), page.GetPixel(100, 100).ToArgb());
			Assert.Equal(Color.White.ToArgb(), page.GetPixel(5, 5).ToArgb());
		}

		[Fact]
		public void ProcessInfoShowsTheRunningProcess()
		{
			new ViewerTools.ProcessInfoMenuItem().PerformClick();
			InfoBox box = Application.OpenForms.OfType<InfoBox>().Last();
			string text = FormUtil.FindChild(box, typeof(RichTextBox)).Text;
			box.Dispose();

			Assert.Equal("Process Info", box.Text);
			Assert.Contains("get_Id() = " + Process.GetCurrentProcess().Id, text);
		}

		[Fact]
		public void ExitButtonClosesOnlyItsForm()
		{
			Form owner = new Form();
			Form form = new Form { Owner = owner };
			Button exit = new ViewerTools.ExitButton();
			form.Controls.Add(exit);
			owner.Show();
			form.Show();

			exit.PerformClick();

			Assert.True(form.IsDisposed);
			Assert.False(owner.IsDisposed);
			owner.Dispose();
		}

		[Fact]
		public void CaptureShowsTheWindowSnapshotInASplashViewer()
		{
			Form form = new Form { BackColor = Color.FromArgb(10, 200, 30), ClientSize = new Size(120, 90), Menu = new MainMenu() };
			MenuItem capture = new ViewerTools.CaptureMenuItem();
			form.Menu.MenuItems.Add(capture);
			form.Show();
			Application.DoEvents();

			capture.PerformClick();
			Form splash = Application.OpenForms.Cast<Form>().Last(f => f.Text == "Splash");
			IImageModel image = ViewerTools.GetViewAreas(splash)[0].GetImageModel(null);
			Point centre = form.PointToScreen(new Point(60, 45));
			image.Access();
			Pixel pixel = image[centre.Y - form.Top, centre.X - form.Left];
			image.DeAccess();
			splash.Dispose();
			form.Dispose();

			Assert.Equal(new uint[] { 10, 200, 30 }, new[] { pixel.Red, pixel.Green, pixel.Blue });
		}

		[Fact]
		public void StopWatchMeasuresElapsedMilliseconds()
		{
			StopWatch watch = new StopWatch();
			Thread.Sleep(50);

			Assert.InRange(watch.Elapsed, 45, 1000);
		}
	}
}
