/*
 * Image whose resource may be a pixmap, a renderer or an image model. A negative base width or
 * height falls back to the pixmap's size. When the base has no painter, one is made from the
 * resource and stored as the weak painter.
 */
#region using directives

using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
public class RenderedImage : RetainedImage
{
	public override int Width
	{
		get
		{
			int width = base.Width;
			if ((width < 0) && (ImageResource != null) && (ImageResource is IPixMap))
			{
				return ((IPixMap) ImageResource).Size.Width;
			}
			return width;
		}
	}

	public override int Height
	{
		get
		{
			int height = base.Height;
			if ((height < 0) && (ImageResource != null) && (ImageResource is IPixMap))
			{
				return ((IPixMap) ImageResource).Size.Height;
			}
			return height;
		}
	}

	protected override ImagePainter Painter
	{
		get
		{
			ImagePainter p = base.Painter;
			// A renderer gives a painter in its default premultiplied 32-bit ARGB format, with its
			// own blending flag. An image model is used as a pixmap with blending off. Any other
			// resource leaves the painter null.
			if (p == null && ImageResource != null)
			{
				if (ImageResource is ImageRenderer)
				{
					ImageRenderer renderer = (ImageRenderer) ImageResource;
					p = renderer.GetImagePainter(PixelFormat.Undefined);
					WeakPainter = p;
				}
				else if (ImageResource is IImageModel)
				{
					p = new ImagePainter(PixelFormat.Undefined, (IPixMap) (IImageModel) ImageResource, false);
					WeakPainter = p;
				}
			}
			return p;
		}
	}

	public RenderedImage(object aResource) : base(aResource)
	{
	}
}
}
