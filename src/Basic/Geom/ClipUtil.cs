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
			Rectangle rect2 = new Rectangle(0, 0, size.Width, size.Height);
			rect.Intersect(rect2);
		}
		/// <summary>
		/// Clips the source rectangle to the source image and to the part that lands inside the
		/// destination, then moves dstPos by the same offset. An empty result resets dstPos to 0,0.
		/// </summary>
		public static void ClipRectangleAtPosition(Size srcSize, ref Rectangle srcRect, Size dstSize, ref Point dstPos)
		{
			Point location = srcRect.Location;
			int num = dstPos.X - location.X;
			int num2 = dstPos.Y - location.Y;
			Rectangle rect = new Rectangle(0, 0, srcSize.Width, srcSize.Height);
			Rectangle rect2 = new Rectangle(-num, -num2, dstSize.Width, dstSize.Height);
			srcRect.Intersect(rect);
			srcRect.Intersect(rect2);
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
			return (width != originalSize.Width || height != originalSize.Height) && width > 0 && height > 0;
		}
		/// <summary>
		/// Trims destination pixels whose interpolation kernel would reach outside the source; each
		/// trimmed pixel removes one step from the window.
		/// </summary>
		private static void ClipInterpolationWindowToSize(Size srcSize, double srcStepX, double srcStepY, Size srcKernel, ref RectangleD srcWindow, ref Rectangle dstRect)
		{
			double num = (((double)srcKernel.Width - 1.0) * 0.5 - srcWindow.X) / srcStepX;
			double num2 = (((double)srcKernel.Height - 1.0) * 0.5 - srcWindow.Y) / srcStepY;
			double num3 = (srcWindow.X + srcWindow.Width - ((double)srcSize.Width - 0.5) + (double)srcKernel.Width * 0.5) / srcStepX;
			double num4 = (srcWindow.Y + srcWindow.Height - ((double)srcSize.Height - 0.5) + (double)srcKernel.Height * 0.5) / srcStepY;
			if (-0.0 < num)
			{
				// Whole destination pixels are removed, rounded up, so the kernel never reads
				// before the first source pixel.
				int num5 = (int)num + 1;
				double num6 = (double)num5 * srcStepX;
				double num7 = srcWindow.Width - num6;
				if (0.0 > num7)
				{
					num7 = 0.0;
				}
				srcWindow.X += num6;
				srcWindow.Width = num7;
				dstRect.X += num5;
				dstRect.Width -= num5;
			}
			if (-0.0 < num2)
			{
				int num8 = (int)num2 + 1;
				double num9 = (double)num8 * srcStepY;
				double num10 = srcWindow.Height - num9;
				if (0.0 > num10)
				{
					num10 = 0.0;
				}
				srcWindow.Y += num9;
				srcWindow.Height = num10;
				dstRect.Y += num8;
				dstRect.Height -= num8;
			}
			if (-0.0 < num3)
			{
				int num11 = (int)num3 + 1;
				double num12 = srcWindow.Width - (double)num11 * srcStepX;
				if (0.0 > num12)
				{
					num12 = 0.0;
				}
				srcWindow.Width = num12;
				dstRect.Width -= num11;
			}
			if (-0.0 < num4)
			{
				int num13 = (int)num4 + 1;
				double num14 = srcWindow.Height - (double)num13 * srcStepY;
				if (0.0 > num14)
				{
					num14 = 0.0;
				}
				srcWindow.Height = num14;
				dstRect.Height -= num13;
			}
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
		/// <summary>
		/// Scale comes from the unclipped destination rectangle, so the trimmed window keeps the
		/// same source-per-pixel ratio.
		/// </summary>
		public static void ClipInterpolationWindowToRectangle(Size srcKernel, Size srcSize, RectangleF srcWindow, out RectangleD clippedSrcWindow, Size dstSize, Rectangle dstRect, out Rectangle clippedDstRect)
		{
			clippedDstRect = dstRect;
			clippedDstRect.Intersect(new Rectangle(0, 0, dstSize.Width, dstSize.Height));
			if (clippedDstRect.Width <= 0 || clippedDstRect.Height <= 0)
			{
				clippedSrcWindow = RectangleD.Empty;
				return;
			}
			clippedSrcWindow = new RectangleD(srcWindow);
			double num = (double)srcWindow.Width / (double)dstRect.Width;
			double num2 = (double)srcWindow.Height / (double)dstRect.Height;
			// Only a partial clip shifts the window; a full-size result leaves it as given.
			if (ClipUtil.IsClippedPartial(clippedDstRect, dstRect.Size))
			{
				clippedSrcWindow.X += (double)(clippedDstRect.X - dstRect.X) * num;
				clippedSrcWindow.Y += (double)(clippedDstRect.Y - dstRect.Y) * num2;
				clippedSrcWindow.Width -= (double)(dstRect.Width - clippedDstRect.Width) * num;
				clippedSrcWindow.Height -= (double)(dstRect.Height - clippedDstRect.Height) * num2;
			}
			Size srcKernel2 = new Size(srcKernel.Width - 1, srcKernel.Height - 1);
			ClipUtil.ClipInterpolationWindowToSize(srcSize, num, num2, srcKernel2, ref clippedSrcWindow, ref clippedDstRect);
		}
		/// <summary>
		/// Moves rect inside boundingRect; a rect too large on an axis, or left of or above the
		/// bound, goes to 0 rather than to the bound's edge.
		/// </summary>
		public static void FitIn(ref RectangleF rect, RectangleF boundingRect)
		{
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
					float num = rect.X + rect.Width - (boundingRect.X + boundingRect.Width);
					if (num > 0f)
					{
						rect.X -= num;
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
			float num2 = rect.Y + rect.Height - (boundingRect.Y + boundingRect.Height);
			if (num2 > 0f)
			{
				rect.Y -= num2;
			}
		}
	}
}
