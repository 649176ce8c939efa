using System.Drawing;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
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
	}
}
