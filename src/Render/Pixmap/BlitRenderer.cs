/*
 * Draws the input pixmap, unscaled, at the top-left of the event's Graphics. Render passes In to
 * PaintPixmapUnscaled, which wraps the work in Access/DeAccess, composes the pixmap if needed, and
 * draws only uint pixel arrays. DrawImageUnscaled pins that array and wraps it in a temporary
 * premultiplied-ARGB Bitmap. Setting Size also resizes In.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using System;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	///<remarks>
	/// Blits the input pixmap to the target windows device context
	///</remarks>
	public class BlitRenderer : BaseBlitRenderer
	{

		System.Drawing.Size size;

		/// <summary>
		/// IBlit.OnBlit() refactored.
		/// </summary>
		protected override bool Render(RenderEventArgs ev)
		{
			return PaintPixmapUnscaled(In, ev.Graphics);
		}

		/// <summary>
		/// Sets and gets the size; setting it also resizes the input pixmap.
		/// </summary>
		public override System.Drawing.Size Size 
		{ 
			get { return size; } 
			set { size=value; In.Size=size; }
		}

		unsafe bool PaintPixmapUnscaled(IPixMap pixm, System.Drawing.Graphics g)
		{
			bool rendered = false;
			System.Array array;
			// An empty pixmap is not drawn and the method returns false.
			if (pixm.Size.Width > 0 && pixm.Size.Height > 0)
			{
				pixm.Access();
				try
				{
					// Compose if necessary
					if (pixm is ICompose && !((ICompose)pixm).IsComposed())
					{
						((ICompose)pixm).Compose();
					}

					array = pixm.Pixels;
					// Other pixel array types are not drawn, so false is returned.
					if (array.GetType() == typeof(uint[]))
					{
						uint[] pixels = (uint[]) array;
						DrawImageUnscaled(g, pixels, pixm.Size.Width, pixm.Size.Height);
						rendered = true;
					}
				}
			 	finally
				{
					pixm.DeAccess();
				}
			}
			return rendered;
		}
		
		unsafe void DrawImageUnscaled(System.Drawing.Graphics g, uint[] pixels, int width, int height)
		{
			// Pinning stops the array from moving while the Bitmap reads it; the Bitmap is
			// disposed before the pin ends.
			fixed(void * pixP = pixels)
			{
				Bitmap bitmap = CreateXRGBBitmap(width, height, new IntPtr(pixP));
				// Matching the target DPI makes one image pixel one device pixel.
				bitmap.SetResolution(g.DpiX, g.DpiY);
				g.DrawImageUnscaled(bitmap, 0, 0);
				bitmap.Dispose();
			}
		}

		Bitmap CreateXRGBBitmap(int width, int height, IntPtr xrgbPixels)
		{
			// The stride is width*4: one 4-byte uint per pixel and no row padding.
			Bitmap bitmap = new Bitmap(width, height, width * 4,
				System.Drawing.Imaging.PixelFormat.Format32bppPArgb, xrgbPixels);
			return bitmap;
		}
		
	}
}
