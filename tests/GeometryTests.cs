using System.Drawing;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tests
{
	public class GeometryTests
	{
		private static PointF Map(TransformationModel model, float x, float y)
		{
			Matrix2D m = model.GetTransformationMatrix(new Grid(100, 100), new Grid(200, 200));
			return new PointF(x, y) * m;
		}

		[Fact]
		public void TransformationMapsImagePixelsToTheView()
		{
			TransformationModel model = new TransformationModel();
			// A 100 pixel image fits a 200 pixel view: pixel centres scale by 2 about the edges.
			Assert.Equal(new PointF(0.5f, 0.5f), Map(model, 0, 0));
			Assert.Equal(new PointF(198.5f, 0.5f), Map(model, 99, 0));

			// Fitting half the image zooms by 2 about the centre: the centre stays, the edges leave.
			model.FitSize = new SizeF(0.5f, 0.5f);
			Assert.Equal(new PointF(99.5f, 99.5f), Map(model, 49.5f, 49.5f));
			Assert.Equal(new PointF(-98.5f, -98.5f), Map(model, 0, 0));
		}

		[Fact]
		public void ClippedDestinationTrimsTheInterpolationWindow()
		{
			RectangleD window;
			Rectangle clipped;
			// A 100 pixel wide destination rectangle reaching 25 pixels past each edge of a 50
			// pixel destination keeps the middle half of the source window.
			ClipUtil.ClipInterpolationWindowToRectangle(new Size(1, 1), new Size(100, 100), new RectangleF(0, 0, 100, 100), out window,
				new Size(50, 50), new Rectangle(-25, -25, 100, 100), out clipped);

			Assert.Equal(new Rectangle(0, 0, 50, 50), clipped);
			Assert.Equal(25, window.X, 3);
			Assert.Equal(50, window.Width, 3);
		}

		[Fact]
		public void OrientCopiesOnlyThePartOfTheImageInsideTheDestination()
		{
			byte[] src = new byte[64];
			for (int i = 0; i < src.Length; i++) src[i] = (byte)i;
			byte[] dst = new byte[16];

			// An 8 pixel image two pixels up and left of a 4 pixel destination fills it from (2,2).
			PixelOrientator.Orient(ImageType.ByteGray, new Orientation(), src, new Size(8, 8), new Rectangle(0, 0, 8, 8), dst, new Size(4, 4), new Point(-2, -2));
			Assert.Equal(src[18], dst[0]);
			Assert.Equal(src[45], dst[15]);

			// An image of the destination's size two pixels down and right lands in its corner.
			dst = new byte[16];
			PixelOrientator.Orient(ImageType.ByteGray, new Orientation(), src, new Size(4, 4), new Rectangle(0, 0, 4, 4), dst, new Size(4, 4), new Point(2, 2));
			Assert.Equal(src[0], dst[10]);
			Assert.Equal(src[5], dst[15]);
		}

		[Fact]
		public void GrayMergeWithoutAlphaDrawsTheOverlay()
		{
			byte[] under = { 100 };
			PixelMerger.Merge(ImageType.ByteGray, new byte[] { 200 }, new Size(1, 1), 8, new Rectangle(0, 0, 1, 1), ImageType.ByteGray, under, new Size(1, 1), 8, Point.Empty);

			Assert.Equal(200, under[0]);
		}

		[Fact]
		public void LinearSpanLandsAtItsDestinationStart()
		{
			float[] dst = new float[4];
			SpanInterpolator.Linear8Unsafe(new byte[] { 10, 20, 30 }, dst, 0, new short[] { 0, 1 }, new float[] { 0.5f, 0f }, 2, 4, 8);

			Assert.Equal(new float[] { 0f, 0f, 15f, 20f }, dst);
		}
	}
}
