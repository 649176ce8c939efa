using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Render;


namespace Zentevik.EvvaVex.Private.Viewing.Display.View {
    /// <summary>
    /// Layer for GfxModel rendering.
    /// </summary>
    public class GfxArea : TransparentLayer, IPrintInfo  {
#pragma warning disable 67
        /// <summary>
        /// Change subscribers are stored in changeHandlers, which the GfxRenderer getter calls when the
        /// renderer behaviour changes.
        /// </summary>
        public event NotifierChangeHandler Change {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add {
                changeHandlers += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove {
                changeHandlers -= value;
            }
        }
#pragma warning restore 67
        #region IPrintInfo Members

        public bool NeedsGraphics {
            get { return true; } // always true
        }

        /// <summary>
        /// Rendering is needed only when the presentation has a visible graphics model.
        /// </summary>
        public bool NeedsRendering {
            get { return HasGraphics; }
        }

        #endregion

        public virtual bool HasGraphics {
            get {
                IGfxModel gfxmodel = null;
                if (null != PresentationModel) {
                    gfxmodel = PresentationModel.Gfx;
                }
                return gfxmodel != null && gfxmodel.Visible;
            }
        }

        /// <summary>
        /// When the image area uses a foreign pipeline, Print draws nothing here.
        /// </summary>
        protected bool HasForeignPipeline {
            get {
                ImageArea v = ImageArea;
                if (v == null) {
                    return false;
                }
                return v.HasForeignPipeline;
            }
        }

        public IPresentationModel PresentationModel {
            get {
                return presentationModel;
            }
            set {
                // PsChanged is called after swapping models so the renderer is rebuilt for the new
                // model.
                if (!ReferenceEquals(presentationModel, value)) {
                    if (presentationModel != null) {
                        presentationModel.Change -= PsChanged;
                    }
                    presentationModel = value;
                    if (presentationModel != null) {
                        presentationModel.Change += PsChanged;
                    }
                    PsChanged(this, null);
                }
            }
        }

        protected virtual void PsChanged(object sender, object arg) {
            if (sender is IPresentationModel) {
                if (arg != null && arg is AspectArgs) {
                    AspectArgs values = (AspectArgs)arg;
                    // Only aspect 2 invalidates the renderer; other aspects are ignored.
                    if (values.Contains(2)) {
                        InvalidateRenderer();
                    }
                }
            } else {
                // Calls from this layer itself, such as from the PresentationModel setter, also
                // invalidate.
                if (ReferenceEquals(sender, this)) {
                    InvalidateRenderer(); // Is this a EXTRA call in the normal tools-activation case?
                } else {
                    JLog.Info = sender;
                }
            }
        }

        /// <summary>
        /// Return GfxRenderer or null if graphicsloader createRenderer has failed.
        /// The renderer is the object that can draw to any device given a destination rect and a deviceMatrix.
        /// </summary>
        private GfxRenderer GfxRenderer {
            get {
                bool invalidated = false;
                bool gfxRendererExists;
                // Renderer creation is done under the lock; the event is raised outside it so
                // handlers cannot deadlock on renderLock.
                lock (renderLock) {
                    gfxRendererExists = gfxRenderer != null;
                    if (!validRenderer || !gfxRendererExists) { 
                        // false only the very first time, or when a change has inherited invalidation
                        CacheEnabled = false; // hack
                        GfxRenderer = CreateRenderer(); // Renderer Factory (stand-by or not)
                        validRenderer = true; // true from hereon, until a change event occurs
                        // ReSharper disable RedundantCheckBeforeAssignment
                        if (gfxRendererExists || gfxRenderer != null) { // before or now
                            invalidated = true; // change in render behaviour => invalidate
                        }
                        // ReSharper restore RedundantCheckBeforeAssignment
                    }
                }
                if (invalidated && changeHandlers != null) { 
                    if (Notifier.LogCallbacks) {
                        JLog.Callback(this, changeHandlers, false);
                    }
                    changeHandlers(this, null);
                }
                if (gfxRenderer != null) { // update, no invalidate
                    // The flags are pushed on every access and do not invalidate the renderer.
                    gfxRenderer.ContrastedGraphics = ContrastedGraphics;
                    gfxRenderer.OutlinedGraphics = OutlinedGraphics;
                    gfxRenderer.SmoothenedGraphics = SmoothenedGraphics;
                }
                return gfxRenderer;
            }
            set {
                lock (renderLock) {
                    // The replaced renderer is disposed here, so callers must not keep their own
                    // reference to it.
                    if (!ReferenceEquals(gfxRenderer, value)) {
                        if (gfxRenderer != null) {
                            gfxRenderer.Dispose();
                        }
                        gfxRenderer = value;
                    }
                }
            }
        }

        /// <summary>
        /// The private member matrix variable and its sensitizing property.
        /// Changing the imageLayer matrix will clear the bitmap caching.
        /// </summary>
        private Matrix2D ImageMatrix {
            get {
                return imageMatrix;
            }
            set {
                // A cached bitmap is dropped only when an existing matrix really changes; the
                // first assignment keeps it.
                if (CacheEnabled && imageMatrix != null && !imageMatrix.Equals(value)) {
                    Cached = null;
                }
                imageMatrix = value;
            }
        }

        /// <summary>
        /// The private member matrix variable and its sensitizing property.
        /// Changing the devicelayer matrix will clear the bitmap caching.
        /// </summary>
        private Matrix2D DeviceMatrix {
            get {
                return deviceMatrix;
            }
            set {
                if (CacheEnabled && deviceMatrix != null && !deviceMatrix.Equals(value)) {
                    Cached = null;
                }
                deviceMatrix = value;
            }
        }

        /// <summary>
        /// The private member projection plane variable and its sensitizing property.
        /// Changing the projection plane will clear the bitmap caching.
        /// </summary>
        private IImagePlane ProjectionPlane {
            get {
                return projectionPlane;
            }
            set {
                // Stored as a copy, so later changes to the caller's plane cannot alter it
                // unnoticed.
                if (value != null) value = new ImagePlane(value);
                if (CacheEnabled && projectionPlane != null && !projectionPlane.Equals(value)) {
                    Cached = null;
                }
                projectionPlane = value;
            }
        }

        /// <summary>
        /// Gets the size of the image in the parent imageArea that this layer is a child of.
        /// The imageLayer size needs not be the size of the imageArea, because one of the cluster levels
        /// may be a scaleMode that influences the image's on-screen size. 
        /// This property gets the required device size of the image layer.
        /// </summary>
        public Size SourceSize {
            get {
                ImageArea v = ImageArea;
                if (v != null) {
                    return v.SourceSize;
                }
                return Size;
            }
        }

        /// <summary>
        /// Gets the adjacent ImageArea in the Parent viewArea.
        /// </summary>
        private ImageArea ImageArea {
            get {
                ImageArea a = null;
                BasicViewArea view = Parent as BasicViewArea;
                if (view != null) {
                    // Uses the image area at this layer's cluster level, or the bottom one when
                    // the layer is in no cluster.
                    int clusterLevel = view.ClusterLevelOf(this);
                    if (clusterLevel >= 0) {
                        a = view[typeof(ImageArea), clusterLevel] as ImageArea;
                    } else {
                        a = view.BottomImageArea;
                    }
                }
                return a;
            }
        }

        /// <summary>
        /// The normal Bitmap in a graphics flavor. Watch out for nonclient rect in device space.
        /// </summary>
        private Bitmap Cached {
            get {
                if (cacheKey == null) {
                    return null;
                }
                return Cache.Get(cacheKey) as Bitmap;
            }
            set {
                // Any previous bitmap is removed from the shared cache and disposed before a new
                // value is stored.
                if (cacheKey != null) {
                    Bitmap old = Cache.Remove(cacheKey) as Bitmap;
                    if (old != null) {
                        old.Dispose();
                    }
                    cacheKey = null;
                }
                lock (renderLock) {
                    // A bitmap is not stored while the renderer is invalid, so output from an
                    // outdated renderer is not kept.
                    if (value != null && validRenderer) {
                        cacheKey = Cache.Put(value);
                    }
                }
            }
        }

        public bool ContrastedGraphics {
            get {
                return contrastedGraphics;
            }
            set {
                if (contrastedGraphics != value) {
                    contrastedGraphics = value;
                    InvalidateRenderer();
                }
            }
        }

        public bool OutlinedGraphics {
            get {
                return outlinedGraphics;
            }
            set {
                if (outlinedGraphics != value) {
                    outlinedGraphics = value;
                    InvalidateRenderer();
                }
            }
        }

        public bool SmoothenedGraphics {
            get {
                return smoothenedGraphics;
            }
            set {
                if (smoothenedGraphics != value) {
                    smoothenedGraphics = value;
                    InvalidateRenderer();
                }
            }
        }

        /// <summary>
        /// Clears the renderer and the cache, causing a complete update.
        /// </summary>
        protected void InvalidateRenderer() {
            lock (renderLock) {
                // Both are cleared under the lock so the GfxRenderer getter cannot rebuild between
                // them and keep a stale cache.
                validRenderer = false;
                Cached = null;
            }
            InvalidateParent();
        }

        protected virtual void InvalidateParent() {
            BasicViewArea view = Parent as BasicViewArea;
            // Inside a view area the whole area is invalidated, because this layer is drawn
            // through Print.
            if (view != null) {
                view.RequestInvalidate();
            } else {
                Invalidate();
            }
        }

        /// <summary>
        /// Generic version of print. Does nothing.
        /// Not used any more: history error.
        /// </summary>
        /// <param name="pixmap"></param>
        /// <param name="imageType"></param>
        /// <param name="clip"></param>
        /// <param name="dst"></param>
        /// <param name="background"></param>
        public virtual void Print(IPixMap pixmap, ImageType imageType, Rectangle clip, Point dst, Color background) {
        }

        /// <summary>
        /// Empty because drawing happens through Print, not the normal paint pass.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e) {
        }

        /// <summary>
        /// Creates a renderer for the visible graphics model, or null if there is none.
        /// </summary>
        protected virtual GfxRenderer CreateRenderer() {
            GfxRenderer renderer = null;
            IGfxModel gfxModel = null;
            if (PresentationModel != null) {
                gfxModel = PresentationModel.Gfx;
            }
            if (gfxModel != null && gfxModel.Visible) {
                // Null when there is no visible graphics; Print then draws nothing.
                renderer = new GfxRenderer(gfxModel);
            }
            return renderer;
        }

        protected override void Dispose(bool disposing) {
            if (!IsDisposed) {
                if (disposing) {
                    // The renderer is disposed and subscribers dropped under the same lock the
                    // getter uses.
                    lock (renderLock) {
                        if (gfxRenderer != null) {
                            gfxRenderer.Dispose();
                            gfxRenderer = null;
                        }
                        changeHandlers = null;
                    }
                    // Detaches from the presentation's change event; the setter also calls
                    // PsChanged once more.
                    PresentationModel = null;
                    Cached = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Calculates the two matrices needed for the draw method of the renderer.
        /// Create projectionPlane and calculates orientation consistance of the renderer.
        /// </summary>
        private void Prepare() {
            ImageArea area = ImageArea;
            Matrix2D pan = (area != null ? area.Matrix : new Matrix2D());
            // Scales relative image coordinates to source pixels, with -0.5 shifting to pixel
            // centres, before the image area pan.
            Matrix2D offset = new Matrix2D(SourceSize.Width, 0.0f, -0.5f,
                                           0.0f, SourceSize.Height, -0.5f);
            ImageMatrix = pan * offset;
            // Scales relative coordinates up to this layer's pixel size.
            DeviceMatrix = new Matrix2D(Size.Width, 0.0f, 0.0f,
                                        0.0f, Size.Height, 0.0f);
            ProjectionPlane = (area != null) ? area.ProjectionPlane : null;
        }

        readonly object renderLock = new object();
        private readonly StopWatch stopWatch = new StopWatch();
        /// <summary>
        /// Render time, in stopwatch units, above which drawing switches to cached mode; updated
        /// with the time a cached draw takes.
        /// </summary>
        private int cacheThreshold = 20;

        public override void Print(RenderEventArgs ev, Color background) {
            if (ev.ClipRectangle.Size.IsEmpty) {
                return; // Undefined size
            }
            if (HasForeignPipeline) {
                return;  // Already rendered
            }

            // Read first because the getter may rebuild the renderer and turn caching off.
            GfxRenderer renderer = GfxRenderer;
            Bitmap image;
            Graphics graphics;
            RenderEventArgs rev;

            if (renderer != null) {
                // Must run before Cached is read, because changed matrices or plane clear the
                // cache.
                Prepare();
                image = Cached;
                if (image != null) {
                    stopWatch.Start(); // 1/100 s (fast enough)
                    // reuse of rendered state
                    ev.Graphics.DrawImageUnscaled(image, 0, 0);
                    // The threshold becomes the cost of drawing from cache, so later renders are
                    // compared with that.
                    cacheThreshold = stopWatch.Elapsed;
                    return;
                }

                renderer.ProjectionPlane = ProjectionPlane;

                if (CacheEnabled) { // cached from earlier run : normal 
                    // Premultiplied ARGB keeps transparency for overlaying and is the faster
                    // format for repeated drawing.
                    image = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                    graphics = Graphics.FromImage(image);
                    rev = new RenderEventArgs(graphics, ev.ClipRectangle, ViewMode.Software);
                    // Drawn in software into the bitmap using the clip rectangle of the incoming
                    // paint.
                    renderer.Draw(rev, ImageMatrix, DeviceMatrix);
                    graphics.Dispose();
                    ev.Graphics.DrawImageUnscaled(image, 0, 0);
                    Cached = image;
                } else { // first run or recently cause graph-change
                    stopWatch.Start(); // 1/100 s (fast enough)
                    renderer.Draw(ev, ImageMatrix, DeviceMatrix);
                    // Caching starts only for the next paint once a direct render took at least as
                    // long as a cached draw.
                    if (stopWatch.Elapsed >= cacheThreshold) {
                        CacheEnabled = true; // rendering is slower than drawing from cache
                    }
                }
                // Direct3D output is not flushed here.
                if (!ev.ViewMode.IsDirect3D) {
                    ev.Graphics.Flush();
                }
            }
        }

        /// <summary>
        /// Whether the rendered graphics overlay is cached as a bitmap.
        /// </summary>
        private bool CacheEnabled { get; set; }

        // Variables
        private IPresentationModel presentationModel;
        private bool validRenderer = false;  
        private GfxRenderer gfxRenderer = null;

        private NotifierChangeHandler changeHandlers = null;
        private bool contrastedGraphics = false;
        private bool outlinedGraphics = false;
        private bool smoothenedGraphics = false;

        // output matrix stuff :
        private object cacheKey = null;
        /// <summary>
        /// ProjectionPlane defines the plane in 3D where the current image part is drawn in.
        /// </summary>
        private IImagePlane projectionPlane = null;
        private Matrix2D deviceMatrix = null;
        private Matrix2D imageMatrix = null;
    }
}
