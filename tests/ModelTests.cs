/*
 * Checks single rules of the model layer, one per test. A bounded integer model keeps value plus
 * extent inside its bounds and names itself as sender on change. Sampled functions compare by
 * their samples and give NaN when empty. A presentation copy takes its template's modality LUT.
 * Image codecs of one file count as one set key. A deep clone leaves the source its own submodels.
 */
using System;
using System.Collections.Generic;
using Xunit;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Codec;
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

			// Bounds moved past the value take the window along: value+extent stays within upper.
			model.Upper = 5;
			Assert.Equal(5, model.Value + model.Extent);
			// Whatever the starting value, the assertion below expects value plus extent to stay
			// at 10 after lower rises to 5.
			model = new BoundedIntegerModel(0, 10, 2, 8);
			model.Lower = 5;
			Assert.Equal(10, model.Value + model.Extent);
		}

		[Fact]
		public void SampledFunctionsCompareAndNotifyByTheirSamples()
		{
			SampledFunction function = new SampledFunction();
			function[0f] = 0f;
			function[10f] = 5f;
			function[20f] = 8f;
			// Once the sample at 0 is dropped, the function holds the same two samples as same, so
			// the two compare equal.
			function.RemoveFirstSample();
			SampledFunction same = new SampledFunction();
			same[10f] = 5f;
			same[20f] = 8f;
			Assert.Equal(same, function);

			SampledFunction cleared = new SampledFunction(same);
			cleared.Clear();
			Assert.NotEqual(same, cleared);
			// Cleared and empty functions have no sample to be close to. Assert.Equal passes
			// because float.NaN equals itself under float.Equals.
			Assert.Equal(float.NaN, cleared.GetClosestXSample(3f));
			Assert.Equal(float.NaN, new SampledFunction().GetClosestYSample(3f));

			int changes = 0;
			function.Change += delegate { changes++; };
			// Normalize is expected to raise exactly one Change, however many samples it rescales.
			function.Normalize(1f, 1f);
			Assert.Equal(1, changes);
		}

		[Fact]
		public void TemplateModelCopiesTheModalityLut()
		{
			PresentationModel template = new PresentationModel();
			template.ModalityLut = new ModalityLutModel { Invert = true };

			Assert.True(new PresentationModel(template).ModalityLut.Invert);
		}

		[Fact]
		public void CodecsOfOneFileAreOneKey()
		{
			Uri file = new Uri("file:///tmp/a.png");

			// Two codecs made from one Uri must be equal with equal hash codes, or the set would
			// hold two.
			Assert.Single(new HashSet<ImageCodec> { new ImageCodec(file), new ImageCodec(file) });
		}

		[Fact]
		public void DeepCloneLeavesTheOriginalItsSubmodels()
		{
			PresentationModel model = new PresentationModel();
			TransformationModel transformation = new TransformationModel();
			model.Transformation = transformation;

			// The clone must get its own transformation, while the original keeps the one it had,
			// undisposed.
			PresentationModel clone = (PresentationModel)model.DeepClone();

			Assert.False(transformation.IsDisposed);
			Assert.Same(transformation, model.Transformation);
			Assert.NotSame(transformation, clone.Transformation);
		}
	}
}
