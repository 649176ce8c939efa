/*
 * Stores a function as points sorted by ascending X in a growable PointF array and evaluates it by
 * straight lines between them, optionally rounding each interior sample's corner with a cubic
 * Bezier whose width is set by the smooth factor. SetSample keeps the order by inserting in place,
 * and each mutator raises NotifyChange when it changes something. GetValueAt answers single
 * queries, while the Resample overloads fill whole buffers chunk by chunk, walking an index
 * forward through the samples and handing each chunk to a Linear or Cubic helper. The widest
 * overload then scales, offsets, clamps and converts those results into a typed array. Sample
 * arrays are recycled through a static pool shared by all instances, so an array handed to the
 * pool must no longer be used by its former owner.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function
{
    [ControlledByTqt("This private class/interface will become public. Breaking changes need review by TQT.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1305:FieldNamesMustNotUseHungarianNotation", Justification = "Reviewed. Suppression is OK here.")]
    public class SampledFunction : Notifier
    {
        /// <summary>
        /// Length of the samples array; only the first size entries are samples, and SetSample
        /// grows the array once size reaches this value.
        /// </summary>
        protected internal int capacity;
        /// <summary>
        /// Default convergence tolerance, in Y units, for the cubic solvers; also the threshold
        /// below which IsSmooth treats the smooth factor as zero.
        /// </summary>
        protected const float FLOAT_ACCURACY = (float)1e-3;
        /// <summary>
        /// Number of valid entries at the front of samples; entries past it may hold old points
        /// from a pooled or cleared array.
        /// </summary>
        protected internal int size;
        /// <summary>
        /// Points in ascending X order with no two X values that Compare.Floats deems equal, as
        /// SetSample maintains; null before the first insertion and after disposal.
        /// </summary>
        protected internal PointF[] samples;
        /// <summary>
        /// Fraction of each segment, from 0 to 0.5, that is bent into a curve at each end around
        /// interior samples; 0 gives plain straight lines.
        /// </summary>
        protected internal float smoothFactor;
        /// <summary>
        /// Only stored and returned here, through LazyMergePreferred.
        /// </summary>
        protected bool lazyMergePreferred;
        private const int DEFAULT_CAPACITY = 8;
        private const int MAX_POOL_SIZE = 20;
        /// <summary>
        /// Arrays given up by any instance and kept for reuse; shared across threads, so every
        /// access locks on it. Holds at most MAX_POOL_SIZE arrays.
        /// </summary>
        private static readonly List<PointF[]> pool = new List<PointF[]>();

        /// <summary>
        /// Takes the first pooled array whose length is exactly capacity, else allocates one. A
        /// pooled array keeps whatever points its last owner left in it, so callers must write
        /// every entry they later read.
        /// </summary>
        static private PointF[] CreateSamples(int capacity)
        {
            lock (pool)
            {
                for (int i = 0; i < pool.Count; ++i)
                {
                    if (pool[i].Length == capacity)
                    {
                        PointF[] result = pool[i];
                        pool.RemoveAt(i);
                        return result;
                    }
                }
            }

            // No pooled array had the requested length; allocation happens outside the lock.
            return new PointF[capacity];
        }

        /// <summary>
        /// Hands an array to the pool; the caller gives up ownership and must drop its reference,
        /// or two functions could end up writing the same array. Null is ignored.
        /// </summary>
        static private void ReUseSamples(PointF[] samples)
        {
            if (samples != null)
            {
                lock (pool)
                {
                    pool.Add(samples); // do not check identity of each item, it is too expensive
                    // Once the pool holds 21 arrays, the oldest, at index 0, is dropped for the
                    // garbage collector, keeping the pool at 20.
                    if (pool.Count > MAX_POOL_SIZE)
                    {
                        pool.RemoveAt(0);
                    }
                }
            }
        }
        #region Properties

        public virtual int Size
        {
            get
            {
                return this.size;
            }
        }

        /// <summary>
        /// Reading evaluates the interpolated function at x; writing inserts a sample, which
        /// SetSample ignores when a sample with that x already exists.
        /// </summary>
        public virtual float this[float x]
        {
            get
            {
                return this.GetValueAt(x);
            }

            set
            {
                this.SetSample(x, value);
            }
        }

        /// <summary>
        /// The first sample holds the smallest X because the array is sorted. An empty function
        /// returns float.MaxValue, so MinimumX exceeds MaximumX when there are no samples.
        /// </summary>
        public virtual float MinimumX
        {
            get
            {
                float min = float.MaxValue;
                if (this.size > 0)
                {
                    min = this.samples[0].X;
                }

                return min;
            }
        }

        /// <summary>
        /// Read from the last valid sample, not from the end of the array; empty yields
        /// float.MinValue.
        /// </summary>
        public virtual float MaximumX
        {
            get
            {
                float max = float.MinValue;
                if (this.size > 0)
                {
                    max = this.samples[size - 1].X;
                }

                return max;
            }
        }

        /// <summary>
        /// Y values are not ordered, so every sample is scanned; empty leaves float.MaxValue.
        /// </summary>
        public virtual float MinimumY
        {
            get
            {
                float min = float.MaxValue;
                for (int i = 0; i < size; ++i)
                {
                    PointF p = this.samples[i];
                    float value = p.Y;
                    min = Math.Min(value, min);
                }

                return min;
            }
        }

        /// <summary>
        /// Full scan like MinimumY; empty yields float.MinValue.
        /// </summary>
        public virtual float MaximumY
        {
            get
            {
                float max = float.MinValue;
                for (int i = 0; i < size; ++i)
                {
                    PointF p = this.samples[i];
                    float value = p.Y;
                    max = Math.Max(value, max);
                }

                return max;
            }
        }

        /// <summary>
        /// The x-value of closest sample to the given x
        /// </summary>
        /// <param name="x">Given position</param>
        /// <returns>Closest x</returns>
        public float GetClosestXSample(float x)
        {
            // An empty function has no sample and returns NaN.
            float value = this.size > 0 ? samples[0].X : float.NaN, minimumDistance = Math.Abs(value - x);
            // Strict comparison keeps the earliest sample on ties: with samples at X = 1 and 3 and
            // x = 2, both distances are 1 and the result is 1.
            for (int i = 0; i < this.size; ++i)
            {
                PointF point = this.samples[i];
                float d = Math.Abs(point.X - x);
                if (d < minimumDistance)
                {
                    minimumDistance = d;
                    value = point.X;
                }
            }

            return value;
        }

        /// <summary>
        /// The y-value of closest sample to the given y
        /// </summary>
        /// <param name="y">Given position</param>
        /// <returns>Closest y</returns>
        public float GetClosestYSample(float y)
        {
            // Same scan as GetClosestXSample over the unsorted Y values; on an empty function the
            // loop never runs and NaN is returned.
            float value = this.size > 0 ? samples[0].Y : float.NaN, minimumDistance = Math.Abs(value - y);
            for (int i = 0; i < this.size; ++i)
            {
                PointF point = this.samples[i];
                float d = Math.Abs(point.Y - y);
                if (d < minimumDistance)
                {
                    minimumDistance = d;
                    value = point.Y;
                }
            }

            return value;
        }

        /// <summary>
        /// Exposes the internal array itself; its length is the capacity, so only the first Size
        /// entries are meaningful, and edits through it raise no notification.
        /// </summary>
        public virtual PointF[] Samples
        {
            get
            {
                return this.samples;
            }
        }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Starts empty with a null array and capacity 0; the first SetSample allocates
        /// DEFAULT_CAPACITY entries.
        /// </summary>
        public SampledFunction()
         : base()
        {
        }

        /// <summary>
        /// Copies the samples into a pooled array of the template's capacity, so the two functions
        /// never share storage; lazyMergePreferred stays at its default.
        /// </summary>
        public SampledFunction(SampledFunction template)
         : base()
        {
            this.samples = template.CloneSamples();
            this.size = template.Size;
            this.capacity = template.capacity;
            this.smoothFactor = template.smoothFactor;
        }
        #endregion

        #region SampledFunction Members

        /// <summary>
        /// Keeps the array and capacity for later inserts and only resets the count; the
        /// notification fires only when there was something to remove.
        /// </summary>
        public virtual void Clear()
        {
            if (this.size != 0)
            {
                this.size = 0;
                this.NotifyChange();
            }
        }

        /// <summary>
        /// Shifts the samples so the minimum X and Y become 0 and scales the spans to normX and
        /// normY. For X from 2 to 6 and normX = 1 the factor is 0.25, so X = 4 maps to (4 - 2) *
        /// 0.25 = 0.5.
        /// </summary>
        public virtual void Normalize(float normX, float normY)
        {
            float oldMinX = this.MinimumX;
            float oldMaxX = this.MaximumX;
            float oldMinY = this.MinimumY;
            float oldMaxY = this.MaximumY;

            // A zero span, as with one sample or a flat line, keeps factor 1 so values are only
            // shifted. On an empty function MaximumX - MinimumX is negative, so the factor is also
            // 1 and the loop does nothing.
            float normFactorX = oldMaxX - oldMinX > 0f ? normX / (oldMaxX - oldMinX) : 1f;
            float normFactorY = oldMaxY - oldMinY > 0f ? normY / (oldMaxY - oldMinY) : 1f;

            for (int i = 0; i < this.size; ++i)
            {
                this.samples[i].X = (-oldMinX + this.samples[i].X) * normFactorX;
                this.samples[i].Y = (-oldMinY + this.samples[i].Y) * normFactorY;
            }

            this.NotifyChange();
        }

        /// <summary>
        /// Returns the X positions where the straight lines between adjacent samples cross the
        /// horizontal line y, ignoring smoothing. A product of (y - p1.Y) and (y - p2.Y) at or
        /// below zero means y lies between the two ends inclusive; segments judged horizontal or
        /// vertical by Compare.Equals on dy * dx are skipped.
        /// </summary>
        public virtual IList<PointF> GetIntersections(float y)
        {
            IList<PointF> intersections = new List<PointF>();
            for (int i = 0; i < this.size - 1; ++i)
            {
                PointF p1 = this.samples[i];
                PointF p2 = this.samples[i + 1];

                if ((y - p1.Y) * (y - p2.Y) <= 0 && !Compare.Equals((p2.Y - p1.Y) * (p2.X - p1.X), 0f))
                {
                    // Interpolates along the segment: for p1 = (0, 0), p2 = (2, 4) and y = 1 the
                    // crossing is 0 + (1 / 4) * 2 = 0.5. A y equal to an interior sample's Y
                    // matches both segments meeting there, so that point can appear twice.
                    PointF intersection = new PointF((p1.X + (((y - p1.Y) / (p2.Y - p1.Y)) * (p2.X - p1.X))), y);
                    intersections.Add(intersection);
                }
            }

            return intersections;
        }

        /// <summary>
        /// Inserts one point while keeping X ascending. NaN inputs are only traced, and the point
        /// is still inserted.
        /// </summary>
        public virtual void SetSample(float x, float y)
        {
            if (Single.IsNaN(x))
            {
                JLog.Trace = "x is Nan";
            }

            if (Single.IsNaN(y))
            {
                JLog.Trace = "y is Nan";
            }

            int index;
            int comparison = 0;
            if (this.size > 0)
            {
                // Scans from the end toward the front, so appending past the last sample costs one
                // comparison. The loop stops at the first sample whose X is not greater than x, or
                // at -1 when x is below all samples.
                index = this.size;
                do
                {
                    --index;
                    if (index < 0)
                    {
                        break;
                    }

                    comparison = Compare.Floats(x, this.samples[index].X);
                }
                while (comparison < 0);
                // An x equal, by Compare.Floats, to an existing sample leaves the function
                // unchanged: the old y is kept and no notification fires.
                if (index >= 0 && comparison == 0)
                {
                    return;
                }

                // Insertion point is just after the sample found; with X values 1, 3, 5 and x = 4
                // the scan stops at index 1 and the point goes to index 2.
                ++index;
            }
            else
            {
                index = 0;
            }

            // When the array is full, capacity doubles with a floor of DEFAULT_CAPACITY, so 0
            // becomes 8 and 8 becomes 16. The old array goes back to the pool only after its
            // contents are copied out.
            if (this.capacity <= this.size)
            {
                this.capacity = Math.Max(DEFAULT_CAPACITY, this.capacity << 1);
                if (this.samples == null)
                {
                    this.samples = CreateSamples(capacity);
                }
                else
                {
                    PointF[] newSamples = CreateSamples(capacity);
                    Array.Copy(this.samples, 0, newSamples, 0, this.size);
                    ReUseSamples(samples); // only one owner of the copy
                    this.samples = newSamples;
                }
            }

            // Shifts the tail right by one to open the slot; Array.Copy handles the overlapping
            // ranges, and nothing moves when index equals size.
            Array.Copy(this.samples, index, this.samples, index + 1, this.size - index);
            this.samples[index].X = x;
            this.samples[index].Y = y;
            ++this.size;
            this.NotifyChange();
        }

        /// <summary>
        /// Maps each X to offset + scale * X, leaving Y unchanged; offset 10 and scale 2 turn X = 3
        /// into 16.
        /// </summary>
        public void ReScaleX(float offset, float scale)
        {
            for (int i = 0; i < this.size; ++i)
            {
                this.samples[i] = new PointF(offset + (scale * this.samples[i].X), this.samples[i].Y);
            }

            this.NotifyChange();
        }

        /// <summary>
        /// Same mapping as ReScaleX applied to Y; the X order is unaffected.
        /// </summary>
        public virtual void ReScaleY(float offset, float scale)
        {
            for (int i = 0; i < this.size; ++i)
            {
                this.samples[i] = new PointF(this.samples[i].X, offset + (scale * this.samples[i].Y));
            }

            this.NotifyChange();
        }

        /// <summary>
        /// Shifts all later samples one slot left; an empty function is left alone and not
        /// notified.
        /// </summary>
        public virtual void RemoveFirstSample()
        {
            if (this.size > 0)
            {
                Array.Copy(this.samples, 1, this.samples, 0, this.size - 1);
                --this.size;
                this.NotifyChange();
            }
        }

        /// <summary>
        /// Copies the valid samples into a pooled array of the same capacity; entries past size may
        /// carry old pool data. Returns null when there is no array yet.
        /// </summary>
        private PointF[] CloneSamples()
        {
            if (this.samples != null)
            {
                PointF[] newSamples = CreateSamples(capacity);
                Array.Copy(this.samples, newSamples, this.size);
                return newSamples;
            }

            return null;
        }
        #endregion

        #region IDeepCloneable Members

        /// <summary>
        /// Replaces the samples reference copied by base.Clone with a fresh copy, so the clone and
        /// this function own separate arrays; either may later hand its array to the pool.
        /// </summary>
        public override object Clone()
        {
            SampledFunction clone = (SampledFunction)base.Clone();

            clone.samples = this.CloneSamples();

            return clone;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Used by the indexer, with the default FLOAT_ACCURACY tolerance for the curve solver.
        /// </summary>
        private float GetValueAt(float x)
        {
            return this.GetValueAt(x, FLOAT_ACCURACY);
        }

        /// <summary>
        /// No samples give 0, one sample a constant, and two samples the straight line through
        /// them, extended beyond both ends. With three or more, x is located between two samples
        /// and the value comes from that segment, bent near its ends into Bezier curves when
        /// smoothing is on; outside the sample range the first or last segment's line is extended.
        /// </summary>
        private float GetValueAt(float x, float accuracy)
        {
            if (this.size == 0)
            {
                return 0f;
            }
            else if (this.size == 1)
            {
                return this.samples[0].Y;
            }
            else if (this.size == 2)
            {
                return Linear(this.samples[0].X, this.samples[0].Y, this.samples[1].X, this.samples[1].Y, x);
            }
            else
            {
                int a = 0;
                int b = this.size - 1;

                int index;
                if (x < this.samples[a].X)
                {
                    index = a - 1;
                }
                else if (x > this.samples[b].X)
                {
                    index = b;
                }
                else
                {
                    // The first guess assumes evenly spaced X. With X values 0, 1, 2, 3, 4 and x =
                    // 2.5 the guess is index 2; x is above it, so a becomes 2, the next probe at 3
                    // is above x, so b becomes 3, and the interval [2, 3] is found.
                    int i = (int)(((x - this.samples[a].X) / (this.samples[b].X - this.samples[a].X)) * (this.size - 1));

                    // Bisection keeps samples[a].X <= x <= samples[b].X until the two are
                    // adjacent; an exact hit ends the search with a on that sample.
                    while (b - a != 1)
                    {
                        if (x > this.samples[i].X)
                        {
                            a = i;
                        }
                        else if (x < this.samples[i].X)
                        {
                            b = i;
                        }
                        else
                        {
                            a = i;
                            break;
                        }

                        i = (a + b) / 2;
                    }

                    // An exact hit on the last sample leaves index at size - 1; the extension
                    // branch below then evaluates the last segment at its own end and returns that
                    // sample's Y.
                    index = a;
                }

                if (index == this.size - 1)
                {
                    return Linear(this.samples[this.size - 2].X, this.samples[this.size - 2].Y, this.samples[this.size - 1].X, this.samples[this.size - 1].Y, x);
                }
                else if (index == -1)
                {
                    return Linear(this.samples[0].X, this.samples[0].Y, this.samples[1].X, this.samples[1].Y, x);
                }
                else
                {
                    float x0 = this.samples[index].X;
                    float y0 = this.samples[index].Y;
                    float x1 = this.samples[index + 1].X;
                    float y1 = this.samples[index + 1].Y;
                    // xs0 and xs1 lie a smoothFactor fraction in from each end of the segment, and
                    // between them the value is linear. With smoothFactor 0.25, x0 = 0 and x1 = 4
                    // they are 1 and 3.
                    float xs0 = x0 + (this.smoothFactor * (x1 - x0));
                    float ys0 = y0 + (this.smoothFactor * (y1 - y0));
                    float xs1 = x1 + (this.smoothFactor * (x0 - x1));
                    float ys1 = y1 + (this.smoothFactor * (y0 - y1));

                    // Near x0 the corner at that sample is rounded by a Bezier curve from a point
                    // the same fraction back along the previous segment, with x0 as the control
                    // point, to xs0. The first sample has no previous segment, so its side stays
                    // linear.
                    if (x < xs0)
                    {
                        if (index > 0)
                        {
                            float xr0 = x0 + (this.smoothFactor * (this.samples[index - 1].X - x0));
                            float yr0 = y0 + (this.smoothFactor * (this.samples[index - 1].Y - y0));
                            return Cubic(xr0, yr0, x0, y0, xs0, ys0, x, accuracy);
                        }
                        else
                        {
                            return Linear(this.samples[0].X, this.samples[0].Y, this.samples[1].X, this.samples[1].Y, x);
                        }
                    }
                    else if (x > xs1)
                    {
                        // Mirror case near x1: the curve runs from xs1 to a point a smoothFactor
                        // fraction into the next segment, while the last segment's far end stays
                        // linear.
                        if (index < this.size - 2)
                        {
                            float xr1 = x1 + (this.smoothFactor * (this.samples[index + 2].X - x1));
                            float yr1 = y1 + (this.smoothFactor * (this.samples[index + 2].Y - y1));
                            return Cubic(xs1, ys1, x1, y1, xr1, yr1, x, accuracy);
                        }
                        else
                        {
                            return Linear(this.samples[this.size - 2].X, this.samples[this.size - 2].Y, this.samples[this.size - 1].X, this.samples[this.size - 1].Y, x);
                        }
                    }
                    else
                    {
                        return Linear(x0, y0, x1, y1, x);
                    }
                }
            }
        }

        /// <summary>
        /// Fills samplePoints[0..nSamples) with the function at start + i * step, following the
        /// same pieces as GetValueAt but writing each run of positions in one piece with a single
        /// Linear or Cubic call. Assumes step &gt; 0 and a buffer at least nSamples long. A
        /// disposed function logs an error and leaves the buffer untouched.
        /// </summary>
        protected internal virtual void Resample(float[] samplePoints, int nSamples, float start, float step, float accuracy)
        {
            if (this.IsDisposed)
            {
                JLog.Error = "using disposed function";
                return;
            }

            if (this.size == 0)
            {
                for (int i = 0; i < nSamples; ++i)
                {
                    samplePoints[i] = 0;
                }
            }
            else if (this.size == 1)
            {
                float v = this.samples[0].Y;
                for (int i = 0; i < nSamples; ++i)
                {
                    samplePoints[i] = v;
                }
            }
            else if (this.size == 2)
            {
                float x0 = this.samples[0].X;
                float y0 = this.samples[0].Y;
                float x1 = this.samples[1].X;
                float y1 = this.samples[1].Y;

                float slope = (y1 - y0) / (x1 - x0);
                for (int i = 0; i < nSamples; ++i)
                {
                    // Two samples: one line, extended beyond both ends, evaluated directly.
                    samplePoints[i] = y0 + slope * ((start + i * step) - x0);
                }
            }
            else
            {
                // Plain bisection locates the segment holding the first position, with -1 before
                // the first sample and size - 1 after the last, as in GetValueAt.
                float x = start;
                int index;
                {
                    int low = 0;
                    int high = this.size - 1;
                    if (x < this.samples[low].X)
                    {
                        index = low - 1;
                    }
                    else if (x > this.samples[high].X)
                    {
                        index = high;
                    }
                    else
                    {
                        while (high - low != 1)
                        {
                            int mid = (low + high) / 2;
                            if (x > this.samples[mid].X)
                            {
                                low = mid;
                            }
                            else if (x < this.samples[mid].X)
                            {
                                high = mid;
                            }
                            else
                            {
                                low = mid;
                                break;
                            }
                        }
                        index = low;
                    }
                }

                // Each pass writes one chunk: the grid positions in a single piece, counted as
                // floor((limit - x) / step) + 1. With x = 0.2, limit 1 and step 0.3 that is
                // floor(0.8 / 0.3) + 1 = 3 positions, 0.2, 0.5 and 0.8. The count is capped at
                // what is left to fill.
                int sampled = 0;
                while (sampled < nSamples)
                {
                    int chunk;
                    if (index == -1)
                    {
                        // Before the first sample, the first segment's line is extended over the
                        // positions up to the first sample's X. Only the first chunk can land
                        // here, so x still equals start.
                        chunk = (int)Math.Floor((this.samples[0].X - x) / step) + 1;
                        // At least one position per chunk keeps the loop advancing.
                        chunk = chunk == 0 ? 1 : chunk;
                        chunk = Math.Min(chunk, nSamples - sampled);
                        Linear(samples[0].X, samples[0].Y, samples[1].X, samples[1].Y, start, step, chunk, sampled, samplePoints);
                    }
                    else if (index == this.size - 1)
                    {
                        // Past the last sample every remaining position lies on the extended last
                        // segment, so the buffer is finished in one call.
                        chunk = nSamples - sampled;
                        Linear(samples[index - 1].X, samples[index - 1].Y, samples[index].X, samples[index].Y, x, step, chunk, sampled, samplePoints);
                        return;
                    }
                    else
                    {
                        float x0 = this.samples[index].X;
                        float y0 = this.samples[index].Y;
                        float x1 = this.samples[index + 1].X;
                        float y1 = this.samples[index + 1].Y;
                        float xs0 = x0 + (this.smoothFactor * (x1 - x0));
                        float ys0 = y0 + (this.smoothFactor * (y1 - y0));
                        float xs1 = x1 + (this.smoothFactor * (x0 - x1));
                        float ys1 = y1 + (this.smoothFactor * (y0 - y1));

                        if (x < xs0)
                        {
                            if (index > 0)
                            {
                                // The corner curve around x0 covers positions up to xs0; Cubic
                                // reuses each solution as the starting guess for the next grid
                                // position.
                                chunk = (int)Math.Floor((xs0 - x) / step) + 1;
                                float xr0 = x0 + (this.smoothFactor * (this.samples[index - 1].X - x0));
                                float yr0 = y0 + (this.smoothFactor * (this.samples[index - 1].Y - y0));
                                chunk = Math.Min(chunk, nSamples - sampled);
                                Cubic(xr0, yr0, x0, y0, xs0, ys0, x, step, chunk, sampled, samplePoints, accuracy);
                            }
                            else
                            {
                                // The first segment has no rounded corner at its start, so the
                                // line runs straight through to xs1.
                                chunk = (int)Math.Floor((xs1 - x) / step) + 1;
                                chunk = Math.Min(chunk, nSamples - sampled);
                                Linear(samples[0].X, samples[0].Y, samples[1].X, samples[1].Y, x, step, chunk, sampled, samplePoints);
                            }
                        }
                        else if (x > xs1)
                        {
                            if (index < this.size - 2)
                            {
                                float xr1 = x1 + (this.smoothFactor * (this.samples[index + 2].X - x1));
                                float yr1 = y1 + (this.smoothFactor * (this.samples[index + 2].Y - y1));
                                // The corner curve around x1 reaches xr1 inside the next segment,
                                // so the chunk can cross x1; the index advance below then moves
                                // on.
                                chunk = (int)Math.Floor((xr1 - x) / step) + 1;
                                chunk = Math.Min(chunk, nSamples - sampled);
                                Cubic(xs1, ys1, x1, y1, xr1, yr1, x, step, chunk, sampled, samplePoints, accuracy);
                            }
                            else
                            {
                                // Last segment right of xs1: linear up to x1; beyond it the index
                                // advances to size - 1 and the extension branch takes over.
                                chunk = (int)Math.Floor((x1 - x) / step) + 1;
                                chunk = chunk == 0 ? 1 : chunk;
                                chunk = Math.Min(chunk, nSamples - sampled);
                                Linear(samples[this.size - 2].X, samples[this.size - 2].Y, samples[this.size - 1].X, samples[this.size - 1].Y, x, step, chunk, sampled, samplePoints);
                            }
                        }
                        else
                        {
                            // Straight middle of the segment, up to xs1.
                            chunk = (int)Math.Floor((xs1 - x) / step) + 1;
                            chunk = chunk == 0 ? 1 : chunk;
                            chunk = Math.Min(chunk, nSamples - sampled);
                            Linear(x0, y0, x1, y1, x, step, chunk, sampled, samplePoints);
                        }
                    }
                    sampled += chunk;
                    x += chunk * step;
                    // Once x has passed the segment's right sample, the index steps forward to the
                    // last sample whose X is not above x, possibly size - 1. An x exactly on
                    // samples[index + 1].X stays in the current segment.
                    if (x > samples[index + 1].X)
                    {
                        do
                        {
                            index += 1;
                        }
                        while (index != this.size && x >= this.samples[index].X);

                        --index;
                    }
                }
            }
        }

        /// <summary>
        /// SampleX must be ordered in ascending manner.
        /// </summary>
        /// <param name="samplePoints"></param>
        /// <param name="nSamples"></param>
        /// <param name="sampleX"></param>
        /// <param name="accuracy"></param>
        internal void Resample(float[] samplePoints, int nSamples, float[] sampleX, float accuracy)
        {
            // Fills samplePoints with the function at the positions in sampleX, using the same
            // pieces as GetValueAt but grouping consecutive positions that fall in one piece and
            // filling each group with one Linear or Cubic call. A disposed function logs an error
            // and leaves the buffer untouched.
            if (this.IsDisposed)
            {
                JLog.Error = "using disposed function";
                return;
            }

            if (this.size == 0)
            {
                for (int i = 0; i < nSamples; ++i)
                {
                    samplePoints[i] = 0;
                }
            }
            else if (this.size == 1)
            {
                float v = this.samples[0].Y;
                for (int i = 0; i < nSamples; ++i)
                {
                    samplePoints[i] = v;
                }
            }
            else if (this.size == 2)
            {
                float x0 = this.samples[0].X;
                float y0 = this.samples[0].Y;
                float x1 = this.samples[1].X;
                float y1 = this.samples[1].Y;

                for (int i = 0; i < nSamples; ++i)
                {
                    // Direct line through the two samples, extended outside them.
                    samplePoints[i] = y0 + ((y1 - y0) * (sampleX[i] - x0) / (x1 - x0));
                }
            }
            else
            {
                // Locates the segment of the first position by bisection, as in the grid overload.
                float x = sampleX[0];
                int sampled = 0;

                int index;
                {
                    int low = 0;
                    int high = this.size - 1;
                    if (x < this.samples[low].X)
                    {
                        index = low - 1;
                    }
                    else if (x > this.samples[high].X)
                    {
                        index = high;
                    }
                    else
                    {
                        while (high - low != 1)
                        {
                            int mid = (low + high) / 2;
                            if (x > this.samples[mid].X)
                            {
                                low = mid;
                            }
                            else if (x < this.samples[mid].X)
                            {
                                high = mid;
                            }
                            else
                            {
                                low = mid;
                                break;
                            }
                        }

                        index = low;
                    }
                }

                while (sampled < nSamples)
                {
                    int chunk;

                    if (index == -1)
                    {
                        // ItemsWithinOneSegment counts the current position plus following ones
                        // inside the given X range, so each group has at least one member;
                        // float.MinValue and float.MaxValue act as open bounds.
                        chunk = ItemsWithinOneSegment(float.MinValue, this.samples[0].X, sampleX, sampled, nSamples);
                        Linear(samples[0].X, samples[0].Y, samples[1].X, samples[1].Y, sampleX, chunk, sampled, samplePoints);
                    }
                    else if (index == this.size - 1)
                    {
                        chunk = ItemsWithinOneSegment(this.samples[this.size - 1].X, float.MaxValue, sampleX, sampled, nSamples);
                        Linear(samples[index - 1].X, samples[index - 1].Y, samples[index].X, samples[index].Y, sampleX, chunk, sampled, samplePoints);
                    }
                    else
                    {
                        float x0 = this.samples[index].X;
                        float y0 = this.samples[index].Y;
                        float x1 = this.samples[index + 1].X;
                        float y1 = this.samples[index + 1].Y;
                        float xs0 = x0 + (this.smoothFactor * (x1 - x0));
                        float ys0 = y0 + (this.smoothFactor * (y1 - y0));
                        float xs1 = x1 + (this.smoothFactor * (x0 - x1));
                        float ys1 = y1 + (this.smoothFactor * (y0 - y1));

                        if (x < xs0)
                        {
                            if (index > 0)
                            {
                                float xr0 = x0 + (this.smoothFactor * (this.samples[index - 1].X - x0));
                                float yr0 = y0 + (this.smoothFactor * (this.samples[index - 1].Y - y0));
                                chunk = ItemsWithinOneSegment(xr0, xs0, sampleX, sampled, nSamples);
                                Cubic(xr0, yr0, x0, y0, xs0, ys0, sampleX, chunk, sampled, samplePoints, accuracy);
                            }
                            else
                            {
                                chunk = ItemsWithinOneSegment(float.MinValue, xs1, sampleX, sampled, nSamples);
                                Linear(samples[0].X, samples[0].Y, samples[1].X, samples[1].Y, sampleX, chunk, sampled, samplePoints);
                            }
                        }
                        else if (x > xs1)
                        {
                            if (index < this.size - 2)
                            {
                                float xr1 = x1 + (this.smoothFactor * (this.samples[index + 2].X - x1));
                                float yr1 = y1 + (this.smoothFactor * (this.samples[index + 2].Y - y1));
                                chunk = ItemsWithinOneSegment(xs1, xr1, sampleX, sampled, nSamples);
                                Cubic(xs1, ys1, x1, y1, xr1, yr1, sampleX, chunk, sampled, samplePoints, accuracy);
                            }
                            else
                            {
                                // Right of xs1 on the last segment, every remaining position,
                                // however far right, is taken by the extended last segment.
                                chunk = ItemsWithinOneSegment(xs0, float.MaxValue, sampleX, sampled, nSamples);
                                Linear(samples[this.size - 2].X, samples[this.size - 2].Y, samples[this.size - 1].X, samples[this.size - 1].Y, sampleX, chunk, sampled, samplePoints);
                            }
                        }
                        else
                        {
                            chunk = ItemsWithinOneSegment(xs0, xs1, sampleX, sampled, nSamples);
                            Linear(x0, y0, x1, y1, sampleX, chunk, sampled, samplePoints);
                        }
                    }

                    sampled += chunk;

                    // Returns as soon as all positions are written; otherwise x becomes the first
                    // position of the next group.
                    if (sampled == nSamples)
                    {
                        return;
                    }
                    else
                    {
                        x = sampleX[sampled];
                    }

                    // After an extension past the last sample, a next position still beyond it is
                    // handled by another extension pass; one that is not steps the index back into
                    // the sample range.
                    if (index == this.size - 1)
                    {
                        if (x < this.samples[index].X)
                        {
                            --index;
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else if (index == -1)
                    {
                        // Leaving the region before the first sample, the search restarts from
                        // segment 0.
                        ++index;
                    }

                    // Walks forward past samples at or below x, then back one, so samples[index].X
                    // <= x < samples[index + 1].X or index reaches size - 1.
                    if (x > this.samples[index + 1].X)
                    {
                        do
                        {
                            index += 1;
                        }
                        while (index != this.size && x >= this.samples[index].X);

                        --index;
                    }
                    else if (x < this.samples[index].X)
                    {
                        // A position below the segment's left sample walks the index back to the
                        // last sample whose X is below x, or to -1 when x is left of all samples.
                        do
                        {
                            index -= 1;
                        }
                        while ((index != -1) && (x <= this.samples[index].X));
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates the function on a grid shifted by originTranslation, maps each value v to (v -
        /// originTranslation.Y) * gainY, clamps it to [clipMinY, clipMaxY] and stores it in
        /// samplePoints converted to its element type, rounding to the nearest integer for integer
        /// types. A disposed function, a null target or a failed buffer allocation returns without
        /// writing.
        /// </summary>
        public unsafe virtual void Resample(Array samplePoints, int nSamples, float clipMinY, float clipMaxY, float startX, float stepX, float gainY, PointF originTranslation)
        {
            if (this.IsDisposed)
            {
                JLog.Error = "using disposed function";
                return;
            }

            if (samplePoints == null)
            {
                return;
            }

            // Results go first into a float buffer so scaling, clamping and rounding happen before
            // narrowing to the target type.
            float[] tmpSamples = (float[])ArrayFactory.Create(typeof(float), nSamples);
            if (tmpSamples == null)
            {
                return;
            }

            float accuracy;
            // For sbyte, short and int targets the tolerance 0.5 / |gainY| keeps the solver's
            // error within half an output unit after the gain, the rounding step; gainY = 10 gives
            // 0.05. Every other type uses FLOAT_ACCURACY.
            if (samplePoints.GetType() == typeof(sbyte[]) || samplePoints.GetType() == typeof(short[]) || samplePoints.GetType() == typeof(int[]))
            {
                accuracy = (float)(0.5 / Math.Abs(gainY));
            }
            else
            {
                accuracy = FLOAT_ACCURACY;
            }

            // Grid positions move into the function's own X coordinates by subtracting the
            // origin's X.
            this.Resample(tmpSamples, nSamples, startX - originTranslation.X, stepX, accuracy);

            float translateY = originTranslation.Y;
            // The vector path computes v * gainY - translateY * gainY, equal to the loop's value,
            // then replaces values below clipMinY with clipMinY and above clipMaxY with clipMaxY.
            if (IppWrapper.Enabled)
            {
                fixed (float* tmp = &(tmpSamples[0]))
                {
                    IppWrapper.ippsMulC_32f_I(gainY, tmp, nSamples);
                }

                fixed (float* tmp = &(tmpSamples[0]))
                {
                    IppWrapper.ippsAddC_32f_I(-translateY * gainY, tmp, nSamples);
                }

                fixed (float* tmp = &(tmpSamples[0]))
                {
                    IppWrapper.ippsThreshold_LTValGTVal_32f_I(tmp, nSamples, clipMinY, clipMinY, clipMaxY, clipMaxY);
                }
            }
            else
            {
                for (int i = 0; i < nSamples; ++i)
                {
                    float s = (tmpSamples[i] - translateY) * gainY;
                    if (s < clipMinY)
                    {
                        s = clipMinY;
                    }
                    else if (clipMaxY < s)
                    {
                        s = clipMaxY;
                    }

                    tmpSamples[i] = s;
                }
            }

            // Values were already clamped, so each cast below receives only values within the clip
            // range.
            if (samplePoints.GetType() == typeof(sbyte[]))
            {
                sbyte[] s = (sbyte[])samplePoints;
                if (IppWrapper.Enabled)
                {
                    fixed (float* tmp = &(tmpSamples[0]))
                    {
                        fixed (sbyte* samples = &(s[0]))
                        {
                            IppWrapper.ippsConvert_32f8s_Sfs(tmp, samples, nSamples, IppWrapper.IppRoundMode.ippRndNear, 0); // Assumes redaily supported roundmode: round to nearest "normal" rounding
                        }
                    }
                }
                else
                {
                    // Math.Round rounds halves to the nearest even integer, so 2.5 becomes 2 and
                    // 3.5 becomes 4.
                    for (int i = 0; i < nSamples; ++i)
                    {
                        s[i] = (sbyte)Math.Round(tmpSamples[i]); // inherits the "round to nearest int" of the double
                    }
                }
            }
            else if (samplePoints.GetType() == typeof(short[]))
            {
                short[] s = (short[])samplePoints;
                if (IppWrapper.Enabled)
                {
                    fixed (float* tmp = &(tmpSamples[0]))
                    {
                        fixed (short* samples = &(s[0]))
                        {
                            IppWrapper.ippsConvert_32f16s_Sfs(tmp, samples, nSamples, IppWrapper.IppRoundMode.ippRndNear, 0);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < nSamples; ++i)
                    {
                        s[i] = (short)Math.Round(tmpSamples[i]);
                    }
                }
            }
            else if (samplePoints.GetType() == typeof(int[]))
            {
                int[] s = (int[])samplePoints;
                if (IppWrapper.Enabled)
                {
                    fixed (float* tmp = &(tmpSamples[0]))
                    {
                        fixed (int* samples = &(s[0]))
                        {
                            IppWrapper.ippsConvert_32f32s_Sfs(tmp, samples, nSamples, IppWrapper.IppRoundMode.ippRndNear, 0);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < nSamples; ++i)
                    {
                        s[i] = (int)Math.Round(tmpSamples[i]);
                    }
                }
            }
            else if (samplePoints.GetType() == typeof(float[]))
            {
                float[] s = (float[])samplePoints;
                if (IppWrapper.Enabled)
                {
                    fixed (float* tmp = &(tmpSamples[0]))
                    {
                        fixed (float* samples = &(s[0]))
                        {
                            IppWrapper.ippsCopy_32f(tmp, samples, nSamples);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < nSamples; ++i)
                    {
                        s[i] = tmpSamples[i];
                    }
                }
            }
            else if (samplePoints.GetType() == typeof(byte[]))
            {
                byte[] s = (byte[])samplePoints;
                if (IppWrapper.Enabled)
                {
                    fixed (float* tmp = &(tmpSamples[0]))
                    {
                        fixed (byte* samples = &(s[0]))
                        {
                            IppWrapper.ippsConvert_32f8u_Sfs(tmp, samples, nSamples, IppWrapper.IppRoundMode.ippRndNear, 0);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < nSamples; ++i)
                    {
                        s[i] = (byte)Math.Round(tmpSamples[i]);
                    }
                }
            }
            else if (samplePoints.GetType() == typeof(ushort[]))
            {
                ushort[] s = (ushort[])samplePoints;
                if (IppWrapper.Enabled)
                {
                    fixed (float* tmp = &(tmpSamples[0]))
                    {
                        fixed (ushort* samples = &(s[0]))
                        {
                            IppWrapper.ippsConvert_32f16u_Sfs(tmp, samples, nSamples, IppWrapper.IppRoundMode.ippRndNear, 0);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < nSamples; ++i)
                    {
                        s[i] = (ushort)Math.Round(tmpSamples[i]);
                    }
                }
            }
            else if (samplePoints.GetType() == typeof(uint[]))
            {
                // Converted by the loop whether or not IppWrapper is enabled.
                uint[] s = (uint[])samplePoints;
                for (int i = 0; i < nSamples; ++i)
                {
                    s[i] = (uint)Math.Round(tmpSamples[i]); // nothing in IPP to convert floats to unsigned values
                }
            }
            else
            {
                // Any other element type throws NotImplementedException naming the type.
                throw new NotImplementedException(samplePoints.GetType().Name);
            }

            // Hands the temporary buffer back to ArrayFactory.
            ArrayFactory.ReUse(tmpSamples);
        }
        #endregion

        #region Object Overrides

        /// <summary>
        /// Lists the valid samples one per line between braces, each coordinate formatted by
        /// Utils.Represent with 4 as its second argument.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("{\n");
            for (int i = 0; i < this.size; ++i)
            {
                PointF point = this.samples[i];
                result.Append("sample(" + Utils.Represent(point.X, 4) + ", " + Utils.Represent(point.Y, 4) + ")\n");
            }

            result.Append("}\n");
            return result.ToString();
        }

        /// <summary>
        /// Equal when the other object is a SampledFunction with the same sample count and each
        /// pair matches under Compare.Equals; smoothing, capacity and entries past size are
        /// ignored.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj is SampledFunction)
            {
                SampledFunction other = (SampledFunction)obj;
                if (this.size != other.size)
                {
                    return false;
                }

                for (int i = 0; i < this.size; ++i)
                {
                    if (!Compare.Equals(this.samples[i], other.samples[i]))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// XORs the hash codes of each valid sample's X and Y, so the result does not depend on
        /// sample order; an empty function hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            for (int i = 0; i < this.size; i++)
            {
                hashCode ^= this.Samples[i].Y.GetHashCode() ^ this.Samples[i].X.GetHashCode();
            }

            return hashCode;
        }
        #endregion

        #region Properties

        public float SmoothFactor
        {
            get
            {
                return this.smoothFactor;
            }
            set
            {
                // The value passes through Utils.Bound with 0 and 0.5 before being stored; the
                // evaluators need a factor of at most 0.5 so that xs0 does not pass xs1 within a
                // segment. Each assignment notifies, even an unchanged one.
                value = Utils.Bound(0f, value, 0.5f);
                this.smoothFactor = value;
                this.NotifyChange();
            }
        }

        /// <summary>
        /// Line through (x0, y0) and (x1, y1) evaluated at x, also outside the two points; (0, 0),
        /// (2, 4) at x = 3 gives 6.
        /// </summary>
        private static float Linear(float x0, float y0, float x1, float y1, float x)
        {
            return y0 + ((y1 - y0) * (x - x0) / (x1 - x0));
        }

        /// <summary>
        /// Writes n values of that line at start, start + step, and so on into samplePoints from
        /// offset. The vector path builds the same ramp from the first value and the increment
        /// slope * step.
        /// </summary>
        private static unsafe void Linear(float x0, float y0, float x1, float y1, float start, float step, int n, int offset, float[] samplePoints)
        {
            float slope = (y1 - y0) / (x1 - x0);

            if (IppWrapper.Enabled)
            {
                fixed (float* ptr = &(samplePoints[offset]))
                {
                    IppWrapper.ippsVectorRamp_32f(ptr, n, y0 + slope * (start - x0), slope * step);
                }
            }
            else
            {
                for (int i = 0; i < n; ++i)
                {
                    samplePoints[offset + i] = y0 + slope * ((start + (i * step)) - x0);
                }
            }
        }

        /// <summary>
        /// Writes the line's value at x[offset + i] into samplePoints[offset + i] for n positions.
        /// The vector path computes slope * x into the output, then adds the intercept y0 - slope *
        /// x0, which equals the loop's y0 + slope * (x - x0).
        /// </summary>
        private static unsafe void Linear(float x0, float y0, float x1, float y1, float[] x, int n, int offset, float[] samplePoints)
        {
            float slope = (y1 - y0) / (x1 - x0);

            if (IppWrapper.Enabled)
            {
                fixed (float* src = &(x[offset]), dst = &(samplePoints[offset]))
                {
                    IppWrapper.ippsMulC_32f(src, slope, dst, n);
                }

                fixed (float* pt = &(samplePoints[offset]))
                {
                    IppWrapper.ippsAddC_32f_I(y0 - slope * x0, pt, n);
                }
            }
            else
            {
                for (int i = 0; i < n; ++i)
                {
                    samplePoints[offset + i] = y0 + slope * (x[i + offset] - x0);
                }
            }
        }

        /// <summary>
        /// Counts the positions from x[offset] that form one group: the first always counts, then
        /// each following one while it lies within [lowerLimit, upperLimit], inclusive because the
        /// product of the two distances is then at most 0. With limits 1 and 3 and positions 2,
        /// 2.5, 3, 3.5 the result is 3. Stops at nSamples.
        /// </summary>
        private static int ItemsWithinOneSegment(float lowerLimit, float upperLimit, float[] x, int offset, int nSamples)
        {
            int i;
            for (i = 1; (i + offset < nSamples) && ((x[i + offset] - upperLimit) * (x[i + offset] - lowerLimit) <= 0); ++i)
            {
            }

            return i;
        }

        /// <summary>
        /// Returns the Y of the cubic Bezier from (x0, y0) to (x3, y3) whose two inner control
        /// points both sit at (x1, y1), at the parameter where its X equals x. Newton's method
        /// solves X(t) = x starting from t, and the final t is written back for use as the next
        /// guess. Iteration stops once Y moves by no more than accuracy between steps.
        /// </summary>
        private static float Cubic(float x0, float y0, float x1, float y1, float x3, float y3, float x, float accuracy, ref float t)
        {
            // Bezier third order polynomial coeffs x0, x1, x2, x3, y0, y1, y2, y3
            float ax = x3 - x0;
            // bx and cx are the t squared and t coefficients of X(t) with both middle control
            // points at x1; dx folds in the target x, so the root of the polynomial is the wanted
            // t.
            float bx = 3 * (x0 - x1);
            float cx = 3 * (x1 - x0);
            float dx = x0 - x;

            float ay = y3 - y0;
            float by = 3 * (y0 - y1);
            float cy = 3 * (y1 - y0);
            float y = y0;

            y = (((((ay * t) + by) * t) + cy) * t) + y;

            // Trial and error based on cubic and quadradics works well for this was
            // quick and simple
            float prevY;
            do
            {
                float prevT = t;
                prevY = y;
                // Newton step t - f(t) / f'(t) with f(t) = ax t^3 + bx t^2 + cx t + dx and f'(t) =
                // 3 ax t^2 + 2 bx t + cx.
                t = prevT - (((((ax * prevT) + bx) * prevT) + cx) * prevT + dx) / (((((3 * ax * prevT) + (2 * bx)) * prevT) + cx));

                y = (((((ay * t) + by) * t) + cy) * t) + y0;
            }
            while (Math.Abs(y - prevY) > accuracy);

            return y;
        }

        /// <summary>
        /// Starts the solver at t = 0.5, the middle of the curve.
        /// </summary>
        private static float Cubic(float x0, float y0, float x1, float y1, float x3, float y3, float x, float accuracy)
        {
            float t = (float)0.5;
            return Cubic(x0, y0, x1, y1, x3, y3, x, accuracy, ref t);
        }

        /// <summary>
        /// Same solve for the grid positions start + i * step: dx drops by step after each
        /// position, and the t found for one position seeds the next, so neighbouring positions
        /// usually need few iterations.
        /// </summary>
        private static void Cubic(float x0, float y0, float x1, float y1, float x3, float y3, float start, float step, int n, int offset, float[] samplePoints, float accuracy)
        {
            // Bezier third order polynomial coeffs x0, x1, x2, x3, y0, y1, y2, y3
            float ax = x3 - x0;
            float bx = 3 * (x0 - x1);
            float cx = 3 * (x1 - x0);
            float dx = x0 - start;

            float ay = y3 - y0;
            float by = 3 * (y0 - y1);
            float cy = 3 * (y1 - y0);
            float y = y0;

            float t = (float)0.5;
            y = (((((ay * t) + by) * t) + cy) * t) + y;

            // Trial and error based on cubic and quadradics works well for this was
            // quick and simple
            float prevY;
            for (int i = 0; i < n; ++i)
            {
                do
                {
                    float prevT = t;
                    prevY = y;
                    t = prevT - (((((ax * prevT) + bx) * prevT) + cx) * prevT + dx) / (((((3 * ax * prevT) + (2 * bx)) * prevT) + cx));
                    y = (((((ay * t) + by) * t) + cy) * t) + y0;
                }
                while (Math.Abs(y - prevY) > accuracy);

                samplePoints[offset + i] = y;

                dx -= step;
            }
        }

        /// <summary>
        /// Same solve for arbitrary positions x[offset + i]; dx is rebuilt from each position, and
        /// each solve again starts from the previous t.
        /// </summary>
        private static void Cubic(float x0, float y0, float x1, float y1, float x3, float y3, float[] x, int n, int offset, float[] samplePoints, float accuracy)
        {
            // Bezier third order polynomial coeffs x0, x1, x2, x3, y0, y1, y2, y3
            float ax = x3 - x0;
            float bx = 3 * (x0 - x1);
            float cx = 3 * (x1 - x0);

            float ay = y3 - y0;
            float by = 3 * (y0 - y1);
            float cy = 3 * (y1 - y0);
            float y = y0;

            float t = (float)0.5;
            y = (((((ay * t) + by) * t) + cy) * t) + y;

            // Trial and error based on cubic and quadradics works well for this was
            // quick and simple
            for (int i = 0; i < n; ++i)
            {
                float dx = x0 - x[offset + i];
                float prevY;
                do
                {
                    float prevT = t;
                    prevY = y;
                    t = prevT - (((((ax * prevT) + bx) * prevT) + cx) * prevT + dx) / (((((3 * ax * prevT) + (2 * bx)) * prevT) + cx));
                    y = (((((ay * t) + by) * t) + cy) * t) + y0;
                }
                while (Math.Abs(y - prevY) > accuracy);

                samplePoints[offset + i] = y;
            }
        }

        /// <summary>
        /// Replaces this function's samples with a private copy of sf's and copies its size,
        /// capacity and smooth factor; the old array goes to the pool first. No change notification
        /// is raised.
        /// </summary>
        internal void CopyFrom(SampledFunction sf)
        {
            ReUseSamples(this.samples);

            this.samples = sf.CloneSamples();
            this.size = sf.size;
            this.capacity = sf.capacity;
            this.smoothFactor = sf.smoothFactor;
        }

        /// <summary>
        /// Adopts newSamples itself as storage without copying and treats every entry as a valid
        /// sample, so it must already be in ascending X order, and the caller gives up writing to
        /// it. The smooth factor is unchanged and no notification is raised.
        /// </summary>
        internal void CopyFrom(PointF[] newSamples)
        {
            ReUseSamples(this.samples);

            this.samples = newSamples;
            this.size = newSamples.Length;
            this.capacity = this.size;
        }

        /// <summary>
        /// True only when the smooth factor exceeds FLOAT_ACCURACY, so factors up to 0.001 count as
        /// unsmoothed.
        /// </summary>
        internal bool IsSmooth
        {
            get
            {
                return this.smoothFactor > FLOAT_ACCURACY;
            }
        }

        public bool LazyMergePreferred
        {
            get
            {
                return this.lazyMergePreferred;
            }

            set
            {
                this.lazyMergePreferred = value;
            }
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Marks disposing, then, while not yet disposed, returns the array to the pool and drops
        /// the reference so this function cannot touch an array another instance may take over; the
        /// Resample overloads check IsDisposed and refuse to run afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.Disposing = true;
            if (!this.IsDisposed)
            {
                ReUseSamples(this.samples);
                this.samples = null;
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
