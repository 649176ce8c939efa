/*
 * Base control for a view that shows image and presentation models per cluster and paints the
 * image its subclass renders. Model change events, invalidations and explicit calls all lead into
 * the abstract Render. The subclass hands its result back through ProcessedImage, which swaps the
 * held image under renderLock and wakes any thread blocked in Wait. Painting takes an extra access
 * on that image through GetAccessedProcessedImage and draws it through a Direct3D device or
 * through GDI. It then blends the plugin layers on top and releases the access.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
    public abstract class PrsViewArea : RetainedControl, IViewArea, IPrint, IGrid, ISelect, IContrastStretch
    {
        /// <summary>
        /// Counts DirectPaint calls across all instances, including calls that draw nothing because
        /// another paint is in progress.
        /// </summary>
        private static int paintCount = 0;
        public static int PaintCount
        {
            get { return paintCount; }
        }

        #region Properties

        #region ISelect implementation

        private bool selected = false;
        public bool Selected
        {
            // Selectable is fixed at true and ignores assignment, so in effect this reads the
            // stored flag.
            get { return Selectable && selected; }
            set
            {
                if (value && Selectable)
                {
                    selected = true;
                }
                else
                {
                    selected = false;
                }
            }
        }

        public bool Selectable
        {
            get { return true; }
            set { }
        }

        #endregion

        #region Property management
            
        private readonly ViewAreaPropertyManager propertyManager;

        public bool ContrastedGraphics
        {
            get
            {
                return propertyManager.ContrastedGraphics;
            }
            set
            {
                // Invalidates only on a real change, because OnInvalidated calls Render and so
                // each invalidation costs a render.
                if (propertyManager.ContrastedGraphics != value)
                {
                    propertyManager.ContrastedGraphics = value;
                    this.Invalidate();
                }
            }
        }

        public bool OutlinedGraphics
        {
            get
            {
                return propertyManager.OutlinedGraphics;
            }
            set
            {
                if (propertyManager.OutlinedGraphics != value)
                {
                    propertyManager.OutlinedGraphics = value;
                    this.Invalidate();
                }
            }
        }

        public bool SmoothenedGraphics
        {
            get { return propertyManager.SmoothenedGraphics; }
            set
            {
                if (propertyManager.SmoothenedGraphics != value)
                {
                    propertyManager.SmoothenedGraphics = value;
                    this.Invalidate();
                }
            }
        }

        public bool PictorialMode
        {
            // Always false; assignments are ignored.
            get { return false; }
            set
            {
            }
        }

        public virtual bool Dragged
        {
            get
            {
                return propertyManager.Dragged;
            }
            set
            {
                propertyManager.Dragged = value;
            }
        }

        /// <summary>
        /// Cell size is the screen pixel size that Resolution reports for this control, so it
        /// cannot be assigned.
        /// </summary>
        public virtual float CellWidth
        {
            get { return this.PixelSize.Width; }
            set
            { 
                throw new InvalidOperationException("Cannot set CellWidth");
            }
        }

        public virtual float CellHeight
        {
            get { return this.PixelSize.Height; }
        }

        public virtual float CellSizeRatio
        {
            get
            {
                SizeF pixelSize = this.PixelSize;
                // For example, a pixel size of 0.2 by 0.25 gives a ratio of 1.25.
                return pixelSize.Height / pixelSize.Width;
            }
            set
            {
                throw new InvalidOperationException("Cannot set CellSizeRatio");
            }
        }

        protected SizeF PixelSize
        {
            get
            {
                return Resolution.GetPixelSize(this);
            }
        }

        protected IAccess ProcessedImage
        {
            set
            {
                // Shares renderLock with GetAccessedProcessedImage and Wait, so readers see either
                // the old image or the new one.
                lock (renderLock)
                {
                    // Assigning the same image again keeps its single access and the retained
                    // image. Only a new reference releases the old access, takes one on the new
                    // image and discards the retained copy.
                    if (!object.ReferenceEquals(this.processedImage, value))
                    {
                        if (this.processedImage != null)
                        {
                            this.processedImage.DeAccess();
                        }

                        this.processedImage = value;

                        if (this.processedImage != null)
                        {
                            this.processedImage.Access();
                        }

                        this.InvalidateRetainedImage();
                    }

                    // Signalled even when the image is unchanged or null, so a caller blocked in
                    // Wait returns as soon as any result is delivered.
                    ProcessingDone = true;
                    Monitor.Pulse(renderLock);
                }
            }
        }

        private IViewer ParentViewer
        {
            get
            {
                return FormUtil.FindParent(this, typeof(IViewer)) as IViewer;
            }
        }

        public override Color BackColor
        {
            get
            {
                // Follows the enclosing viewer's background colour and uses the control's own
                // colour only when there is no IViewer parent.
                IViewer viewer = ParentViewer;
                if (viewer != null)
                {
                    return viewer.BackColor;
                }
                else
                {
                    return base.BackColor;
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the image with one extra access, which the caller must release with DeAccess, or
        /// returns null.
        /// </summary>
        protected IAccess GetAccessedProcessedImage()
        {
            lock (renderLock)
            {
                if (this.processedImage != null)
                {
                    this.processedImage.Access();
                    // an access can give us an empty image
                    ICompose iCompose = this.processedImage as ICompose;
                    // For an image that is not composed, both the access just taken and the one
                    // held by the field are released. The field is then cleared and a render is
                    // queued on the thread pool, so the caller gets null until a later
                    // ProcessedImage assignment.
                    if (iCompose != null && !iCompose.IsComposed())
                    {
                        this.processedImage.DeAccess();
                        this.processedImage.DeAccess();
                        this.processedImage = null;

                        ThreadPool.QueueUserWorkItem((object state) =>
                        {
                            Render(null, null);
                        });
                    }
                }

                return this.processedImage;
            }
        }
        #endregion // Properties

        #region Models
        public string[] Clusters
        {
            get { return this.clusters; }
        }

        public void SetGfxPlugins(Type[] plugins)
        {
            if (this.propertyManager.SetGfxPlugins(plugins))
            {
                this.Invalidate();
            }
        }

        /// <summary>
        /// Returns the image at the matching cluster's index. A null or empty name, no clusters, no
        /// match, or a match past the end of images all fall back to the first image. For example,
        /// clusters {"a","b"} with one image return that image for "b".
        /// </summary>
        public virtual IImageModel GetImageModel(string cluster)
        {
            if (Utils.IsNullOrEmpty(this.images))
            {
                return null;
            }
            else
            {
                if (!string.IsNullOrEmpty(cluster) && !Utils.IsNullOrEmpty(this.clusters))
                {
                    for (int i = 0; i < this.clusters.Length; i++)
                    {
                        if (this.clusters[i] == cluster)
                        {
                            if (i < this.images.Length)
                            {
                                return this.images[i];
                            }
                        }
                    }
                }

                return this.images[0];
            }
        }
        /// <summary>
        /// Uses the same lookup and fallback rules as GetImageModel, applied to the presentation
        /// array.
        /// </summary>
        public IPresentationModel GetPresentationModel(string cluster)
        {
            if (Utils.IsNullOrEmpty(this.presentations))
            {
                return null;
            }
            else
            {
                if (!string.IsNullOrEmpty(cluster) && !Utils.IsNullOrEmpty(this.clusters))
                {
                    for (int i = 0; i < this.clusters.Length; i++)
                    {
                        if (this.clusters[i] == cluster)
                        {
                            if (i < this.presentations.Length)
                            {
                                return this.presentations[i];
                            }
                        }
                    }
                }

                return this.presentations[0];
            }
        }

        public void Clear()
        {
            // Goes through Init with nulls, so the old models are deactivated and unsubscribed and
            // a render is requested with nothing to show.
            this.Init((IImageModel[])null, (IPresentationModel[])null, (string[])null);
        }

        public void Flush()
        {
            // Flushes the presentation of every cluster, or the default presentation when no
            // clusters are set.
            string[] clusterNames = this.Clusters;
            if (clusterNames != null)
            {
                foreach (string clusterName in clusterNames)
                {
                    IPresentationModel presentationModel = this.GetPresentationModel(clusterName);
                    if (presentationModel != null)
                    {
                        presentationModel.Flush();
                    }
                }
            }
            else
            {
                IPresentationModel presentationModel = this.GetPresentationModel(null);
                if (presentationModel != null)
                {
                    presentationModel.Flush();
                }
            }
        }

        public void Init(IImageModel anImage, IPresentationModel aPresentation)
        {
            // Wraps each non-null model in a one-element array and sets no cluster names, so both
            // lookups fall back to index 0.
            IImageModel[] ims = anImage != null ? new IImageModel[] { anImage } : null;
            IPresentationModel[] prs = aPresentation != null ? new IPresentationModel[] { aPresentation } : null;
            Init(ims, prs, (string[])null);
        }

        public virtual void Init(IImageModel[] theImages, IPresentationModel[] thePresentations, string[] theClusters)
        {
            // When all three arrays compare equal, nothing is reactivated and no redundant render
            // is requested.
            if (Compare.Equals(this.images, theImages)
                && Compare.Equals(this.presentations, thePresentations)
                && Compare.Equals(this.clusters, theClusters))
            {
                return;
            }

            // The old models are deactivated and unsubscribed before the fields are replaced, so
            // they stop triggering Render for this view. Null entries are skipped.
            if (this.images != null)
            {
                foreach (IImageModel image in this.images)
                {
                    if (image != null)
                    {
                        image.DeActivate();
                        image.Change -= new NotifierChangeHandler(Render);
                    }
                }
            }
            if (this.presentations != null)
            {
                foreach (IPresentationModel prs in this.presentations)
                {
                    if (prs != null)
                    {
                        prs.DeActivate();
                        prs.Change -= new NotifierChangeHandler(Render);
                    }
                }
            }

            this.images = theImages;
            this.presentations = thePresentations;
            this.clusters = theClusters;

            if (this.images != null)
            {
                foreach (IImageModel image in this.images)
                {
                    if (image != null)
                    {
                        image.Activate();
                        image.Change += new NotifierChangeHandler(Render);
                    }
                }
            }
            if (this.presentations != null)
            {
                foreach (IPresentationModel prs in this.presentations)
                {
                    if (prs != null)
                    {
                        prs.Activate();
                        prs.Change += new NotifierChangeHandler(Render);
                    }
                }
            }

            // One render is requested for the new content even if no model raises a change.
            Render(null, null);
        }

        #endregion

        #region View specific actions
        public abstract Matrix2D GetMatrix(string cluster);

        public abstract IImagePlane GetProjectionPlane(string cluster);

        public abstract void ApplyContrastStretch(string cluster, bool ignoreModality);

        public abstract Single[] GetContrastStretchValues(string cluster);

        #endregion

        #region View independent attributes
        /// <summary>
        /// These are parallel arrays: the image and presentation at index i belong to cluster i.
        /// </summary>
        private IImageModel[] images;
        private IPresentationModel[] presentations;
        private string[] clusters;
        #endregion

        /// <summary>
        /// Holds one access on the current rendered image. It changes through the ProcessedImage
        /// setter and is dropped by GetAccessedProcessedImage for an uncomposed image.
        /// </summary>
        private IAccess processedImage;
        /// <summary>
        /// Guards processedImage and ProcessingDone, and is the monitor that Wait blocks on.
        /// </summary>
        private readonly object renderLock = new object();
        protected abstract void Render(object sender, object arg);
        /// <summary>
        /// Number of DirectPaint calls in progress; only the call that raises it from 0 to 1 draws.
        /// </summary>
        private int paintLock = 0;
        /// <summary>
        /// The image most recently fetched by any DirectPaint call, compared by reference to detect
        /// a newer image that arrived during a paint.
        /// </summary>
        IAccess lastReceivedImage = null;

        /// <summary>
        /// Starts in Direct3D mode and docks the plugin container over the whole control, so plugin
        /// layers are blended above the image.
        /// </summary>
        protected PrsViewArea() : base(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.ViewMode.Direct3D)
        {
            this.gfxPluginContainer = new GfxPluginContainer();
            this.propertyManager = new ViewAreaPropertyManager(this.gfxPluginContainer);
            this.gfxPluginContainer.Dock = DockStyle.Fill;
            this.Controls.Add(this.gfxPluginContainer);
        }

        private readonly GfxPluginContainer gfxPluginContainer;

        /// <summary>
        /// Layered pane for graphic plugins whose window is created with the Win32 transparent
        /// extended style.
        /// </summary>
        private class GfxPluginContainer : LayeredPane
        {
            private const int WS_EX_TRANSPARENT = 0x20;

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams prms = base.CreateParams;
                    prms.ExStyle |= WS_EX_TRANSPARENT;
                    return prms;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs ev)
        {
            // Skips painting for a hidden control or an empty clip rectangle.
            if (!Visible || ev.ClipRectangle.Size.IsEmpty)
            {
                return;
            }

            DirectPaint(ev);
        }

        protected void DirectPaint(PaintEventArgs ev)
        {
            IAccess image = GetAccessedProcessedImage();
            // Recorded before the paint guard, so a call that cannot draw still leaves the newest
            // image for the active painter to see.
            this.lastReceivedImage = image;

            try
            {
                // A nested or concurrent call finds the counter above 1, so it skips drawing and
                // only runs the cleanup in finally.
                if (Interlocked.Increment(ref this.paintLock) == 1)
                {
                    RenderEventArgs ea = CreateRenderEventArgs(ev);
                    // Early returns inside the try still pass through finally, so the access is
                    // released and the counter decremented.
                    if (ea == null)
                    {
                        return;
                    }

                    if (ViewMode.IsDirect3D)
                    {
                        DxDevice dxDevice = DxDevice.GetDevice(NodeId);
                        if (dxDevice == null)
                        {
                            JLog.Error = "No DxDevice";
                            return;
                        }
                        // On Direct3D, the plugin layers are blended and the swap chain presented
                        // whether or not an image exists; with no image the device is only
                        // cleared.
                        if (image != null)
                        {
                            PaintRetainedImage(ea);
                        }
                        else
                        {
                            DxUtils.Clear(ea, dxDevice);
                        }
                        gfxPluginContainer.BlendLayers(ea, typeof(Control), null);
                        dxDevice.Present(ea.SwapChain);
                    }
                    else
                    {
                        // Without Direct3D, plugin layers are drawn only over an image; otherwise
                        // the area is filled with the background colour.
                        if (image != null)
                        {
                            PaintRetainedImage(ea);
                            gfxPluginContainer.BlendLayers(ea, typeof(Control), null);
                        }
                        else
                        {
                            GraphicsUtil.Clear(ea, this.BackColor);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                JLog.Error = e;
            }
            finally
            {
                if (image != null)
                {
                    image.DeAccess();
                }

                // Counting and the screen-update notification happen on every call, including
                // calls that drew nothing.
                paintCount++;
                IViewer viewer = ParentViewer;
                if (viewer != null)
                {
                    viewer.NotifyScreenUpdate(this);
                }

                // The last call to leave repaints if another call recorded a different image in
                // the meantime. Otherwise, under performance testing, it queues a render so
                // rendering repeats after each paint.
                if (Interlocked.Decrement(ref this.paintLock) == 0)
                {
                    if (!object.ReferenceEquals(image, this.lastReceivedImage))
                    {
                        DirectPaint(ev);
                    }
                    else if (AbstractImageArea.PerformanceTestEnabled)
                    {
                        ThreadPool.QueueUserWorkItem((object state) =>
                        {
                            Render(null, null);
                        });
                    }
                }
            }
        }

        protected override void OnInvalidated(InvalidateEventArgs ev)
        {
            // Each invalidation, including those from the property setters, requests a new render
            // before the base handling runs.
            Render(null, null);
            base.OnInvalidated(ev);
        }

        /// <summary>
        /// Reuses the recycled retained image when it already wraps the current image; otherwise it
        /// disposes that one and wraps the current image. A DxTexture becomes a DxRetainedImage and
        /// anything else a RenderedImage. The access is released in finally, and null is returned
        /// when there is no image.
        /// </summary>
        protected override IRetainedImage ComposeRetainedImage(IRetainedImage recycle)
        {
            IAccess image = GetAccessedProcessedImage();
            if (image != null)
            {
                try
                {
                    if (recycle != null)
                    {
                        if (object.ReferenceEquals(image, recycle.ImageResource))
                        {
                            return recycle;
                        }
                        else
                        {
                            recycle.Dispose();
                        }
                    }

                    if (image is DxTexture)
                    {
                        return new DxRetainedImage(image);
                    }
                    else
                    {
                        return new RenderedImage(image);
                    }
                }
                finally
                {
                    image.DeAccess();
                }
            }
            else
            {
                return null;
            }
        }

        protected void RenderAndWait()
        {
            // Clears the flag before rendering, so that only a ProcessedImage assignment made
            // after this point ends the wait.
            this.ProcessingDone = false;
            Render(null, null);
            Wait();
        }

        private bool ProcessingDone { get; set; }

        private void Wait()
        {
            const int TIME_OUT = 7000;
            lock (renderLock)
            {
                // Checking the flag under the lock covers a result delivered before this thread
                // took the lock, whose pulse has already been sent.
                if (!this.ProcessingDone)
                {
                    // Monitor.Wait releases renderLock while blocked and returns false after 7000
                    // ms with no pulse. A timeout is only logged, and the caller goes on with
                    // whatever image is held.
                    if (!Monitor.Wait(renderLock, TIME_OUT))
                    {
                        JLog.Error = "Timeout";
                    }
                }
            }
        }

        /// <summary>
        /// Renders synchronously, then draws the current image stretched to the control's size;
        /// with no image nothing is drawn.
        /// </summary>
        public override void Print(RenderEventArgs ev, Color background)
        {
            RenderAndWait();
            IAccess image = GetAccessedProcessedImage();
            if (image == null)
            {
                return;
            }
            try
            {
                Bitmap bitmap;

                if (image is DxTexture)
                {
                    bitmap = (image as DxTexture).Bitmap;
                }
                else
                {
                    // A pixmap is copied into a 32-bit premultiplied ARGB bitmap, while a
                    // DxTexture supplies its own bitmap.
                    bitmap = BitmapUtils.CreateBitmap(image as IPixMap, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
                }

                ev.Graphics.DrawImage(bitmap, 0, 0, this.Size.Width, this.Size.Height);
                bitmap.Dispose();
            }
            finally
            {
                image.DeAccess();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches the models and releases the access held on the processed image before the
            // base control is disposed.
            Clear();
            ProcessedImage = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Explicit IGrid member that forwards to the control's Size.
        /// </summary>
        Size IGrid.Size
        {
            get { return this.Size; }
            set { this.Size = value; }
        }
    }
}
