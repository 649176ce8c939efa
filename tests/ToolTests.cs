/*
 * Drives the viewer's tool jobs on real, shown forms: printing through print documents, grabbing a
 * control's pixels, the process info box, the exit button, screen capture, gfx shapes, text
 * editing, the measurement point, the log tool, full screen and the stopwatch. Most tests build a
 * form with one solid bitmap through ShowViewer. Several then feed mouse or key events straight to
 * a handler, with the pane prepared by Pane, so no real input is needed. The forms, sheets and
 * boxes a test opens are disposed inside that test.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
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
			// The 40 pixel solid bitmap sits in a 200 by 200 client, and tests read its colour
			// near the centre, at (100,100).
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
			// DoEvents runs the pending show and layout messages before the caller touches the
			// viewer.
			Application.DoEvents();
			return form;
		}

		private static EventArgs Mouse(MouseButtons button, Point p)
		{
			// One click and no wheel delta, at a point in the pane's client coordinates.
			return new MouseEventArgs(button, 1, p.X, p.Y, 0);
		}

		/// <summary>The viewer's pane over its view area, as when the mouse is on the area.</summary>
		private static UIPane Pane(ViewerControl viewer)
		{
			UIPane pane = (UIPane)FormUtil.FindChild(viewer, typeof(UIPane));
			pane.Dragged = FormUtil.FindChild(viewer, typeof(ViewArea));
			return pane;
		}

		/// <summary>Feeds a press, a drag and a release to a fresh handler, as the pane does.</summary>
		private static void Drag(UIHandler handler, UIPane pane, Point from, Point to)
		{
			handler.UIPane = pane;
			// The events are looked up by name on Control, so the handler gets the same EventInfo
			// a pane passes. Press, move and release come in the order of a real drag.
			handler.HandleEvent(typeof(Control).GetEvent("MouseDown"), Mouse(MouseButtons.Left, from));
			handler.HandleEvent(typeof(Control).GetEvent("MouseMove"), Mouse(MouseButtons.Left, to));
			handler.HandleEvent(typeof(Control).GetEvent("MouseUp"), Mouse(MouseButtons.Left, to));
		}

		private class PageDocument : ViewAreaPrintDocument
		{
			public PageDocument(ViewArea[] areas) : base(areas)
			{
			}
			public void PrintOnePage(PrintPageEventArgs page)
			{
				// Calls the protected print steps directly, so one page prints to the test's
				// Graphics without a printer. Begin-print comes first, as PrintDocument.Print
				// would call it.
				OnBeginPrint(new PrintEventArgs());
				OnPrintPage(page);
			}
		}

		private class ControlPageDocument : ControlPrintDocument
		{
			public ControlPageDocument(Control control) : base(control)
			{
			}
			public void PrintOnePage(PrintPageEventArgs page)
			{
				OnPrintPage(page);
			}
		}

		[Fact]
		public void PrintButtonPrintsACloneOfTheViewer()
		{
			Form form = ShowViewer(Color.Red, out ViewerControl viewer);
			// As the Print ... button and its PrintUtil do: a clone of the viewer on a print sheet.
			PrintSheet sheet = new PrintSheet { Contents = (Control)viewer.Clone() };
			Bitmap page = new Bitmap(200, 200);
			using (Graphics g = Graphics.FromImage(page))
			{
				g.Clear(Color.White);
				// The margin bounds (20,20,160,160) lie inside a 200 page. The red clone must fill
				// the centre at (100,100), while the corner (5,5), outside the margins, stays
				// white.
				new ControlPageDocument(sheet).PrintOnePage(new PrintPageEventArgs(g, new Rectangle(20, 20, 160, 160), new Rectangle(0, 0, 200, 200), null));
			}
			sheet.Dispose();
			form.Dispose();

			Assert.Equal(Color.Red.ToArgb(), page.GetPixel(100, 100).ToArgb());
			Assert.Equal(Color.White.ToArgb(), page.GetPixel(5, 5).ToArgb());
		}

		[Fact]
		public void PrinterGraphicsWithoutVisibleClipSizeTheSheetToTheMargins()
		{
			// libgdiplus gives a printer's Graphics an empty visible clip: the event's page bounds count.
			PrintSheet sheet = new PrintSheet { Contents = new Panel() };
			using (Graphics g = Graphics.FromImage(new Bitmap(200, 200)))
			{
				// An empty clip empties the visible clip bounds on any platform. The expected 160
				// by 160 below is the size of the margin rectangle.
				g.SetClip(Rectangle.Empty);
				new ControlPageDocument(sheet).PrintOnePage(new PrintPageEventArgs(g, new Rectangle(20, 20, 160, 160), new Rectangle(0, 0, 200, 200), null));
			}
			sheet.Dispose();

			Assert.Equal(new Size(160, 160), sheet.Size);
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
				new PageDocument(ViewerTools.GetViewAreas(form)).PrintOnePage(args);
				// With a single view area, the document asks for no second page.
				Assert.False(args.HasMorePages);
			}
			form.Dispose();

			Assert.Equal(Color.Red.ToArgb(), page.GetPixel(100, 100).ToArgb());
			Assert.Equal(Color.White.ToArgb(), page.GetPixel(5, 5).ToArgb());
		}

		[Fact]
		public void RgbGrabOfAnEmptyControlIsTheBackgroundColor()
		{
			using (RegionGrabber grabber = new RegionGrabber(new Panel { Size = new Size(2, 1) }, true))
			{
				// Two pixels of (255,128,0). Byte3RGBPi expects R, G, B for each pixel in turn,
				// and Byte3RGBBi expects each channel's two values side by side.
				Assert.Equal(new byte[] { 255, 128, 0, 255, 128, 0 }, grabber.Grab(ImageType.Byte3RGBPi, 8, 96f, 96f, Color.FromArgb(255, 128, 0)).Pixels);
				Assert.Equal(new byte[] { 255, 255, 128, 128, 0, 0 }, grabber.Grab(ImageType.Byte3RGBBi, 8, 96f, 96f, Color.FromArgb(255, 128, 0)).Pixels);
			}
		}

		[Fact]
		public void ProcessInfoShowsTheRunningProcess()
		{
			new ViewerTools.ProcessInfoMenuItem().PerformClick();
			InfoBox box = Application.OpenForms.OfType<InfoBox>().Last();
			string text = FormUtil.FindChild(box, typeof(RichTextBox)).Text;
			box.Dispose();

			Assert.Equal("Process Info", box.Text);
			// The info listing names the process members as getter calls, so the current Id must
			// appear after get_Id() = .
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

			// The click must dispose only the form holding the button, not its owner. The test
			// disposes the owner itself afterwards.
			exit.PerformClick();

			Assert.True(form.IsDisposed);
			Assert.False(owner.IsDisposed);
			owner.Dispose();
		}

		[Fact]
		public void CaptureShowsTheWindowSnapshotInASplashViewer()
		{
			// A menu is needed to hold the capture item. The unusual back colour lets the captured
			// pixel be checked channel by channel.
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
			// The snapshot starts at the window's top-left corner, so the client centre in screen
			// coordinates minus the form's Left and Top gives the pixel. The index is row first,
			// then column. The read is bracketed by Access and DeAccess.
			Pixel pixel = image[centre.Y - form.Top, centre.X - form.Left];
			image.DeAccess();
			splash.Dispose();
			form.Dispose();

			Assert.Equal(new uint[] { 10, 200, 30 }, new[] { pixel.Red, pixel.Green, pixel.Blue });
		}

		private static Control Find(Control parent, string text)
		{
			foreach (Control child in parent.Controls)
			{
				// Searches depth first: a matching child wins before its own children are
				// searched. Returns null when nothing matches.
				Control found = child.Text == text ? child : Find(child, text);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		[Fact]
		public void GfxDialogArmsAShapeThatTheNextDragCreates()
		{
			Form form = ShowViewer(Color.Red, out ViewerControl viewer);
			GfxDialog dialog = new GfxDialog(form);
			((Button)Find(dialog, "GfxRectangle")).PerformClick();
			((ComboBox)Find(dialog, "LineWidth 3")).SelectedItem = "LineWidth 5";
			UIPane pane = Pane(viewer);

			// After the drag from (60,60) to (140,140), the armed rectangle with line width 5 is
			// expected as the layer's first child. ConstructionType is expected back at null, so
			// one arming makes one shape.
			Drag(new GfxHandler(), pane, new Point(60, 60), new Point(140, 140));

			IGfxGenericModel shape = ViewerTools.GetViewAreas(form)[0].GetPresentationModel(null).Gfx.DefaultLayer.Children[0];
			form.Dispose();
			Assert.IsType<GfxRectangleModel>(shape);
			Assert.Equal(5f, ((IGfxGeneric2DModel)shape).LineWidth);
			Assert.Equal(GfxHandler.Color.ToArgb(), ((IGfxGeneric2DModel)shape).Color.ToArgb());
			Assert.Null(GfxHandler.ConstructionType);
		}

		[Fact]
		public void TypingEditsTheSelectedTextAndBackspaceOnEmptyTextDeletesIt()
		{
			Form form = ShowViewer(Color.Red, out ViewerControl viewer);
			UIPane pane = Pane(viewer);
			GfxHandler.ConstructionType = typeof(GfxTextBoxModel);
			Drag(new GfxHandler(), pane, new Point(60, 60), new Point(140, 140));
			IGfxLayerModel layer = ViewerTools.GetViewAreas(form)[0].GetPresentationModel(null).Gfx.DefaultLayer;
			IGfxStringModel text = (IGfxStringModel)layer.Children[0];
			// The text box made by the drag is emptied, so the typing starts from nothing.
			text.Text = "";

			UIHandler keys = new TextEditHandler { UIPane = pane };
			string typed = "";
			foreach (Keys key in new[] { Keys.ShiftKey | Keys.Shift, Keys.H | Keys.Shift, Keys.I, Keys.Back, Keys.Back, Keys.Back })
			{
				keys.HandleEvent(typeof(Control).GetEvent("KeyDown"), new KeyEventArgs(key));
				typed += text.Text + ",";
			}
			form.Dispose();

			Assert.Equal(",H,Hi,H,,,", typed);
			Assert.Equal(0, layer.ChildCount);
		}

		[Fact]
		public void MeasurementPointShowsThePixelValue()
		{
			Form form = ShowViewer(Color.FromArgb(40, 50, 60), out ViewerControl viewer);
			UIPane pane = Pane(viewer);
			// Alt+Right arms the measurement point (UITable).
			GfxHandler.ConstructionType = typeof(GfxMeasurementPointModel);

			// A drag that ends where it starts places a point on the solid (40,50,60) image. Its
			// text must list the pixel's three channel values.
			Drag(new GfxHandler(), pane, new Point(100, 100), new Point(100, 100));

			GfxMeasurementPointModel point = (GfxMeasurementPointModel)ViewerTools.GetViewAreas(form)[0].GetPresentationModel(null).Gfx.DefaultLayer.Children[0];
			form.Dispose();
			Assert.Equal("[40,50,60]", point.Text);
		}

		[Fact]
		public void LogToolShowsFilteredLogAndLogEventsTurnsOnCallbackLogging()
		{
			LogTool tool = new LogTool();
			// The filter box is the only EasyTextBox beside the "filter:" label. With the filter
			// "apple", only the apple line may show.
			Find(tool, "filter:").Parent.Controls.OfType<EasyTextBox>().Single().Text = "apple";
			JLog.Info = "pear line";
			JLog.Info = "apple line";
			string log = tool.Controls.OfType<RichTextBox>().Single().Text;
			((Button)Find(tool, "Log Events")).PerformClick();
			// The flag is read, then switched off before the assertions, so a failed assert cannot
			// leave callback logging on for later tests.
			bool logCallbacks = Notifier.LogCallbacks;
			Notifier.LogCallbacks = false;
			tool.Dispose();

			Assert.Contains("apple line", log);
			Assert.DoesNotContain("pear", log);
			Assert.True(logCallbacks);
		}

		[Fact]
		public void FullScreenShowsTheViewerAloneAndEscapePutsItBack()
		{
			Form form = ShowViewer(Color.Red, out ViewerControl viewer);
			UIPane pane = Pane(viewer);
			// What Ctrl+Alt double-click opens (FullScreenHandler reads the real modifier keys).
			FullScreenForm full = new FullScreenForm(viewer);
			// Building the FullScreenForm must move the viewer into it and cover the primary
			// screen.
			Application.DoEvents();
			Assert.Same(full, viewer.Parent);
			Assert.Equal(Screen.PrimaryScreen.Bounds.Size, full.Size);

			// Escape must be reported as handled, dispose the full screen form and give the viewer
			// back to its first form.
			bool handled = new FullScreenHandler { UIPane = pane }.HandleEvent(typeof(Control).GetEvent("KeyDown"), new KeyEventArgs(Keys.Escape));

			Assert.True(handled);
			Assert.True(full.IsDisposed);
			Assert.Same(form, viewer.Parent);
			form.Dispose();
		}

		[Fact]
		public void StopWatchMeasuresElapsedMilliseconds()
		{
			StopWatch watch = new StopWatch();
			Thread.Sleep(50);

			// The range allows a few milliseconds of timer granularity below the 50 ms sleep and
			// slow machines above it.
			Assert.InRange(watch.Elapsed, 45, 1000);
		}
	}
}
