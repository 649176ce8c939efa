/*
 * UI tests that host a Viewer filling a 300 by 300 form, load it with temporary image files or
 * in-memory image models, and check the pixels that end up on screen. xUnit builds a new instance
 * for each test, so every test gets its own shown form, and Dispose closes that form. Shot pumps
 * window messages before copying the screen. Gesture feeds synthetic mouse and key events to the
 * interaction handlers, and the assertions then read both the presentation model and the captured
 * pixels.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Tool;
using Zentevik.EvvaVex.Private.Viewing.Display.View;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tests
{
	public class ViewerTests : IDisposable
	{
		/// <summary>
		/// Opaque colours are compared as ARGB integers, so the saved files and the drawn pixels
		/// must match them exactly.
		/// </summary>
		private static readonly Color Red = Color.FromArgb(200, 30, 30);
		private static readonly Color Blue = Color.FromArgb(30, 30, 200);
		private readonly Form form = new Form();
		private readonly Viewer.Viewer viewer = new Viewer.Viewer();

		public ViewerTests()
		{
			// With a 300 by 300 client area, the tests treat (150, 150) as the view centre.
			form.ClientSize = new Size(300, 300);
			viewer.Dock = DockStyle.Fill;
			form.Controls.Add(viewer);
			form.Show();
		}

		public void Dispose()
		{
			form.Close();
		}

		/// <summary>A file whose left half is one colour and right half another.</summary>
		private static Uri Save(string name, ImageFormat format, Color left, Color right)
		{
			// Each name maps to one fixed file in the temp folder, so saving the same name again
			// overwrites that file.
			string file = Path.Combine(Path.GetTempPath(), "viewer-test-" + name);
			using (Bitmap bm = new Bitmap(64, 64))
			{
				using (Graphics g = Graphics.FromImage(bm))
				{
					g.Clear(left);
					// Fills columns 32 to 63 of the 64-pixel-wide bitmap, so columns 0 to 31 keep
					// the left colour.
					using (Brush b = new SolidBrush(right)) g.FillRectangle(b, 32, 0, 32, 64);
				}
				bm.Save(file, format);
			}
			return new Uri(file);
		}

		private Bitmap Shot(Control c = null)
		{
			c = c ?? viewer;
			// Ten rounds of DoEvents with a 30 ms sleep give pending paints time to reach the
			// screen. CopyFromScreen reads whatever is visible there, not the control's own
			// buffer.
			for (int i = 0; i < 10; i++) { Application.DoEvents(); System.Threading.Thread.Sleep(30); }
			Bitmap shot = new Bitmap(c.Width, c.Height);
			using (Graphics g = Graphics.FromImage(shot))
				g.CopyFromScreen(c.PointToScreen(Point.Empty), Point.Empty, shot.Size);
			return shot;
		}

		private Color At(int x, int y, Control c = null)
		{
			// The x and y values are relative to the control's top-left corner, and the capture is
			// disposed after one pixel is read.
			using (Bitmap shot = Shot(c)) return Color.FromArgb(shot.GetPixel(x, y).ToArgb());
		}

		private IViewArea Area
		{
			// Searched again on each read, so it finds the area created by the latest Init.
			get { return (IViewArea)FormUtil.FindChild(viewer, typeof(ViewArea)); }
		}

		/// <summary>
		/// A gesture from the view centre, routed as UIPane routes it: to the handler that holds
		/// the pane, else to the one given.
		/// </summary>
		private void Gesture(UIHandler handler, params EventArgs[] events)
		{
			// The handler needs the pane, and the pane's Dragged control must be the view area for
			// the gesture to act on it.
			UIPane pane = (UIPane)FormUtil.FindChild(viewer, typeof(UIPane));
			pane.Dragged = (Control)Area;
			handler.UIPane = pane;
			foreach (EventArgs e in events)
			{
				// Clicks encode the event kind: 1 is MouseDown, 2 is MouseUp and 0 is MouseMove.
				// Key arguments always become KeyDown.
				string name = e is KeyEventArgs ? "KeyDown" : ((MouseEventArgs)e).Clicks == 1 ? "MouseDown" : ((MouseEventArgs)e).Clicks == 2 ? "MouseUp" : "MouseMove";
				// Once the pane holds a UIHandler, later events go to it and not to the handler
				// given.
				EventInfo info = typeof(Control).GetEvent(name);
				(pane.EventHandler as UIHandler ?? handler).HandleEvent(info, e);
			}
		}

		private static MouseEventArgs Mouse(int clicks, int dx, int dy)
		{
			// dx and dy are offsets from the centre (150, 150). For example, Mouse(0, 40, 0) is a
			// left-button move at (190, 150).
			return new MouseEventArgs(MouseButtons.Left, clicks, 150 + dx, 150 + dy, 0);
		}

		private void Drag(UIHandler handler, int dx, int dy)
		{
			// Drag(h, 40, 0) sends a down at (150, 150), then a move and an up, both at (190,
			// 150).
			Gesture(handler, Mouse(1, 0, 0), Mouse(0, dx, dy), Mouse(2, dx, dy));
		}

		[Fact]
		public void ViewerDrawsImageFiles()
		{
			string junk = Path.Combine(Path.GetTempPath(), "viewer-test-junk.png");
			File.WriteAllText(junk, "not an image");
			// The third URI points to a text file with a .png name.
			viewer.Init(new Uri[] { Save("red.png", ImageFormat.Png, Red, Red), Save("blue.bmp", ImageFormat.Bmp, Blue, Blue), new Uri(junk) });

			using (Bitmap shot = Shot())
			{
				// Three images: 2 rows and 2 columns.
				Assert.Equal(Red.ToArgb(), shot.GetPixel(75, 75).ToArgb());
				Assert.Equal(Blue.ToArgb(), shot.GetPixel(225, 75).ToArgb());
				// The file that is no image shows the light "Corrupted Image" text.
				bool text = false;
				// Looks for any bright pixel in the lower-left cell, where the third image is
				// placed.
				for (int x = 0; x < 148; x++) for (int y = 152; y < 300; y++) text |= shot.GetPixel(x, y).GetBrightness() > 0.5f;
				Assert.True(text);
			}
		}

		[Fact]
		public void CtrlDragPans()
		{
			viewer.Init(Save("pan.png", ImageFormat.Png, Red, Blue));
			// The point at x 170 lies right of centre, in the blue half.
			Assert.Equal(Blue.ToArgb(), At(170, 150).ToArgb());

			Drag(new PanHandler(), 40, 0);

			// After a 40-pixel drag to the right, the centre's normalised X falls below 0.5, so
			// the red half moves under x 170.
			Assert.True(Area.GetPresentationModel(null).Transformation.Center.X < 0.5f);
			Assert.Equal(Red.ToArgb(), At(170, 150).ToArgb());
		}

		[Fact]
		public void LeftDragOnEmptyImageZooms()
		{
			viewer.Init(Save("zoom.png", ImageFormat.Png, Red, Blue));
			Assert.Equal(Red.ToArgb(), At(40, 150).ToArgb());

			// Down by half the view height halves the zoom.
			Drag(new GfxHandler(), 0, 148);

			// Compared to 3 decimal places. At half zoom, x 40 falls outside the image, where the
			// background is black.
			Assert.Equal(0.5f, Area.GetPresentationModel(null).Transformation.ZoomFactor, 3);
			Assert.Equal(Color.Black.ToArgb(), At(40, 150).ToArgb());
		}

		[Fact]
		public void CtrlFMirrorsAndCtrlRRotates()
		{
			viewer.Init(Save("turn.png", ImageFormat.Png, Red, Blue));

			Gesture(new SpatialHandler(), new KeyEventArgs(Keys.Control | Keys.F));
			// Mirrored left to right.
			Assert.Equal(Blue.ToArgb(), At(75, 150).ToArgb());

			Gesture(new SpatialHandler(), new KeyEventArgs(Keys.Control | Keys.R));
			// Then turned clockwise: the left half goes to the top.
			Assert.Equal(Blue.ToArgb(), At(150, 75).ToArgb());
			// The blue half goes to the top and the red half to the bottom.
			Assert.Equal(Red.ToArgb(), At(150, 225).ToArgb());
		}

		/// <summary>A uniform gray image of the given level.</summary>
		private static IImageModel Gray(byte level)
		{
			// One byte per pixel for 64 by 64 pixels, all set to the same level.
			byte[] pixels = new byte[64 * 64];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = level;
			return new ImageModel(new PixMap(64, 64, 8, 8, 1, SampleMode.Packed, 1f, 1f, pixels), ImageType.ByteGray);
		}

		[Fact]
		public void ShiftDragChangesBrightnessAndContrast()
		{
			viewer.Init(Gray(100));
			// Only the red channel is read, because the pixel is grey.
			int before = At(150, 150).R;

			// Up: brighter.
			Drag(new LutHandler(), 0, -60);
			// The same lut reference is read again after the second drag.
			ILutModel lut = Area.GetPresentationModel(null).Lut;
			Assert.True(lut.Brightness > 0);
			int brighter = At(150, 150).R;
			Assert.True(brighter > before);

			// Right: more contrast.
			Drag(new LutHandler(), 60, 0);
			Assert.True(lut.Contrast > 0);
			Assert.NotEqual(brighter, At(150, 150).R);
		}

		[Fact]
		public void InvertedLutMapsGrayPixels()
		{
			viewer.Init(Gray(100));
			Area.GetPresentationModel(null).Lut.Invert = true;

			// 155 is 255 minus 100, the inverted level of 100.
			Assert.Equal(Color.FromArgb(155, 155, 155).ToArgb(), At(150, 150).ToArgb());
		}

		[Fact]
		public void ColourTestImageShowsItsLastRow()
		{
			viewer.Init(TestImageFactory.Create(TestImageFactory.RGB24_7X9));

			// Nine rows fill the view's height; the bottom right pixel is green.
			Color corner = At(246, 280);
			// The message shows the actual colour if the check fails.
			Assert.True(corner.G > 200 && corner.R == 0, corner.ToString());
		}

		[Fact]
		public void IppButtonRebuildsImageAreas()
		{
			// A separate main window is used and is closed in finally, even when an assertion
			// fails.
			Viewer.ViewerMain main = new Viewer.ViewerMain();
			main.Show();
			try
			{
				Viewer.Viewer mainViewer = (Viewer.Viewer)FormUtil.FindChild(main, typeof(Viewer.Viewer));
				mainViewer.Init(Save("ipp.png", ImageFormat.Png, Red, Red));
				// The centre comes from this viewer's own size, not from the 300 by 300 test form.
				Point centre = new Point(mainViewer.Width / 2, mainViewer.Height / 2);
				Assert.Equal(Red.ToArgb(), At(centre.X, centre.Y, mainViewer).ToArgb());
				ImageArea area = (ImageArea)FormUtil.FindChild(mainViewer, typeof(ImageArea));
				ImageRenderer before = area.ImageRenderer;
				EasyButton ipp = (EasyButton)FormUtil.FindChild(main, typeof(Viewer.ViewerTools.IppPopupButton));

				// The first Action selects the button and replaces the area's renderer. The second
				// Action deselects it.
				ipp.Action(ipp, EventArgs.Empty);

				Assert.True(ipp.Selected);
				Assert.Equal(Red.ToArgb(), At(centre.X, centre.Y, mainViewer).ToArgb());
				Assert.NotSame(before, area.ImageRenderer);
				ipp.Action(ipp, EventArgs.Empty);
				Assert.False(ipp.Selected);
			}
			finally
			{
				main.Close();
			}
		}

		[Fact]
		public void Direct3DFallsBackToSoftware()
		{
			// The mode is set before Init, and the image is still expected to be drawn in red.
			viewer.ViewMode = ViewMode.Direct3D;
			viewer.Init(Save("d3d.png", ImageFormat.Png, Red, Red));

			Assert.Equal(Red.ToArgb(), At(150, 150).ToArgb());
		}
	}
}
