/*
 * Prints a Windows Forms control as one page by grabbing its pixels into a bitmap and drawing that
 * into the page margins. The control is first resized to the printable area, and a PrintSheet is
 * composed before the grab. A negative scale (the one-argument constructor passes -1) means
 * automatic mode: the grab resolution comes from the printer-to-screen DPI ratio and the bitmap is
 * fitted into the margins. Any other scale is used as given, and the bitmap is drawn unscaled.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
	public class ControlPrintDocument : PrintDocument
	{
		private Control control;
		private float scaleFactor=1;
		public bool Previewing
		{
			set { preview = value; }
		}
		private bool preview;

		public ControlPrintDocument(Control aControl)
      : this(aControl, -1)
		{
		}

		/// <summary>
		/// A null control only logs here, and OnPrintPage then prints nothing. The page range
		/// fields are zeroed because output is always a single page.
		/// </summary>
		public ControlPrintDocument(Control aControl, float scale)
		{
			scaleFactor = scale;
			control = aControl;
			
			if (control == null)
			{
				JLog.Info = "No control to print.";
				return;
			}
			else
			{
				PrinterSettings.FromPage = 0;
				PrinterSettings.ToPage = 0;
				PrinterSettings.MaximumPage = 0;
			}
		}

		public Control Control 
		{
			set { control = value; }
		}
		
		protected override void OnBeginPrint(PrintEventArgs e)
		{
			base.OnBeginPrint(e);
		}


		protected override void OnEndPrint(PrintEventArgs e)
		{
			base.OnEndPrint(e);
		}

		private Rectangle GetPageBounds(PrintPageEventArgs e)
		{
			RectangleF bnds = e.Graphics.VisibleClipBounds;
			if(preview || bnds.IsEmpty)
			{
				// Preview graphics already report page bounds in hundredths of an inch, and so does
				// the event when the printer graphics give no visible clip (libgdiplus).
				return e.PageBounds;
			}
			// Converts the visible clip size to device pixels and then to hundredths of an inch.
			// For example, 4800 pixels at 600 DPI gives 4800*100/600 = 800.
			PointF[] pts = new PointF[] { new PointF(bnds.Width, bnds.Height) };
			e.Graphics.TransformPoints(CoordinateSpace.Device, CoordinateSpace.Page, pts);
			return new Rectangle(0, 0, (int) (pts[0].X * 100 / e.Graphics.DpiX), (int) (pts[0].Y * 100 / e.Graphics.DpiY));
		}

		protected override void OnPrintPage(PrintPageEventArgs e)
		{
			if (control == null) return;

			Rectangle pageBounds = GetPageBounds(e);
			Rectangle areaToPrint = e.MarginBounds;
			// Keeps only the part of the margin rectangle that lies inside the page bounds.
			areaToPrint.Intersect(pageBounds);

			// The control gets a pixel size equal to the area in hundredths of an inch. Letter
			// paper with one-inch margins gives 650 x 900.
			if (!control.Size.Equals(areaToPrint.Size)) control.Size = areaToPrint.Size;
      if (control is PrintSheet) (control as PrintSheet).Compose();

      float rescaleFactor = scaleFactor;
      if(rescaleFactor < 0)
      {
        Graphics graphics = control.CreateGraphics();
        float destHorRes = graphics.DpiX;
        float destVerRes = graphics.DpiY;
        graphics.Dispose();

        float horScale = e.Graphics.DpiX/destHorRes;
        float verScale = e.Graphics.DpiY/destVerRes;
        // A 600 DPI printer and a 96 DPI screen give 6.25. The grab below then runs at 600/6.25 =
        // 96 DPI, the control's own resolution.
        rescaleFactor = Math.Min(horScale, verScale);
      }

			// With one line, the loop grabs the whole control height as a single block.
			// blockHeight stays at least 1, so every pass shrinks remainingHeight.
			int nrOfLines = 1;
			int blockHeight = Math.Max(control.Height/nrOfLines, 1);
			int remainingHeight = control.Height;

      // optionally rescale to fit on the page
      RegionGrabber rgbr = new RegionGrabber(control);
      while (remainingHeight > 0)
      {
        int offsy = control.Height - remainingHeight;
        int height = Math.Min(remainingHeight, blockHeight);

        remainingHeight -= height;

        Rectangle bounds = new Rectangle(0, offsy, control.Width, height);
        IPixMap pm = rgbr.Grab(ImageType.IntRGB, 24, bounds,
          e.Graphics.DpiX/rescaleFactor, e.Graphics.DpiY/rescaleFactor,
          MIPColors.PAPER_BACKGROUND, false);
        // A null grab ends the loop, so no further blocks are drawn.
        if (pm == null) break;
        ImageModel im = new ImageModel(pm, ImageType.IntRGB);

        Bitmap img = im.CreateBitmap(PixelFormat.Format32bppPArgb);
        if(scaleFactor < 0)
        {
          // In automatic mode, the bitmap's height/width ratio goes to Util2D.SetAspectRatio,
          // applied to a copy of the margin area that DrawImage then stretches the bitmap into.
          float f = (float) img.Height/img.Width;
          Rectangle dest = areaToPrint;
				
          Util2D.SetAspectRatio(ref dest, f, true);
          e.Graphics.DrawImage(img, dest);
        }
        else
        {
          e.Graphics.DrawImageUnscaled(img, areaToPrint);
        }
        img.Dispose();
			}
			// Output is always exactly one page.
			e.HasMorePages = false;
		}
	}
}
