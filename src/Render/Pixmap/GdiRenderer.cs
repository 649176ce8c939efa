using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	/// <summary>
	/// See documentation.
	/// </summary>
	/// <remarks>
	/// This renderer uses the .NET System.Drawing.Graphics object to display
	/// images. The sequence of events that starts here is:
	/// - Create a temporary pixmap with dimensions and sample values that match the "instantaneous" 
	///   display requirements
	///   Before: linearized, windowed and LUT'ed data if needed, correct bit allocation.
	///   After: create an Image object with one ARGB sample per pixel
	/// - Create a Bitmap object on this temporary pixmap
	/// - Draw this Bitmap scaled into the Graphics object using its interpolation mode
	///</remarks>
	public class GdiRenderer : BaseBlitRenderer
	{
		int Margin	
		{
			// For a kernel of size 4 the margin is 4/2+1 = 3 pixels.
			get { int InterpolationFilterRadius = (InterpolationMethod.KernelSize/2);
				// Margin compensation to avoid those missing right and bottom lines
				InterpolationFilterRadius++; 
				return InterpolationFilterRadius;
			}
		}

		public override ImageType ImageTypeOut	{ get { return ImageType.IntARGB; } }

		/// <summary>
		/// Extension of BaseRenderer.WindowIn due to the extension of the Roi.
		/// </summary>
		protected override RectangleF WindowIn
		{
			get
			{
				// Shrinks by the same margin that ComputeInputROI adds, so the window still points
				// at the requested content.
				RectangleF windowIn = base.WindowIn;
				int margin = Margin;
				windowIn.X += margin;
				windowIn.Y += margin;
				windowIn.Height -= 2*margin;
				windowIn.Width -= 2*margin;
				return windowIn;
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public GdiRenderer() : this(false) {}

		/// <summary>
		/// Constructor
		/// </summary>
		public GdiRenderer(bool enableCache) : base(enableCache) {}

		///<remarks>
		/// Returns false since rendering is done in OnBlit
		///</remarks>
		public override bool IsComposed() {return false;}

		/// <summary>
		/// Widen the ROI to account for the radius of pixels over which
		/// the interpolation filter averages.
		/// <seealso cref="Zentevik.EvvaVex.Private.Viewing.Display.Basic.InterpolationMethod"/>
		/// </summary>
		protected override RectangleF ComputeInputROI()
		{
			RectangleF roi = base.ComputeInputROI();
			// Widen the roi by the margin on each side (see WindowIn comment)
			int margin = Margin;
			roi.X -= margin;
			roi.Y -= margin;
			roi.Height += 2*margin;
			roi.Width += 2*margin;
			return roi;
		}

		/// <summary>
		/// Implementation of OnBlit()
		/// </summary>
		///<param name="ev">The render event arguments</param>
		///<remarks>
		/// This method roughly performs the following steps:
		/// 1. Calculate the roi of the input tile that covers the Roi of the display
		/// 2. Clip the roi to the input tile to get the displayable portion
		/// 3. Select an area of the tile that is slightly larger than the displayable
		///    portion, accounting for absence of fractional pixels and for the
		///    filter kernel width and its symmetry properties.
		///    The additionally selected area consist of:
		///    -- One pixel for the linear interpolation margin.
		///    -- Margin*2 for the pixels beyond the edge of the roi for the bicubic
		///       interpolation
		/// 4. Get the LUT applied Argb pixels into memory
		/// 5. Create a .NET Gdi object on the basis of the Argb pixels
		/// 6. Calculate the clipped output area in output pixels
		/// 7. Calculate the input rectangle of the input Gdi object given this output
		///    area
		/// 8. Fill the margins of the output area around the area of the Gdi object
		///    with the background colour
		///</remarks>
		protected override bool Render(RenderEventArgs ev)
		{
			Rectangle outPixelArea = RoundToDiscreteRectangle(ROI,Size);
			Size outSize = new Size(outPixelArea.Width,outPixelArea.Height);

			// Given the output ROI, where may we assume the source result to reside?
			InterpolationMethod method = InterpolationMethod;
			int dim = method.KernelSize;
			RectangleD inRoi;
			Rectangle inPixelArea;
			ClipUtil.ClipInterpolationWindowToRectangle
				( new Size(dim, dim), In.Size, this.WindowIn, out inRoi, outSize, outPixelArea, out inPixelArea);

			// Do the actual rendering
			IPixMap inPixmap = In;
			Rectangle  inRectOfMargined = RoundToDiscreteRectangle(inRoi.AsRectangleF,inPixmap.Size);
			// Nothing of the input is visible, so nothing is drawn, not even the background.
			if (inRectOfMargined.Width<=0 || inRectOfMargined.Height<=0) return true;

			// Establish the area that we need minimally, and the rectangle that
			// is available to display the result.
			int margin = Margin;
			// The source is widened by the margin on every side so the interpolation kernel has
			// neighbours at the edges.
			Size inSizeOfMargined = new Size(inRectOfMargined.Width+2*margin, inRectOfMargined.Height+2*margin);
			Rectangle inMarginedRect = new Rectangle(inRectOfMargined.X-margin, inRectOfMargined.Y-margin,
				inRectOfMargined.Width+2*margin,inRectOfMargined.Height+2*margin);

			// Allocate the pixels output array memory
			int outlen = inSizeOfMargined.Width * inSizeOfMargined.Height;
			// Pooled buffer; it is returned with ArrayFactory.ReUse after drawing.
			uint[] outpix = (uint[])ArrayFactory.Create(typeof(System.UInt32), outlen);


			// Apply the LUT and create a System.Drawing.Graphics object from it.
			unsafe
			{
				fixed(void * outpixP = outpix)
				{
					PixelLookUp.LookUpUnsafe(((IRenderer)In).ImageTypeOut, inPixmap.Pixels , 
						((IGrid)inPixmap).Size, inPixmap.BitsStored, inMarginedRect, ImageType.IntARGB, outpixP, 
						inSizeOfMargined, inSizeOfMargined.Width*4, Point.Empty, LookupTable);
					Bitmap bitmap = new Bitmap(inSizeOfMargined.Width, 
						inSizeOfMargined.Height, inSizeOfMargined.Width*4,
						System.Drawing.Imaging.PixelFormat.Format32bppPArgb, new IntPtr(outpixP));
					// The resolution comes from the physical pixel size, which keeps the drawn
					// image at its real scale.
					bitmap.SetResolution(Resolution.PixelSizeInMillimetersToDpi(inPixmap.CellWidth), 
						Resolution.PixelSizeInMillimetersToDpi(inPixmap.CellHeight));

					// Check the output area for margins. Margin areas on the side or bottom
					// are filled with the background colour afterwards.
					RectangleList fillArea = new RectangleList();
					// Everything in the output that the image does not cover is painted with the
					// background.
					fillArea.AddRectWithoutOverlap(new Rectangle(Point.Empty, outSize));
					fillArea.ExcludeRect(inPixelArea);

					// A level of 1.0 gives 255; the cast truncates, so 0.5 gives 127.
					Color bgc = ColorGray.Level((byte)(BackgroundLevel*255)).Color;
					Brush bgcBrush = DrawUtil.CreateBrush(bgc);
					Graphics g = ev.Graphics;
					// Fill the margins
					foreach (Rectangle r in fillArea)
					{
						g.FillRectangle(bgcBrush, r);
					}

					// Perpare the source rectangle from which to produce the
					//	destination rectangle
					RectangleF inMarginedRectF = new RectangleF(
						(float)(inRoi.X - inMarginedRect.X), (float)(inRoi.Y - inMarginedRect.Y),
						(float)inRoi.Width, (float)inRoi.Height);
					if (inMarginedRectF.Width>0 && inMarginedRectF.Height>0
						&& inPixelArea.Width>0 && inPixelArea.Height>0)
					{
						// Draw the source (or a subset thereof) in the destination.
						// The method used to draw is determined by the interpolation
						// method of this renderer.
						InterpolationMethod methodUsed = InterpolationMethod;
						if (methodUsed.IsBiCubic)
							g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bicubic;
						else if (InterpolationMethod.IsBiLinear)
							g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
						else
							g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
						// The bitmap wraps outpix, so it must be drawn before the buffer leaves
						// the fixed block and is reused.
						g.DrawImage(bitmap, inPixelArea, 
							inMarginedRectF, System.Drawing.GraphicsUnit.Pixel);
					}

					ArrayFactory.ReUse(outpix);
					bitmap.Dispose();
				}
			}
			return true;
		}

		
	}
}
