/*
 * Stencils a bitmap onto a target pixmap. The bitmap is grabbed as premultiplied 32-bit ARGB and
 * handed whole, aligned with the target's top-left corner, to PixelMerger.Stencil, together with
 * the target's pixels, size, stored bits, image type and the stencil value.
 */
#region using directives

using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Grab;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
public class PixMapMerger
{
	private IPixMap target;


	public PixMapMerger(IPixMap theTarget)
	{
		target = theTarget;
	}

	public virtual void Stencil(Bitmap bitmap, AbstractPixel stencilvalue)
	{
		PixelGrabber grabber = new PixelGrabber(bitmap, PixelFormat.Format32bppPArgb);
		PixelMerger.Stencil(
			ImageType.IntARGB,
			grabber.Pixels,
			bitmap.Size,
			24,
			new Rectangle(0, 0, bitmap.Size.Width, bitmap.Size.Height),
			PixMapFactory.GetImageType(target),
			target.Pixels,
			target.Size,
			target.BitsStored,
			Point.Empty,
			stencilvalue);
	}
}
}
