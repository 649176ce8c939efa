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
		private bool alreadySmoothened = true;
		public MergeFunction()
		{
		}
		public MergeFunction(SampledFunction f)
		{
			this.Merge(f);
		}
		/// <summary>
		/// Chains g into this curve; the result is this(g(x)). A null g is ignored.
		/// </summary>
		public virtual void Merge(SampledFunction g)
		{
			if (g == null)
			{
				return;
			}
			this.State = NotifierState.Disabled;
			this.alreadySmoothened = false;
			// With a smooth member, the unsmoothed merge result is restored first so smoothing is
			// never applied twice.
			if (this.hasSmoothMember && !this.lazyMergePreferred)
			{
				this.CopyFrom(this.nonSmoothMergeFunction);
			}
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
				// For a nested merge with smooth members, its unsmoothed curve is chained instead
				// of its smoothed samples.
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
			// In lazy mode no samples are built; children are evaluated at resample time.
			if (!this.lazyMergePreferred)
			{
				if (this.size > 0)
				{
					// Breakpoints come from both curves: x where g hits each of this curve's
					// breakpoints, and each of g's own x values mapped through this curve.
					List<PointF> list = new List<PointF>();
					for (int j = 0; j < this.size; j++)
					{
						IList<PointF> intersections = g.GetIntersections(this.samples[j].X);
						for (int k = 0; k < intersections.Count; k++)
						{
							PointF item2 = intersections[k];
							item2 = new PointF(item2.X, this.samples[j].Y);
							list.Add(item2);
						}
					}
					for (int l = 0; l < g.size; l++)
					{
						PointF item3 = new PointF(g.samples[l].X, this[g.samples[l].Y]);
						list.Add(item3);
					}
					this.Clear();
					for (int m = 0; m < list.Count; m++)
					{
						PointF pointF = list[m];
						this[pointF.X] = pointF.Y;
					}
				}
				else
				{
					for (int n = 0; n < g.size; n++)
					{
						this[g.samples[n].X] = g.samples[n].Y;
					}
				}
			}
			if (this.hasSmoothMember && !this.lazyMergePreferred)
			{
				// Keeps the exact chained curve for later merges before smoothing changes the
				// samples.
				this.nonSmoothMergeFunction = new SampledFunction(this);
			}
			this.State = NotifierState.Enabled;
	    }
		/// <summary>
		/// Runs once per merge and only when a smooth member exists and lazy mode is off.
		/// </summary>
		public void Smoothen()
		{
			if (!this.hasSmoothMember || this.alreadySmoothened || this.lazyMergePreferred)
			{
				return;
			}
			this.GenerateAdaptiveGrid();
			this.alreadySmoothened = true;
		}
		/// <summary>
		/// Without lazy mode this only smooths; the start, step and count are ignored.
		/// </summary>
		public void GenerateSamples(float start, float step, int nrOfSamples)
		{
			if (!this.lazyMergePreferred)
			{
				this.Smoothen();
				return;
			}
			this.Clear();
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
			int count = this.children.Count;
			for (int i = 0; i < nSamples; i++)
			{
				// The last child is applied first and each earlier child to its result, matching
				// the merge order.
				samplePoints[i] = this.children[count - 1][start + (float)i * step];
				for (int j = this.children.Count - 2; j >= 0; j--)
				{
					samplePoints[i] = this.children[j][samplePoints[i]];
				}
			}
		}
		/// <summary>
		/// Places more x samples where the curve is steep: roughly 255 equal slices of total
		/// variation, with each segment split at its midpoints. Needs at least two samples.
		/// </summary>
		private void GenerateAdaptiveGrid()
		{
			float[] array = (float[])ArrayFactory.Create(typeof(float), this.size);
			PointF[] array2 = new PointF[this.size + 1];
			float[] array3 = (float[])ArrayFactory.Create(typeof(float), this.size);
			for (int i = 0; i < this.size - 1; i++)
			{
				array[i] = Math.Abs(this.samples[i + 1].Y - this.samples[i].Y) / (this.samples[i + 1].X - this.samples[i].X);
			}
			// ! single - value -> 2 identical values
			array[this.size - 1] = array[this.size - 2];
			for (int j = 1; j < this.size - 1; j++)
			{
				array3[j] = (array[j - 1] + array[j]) * 0.5f;
				array2[j].X = (this.samples[j - 1].X + this.samples[j].X) * 0.5f;
				array2[j].Y = (this.samples[j - 1].Y + this.samples[j].Y) * 0.5f;
			}
			// ! single - value -> 2 indentical values
			array3[0] = array[0];
			array3[this.size - 1] = array[this.size - 1];
			array2[0].X = this.samples[0].X;
			array2[0].Y = this.samples[0].Y;
			array2[this.size - 1].X = (this.samples[this.size - 1].X + this.samples[this.size - 2].X) * 0.5f;
			array2[this.size - 1].Y = (this.samples[this.size - 1].Y + this.samples[this.size - 2].Y) * 0.5f;
			array2[this.size].X = this.samples[this.size - 1].X;
			array2[this.size].Y = this.samples[this.size - 1].Y;
			float num = 0f;
			for (int k = 0; k < this.size; k++)
			{
				num += array3[k] * (array2[k + 1].X - array2[k].X);
			}
			// Step length per segment is this variation share divided by the local slope; a flat
			// segment gets one step.
			num /= 255f;
			List<float> list = new List<float>(256 + this.size * 2 - 1);
			int num2 = this.size;
			float num3;
			if (Compare.Floats(array3[0], 0f) == 0)
			{
				num3 = array2[1].X - array2[0].X;
			}
			else
			{
				num3 = num / array3[0];
			}
			int num4 = 1 + (int)Math.Ceiling((double)((array2[1].X - array2[0].X) / num3));
			float num5 = array2[0].X;
			float num6 = (array2[1].X - array2[0].X) / (float)(num4 - 1);
			for (int l = 0; l < num4 - 1; l++)
			{
				list.Add(num5 + (float)l * num6);
			}
			for (int i2 = 1; i2 < num2 - 1; i2++)
			{
				if (Compare.Floats(array3[i2], 0f) == 0)
				{
					num3 = array2[i2 + 1].X - array2[i2].X;
				}
				else
				{
					num3 = num / array3[i2];
				}
				num4 = 1 + (int)Math.Ceiling((double)((this.samples[i2].X - array2[i2].X) / num3));
				num5 = array2[i2].X;
				num6 = (this.samples[i2].X - array2[i2].X) / (float)(num4 - 1);
				for (int m = 0; m < num4 - 1; m++)
				{
					list.Add(num5 + (float)m * num6);
				}
				num4 = 1 + (int)Math.Ceiling((double)((array2[i2 + 1].X - this.samples[i2].X) / num3));
				num5 = this.samples[i2].X;
				num6 = (array2[i2 + 1].X - this.samples[i2].X) / (float)(num4 - 1);
				for (int n = 0; n < num4 - 1; n++)
				{
					list.Add(num5 + (float)n * num6);
				}
			}
			if (Compare.Floats(array3[num2 - 1], 0f) == 0)
			{
				num3 = array2[num2].X - array2[num2 - 1].X;
			}
			else
			{
				num3 = num / array3[num2 - 1];
			}
			num4 = 1 + (int)Math.Ceiling((double)((array2[num2].X - array2[num2 - 1].X) / num3));
			num5 = array2[num2 - 1].X;
			num6 = (array2[num2].X - array2[num2 - 1].X) / (float)(num4 - 1);
			// The final segment includes its end point so the last x is kept.
			for (int num7 = 0; num7 < num4; num7++)
			{
				list.Add(num5 + (float)num7 * num6);
			}
			int count = list.Count;
			float[] array4 = (float[])ArrayFactory.Create(typeof(float), count);
			float[] array5 = (float[])ArrayFactory.Create(typeof(float), count);
			list.CopyTo(array4);
			list.CopyTo(array5);
			// Exact y values come from running the new x grid through every child, last to first.
			for (int num8 = this.children.Count - 1; num8 >= 0; num8--)
			{
				SampledFunction sampledFunction = this.children[num8];
				sampledFunction.Resample(array5, array5.Length, array5, SampledFunction.FLOAT_ACCURACY);
			}
			PointF[] array6 = new PointF[count];
			for (int num9 = 0; num9 < count; num9++)
			{
				array6[num9].X = array4[num9];
				array6[num9].Y = array5[num9];
			}
			ArrayFactory.ReUse(array4);
			ArrayFactory.ReUse(array5);
			ArrayFactory.ReUse(array);
			ArrayFactory.ReUse(array3);
			this.CopyFrom(array6);
		}
		protected override void Dispose(bool disposing)
		{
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
