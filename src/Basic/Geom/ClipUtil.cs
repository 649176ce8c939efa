/*
 * Clips rectangles and source/destination windows for image copies and interpolated scaling. The
 * integer helpers intersect a rectangle with a bound, moving the destination position along with
 * the clipped source. The interpolation helpers clip the destination rectangle to the output area
 * and shrink the source window in proportion. They then trim destination pixels whose kernel would
 * read past the source edges. FitIn moves a rectangle back inside its bounds.
 */
using System.Drawing;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
	public static class ClipUtil
	{
		private const float NEAR_ZERO = 0f;
		public static void ClipRectangleToRectangle(ref Rectangle rect, Rectangle boundingRectangle)
		{
			rect.Intersect(boundingRectangle);
		}
		public static void ClipRectangleToSize(ref Rectangle rect, Size size)
		{
			Rectangle sizeRect = new Rectangle(0, 0, size.Width, size.Height);
			rect.Intersect(sizeRect);
		}
		public static void ClipRectangleAtPosition(Size srcSize, ref Rectangle srcRect, Size dstSize, ref Point dstPos)
		{
			// Example: srcRect (0,0,10,10) at dstPos (-3,2) on a 100x100 destination gives
			// dstBounds (3,-2,100,100). srcRect becomes (3,0,7,10) and dstPos (0,2): the 3 trimmed
			// source columns move the target right by 3.
			Point location = srcRect.Location;
			int offsetX = dstPos.X - location.X;
			int offsetY = dstPos.Y - location.Y;
			Rectangle srcBounds = new Rectangle(0, 0, srcSize.Width, srcSize.Height);
			Rectangle dstBounds = new Rectangle(-offsetX, -offsetY, dstSize.Width, dstSize.Height);
			srcRect.Intersect(srcBounds);
			srcRect.Intersect(dstBounds);
			// No part of the source lands on the destination, so dstPos is reset to (0,0) and
			// srcRect stays empty.
			if (srcRect.Size.IsEmpty)
			{
				dstPos.X = 0;
				dstPos.Y = 0;
				return;
			}
			dstPos.X += srcRect.X - location.X;
			dstPos.Y += srcRect.Y - location.Y;
		}
		public static bool IsClippedPartial(Rectangle clippedRect, Size originalSize)
		{
			int width = clippedRect.Width;
			int height = clippedRect.Height;
			// True only for a rectangle that still has area but differs from the original size.
			return (width != originalSize.Width || height != originalSize.Height) && width > 0 && height > 0;
		}
		private static void ClipInterpolationWindowToSize(Size srcSize, double srcStepX, double srcStepY, Size srcKernel, ref RectangleD srcWindow, ref Rectangle dstRect)
		{
			// Each overflow measures, in destination pixels, how far the source window reaches
			// past the region where the whole kernel fits inside the source. The right and bottom
			// limits use srcSize - 0.5 as the last source coordinate.
			double overflowLeft = (((double)srcKernel.Width - 1.0) * 0.5 - srcWindow.X) / srcStepX;
			double overflowTop = (((double)srcKernel.Height - 1.0) * 0.5 - srcWindow.Y) / srcStepY;
			double overflowRight = (srcWindow.X + srcWindow.Width - ((double)srcSize.Width - 0.5) + (double)srcKernel.Width * 0.5) / srcStepX;
			double overflowBottom = (srcWindow.Y + srcWindow.Height - ((double)srcSize.Height - 0.5) + (double)srcKernel.Height * 0.5) / srcStepY;
			// -0.0 < v holds only for v > 0. The cut is the floor plus one pixel: an overflow of
			// 2.3 removes 3 destination pixels and moves the source window by 3 * srcStepX.
			if (-0.0 < overflowLeft)
			{
				int cutLeft = (int)overflowLeft + 1;
				double shiftX = (double)cutLeft * srcStepX;
				double trimmedWidth = srcWindow.Width - shiftX;
				if (0.0 > trimmedWidth)
				{
					trimmedWidth = 0.0;
				}
				srcWindow.X += shiftX;
				srcWindow.Width = trimmedWidth;
				dstRect.X += cutLeft;
				dstRect.Width -= cutLeft;
			}
			if (-0.0 < overflowTop)
			{
				int cutTop = (int)overflowTop + 1;
				double shiftY = (double)cutTop * srcStepY;
				double trimmedHeight = srcWindow.Height - shiftY;
				if (0.0 > trimmedHeight)
				{
					trimmedHeight = 0.0;
				}
				srcWindow.Y += shiftY;
				srcWindow.Height = trimmedHeight;
				dstRect.Y += cutTop;
				dstRect.Height -= cutTop;
			}
			if (-0.0 < overflowRight)
			{
				int cutRight = (int)overflowRight + 1;
				double trimmedWidth = srcWindow.Width - (double)cutRight * srcStepX;
				if (0.0 > trimmedWidth)
				{
					trimmedWidth = 0.0;
				}
				srcWindow.Width = trimmedWidth;
				dstRect.Width -= cutRight;
			}
			if (-0.0 < overflowBottom)
			{
				int cutBottom = (int)overflowBottom + 1;
				double trimmedHeight = srcWindow.Height - (double)cutBottom * srcStepY;
				if (0.0 > trimmedHeight)
				{
					trimmedHeight = 0.0;
				}
				srcWindow.Height = trimmedHeight;
				dstRect.Height -= cutBottom;
			}
			// Clamps so that heavy overflow on both sides leaves empty sizes instead of negative
			// ones.
			if (srcWindow.Width < 0.0)
			{
				srcWindow.Width = 0.0;
			}
			if (srcWindow.Height < 0.0)
			{
				srcWindow.Height = 0.0;
			}
			if (dstRect.Width < 0)
			{
				dstRect.Width = 0;
			}
			if (dstRect.Height < 0)
			{
				dstRect.Height = 0;
			}
		}
		public static void ClipInterpolationWindowToRectangle(Size srcKernel, Size srcSize, RectangleF srcWindow, out RectangleD clippedSrcWindow, Size dstSize, Rectangle dstRect, out Rectangle clippedDstRect)
		{
			clippedDstRect = dstRect;
			clippedDstRect.Intersect(new Rectangle(0, 0, dstSize.Width, dstSize.Height));
			// No destination pixel survives, so the source window is returned empty.
			if (clippedDstRect.Width <= 0 || clippedDstRect.Height <= 0)
			{
				clippedSrcWindow = RectangleD.Empty;
				return;
			}
			clippedSrcWindow = new RectangleD(srcWindow);
			// Source units per destination pixel, taken from the unclipped destination rectangle.
			double scaleX = (double)srcWindow.Width / (double)dstRect.Width;
			double scaleY = (double)srcWindow.Height / (double)dstRect.Height;
			// Example: srcWindow width 100 and dstRect at x -10, width 200, on a 150-wide
			// destination. The rectangle clips to x 0, width 150, scale 0.5, so the source window
			// moves right by 5 and loses 25 in width.
			if (ClipUtil.IsClippedPartial(clippedDstRect, dstRect.Size))
			{
				clippedSrcWindow.X += (double)(clippedDstRect.X - dstRect.X) * scaleX;
				clippedSrcWindow.Y += (double)(clippedDstRect.Y - dstRect.Y) * scaleY;
				clippedSrcWindow.Width -= (double)(dstRect.Width - clippedDstRect.Width) * scaleX;
				clippedSrcWindow.Height -= (double)(dstRect.Height - clippedDstRect.Height) * scaleY;
			}
			// The kernel is passed on reduced by one in each direction.
			Size reducedKernel = new Size(srcKernel.Width - 1, srcKernel.Height - 1);
			ClipUtil.ClipInterpolationWindowToSize(srcSize, scaleX, scaleY, reducedKernel, ref clippedSrcWindow, ref clippedDstRect);
		}
		public static void FitIn(ref RectangleF rect, RectangleF boundingRect)
		{
			// A rectangle wider than the bounds, or left of them, gets X 0; one overhanging the
			// right edge shifts left by the overhang. Y is handled the same way, with early
			// returns.
			if (rect.Width > boundingRect.Width)
			{
				rect.X = 0f;
			}
			else
			{
				if (rect.X < boundingRect.X)
				{
					rect.X = 0f;
				}
				else
				{
					float overhangX = rect.X + rect.Width - (boundingRect.X + boundingRect.Width);
					if (overhangX > 0f)
					{
						rect.X -= overhangX;
					}
				}
			}
			if (rect.Height > boundingRect.Height)
			{
				rect.Y = 0f;
				return;
			}
			if (rect.Y < boundingRect.Y)
			{
				rect.Y = 0f;
				return;
			}
			float overhangY = rect.Y + rect.Height - (boundingRect.Y + boundingRect.Height);
			if (overhangY > 0f)
			{
				rect.Y -= overhangY;
			}
		}
	}
}
