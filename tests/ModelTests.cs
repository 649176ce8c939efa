/*
 * Checks two model behaviours. BoundedIntegerModel keeps value plus extent within its upper bound
 * and raises Change once with itself as sender. PresentationModel.DeepClone gives the clone its
 * own TransformationModel while the original keeps its own, undisposed.
 */
using System.Collections.Generic;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tests
{
	public class ModelTests
	{
		[Fact]
		public void BoundedModelClampsAndNotifiesListeners()
		{
			BoundedIntegerModel model = new BoundedIntegerModel(0, 10, 2, 3);
			List<object> senders = new List<object>();
			model.Change += delegate(object sender, object arg) { senders.Add(sender); };

			model.Value = 9;

			// value+extent may not pass upper: 9 is held at 10-3.
			Assert.Equal(7, model.Value);
			Assert.Equal(new object[] { model }, senders.ToArray());
		}

		[Fact]
		public void DeepCloneLeavesTheOriginalItsSubmodels()
		{
			PresentationModel model = new PresentationModel();
			TransformationModel transformation = new TransformationModel();
			model.Transformation = transformation;

			PresentationModel clone = (PresentationModel)model.DeepClone();

			Assert.False(transformation.IsDisposed);
			Assert.Same(transformation, model.Transformation);
			Assert.NotSame(transformation, clone.Transformation);
		}
	}
}
