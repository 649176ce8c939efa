/*
 * An abstract Windows Forms control lazily builds an ImageRenderer, wraps it in a retained image,
 * and paints that image before blending the overlay layers of its parent BasicViewArea on top.
 * Every renderer access goes through the ImageRenderer getter under renderLock. The getter
 * recreates the renderer after invalidation, resize, a node id change or a flip of the speed/cache
 * setting, and then raises Change. Repaint requests from any level are forwarded to the
 * bottom-level area. That area paints either from OnPaint or from a CollapseHandler timer in
 * Direct3D mode; both routes end in PaintDirect and PaintBottumUp. The static settings and
 * counters are shared by all instances.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Threading;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Render;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
	///
	/// <summary> Abstract base class for views used in the <code>Viewer</code>. Subclasses are expected to
	/// implement render-modules that return pipelines which are suited to display images. The render-modules
	/// are used to prepare the image-buffer in CreateRenderEventArgs. Scale and roam operations are usually
	/// implement within the render-modules.
	///
	/// </summary>
	/// <seealso cref="NotifierChangeHandler">
	/// </seealso>
	///
	public abstract class AbstractImageArea : RetainedControl, IGrid
	{
		/// <summary>
		/// Raised with null event args from the ImageRenderer getter, outside renderLock, each time
		/// a new renderer has been created.
		/// </summary>
		public event NotifierChangeHandler Change
		{
			add
			{
				// Handlers are combined under lock(this). The getter reads changeHandlers without locking.
				lock (this)
				{
					changeHandlers = (NotifierChangeHandler)System.Delegate.Combine(changeHandlers, value);
				}
			}
			remove
			{
				lock (this)
				{
					changeHandlers = (NotifierChangeHandler)System.Delegate.Remove(changeHandlers, value);
				}
			}
		}
		/// <summary>
		/// Static rendering settings shared by every instance. PaintBottumUp applies the hint and
		/// smoothing mode to each paint's Graphics.
		/// </summary>
		private static bool optimizeForSpeeed = false;
		private static TextRenderingHint textRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
		private static SmoothingMode smoothingMode = SmoothingMode.Default;
		private static bool performanceTestEnabled = false;
		/// <summary>
		/// Zero disables the timer-driven Direct3D painter in StartDxPainter. Any other value is
		/// passed as the period to CollapseHandler.Start.
		/// </summary>
		private static int dxCollapsePeriod = 0;
		/// <summary>
		/// Written by PaintBottumUp on each paint: the StopWatch time spent blending layers, or 0
		/// when no blending took place.
		/// </summary>
		private static int gfxPaintTime = 0;
		/// <summary>
		/// Incremented with Interlocked after each PaintBottumUp and read with Thread.VolatileRead,
		/// because the timer painter can paint off the UI thread.
		/// </summary>
		private static int paintCount = 0;
		/// <summary>
		/// NaN means not yet known; the getters fill these from Resolution on first use, and
		/// UpdateResolution overwrites them on each paint.
		/// </summary>
		private float cellWidth = System.Single.NaN;
		private float cellSizeRatio = System.Single.NaN;
        /// <summary>
        /// Guards swaps of imageRenderer, the rebuild check in the getter, composing and presenting
        /// during paint, and DeCompose calls.
        /// </summary>
        private readonly Object renderLock = new Object();
		private ImageRenderer imageRenderer;
		/// <summary>
		/// When false, the next ImageRenderer get calls CreateRenderer. InvalidateRenderer and
		/// OnResize clear it.
		/// </summary>
		private bool validRenderer;
		private NotifierChangeHandler changeHandlers;
		private CollapseHandler dxPainter;
		/// <summary>
		/// Set by every invalidation and cleared after the next bottom-level paint, so the viewer
		/// gets one NotifyScreenUpdate per batch of invalidations.
		/// </summary>
		private bool notifyScreenUpdate;
		/// <summary>
		/// Counts invalidations since the last OnPaint; OnInvalidated uses it to force a prompt
		/// Update.
		/// </summary>
		private int skippedPaintRequests;

		public static int DxCollapsePeriod
		{
			get
			{
				return dxCollapsePeriod;
			}
			set
			{
				dxCollapsePeriod = value;
			}
		}
		public static bool PerformanceTestEnabled
		{
			get
			{
				return performanceTestEnabled;
			}
			set
			{
				performanceTestEnabled = value;
			}
		}
		public static int GfxPaintTime
		{
			get
			{
				return gfxPaintTime;
			}
			set
			{
				gfxPaintTime = value;
			}
		}
		public static bool OptimizeForSpeeed
		{
			get
			{
				return optimizeForSpeeed;
			}
			set
			{
				optimizeForSpeeed = value;
			}
		}
		public static TextRenderingHint TextRenderingHint
		{
			get
			{
				return textRenderingHint;
			}
			set
			{
				textRenderingHint = value;
			}
		}
		public static SmoothingMode SmoothingMode
		{
			get
			{
				return smoothingMode;
			}
			set
			{
				smoothingMode = value;
			}
		}
		public static int PaintCount
		{
            // Read-only counter of completed PaintBottumUp calls across all instances.
            get { return Thread.VolatileRead(ref paintCount); }
		}
		protected abstract RenderHints Hints { get; }

		/// <summary>
		/// Receives the current renderer, possibly null, and returns the one to use. The getter
		/// assigns the result through the setter, which disposes the old renderer when a different
		/// instance comes back.
		/// </summary>
		protected abstract ImageRenderer CreateRenderer(ImageRenderer oldRenderer);

		/// <summary>
		/// Stored in Control.Tag. -32768 is treated as the bottom level: only that level paints,
		/// and others forward repaint requests to it. A missing or non-int Tag is logged and reads
		/// as -32768.
		/// </summary>
		public int Level
		{
			get
			{
				if (Tag == null || !(Tag is int))
				{
					JLog.Info = "No level defined. Assume BOTTOM_LEVEL";
					return -32768;
				}
				return (int)Tag;
			}
			set
			{
				Tag = value;
			}
		}
        /// <summary>
        /// Snapshot of the speed setting this renderer was built for; the getter compares it with
        /// the current value to detect a change.
        /// </summary>
        private bool optimizeForSpeeedInstance = OptimizeForSpeeed;
		public ImageRenderer ImageRenderer
		{
			get
			{
				// Returns the current renderer, rebuilding it first when needed. Example:
				// OptimizeForSpeeed turns true while the snapshot is false; if the renderer is not
				// being accessed, it is moved to recycle and the field is nulled, which forces
				// CreateRenderer(null), and the old one is disposed after the lock is released.
				bool renderPipelineChanged = false;
				// Read before taking renderLock; a node change forces a rebuild just like an
				// invalid renderer.
				bool tmpNodeIdChanged = NodeIdChanged();
				ImageRenderer recycle = null;
                lock (renderLock)
				{
					bool optimizeForSpeeedTmp = OptimizeForSpeeed || !Cache.Enabled;
					if (optimizeForSpeeedTmp != this.optimizeForSpeeedInstance)
					{
						if (imageRenderer != null)
						{
							if (imageRenderer.IsAccessed())
							{
								// A renderer in use is left in place; the snapshot is still
								// updated below, so this renderer stays until some other condition
								// triggers a rebuild.
								JLog.Info = "Cannot dispose imageRenderer because it is accessed";
							}
							else
							{
								recycle = imageRenderer;
								imageRenderer = null;
							}
						}
						this.optimizeForSpeeedInstance = optimizeForSpeeedTmp;
					}
					if (!validRenderer || imageRenderer == null || tmpNodeIdChanged)
					{
						// Assigns through the setter, which takes renderLock again; this works
						// because Monitor locks are reentrant on the same thread.
						ImageRenderer = CreateRenderer(imageRenderer);
						validRenderer = true;
						renderPipelineChanged = true;
					}
				}
				// Disposal and the Change callbacks run outside renderLock, so handlers can read
				// ImageRenderer without nesting inside the rebuild.
				if (recycle != null)
					recycle.Dispose();
				if (renderPipelineChanged)
				{
					if (changeHandlers != null)
					{
						if (Notifier.LogCallbacks)
						{
							JLog.Callback(this, changeHandlers, false);
						}
						changeHandlers(this, null);
					}
				}

				return imageRenderer;
			}
			set
			{
				// Swaps under the lock and disposes outside it. Assigning the current instance
				// does nothing; assigning null disposes the current renderer.
				ImageRenderer dump = null;
                lock (renderLock)
				{
					if (!(object.ReferenceEquals(imageRenderer, value)))
					{
						dump = imageRenderer;
						imageRenderer = value;
					}
				}
				if (dump != null)
					dump.Dispose();
			}
		}
		/// <summary>
		/// Without a renderer this yields a default-constructed Matrix2D; getting it can trigger a
		/// renderer rebuild.
		/// </summary>
		public Matrix2D Matrix
		{
			get
			{
				ImageRenderer renderer = ImageRenderer;
				if (renderer == null)
				{
					return new Matrix2D();
				}
                return renderer.TransformationMatrix;
			}
		}
		/// <summary>
		/// The size of the renderer's input grid, or the control's own size when there is no
		/// renderer.
		/// </summary>
		public System.Drawing.Size SourceSize
		{
			get
			{
				ImageRenderer renderer = ImageRenderer;
				if (renderer == null)
				{
					return Size;
				}
                return ((IGrid)renderer.In).Size;
			}
		}
		public virtual float CellWidth
		{
			get
			{
				if (System.Single.IsNaN(cellWidth))
				{
					JLog.Info = "CellWidth undefined";
					cellWidth = Resolution.GetPixelWidth(this);
				}
				return cellWidth;
			}

			set
            {
                cellWidth = value;
            }
		}
		/// <summary>
		/// Derived as CellWidth × CellSizeRatio; with DpiX 96 and DpiY 72, UpdateResolution sets
		/// the ratio to 96/72 ≈ 1.33, so cells are a third taller than wide.
		/// </summary>
		public virtual float CellHeight
		{
			get
            {
                return CellWidth * CellSizeRatio;
            }
		}
		public virtual float CellSizeRatio
		{
			get
			{
				if (System.Single.IsNaN(cellSizeRatio))
				{
					JLog.Info = "CellSizeRatio undefined";
					cellSizeRatio = Resolution.GetPixelSizeRatio(this);
				}
				return cellSizeRatio;
			}

			set
            {
                cellSizeRatio = value;
            }
		}
		/// <summary>
		/// Null when the control is not hosted directly in a BasicViewArea; all the Has* checks
		/// below then return false.
		/// </summary>
		protected BasicViewArea ViewArea
		{
			get { return Parent as BasicViewArea; }
		}
        /// <summary>
        /// The GfxArea on the same cluster level as this control, or null when there is no view
        /// area or ClusterLevelOf returns a negative level.
        /// </summary>
        private GfxArea GfxArea
		{
			get
			{
				GfxArea gfxArea = null;
				BasicViewArea basicViewArea = ViewArea;
				if (basicViewArea != null)
				{
					int level = basicViewArea.ClusterLevelOf(this);
					if (level >= 0)
					{
                        gfxArea = basicViewArea[typeof(GfxArea), level] as GfxArea;
					}
				}
				return gfxArea;
			}
		}
        /// <summary>
        /// The ShutterArea on the same cluster level, found the same way as GfxArea.
        /// </summary>
        private ShutterArea ShutterArea
        {
            get
            {
                ShutterArea gfxArea = null;
                BasicViewArea basicViewArea = ViewArea;
                if (basicViewArea != null)
                {
                    int level = basicViewArea.ClusterLevelOf(this);
                    if (level >= 0)
                    {
                        gfxArea = basicViewArea[typeof(ShutterArea), level] as ShutterArea;
                    }
                }
                return gfxArea;
            }
        }

        protected bool HasGraphics
        {
            get { GfxArea gfx = GfxArea; return gfx != null && gfx.HasGraphics; }
        }

        protected bool HasShutters
        {
            get { ShutterArea shutter = ShutterArea; return shutter != null && shutter.HasGraphics; }
        }
		protected bool HasGfxPlugins
		{
			get
			{
				BasicViewArea basicViewArea = ViewArea;
				return basicViewArea != null && basicViewArea.HasGfxPlugins;
			}
		}
		/// <summary>
		/// True when the view area holds more than one cluster, so the layers must be blended.
		/// </summary>
		protected bool HasBlendArea
		{
			get
			{
				BasicViewArea basicViewArea = ViewArea;
				return basicViewArea != null && basicViewArea.ClusterCount > 1;
			}
		}

        /// <summary>
        /// Refreshed from the renderer on each PaintBottumUp; it decides which layer types get
        /// blended.
        /// </summary>
        internal Boolean HasForeignPipeline { get; set; }

		protected AbstractImageArea(ViewMode mode) : base(mode)
		{
			// UserPaint with AllPaintingInWmPaint keeps all drawing in OnPaint, Opaque skips
			// background erasing, and ResizeRedraw invalidates the control on resize.
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
			BackColor = Color.Black;
		}

		protected IViewer ParentViewer
		{
			get { return FormUtil.FindParent(this, typeof(IViewer)) as IViewer; }
		}
        /// <summary>
        /// An explicit value wins. While it is null, the parent viewer's context is returned.
        /// Setting a different value invalidates the renderer.
        /// </summary>
        public String RenderContext
        {
            get
            {
                if (renderContext == null)
                {
                    IViewer viewer = ParentViewer;
                    if (viewer != null)
                    {
                        return viewer.RenderContext;
                    }
                }
                return renderContext;
            }
            set
            {
                if (!Compare.Equals(renderContext, value))
                {
                    renderContext = value;
                    InvalidateRenderer();
                }
            }
        }
        private String renderContext = null;

		/// <summary>
		/// The parent viewer's color takes precedence, so the Black set in the constructor only
		/// shows when no viewer ancestor exists.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				IViewer viewer = ParentViewer;
				if (viewer != null)
				{
					return viewer.BackColor;
				}
				return base.BackColor;
			}
		}

		/// <summary>
		/// Taken from the nearest ancestor implementing IGammaCorrection; null when there is none.
		/// </summary>
		public GammaCorrection GetGammaCorrection()
		{
			IGammaCorrection provider = (IGammaCorrection) (FormUtil.FindParent(this, typeof(IGammaCorrection)));
			if (provider != null)
				return provider.GammaCorrection;
			return null;
		}

		/// <summary>
		/// Taken from the nearest ancestor implementing ISceneFrameRate; null when there is none.
		/// </summary>
		public SceneFrameRate GetSceneFrameRate()
		{
			ISceneFrameRate provider = (ISceneFrameRate) (FormUtil.FindParent(this, typeof(ISceneFrameRate)));
			if (provider != null)
				return provider.SceneFrameRate;
			return null;
		}

		/// <summary>
		/// Recomputes cell size from the Graphics DPI on each paint; a null Graphics leaves the
		/// cached values unchanged.
		/// </summary>
		protected void UpdateResolution(Graphics g)
		{
			if (g != null)
			{
				CellWidth = Resolution.PixelsToMillimeters(1, g.DpiX);
				CellSizeRatio = g.DpiX / g.DpiY;
			}
		}

		/// <summary>
		/// The renderer is invalidated first so the base rebuild composes from a fresh renderer.
		/// </summary>
		public override void ReBuild()
		{
			InvalidateRenderer();
			base.ReBuild();
		}

		protected override void OnResize(System.EventArgs e)
		{
			// Only marks the renderer stale; the repaint itself comes from the ResizeRedraw style.
			validRenderer = false;
			base.OnResize(e);
		}

        protected virtual Boolean HasImagesToDisplay
        {
            get { return true; }
        }

        /// <summary>
        /// Example: the first three invalidations without a paint raise the counter 0→3 and go to
        /// the base class. The fourth (3 &gt; 2) resets it, invalidates covering transparent layers
        /// and posts an Update to force painting.
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs ev)
        {
            notifyScreenUpdate = true;
            if (skippedPaintRequests > 2 && HasImagesToDisplay && Width > 0 && Height > 0)
            {
                skippedPaintRequests = 0;
                TransparentLayer.InvalidateCovering(this, ev.InvalidRect);
                BeginInvoke(new MethodInvoker(delegate
                {
                    if (Visible)
                    {
                        Update();
                    }
                }));
            }
            else
            {
                skippedPaintRequests++;
                base.OnInvalidated(ev);
            }
        }

        /// <summary>
        /// Returns true when the timer painter is active. Each call restarts it with the current
        /// period; with period 0 or outside Direct3D, any existing painter is disposed.
        /// </summary>
        private Boolean StartDxPainter()
        {
            if (DxCollapsePeriod != 0 && ViewMode.IsDirect3D)
            {
                if (dxPainter == null)
                {
                    dxPainter = new CollapseHandler(new WaitCallback(DirectPaint));
                }
                dxPainter.Start(DxCollapsePeriod);
            }
            else
            {
                if (dxPainter != null)
                {
                    dxPainter.Dispose();
                    dxPainter = null;
                }
            }
            return dxPainter != null;
        }

        /// <summary>
        /// Non-bottom areas delegate to the view area's bottom area. The bottom area starts the
        /// timer painter or invalidates through the view area, or itself, marshalling to the UI
        /// thread with BeginInvoke when called from another thread.
        /// </summary>
        protected void ScheduleRepaint()
        {
            if (Level != -32768)
            {
                BasicViewArea viewArea = ViewArea;
                if (viewArea != null)
                {
                    AbstractImageArea bottomImageArea = viewArea.BottomImageArea;
                    if (bottomImageArea != null)
                    {
                        bottomImageArea.ScheduleRepaint();
                    }
                }
                return;
            }
            if (!StartDxPainter())
            {
                BasicViewArea viewArea = ViewArea;
                if (viewArea != null)
                {
                    viewArea.RequestInvalidate();
                }
                else if (!IsDisposed && InvokeRequired)
                {
                    BeginInvoke(new MethodInvoker(delegate { Invalidate(); }));
                }
                else
                {
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Acts only while the renderer is valid, so repeated calls cause one retained-image
        /// invalidation and one repaint until the next rebuild.
        /// </summary>
        protected void InvalidateRenderer()
		{
            lock (renderLock)
			{
				if (validRenderer)
				{
					validRenderer = false;
					InvalidateRetainedImage();
					ScheduleRepaint();
				}
			}
		}

        /// <summary>
        /// When hidden, the renderer is decomposed under the lock but kept, so showing the control
        /// again reuses it.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (!Visible)
            {
                lock (renderLock)
                {
                    if (imageRenderer != null)
                    {
                        imageRenderer.DeCompose();
                    }
                }
            }
            base.OnVisibleChanged(e);
        }

        /// <summary>
        /// Removal from the parent decomposes the renderer the same way.
        /// </summary>
        protected override void OnParentChanged(EventArgs e)
        {
            if (Parent == null)
            {
                lock (renderLock)
                {
                    if (imageRenderer != null)
                    {
                        imageRenderer.DeCompose();
                    }
                }
            }
            base.OnParentChanged(e);
        }

        /// <summary>
        /// Stops the timer painter, then nulls the renderer through the setter, which disposes it,
        /// and drops all Change handlers.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (!IsDisposed)
            {
                if (dxPainter != null)
                {
                    dxPainter.Dispose();
                    dxPainter = null;
                }

                lock (renderLock)
                {
                    ImageRenderer = null;
                    changeHandlers = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Timer callback; passes null event args, which PaintDirect treats as a full paint.
        /// </summary>
        private void DirectPaint(Object state)
        {
            PaintDirect(null);
        }

        /// <summary>
        /// Resets the skip counter. Non-bottom levels draw nothing here; the bottom area's
        /// PaintBottumUp blends the view area's layers.
        /// </summary>
        protected override void OnPaint(PaintEventArgs ev)
        {
            skippedPaintRequests = 0;
            if (Level != -32768)
            {
                return;
            }
            if (!StartDxPainter())
            {
                PaintDirect(ev);
            }
        }

        /// <summary>
        /// Skips painting when invisible or when the clip is empty. If no render args can be
        /// created yet, it waits 100 ms and restarts the timer painter to retry. Exceptions are
        /// logged, not rethrown.
        /// </summary>
        private void PaintDirect(PaintEventArgs ev)
        {
            try
            {
                if (Visible && (ev == null || !ev.ClipRectangle.Size.IsEmpty))
                {
                    RenderEventArgs renderEventArgs = CreateRenderEventArgs(ev);
                    if (renderEventArgs != null)
                    {
                        lock (renderLock)
                        {
                            PaintBottumUp(renderEventArgs);
                            if (ViewMode.IsDirect3D)
                            {
                                // Presenting happens under the same lock as drawing, so the swap
                                // chain shows a finished frame.
                                DxDevice device = DxDevice.GetDevice(NodeId);
                                device.Present(renderEventArgs.SwapChain);
                            }
                        }
                    }
                    else
                    {
                        JLog.Info = "PaintDirect later";
                        Thread.Sleep(100);
                        StartDxPainter();
                    }
                }
            }
            catch (Exception exc)
            {
                JLog.Error = exc;
            }
            finally
            {
                if (Level == -32768)
                {
                    if (notifyScreenUpdate)
                    {
                        IViewer viewer = ParentViewer;
                        if (viewer != null)
                        {
                            viewer.NotifyScreenUpdate(this);
                        }
                        notifyScreenUpdate = false;
                    }
                    // Performance test loop: clears every ImageArea's renderer to force
                    // recreation, then keeps repainting through the timer painter or an
                    // asynchronous ReBuild invoked on the UI thread.
                    if (PerformanceTestEnabled)
                    {
                        Control[] controls = ViewArea[typeof(ImageArea)];
                        foreach (Control control in controls)
                        {
                            ImageArea imageArea = (ImageArea)control;
                            imageArea.ImageRenderer = null;
                        }
                        if (!StartDxPainter())
                        {
                            Async.Start(new Async.Delegate(delegate { Invoke(new MethodInvoker(ReBuild)); }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: synchronize clusters, update resolution, configure Graphics, draw the
        /// retained image with SourceCopy so it overwrites the pixels, then blend the layers on
        /// top.
        /// </summary>
        private void PaintBottumUp(RenderEventArgs ev)
        {
            BasicViewArea viewArea = ViewArea;
            if (viewArea != null)
            {
                viewArea.SynchronizeClusters();
            }
            UpdateResolution(ev.Graphics);
            ev.Graphics.CompositingMode = CompositingMode.SourceCopy;
            ev.Graphics.TextRenderingHint = TextRenderingHint;
            ev.Graphics.SmoothingMode = SmoothingMode;
            ev.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            StopWatch gfxDelay = null;

            PaintRetainedImage(ev);

            ImageRenderer renderer = ImageRenderer;
            HasForeignPipeline = (renderer != null) ? renderer.HasForeignPipeline : false;
            // With a foreign pipeline, only AbstractGfxPlugin layers are blended; otherwise all
            // Control layers are blended, and graphics or shutters also trigger blending.
            if (HasForeignPipeline)
            {
                if (HasBlendArea || HasGfxPlugins)
                {
                    gfxDelay = new StopWatch();
                    if (viewArea != null)
                    {
                        viewArea.BlendLayers(ev, typeof(AbstractGfxPlugin), this);
                    }
                }
            }
            else
            {
                if (HasBlendArea || HasGfxPlugins || HasGraphics || HasShutters)
                {
                    gfxDelay = new StopWatch();
                    if (viewArea != null)
                    {
                        viewArea.BlendLayers(ev, typeof(Control), this);
                    }
                }
            }
            GfxPaintTime = (gfxDelay != null) ? gfxDelay.Elapsed : 0;
            Interlocked.Increment(ref paintCount);
        }

        /// <summary>
        /// A retained image is valid only while the renderer is valid, the node is unchanged, the
        /// base check passes and the image was composed from the current renderer instance.
        /// </summary>
        protected override Boolean IsValid(IRetainedImage retainedImage)
        {
            if (!validRenderer || NodeIdChanged() || !base.IsValid(retainedImage))
            {
                return false;
            }
            lock (renderLock)
            {
                return object.ReferenceEquals(retainedImage.ImageResource, imageRenderer);
            }
        }

        private Boolean NodeIdChanged()
        {
            // Copies the field without locking; false when there is no renderer.
            ImageRenderer renderer = imageRenderer;
            return (renderer != null && NodeId != renderer.Hints.NodeId);
        }

        /// <summary>
        /// Sizes the renderer to the control first, then reuses and flushes the recycled image when
        /// it has the same renderer and size; otherwise it wraps the renderer in a new
        /// RenderedImage. Returns null when there is no renderer.
        /// </summary>
        protected override IRetainedImage ComposeRetainedImage(IRetainedImage recycle)
        {
            IRetainedImage composedImage = null;
            ImageRenderer renderer = ImageRenderer;
            if (renderer != null)
            {
                renderer.Size = Size;
                if (recycle != null && object.ReferenceEquals(recycle.ImageResource, renderer) &&
                    Size.Width == recycle.Width && Size.Height == recycle.Height)
                {
                    recycle.Flush();
                    composedImage = recycle;
                }
                else
                {
                    composedImage = new RenderedImage(renderer);
                }
            }
            return composedImage;
        }

        #region IGrid Members

        /// <summary>
        /// Maps the grid size straight onto the control's size, so setting it resizes the control.
        /// </summary>
        Size IGrid.Size
        {
            get { return Size; }
            set { Size = value; }
        }

        #endregion
    }
}
