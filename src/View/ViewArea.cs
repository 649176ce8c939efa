            using System;
            using System.Collections.Generic;
            using System.Diagnostics.CodeAnalysis;
            using System.Drawing;
            using System.Drawing.Drawing2D;
            using System.Windows.Forms;
            using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
            using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
            using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
            using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
            using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
            using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
            using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
            using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;
            using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.D3d;
            using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene;

            namespace Zentevik.EvvaVex.Private.Viewing.Display.View
            {
            /// <summary>
            /// Class representing the active display area used to display the image.
            /// </summary>
            [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Agreed to keep status as-is after design review")]
            [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance", Justification = "Agreed to keep status as-is after design review")]
            [SuppressMessage("Microsoft.Maintainability", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "Agreed to keep status as-is after design review")]
            public class ViewArea : BasicControl, IViewArea, IDisposable, IGrid, IPrintPixMap, IPrint, ISelect, IContrastStretch
            {
            private readonly ViewMode viewMode;
            private CacheMode cacheMode;
            private readonly List<IImageModel> activeImageCache;
            private readonly Dictionary<string, BasicViewArea> cachedAreas;
            private BasicViewArea currentArea;
            private string currentAreaId;
            private bool contrastedGraphics;
            private bool outlinedGraphics;
            private bool smoothenedGraphics;
            private bool pictorialMode;
            private bool selected;
            private Type[] gfxPlugins;
            private static bool retainViewAreasInControls = true;

            /// <summary>
            /// Indicates whether to retain ViewAreas with no bitmap in controls.
            /// </summary>
            /// <remarks>
            /// Whenever a presentation has a scene, but not an image, the view area is empty.
            /// Since displaying requires an up-to-date control, it is more efficient to remove such controls.
            /// </remarks>
            public static bool RetainViewAreasInControls
            {
            get { return ViewArea.retainViewAreasInControls; }
            set { ViewArea.retainViewAreasInControls = value; }
            }


            /// <summary>
            /// Gets or sets whether the view area is selected.
            /// </summary>
            /// <remarks>
            /// The view is only selected if selectable.
            /// </remarks>
            public bool Selected
            {
            // Stays false while nothing is selectable, even if set earlier. Selection set before
            // content arrives is lost.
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

            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="ViewArea"/> is selectable.
            /// </summary>
            /// <remarks>
            /// A view area is selectable if it contains a bitmap to display.
            /// </remarks>
            public bool Selectable
            {
            // True when the current area has an unclustered image model or presentation model. The
            // setter ignores the value.
            get { return CurrentArea != null && (CurrentArea.GetImageModel(null) != null || CurrentArea.GetPresentationModel(null) != null); }
            set { }
            }

            #region Properties

            internal BasicViewArea CurrentArea
            {
            get { return currentArea; }
            // A newly assigned area gets its handle created and inherits every display setting
            // kept on this control. Areas built or restored later therefore look the same as the
            // one they replace.
            set
            {
            currentArea = value;
            if (currentArea != null)
            {
            if (!currentArea.IsHandleCreated)
            {
            currentArea.CreateControl();
            }
            currentArea.PictorialMode = pictorialMode;
            currentArea.SetGfxPlugins(gfxPlugins);
            currentArea.ContrastedGraphics = contrastedGraphics;
            currentArea.OutlinedGraphics = outlinedGraphics;
            currentArea.SmoothenedGraphics = smoothenedGraphics;
            }
            }
            }

            /// <summary>
            /// Gets or sets the cache mode to be used.
            /// </summary>
            /// <remarks>
            /// As the cache mode is changing, the cache will be cleared.  
            /// </remarks>
            public virtual CacheMode CacheMode
            {
            get { return cacheMode; }
            set
            {
            // A real change discards all retained areas and images, since they were collected
            // under the old mode's rules. Setting the same mode again keeps them.
            if (cacheMode != value)
            {
            cacheMode = value;
            ClearCache();
            }
            }
            }

            /// <summary>
            /// Gets or sets a value indicating whether the <see cref="ViewArea"/> is pictorial.
            /// </summary>
            public bool PictorialMode
            {
            get { return pictorialMode; }
            set
            {
            pictorialMode = value;
            if (CurrentArea != null)
            {
            CurrentArea.PictorialMode = pictorialMode;
            }
            }
            }

            /// <summary>
            /// Gets or sets whether they are contrasted graphics.
            /// </summary>
            public bool ContrastedGraphics
            {
            get { return contrastedGraphics; }
            set
            {
            contrastedGraphics = value;
            if (CurrentArea != null)
            {
            CurrentArea.ContrastedGraphics = contrastedGraphics;
            }
            }
            }

            /// <summary>
            /// Gets or sets whether they are outlined graphics.
            /// </summary>
            public bool OutlinedGraphics
            {
            get { return outlinedGraphics; }
            set
            {
            outlinedGraphics = value;
            if (CurrentArea != null)
            {
            CurrentArea.OutlinedGraphics = outlinedGraphics;
            }
            }
            }

            /// <summary>
            /// Gets or sets whether they are smootheds graphics.
            /// </summary>
            public bool SmoothenedGraphics
            {
            get { return smoothenedGraphics; }
            set
            {
            smoothenedGraphics = value;
            if (CurrentArea != null)
            {
            CurrentArea.SmoothenedGraphics = smoothenedGraphics;
            }
            }
            }

            #endregion Properties

            #region IGrid Members

            /// <summary>
            /// Gets the width (in mm) of a single cell/voxel from the underlying current area.
            /// </summary>
            public virtual float CellWidth
            {
            // Without a current area the size falls back to the screen pixel size of this control.
            get { return CurrentArea?.CellWidth ?? Resolution.GetPixelWidth(this); }
            set { throw new InvalidOperationException("Cannot set CellWidth"); }
            }

            /// <summary>
            /// Gets the height (mm) of a single cell/voxel from the underlying current area.
            /// </summary>
            public virtual float CellHeight
            {
            get { return CurrentArea?.CellHeight ?? Resolution.GetPixelHeight(this); }
            }

            /// <summary>
            /// Gets the cell size ratio from the underlying current area.
            /// </summary>
            public virtual float CellSizeRatio
            {
            get { return CurrentArea?.CellSizeRatio ?? Resolution.GetPixelSizeRatio(this); }
            set { throw new InvalidOperationException("Cannot set CellSizeRatio"); }
            }

            /// <summary>
            /// Checks whether the underlying current area is dragged.
            /// </summary>
            /// <remarks>
            /// Users cannot make view areas dragged by 
            /// implementing this dragging mechanism because it would 
            /// me too intrusive into the main application.  On the other hand,
            /// developers needing this may use this kind of piggyback behaviors.
            /// </remarks>
            public virtual bool Dragged
            {
            get { return CurrentArea != null && CurrentArea.Dragged; }
            set
            {
            if (CurrentArea != null)
            {
            CurrentArea.Dragged = value;
            }
            }
            }

            /// <summary>
            /// Obtains the matrix from the underlying current area for the specified cluster.
            /// </summary>
            /// <param name="cluster">The cluster to obtain the Matrix of</param>
            /// <returns>The matrix of the current area for the specified cluster.</returns>
            public Matrix2D GetMatrix(string cluster)
            {
            // These IGrid lookups assume a current area exists. It is null between
            // CacheCurrentArea and the assignment that follows, and when Init throws.
            return CurrentArea.GetMatrix(cluster);
            }

            /// <summary>
            /// Obtains the image plane from the underlying current area for the specified cluster.
            /// </summary>
            /// <param name="cluster">The cluster to obtain the image plane of.</param>
            /// <returns>The image plane of the current area for the specified cluster.</returns>
            public IImagePlane GetProjectionPlane(string cluster)
            {
            return CurrentArea.GetProjectionPlane(cluster);
            }

            /// <summary>
            /// Obtains the of the underlying current area image model for the specified cluster.
            /// </summary>
            /// <param name="cluster">The cluster to obtain the image model of.</param>
            /// <returns>The image model associated with the specified cluster.</returns>
            public virtual IImageModel GetImageModel(string cluster)
            {
            return CurrentArea.GetImageModel(cluster);
            }

            /// <summary>
            /// Obtains the of the underlying current area presentation model for the specified cluster.
            /// </summary>
            /// <param name="cluster">The cluster to obtain the presentation of</param>
            /// <returns>Any Presentation model associated with the specified cluster.</returns>
            public IPresentationModel GetPresentationModel(string cluster)
            {
            return CurrentArea.GetPresentationModel(cluster);
            }

            #endregion IGrid Members

            #region Creation

            /// <summary>
            /// Initializes a new instance of the <see cref="ViewArea"/> class.
            /// </summary>
            public ViewArea()
            : this(ViewMode.Software)
            {
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="ViewArea"/> class with a specified view mode.
            /// </summary>
            /// <param name="mode">The specified view mode.</param>
            public ViewArea(ViewMode mode)
            {
            viewMode = mode;
            cacheMode = CacheMode.None;
            cachedAreas = new Dictionary<string, BasicViewArea>();
            activeImageCache = new List<IImageModel>();

            InitControl();
            }

            /// <summary>
            /// Initializes the View Area control.
            /// </summary>
            /// <remarks>
            /// Code which could originally be found in the constructor has been refactored
            /// into this method to appease our tools.
            /// </remarks>
            private void InitControl()
            {
            SuspendLayout();

            // Opaque and the empty paint overrides leave drawing to the child area. The control
            // itself never paints over it.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);
            BackColor = Color.Black;
            Name = "ViewArea";

            // Added before the view area. Windows Forms docks controls from the end of the
            // collection first.
            Controls.Add(new InformationLayer());

            currentAreaId = null;
            // Created without a key. It is shown but not cached until an Init assigns
            // currentAreaId.
            CurrentArea = new BasicViewArea(viewMode);
            CurrentArea.Dock = DockStyle.Fill;
            Controls.Add(CurrentArea);

            ResumeLayout(false);
            }

            #endregion Creation

            #region Caching

            private void CacheCurrentArea()
            {
            if (currentAreaId != null)
            {
            cachedAreas[currentAreaId] = CurrentArea;

            // When areas are not retained as controls, the parked area leaves the control tree
            // entirely. Otherwise it stays as a hidden child and releases its render resources.
            if (!ViewArea.retainViewAreasInControls)
            {
            Controls.Remove(CurrentArea);
            }
            else
            {
            CurrentArea.Visible = false;
            CurrentArea.ReleaseResources();
            }

            // Setting null here tells Init to create a new area.
            CurrentArea = null;
            }
            }

            private void ClearCache()
            {
            // Also reached from the CacheMode setter on any thread. Control removal and disposal
            // must happen on the UI thread.
            if (InvokeRequired)
            {
            Invoke(new MethodInvoker(ClearCache));
            return;
            }

            ICollection<BasicViewArea> collection = cachedAreas.Values;
            foreach (BasicViewArea area in collection)
            {
            // Only retained areas are still children. Removed ones were already taken out of
            // Controls when parked.
            if (ViewArea.retainViewAreasInControls)
            {
            Controls.Remove(area);
            }

            area.Clear();
            area.Dispose();
            }

            cachedAreas.Clear();

            // Every image here was activated by Init in RetainActiveImage mode, so each gets
            // exactly one matching DeActivate.
            foreach (IImageModel model in activeImageCache)
            {
            ((IActivate) model).DeActivate();
            }

            activeImageCache.Clear();
            }

            private bool InitFromControlCache(string hashKey)
            {
            // Equals on the key means hashKey must not be null. Init always builds a non-null key,
            // at minimum "+".
            if (hashKey.Equals(currentAreaId))
            {
            return true; // We are already showing the view area we want.
            }

            BasicViewArea found;
            if (cachedAreas.TryGetValue(hashKey, out found))
            {
            // Cache.

            if (found != null)
            {
            // The shown area must be parked before the found one is removed from the dictionary
            // and made current. Otherwise currentAreaId would still point at the old key.
            CacheCurrentArea();

            // An area lives either in the dictionary or as CurrentArea, never both, so ClearCache
            // never disposes the area on screen.
            cachedAreas.Remove(hashKey);
            currentAreaId = hashKey;

            CurrentArea = found;

            // Invalidate.
            string[] clusters = CurrentArea.Clusters;
            if (clusters != null)
            {
            foreach (string cluster in clusters)
            {
            IPresentationModel pm = CurrentArea.GetPresentationModel(cluster);
            if (pm != null)
            {
            ((INotifier) pm).Flush();
            }
            }
            }
            else // clusters == null
            {
            IPresentationModel pm = CurrentArea.GetPresentationModel(null);
            if (pm != null)
            {
            ((INotifier) pm).Flush();
            }
            }

            // Mirrors CacheCurrentArea. A parked area was either removed from Controls or only
            // hidden, so it is re-added or shown to match.
            if (!ViewArea.retainViewAreasInControls)
            {
            Controls.Add(CurrentArea);
            }
            else
            {
            CurrentArea.Visible = true;
            CurrentArea.Invalidate();
            }

            return true;
            }
            }

            return false;
            }

            #endregion Caching

            #region IViewArea Members

            /// <summary>
            /// <para>The array of clusters for which this BasicViewArea has information.</para>
            /// </summary>
            /// <remarks>
            /// A null value may be returned if the information is NOT clustered,
            /// an empty array if clusterinfo is unavailable.
            /// </remarks>
            public string[] Clusters
            {
            get { return CurrentArea.Clusters; }
            }

            /// <summary>
            /// Clear the contents of this image area.
            /// </summary>
            public void Clear()
            {
            Init(null, null, null);
            }

            /// <summary>
            /// Initialize with a single image & presentation.
            /// </summary>
            /// <param name="anImage">Image to initialize with.</param>
            /// <param name="aPresentation">The presentation to initialize with.</param>
            public void Init(IImageModel anImage, IPresentationModel aPresentation)
            {
            IImageModel[] images = anImage != null ? new[] { anImage } : null;
            IPresentationModel[] presentations = aPresentation != null ? new[] { aPresentation } : null;
            Init(images, presentations, null);
            }

            /// <summary>
            /// Iinitialize with (clustered) arrays of image & presentation models.
            /// </summary>
            /// <param name="images">Images to initialize with.</param>
            /// <param name="presentations">The presentations to initialize with.</param>
            /// <param name="clusters">The clusters to initialize with.</param>
            [SuppressMessage("Microsoft.GlobalizationRules", "CA1304:SpecifyCultureInfo", Justification = "Agreed to keep status as-is after design review (UID's are not localized)")]
            [SuppressMessage("Microsoft.GlobalizationRules", "CA1309:UseOrdinalStringComparison", Justification = "Agreed to keep status as-is after design review (UID's are not localized)")]
            public void Init(IImageModel[] images, IPresentationModel[] presentations, string[] clusters)
            {
            #region helper method
            MethodInvoker cachingEnabledFunction = null;
            // Only RetainControl marshals to the UI thread. It adds, removes and shows child
            // controls, which Windows Forms requires to happen on the thread that owns the handle.
            if (CacheMode == CacheMode.RetainControl && InvokeRequired)
            {
            if (cachingEnabledFunction == null)
            {
            cachingEnabledFunction = () => Init(images, presentations, clusters);
            }

            Invoke(cachingEnabledFunction);
            return;
            }
            #endregion

            try
            {
            if (CacheMode == CacheMode.RetainControl)
            {
            SuspendLayout();
            }

            // Runs before the key is built, so dropped entries never contribute a UID to the key.
            Correct(ref images, ref presentations, ref clusters);

            // An empty request drops every cached area and deactivates every retained image.
            // currentAreaId is then null, so the next non-empty Init cannot match the old key, and
            // CacheCurrentArea does nothing for the shown area.
            if (Utils.IsNullOrEmpty(images) && Utils.IsNullOrEmpty(presentations))
            {
            ClearCache();
            currentAreaId = null;
            }
            else
            {
            string imagesKey = "";
            if (!Utils.IsNullOrEmpty(images))
            {
            for (int i = 0; i < images.Length; i++)
            {
            if (images[i] != null)
            {
            imagesKey += ((IUID) images[i]).UID;
            }
            }
            }

            string presentationsKey = "";
            if (!Utils.IsNullOrEmpty(presentations))
            {
            for (int i = 0; i < presentations.Length; i++)
            {
            if (presentations[i] != null)
            {
            presentationsKey += presentations[i].UID;
            }
            }
            }

            // The cache key joins every non-null image UID, then "+", then every non-null
            // presentation UID. Two images "A" and "B" with presentation "P" give "AB+P". Order
            // matters, so the same models passed in another order form a different key and miss
            // the cache.
            string hashKey = imagesKey + "+" + presentationsKey;

            if (CacheMode == CacheMode.RetainControl)
            {
            // In RetainControl mode a key hit swaps in the cached area and returns early. The
            // finally block still runs, so MinimizeCaching is set and layout is resumed on the
            // restored area as well.
            if (InitFromControlCache(hashKey))
            {
            return;
            }

            // On a miss the current area is parked under its old key and CurrentArea becomes null.
            // A fresh BasicViewArea is then built below, so each distinct key keeps its own
            // control.
            CacheCurrentArea();
            }
            else if (CacheMode == CacheMode.RetainActiveImage && !Utils.IsNullOrEmpty(images))
            {
            // Each distinct image is activated once and kept active until ClearCache. Reference
            // containment stops a repeated image from being activated twice.
            for (int i = 0; i < images.Length; i++)
            {
            IImageModel imageModel = images[i];
            if (imageModel != null && !activeImageCache.Contains(imageModel))
            {
            ((IActivate) imageModel).Activate();
            activeImageCache.Add(imageModel);
            }
            }
            }

            if (CurrentArea == null)
            {
            CurrentArea = new BasicViewArea(viewMode);
            CurrentArea.Dock = DockStyle.Fill;
            Controls.Add(CurrentArea);
            }

            currentAreaId = hashKey;
            }

            // Always reached except on a cache hit. On the empty path this passes the corrected,
            // empty arrays, which clears the current area.
            CurrentArea.Init(images, presentations, clusters);
            }
            finally
            {
            // Any caching mode asks the area to keep less internal cache, because whole areas or
            // active images are being retained here instead.
            CurrentArea.MinimizeCaching = CacheMode != CacheMode.None;

            if (CacheMode == CacheMode.RetainControl)
            {
            ResumeLayout(true);
            }
            }
            }

            /// <summary>
            /// Correction method for images & presentations & clusters.
            /// </summary>
            /// <param name="images">images.</param>
            /// <param name="presentations">presentation state.</param>
            /// <param name="clusters">clusters.</param>
            private static void Correct(
            ref IImageModel[] images,
            ref IPresentationModel[] presentations,
            ref string[] clusters)
            {
            int imageCount = images != null ? images.Length : 0;
            int modelCount = presentations != null ? presentations.Length : 0;
            int clusterCount = clusters != null ? clusters.Length : 0;

            bool correct = false;
            // Arrays are accepted unchanged only when all three lengths agree. With more than one
            // entry, every element must also be non-null. A single entry or all-empty input passes
            // without an element check.
            if ((imageCount == modelCount) && (imageCount == clusterCount))
            {
            correct = true;
            if ((imageCount != 0) && (imageCount > 1))
            {
            for (int i = 0; i < imageCount; i++)
            {
            correct &= (images[i] != null) && (presentations[i] != null) && (clusters[i] != null);
            }
            }
            }

            if (correct)
            {
            return;
            }

            List<IImageModel> imageList = new List<IImageModel>();
            List<IPresentationModel> presentationList = new List<IPresentationModel>();
            List<string> clusterList = new List<string>();

            // Rebuilds parallel arrays driven by the image count. Missing presentations or
            // clusters become null. Entries whose image is null are dropped, so the three arrays
            // stay aligned index by index.
            for (int i = 0; i < imageCount; i++)
            {
            IImageModel image = images[i];
            IPresentationModel presentation = i < modelCount ? presentations[i] : null;
            string cluster = i < clusterCount ? clusters[i] : null;

            bool nullInfo = false;
            if (image == null)
            {
            nullInfo = true;
            }

            else if (imageCount > 1)
            {
            nullInfo = presentation == null || clusters == null;
            }

            if (!nullInfo)
            {
            imageList.Add(image);
            presentationList.Add(presentation);
            clusterList.Add(cluster);
            }
            }

            // After correction the arrays are never null, only possibly empty. The cluster array
            // can hold null entries.
            images = imageList.ToArray();
            presentations = presentationList.ToArray();
            clusters = clusterList.ToArray();
            }

            #region IContrastStretch Members

            /// <summary>
            /// Applies the default contrast stretch algorithm to the current dataset.
            /// </summary>
            /// <remarks>
            /// When contrast stretch is enabled, modality LUTs are ignored.
            /// </remarks>
            /// <param name="cluster">contrast stretch will be applied to the presentation model of the cluster.</param>
            /// <param name="ignoreModality">if true, modality lut window/level values will be ignored when stretching.</param>
            public void ApplyContrastStretch(string cluster, bool ignoreModality)
            {
            IPresentationModel presentation = GetPresentationModel(cluster);
            // Does nothing when the cluster has no presentation model.
            presentation?.Lut.TriggerContrastStretch(true, ignoreModality);
            }

            /// <summary>
            /// Obtains the values used for the current contrast stretch on the current dataset.
            /// </summary>
            /// <param name="cluster">Cluster to obtain contrast stretch values of.</param>
            /// <returns>
            /// The contrast stretch values or null when contrast stretch not used.
            /// </returns>
            public float[] GetContrastStretchValues(string cluster)
            {
            float[] ret = null;

            IPresentationModel presentation = GetPresentationModel(cluster);
            // Returns null unless a presentation exists and contrast stretch is enabled on its
            // LUT.
            if (presentation != null && presentation.Lut.ContrastStretch)
            {
            ret = presentation.Lut.AppliedContrastStretchValues;
            }

            return ret;
            }

            #endregion IContrastStretch Members

            /// <summary>
            /// Graphics plugin setting method.
            /// </summary>
            /// <remarks>
            /// Expects an array of preanalyzed types.
            /// </remarks>
            /// <param name="plugins">To be set plugins.</param>
            public void SetGfxPlugins(Type[] plugins)
            {
            // Plugins are pushed only when they differ. The array is kept so areas created later
            // receive the same set.
            if (!Compare.Equals(gfxPlugins, plugins))
            {
            gfxPlugins = plugins;
            CurrentArea?.SetGfxPlugins(plugins);
            }
            }

            #endregion IViewArea Members

            #region IPrint Members

            /// <summary>
            /// Method to print the view area: the layers of the current area, bottom up.
            /// </summary>
            /// <param name="ev">The render event args.</param>
            /// <param name="background">color used.</param>
            public override void Print(RenderEventArgs ev, Color background)
            {
            BasicViewArea area = CurrentArea;
            if (area == null)
            {
            return;
            }

            // The last child is the bottom layer, so upper layers are drawn over lower ones; layers
            // with nothing to render are skipped, as when the screen blends them.
            for (int i = area.Controls.Count - 1; i >= 0; i--)
            {
            IPrint layer = area.Controls[i] as IPrint;
            IPrintInfo info = layer as IPrintInfo;
            if (layer != null && (info == null || info.NeedsRendering))
            {
            layer.Print(ev, background);
            }
            }
            }

            #endregion IPrint Members

            #region IPrintPixMap Members

            /// <summary>
            /// Print method to use pixmap; does nothing.
            /// </summary>
            /// <param name="pixmap">Pixmap used to render to.</param>
            /// <param name="imageType">The type of the image.</param>
            /// <param name="clip">The clip rectangle.</param>
            /// <param name="dst">The point of the destination.</param>
            /// <param name="background">The background color.</param>
            public virtual void Print(IPixMap pixmap, ImageType imageType, Rectangle clip, Point dst, Color background)
            {
            }

            #endregion IPrintPixMap Members

            #region IFlush Members

            /// <summary>
            /// Invalidate the current displayin information.
            /// </summary>
            public void Flush()
            {
            IViewArea currentArea = CurrentArea;
            if (currentArea != null)
            {
            string[] clusters = currentArea.Clusters;
            if (clusters != null)
            {
            foreach (string cluster in clusters)
            {
            IPresentationModel pm = currentArea.GetPresentationModel(cluster);
            if (pm != null)
            {
            ((INotifier) pm).Flush();
            }
            }
            }
            else // clusters == null
            {
            IPresentationModel pm = currentArea.GetPresentationModel(null);
            if (pm != null)
            {
            ((INotifier) pm).Flush();
            }
            }
            }
            }

            #endregion IFlush Members

            #region IOverrides

            /// <summary>
            /// OnPaint Override.
            ///
            /// <para>Since this control consists of multiple layers,
            /// and only the bottom one is responsible for rendering 
            /// the actual data, the OnPaint method is intentionally disabled.</para>
            /// </summary>
            /// <param name="ev">Object that contains the event information</param>
            protected override void OnPaint(PaintEventArgs ev)
            {
            }


            /// <summary>
            /// OnBackColorChanged: intentionally ignored.
            /// </summary>
            /// <param name="e">Object that contains the event information</param>
            protected override void OnBackColorChanged(EventArgs e)
            {
            }

            /// <summary>
            /// OnPaintBackground
            ///  Override the standard forms OnPaintBackground because
            ///  we do not want to paint the background in this object
            /// </summary>
            /// <param name="pevent">PaintEventArgs</param>
            protected override void OnPaintBackground(PaintEventArgs pevent)
            {
            }

            #endregion IOverrides

            #region IDisposable

            /// <summary>
            /// Dispose managed resources.
            /// </summary>
            /// <param name="disposing">set true when called at review by user.</param>
            protected override void Dispose(bool disposing)
            {
            // Clearing first disposes cached areas and deactivates retained images, which the base
            // disposal of child controls would not reach for removed areas.
            if (!IsDisposed)
            {
            Clear();
            }

            base.Dispose(disposing);
            }

            #endregion IDisposable

            #region IGrid Members

            Size IGrid.Size
            {
            get { return Size; }
            set { Size = value; }
            }

            #endregion IGrid Members
            }
            }
