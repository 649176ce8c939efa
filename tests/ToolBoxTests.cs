using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.View;
using Zentevik.EvvaVex.Private.Viewing.Display.Viewer;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tests
{
	/// <summary>
	/// The tools the viewer loads by name from the tool box assembly beside the program.
	/// </summary>
	public class ToolBoxTests
	{
		/// <summary>A shown viewer window with one image of a single gray value, set up as Main does.</summary>
		private static ViewerMain Open(int gray)
		{
			Plugins("ViewingTools.ToolBox.MAPUtil");
			ViewerMain main = new ViewerMain();
			main.Show();
			Bitmap image = new Bitmap(64, 64);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.Clear(Color.FromArgb(gray, gray, gray));
			}
			((Viewer.Viewer) FormUtil.FindChild(main, typeof(Viewer.Viewer))).Init(image);
			Application.DoEvents();
			return main;
		}

		/// <summary>The assemblies Main names; the type must be found beside the program without asking.</summary>
		private static void Plugins(string type)
		{
			PluginManager.Add("Kai");
			PluginManager.Add("ViewerTools");
			// A miss here would open a file dialog where the program asks for the type.
			Assert.NotNull(PluginManager.GetType(type, false));
		}

		private static Form Opened(string title)
		{
			Application.DoEvents();
			return Application.OpenForms.Cast<Form>().Single(form => form.Text == title);
		}

		private static Bitmap Shot(Form form)
		{
			Bitmap bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
			form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, bitmap.Size));
			return bitmap;
		}

		[Fact]
		public void GlTrafosButtonShowsTheImagesLut()
		{
			using (ViewerMain main = Open(100))
			{
				ViewerTools.GetViewAreas(main)[0].GetPresentationModel(null).Lut.Invert = true;
				((EasyButton) FormUtil.FindChild(main, typeof(ViewerTools.LutButton))).Action(null, EventArgs.Empty);

				using (Form window = Opened("GL Trafos"))
				using (Bitmap shot = Shot(window))
				{
					Assert.Same(main, window.Owner);
					// The inverted curve falls from the plot's top left: white a quarter across at a
					// quarter down, nothing where the identity would be.
					Point quarter = new Point(8 + (shot.Width - 16) / 4, 24 + (shot.Height - 32) / 4);
					Assert.True(shot.GetPixel(quarter.X, quarter.Y).GetBrightness() > 0.5f);
					Assert.Equal(0f, shot.GetPixel(quarter.X, shot.Height - 8 - (shot.Height - 32) / 4).GetBrightness());
				}
			}
		}

		[Fact]
		public void HistogramButtonCountsTheImagesPixels()
		{
			using (ViewerMain main = Open(192))
			{
				((EasyButton) FormUtil.FindChild(main, typeof(ViewerTools.HistogramButton))).Action(null, EventArgs.Empty);

				using (Form window = Opened("Histogram"))
				using (Bitmap shot = Shot(window))
				{
					// All pixels are 192 of 256: one full bar three quarters across, none at the middle.
					int middle = shot.Height / 2;
					Assert.True(shot.GetPixel(8 + (shot.Width - 16) * 3 / 4, middle).GetBrightness() > 0.5f);
					Assert.Equal(0f, shot.GetPixel(8 + (shot.Width - 16) / 2, middle).GetBrightness());
				}
			}
		}

		[Fact]
		public void LoupeOpensForTheWindowOfTheKeyHandler()
		{
			using (ViewerMain main = Open(100))
			{
				// As UIPane's Ctrl+L handler calls it, with the pane's top owner.
				ExternalTools.MAPUtilInvoke("ShowLoupe", FormUtil.GetTopOwner(FormUtil.FindChild(main, typeof(Interact.UIPane))));

				using (Form loupe = Opened("Loupe x4"))
				{
					Assert.Same(main, loupe.Owner);
				}
			}
		}

		[Fact]
		public void MipToolsMenuItemOpensTheHostsWindow()
		{
			Plugins("ApplicationUtil");
			new ViewerTools.MIPToolsMenuItem().Action(null, EventArgs.Empty);

			Opened("MIP Tools").Dispose();
		}
	}
}
