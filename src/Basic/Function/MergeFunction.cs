/*
 * Composes sampled functions into one. Merged functions are kept in children, and the result
 * applies the last merged child first and the first child last. In eager mode each Merge
 * recomputes the samples at once. Once any member prefers lazy merging, samples are produced only
 * on demand by Resample and GenerateSamples, which run the children chain. When a member is
 * smooth, a piecewise-linear copy is kept in nonSmoothMergeFunction, so Smoothen can replace the
 * samples with a denser grid and later merges can restart from the unsmoothed result.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using System;
using System.Collections.Generic;
using System.Drawing;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function
{
	public class MergeFunction : SampledFunction
	{
		private const int N = 256;
		private readonly List<SampledFunction> children = new List<SampledFunction>();
		private SampledFunction nonSmoothMergeFunction;
		private bool hasSmoothMember;
		/// <summary>
		/// Starts true, since an empty merge has nothing to smooth; each Merge clears it.
		/// </summary>
		private bool alreadySmoothened = true;
		public MergeFunction()
		{
		}
		public MergeFunction(SampledFunction f)
		{
			this.Merge(f);
		}
		public virtual void Merge(SampledFunction g)
		{
			if (g == null)
			{
				return;
			}
			this.State = NotifierState.Disabled;
			this.alreadySmoothened = false;
			// An earlier Smoothen replaced the samples with a dense grid, so the unsmoothed
			// composition is restored before composing again.
			if (this.hasSmoothMember && !this.lazyMergePreferred)
			{
				this.CopyFrom(this.nonSmoothMergeFunction);
			}
			// A merged MergeFunction is flattened: its children are appended one by one, and its
			// unsmoothed copy stands in for g when it has a smooth member.
			if (g is MergeFunction)
			{
				MergeFunction mergeFunction = (MergeFunction)g;
				for (int i = 0; i < mergeFunction.children.Count; i++)
				{
					SampledFunction item = mergeFunction.children[i];
					this.children.Add(item);
				}
				if (mergeFunction.lazyMergePreferred)
				{
					this.lazyMergePreferred = true;
				}
				if (mergeFunction.hasSmoothMember && !this.lazyMergePreferred)
				{
					this.hasSmoothMember = true;
					g = mergeFunction.nonSmoothMergeFunction;
				}
			}
			else
			{
				this.children.Add(g);
				if (g.LazyMergePreferred)
				{
					this.lazyMergePreferred = true;
				}
				if (g.IsSmooth)
				{
					this.hasSmoothMember = true;
				}
			}
			if (!this.lazyMergePreferred)
			{
				// Composes this after g. For each x-value of this's samples, every point
				// g.GetIntersections returns for that value takes this's sample y. Each g sample
				// (x, y) becomes (x, this[y]).
				if (this.size > 0)
				{
					List<PointF> breakpoints = new List<PointF>();
					for (int j = 0; j < this.size; j++)
					{
						IList<PointF> intersections = g.GetIntersections(this.samples[j].X);
						for (int k = 0; k < intersections.Count; k++)
						{
							PointF breakpoint = intersections[k];
							breakpoint = new PointF(breakpoint.X, this.samples[j].Y);
							breakpoints.Add(breakpoint);
						}
					}
					for (int l = 0; l < g.size; l++)
					{
						PointF mappedPoint = new PointF(g.samples[l].X, this[g.samples[l].Y]);
						breakpoints.Add(mappedPoint);
					}
					// Clear runs only after every new point is computed, because the this[...]
					// reads above rely on the old samples.
					this.Clear();
					for (int m = 0; m < breakpoints.Count; m++)
					{
						PointF point = breakpoints[m];
						this[point.X] = point.Y;
					}
				}
				else
				{
					// The first function merged is copied as it is.
					for (int n = 0; n < g.size; n++)
					{
						this[g.samples[n].X] = g.samples[n].Y;
					}
				}
			}
			// Snapshot of the unsmoothed composition, used by later merges.
			if (this.hasSmoothMember && !this.lazyMergePreferred)
			{
				this.nonSmoothMergeFunction = new SampledFunction(this);
			}
			this.State = NotifierState.Enabled;
	    }
		public void Smoothen()
		{
			// Smoothing runs at most once per merge, and only in eager mode with a smooth member.
			if (!this.hasSmoothMember || this.alreadySmoothened || this.lazyMergePreferred)
			{
				return;
			}
			this.GenerateAdaptiveGrid();
			this.alreadySmoothened = true;
		}
		public void GenerateSamples(float start, float step, int nrOfSamples)
		{
			// In eager mode the samples already exist, so the arguments go unused and only
			// smoothing runs.
			if (!this.lazyMergePreferred)
			{
				this.Smoothen();
				return;
			}
			this.Clear();
			// Lazy mode: with start 0, step 0.5 and 3 samples, the points are x = 0, 0.5 and 1;
			// the pooled array is handed back with ReUse.
			float[] array = (float[])ArrayFactory.Create(typeof(float), nrOfSamples);
			this.Resample(array, nrOfSamples, start, step, SampledFunction.FLOAT_ACCURACY);
			for (int i = 0; i < nrOfSamples; i++)
			{
				this[start + step * (float)i] = array[i];
			}
			ArrayFactory.ReUse(array);
		}
		protected internal override void Resample(float[] samplePoints, int nSamples, float start, float step, float accuracy)
		{
			if (!this.lazyMergePreferred)
			{
				this.Smoothen();
				base.Resample(samplePoints, nSamples, start, step, accuracy);
				return;
			}
			// Each point goes through the last child first, then through each earlier child in
			// turn, matching the order of the eager merge.
			int count = this.children.Count;
			for (int i = 0; i < nSamples; i++)
			{
				samplePoints[i] = this.children[count - 1][start + (float)i * step];
				for (int j = this.children.Count - 2; j >= 0; j--)
				{
					samplePoints[i] = this.children[j][samplePoints[i]];
				}
			}
		}
		private void GenerateAdaptiveGrid()
		{
			// Builds an x-grid whose steps cover roughly equal y-change, about 256 steps in all,
			// then evaluates the children on it. It needs at least two samples, since slopes[size
			// - 2] is read.
			float[] slopes = (float[])ArrayFactory.Create(typeof(float), this.size);
			PointF[] midpoints = new PointF[this.size + 1];
			float[] sampleSlopes = (float[])ArrayFactory.Create(typeof(float), this.size);
			for (int i = 0; i < this.size - 1; i++)
			{
				slopes[i] = Math.Abs(this.samples[i + 1].Y - this.samples[i].Y) / (this.samples[i + 1].X - this.samples[i].X);
			}
			// ! single - value -> 2 identical values
			slopes[this.size - 1] = slopes[this.size - 2];
			for (int j = 1; j < this.size - 1; j++)
			{
				// Each inner sample gets the mean slope of its two neighbouring segments, and
				// midpoints[j] lies halfway between samples j-1 and j.
				sampleSlopes[j] = (slopes[j - 1] + slopes[j]) * 0.5f;
				midpoints[j].X = (this.samples[j - 1].X + this.samples[j].X) * 0.5f;
				midpoints[j].Y = (this.samples[j - 1].Y + this.samples[j].Y) * 0.5f;
			}
			// ! single - value -> 2 indentical values
			sampleSlopes[0] = slopes[0];
			sampleSlopes[this.size - 1] = slopes[this.size - 1];
			midpoints[0].X = this.samples[0].X;
			midpoints[0].Y = this.samples[0].Y;
			midpoints[this.size - 1].X = (this.samples[this.size - 1].X + this.samples[this.size - 2].X) * 0.5f;
			midpoints[this.size - 1].Y = (this.samples[this.size - 1].Y + this.samples[this.size - 2].Y) * 0.5f;
			midpoints[this.size].X = this.samples[this.size - 1].X;
			midpoints[this.size].Y = this.samples[this.size - 1].Y;
			float variation = 0f;
			// variation sums the y-change over the cells around each sample; divided by 255, it is
			// the y-change each grid step should cover.
			for (int k = 0; k < this.size; k++)
			{
				variation += sampleSlopes[k] * (midpoints[k + 1].X - midpoints[k].X);
			}
			variation /= 255f;
			List<float> grid = new List<float>(256 + this.size * 2 - 1);
			int sampleCount = this.size;
			float targetStep;
			// In each cell the x-step is variation / slope, so steeper parts get denser points and
			// a flat cell gets one step. For samples (0,0) and (1,1): slopes 1, midpoints 0, 0.5
			// and 1, variation 1/255. Each half then gets 1 + ceil(127.5) = 129 points, and the
			// grid has 128 + 129 = 257 x-values.
			if (Compare.Floats(sampleSlopes[0], 0f) == 0)
			{
				targetStep = midpoints[1].X - midpoints[0].X;
			}
			else
			{
				targetStep = variation / sampleSlopes[0];
			}
			int stepCount = 1 + (int)Math.Ceiling((double)((midpoints[1].X - midpoints[0].X) / targetStep));
			float segmentStart = midpoints[0].X;
			float stepWidth = (midpoints[1].X - midpoints[0].X) / (float)(stepCount - 1);
			for (int l = 0; l < stepCount - 1; l++)
			{
				grid.Add(segmentStart + (float)l * stepWidth);
			}
			// An inner sample splits its cell in two at the sample's x, so every original sample x
			// becomes a grid point.
			for (int i2 = 1; i2 < sampleCount - 1; i2++)
			{
				if (Compare.Floats(sampleSlopes[i2], 0f) == 0)
				{
					targetStep = midpoints[i2 + 1].X - midpoints[i2].X;
				}
				else
				{
					targetStep = variation / sampleSlopes[i2];
				}
				stepCount = 1 + (int)Math.Ceiling((double)((this.samples[i2].X - midpoints[i2].X) / targetStep));
				segmentStart = midpoints[i2].X;
				stepWidth = (this.samples[i2].X - midpoints[i2].X) / (float)(stepCount - 1);
				for (int m = 0; m < stepCount - 1; m++)
				{
					grid.Add(segmentStart + (float)m * stepWidth);
				}
				stepCount = 1 + (int)Math.Ceiling((double)((midpoints[i2 + 1].X - this.samples[i2].X) / targetStep));
				segmentStart = this.samples[i2].X;
				stepWidth = (midpoints[i2 + 1].X - this.samples[i2].X) / (float)(stepCount - 1);
				for (int n = 0; n < stepCount - 1; n++)
				{
					grid.Add(segmentStart + (float)n * stepWidth);
				}
			}
			if (Compare.Floats(sampleSlopes[sampleCount - 1], 0f) == 0)
			{
				targetStep = midpoints[sampleCount].X - midpoints[sampleCount - 1].X;
			}
			else
			{
				targetStep = variation / sampleSlopes[sampleCount - 1];
			}
			stepCount = 1 + (int)Math.Ceiling((double)((midpoints[sampleCount].X - midpoints[sampleCount - 1].X) / targetStep));
			segmentStart = midpoints[sampleCount - 1].X;
			stepWidth = (midpoints[sampleCount].X - midpoints[sampleCount - 1].X) / (float)(stepCount - 1);
			// Only the last cell adds its end point, so the final sample x is kept and no x
			// repeats at cell borders.
			for (int stepIndex = 0; stepIndex < stepCount; stepIndex++)
			{
				grid.Add(segmentStart + (float)stepIndex * stepWidth);
			}
			int count = grid.Count;
			float[] gridX = (float[])ArrayFactory.Create(typeof(float), count);
			float[] gridY = (float[])ArrayFactory.Create(typeof(float), count);
			grid.CopyTo(gridX);
			grid.CopyTo(gridY);
			// Children run from last to first on gridY, the same order as the lazy Resample, while
			// gridX keeps the x-values.
			for (int childIndex = this.children.Count - 1; childIndex >= 0; childIndex--)
			{
				SampledFunction sampledFunction = this.children[childIndex];
				sampledFunction.Resample(gridY, gridY.Length, gridY, SampledFunction.FLOAT_ACCURACY);
			}
			PointF[] newSamples = new PointF[count];
			for (int pointIndex = 0; pointIndex < count; pointIndex++)
			{
				newSamples[pointIndex].X = gridX[pointIndex];
				newSamples[pointIndex].Y = gridY[pointIndex];
			}
			ArrayFactory.ReUse(gridX);
			ArrayFactory.ReUse(gridY);
			ArrayFactory.ReUse(slopes);
			ArrayFactory.ReUse(sampleSlopes);
			this.CopyFrom(newSamples);
		}
		protected override void Dispose(bool disposing)
		{
			// Disposes the unsmoothed copy this object created before running the base cleanup.
			this.Disposing = true;
			if (this.nonSmoothMergeFunction != null)
			{
				this.nonSmoothMergeFunction.Dispose();
				this.nonSmoothMergeFunction = null;
			}
			base.Dispose(disposing);
		}
	}
}
