/*
 * Hosts a stack of child layers for each image cluster: an image area, a GfxArea, a VvcGfxArea and
 * a ShutterArea, each placed at a base level plus the cluster index. Init runs InitInternal
 * between BeginUpdate and EndUpdate. InitInternal gives each cluster's layers their image and
 * presentation models, creating missing layers, activating new models and deactivating replaced
 * ones, and removing layers past the new cluster count. When there is more than one cluster, it
 * also builds a BlendControl. Repaints are coalesced by RequestInvalidate, which posts
 * InvalidateTree to the parent viewer's thread and defers it while an update is running. Layer
 * creation and removal re-run themselves through Invoke when called off the control's thread, and
 * the static PaintMode and MaxRetainedWindowHandles settings are shared by every instance.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Interfaces.Applications.Framework;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
    /// <summary>
    /// A BasicViewArea.
    /// </summary>
    public class BasicViewArea: LayeredPane, IViewArea, IGrid, IPrintPixMap, IGetApplicationContext
    {
        #region ForcedPaintMode enum

        /// <summary>
        /// Modes for forcing the repaint of the viewing area.
        /// </summary>
        public enum ForcedPaintMode
        {
            /// <summary>
            /// None
            /// </summary>
            None = 0,
            /// <summary>
            /// Default
            /// </summary>
            Default,
            /// <summary>
            /// Always
            /// </summary>
            Always,
            /// <summary>
            /// DraggedArea
            /// </summary>
            DraggedArea
        };

        #endregion

        /// <summary>
        /// Lets a Create*Area method re-run itself on the control's thread through Invoke; it takes
        /// the cluster index and returns the existing or newly created layer.
        /// </summary>
        private delegate Control AreaCreator(int level);
        /// <summary>
        /// Lets a Remove*Area method re-run itself on the control's thread through Invoke, for the
        /// given cluster index.
        /// </summary>
        private delegate void AreaRemover(int level);

        /// <summary>
        /// maxRetainedWindowHandles starts at half of this value, so 5000 handles.
        /// </summary>
        private const uint DefaultMaxHandles = 10000;

        /// <summary>
        /// The image area of cluster n sits at level ImageAreaLevel + n, for example -32768 for
        /// cluster 0 and -32767 for cluster 1, well below the shutter levels, which start at 0.
        /// </summary>
        private const int ImageAreaLevel = -32768;

        /// <summary>
        /// Stores the graphics flags, the Dragged state and the graphics plugin setting, so newly
        /// created GfxArea layers can copy the current flags; created in the constructor before any
        /// layer.
        /// </summary>
        private readonly ViewAreaPropertyManager propertyManager;

        /// <summary>
        /// The PaintMode on the ViewArea holds the flag that tells whether the repaints of the
        /// viewing area should be done according to the default behaviour or some forced 
        /// painting should be done instead.
        /// </summary>
        public static ForcedPaintMode PaintMode
        {
            // Static, so one setting governs prioritized repaints for all view areas; read by
            // NeedsPrioritizedUpdate.
            get { return forcedPaintMode; }
            set { forcedPaintMode = value; }
        }

        /// <summary>
        /// With DraggedArea, only a view area whose Dragged flag is set gets a synchronous Update
        /// after invalidation.
        /// </summary>
        private static ForcedPaintMode forcedPaintMode = ForcedPaintMode.DraggedArea;

        /// <summary>
        /// Allow for shorter writing when repaint forcing is switched to and fro
        /// </summary>
        public static bool ForceRepaint
        {
            // Write-only shortcut: true selects Always, false selects Default, so setting false
            // also replaces the initial DraggedArea mode.
            set { forcedPaintMode = value ? ForcedPaintMode.Always : ForcedPaintMode.Default; }
        }

        /// <summary>
        /// Fixed at construction and passed to every ImageArea, BlendArea and VvcGfxArea this class
        /// creates.
        /// </summary>
        private readonly ViewMode viewMode;

        /// <summary>
        /// Set once an InvalidateTree call has been requested, so later RequestInvalidate calls do
        /// not post duplicates; in this class it is cleared only by BeginUpdate and
        /// SynchronizeClusters.
        /// </summary>
        private bool requestedInvalidate;

        /// <summary>
        /// Cluster names exactly as passed to Init; null when the view shows a single image and
        /// presentation pair. Their count is independent of the model array lengths.
        /// </summary>
        private string[] clusters;

        /// <summary>
        /// Exists only after an Init with more than one cluster; InitInternal disposes it before
        /// anything else.
        /// </summary>
        private BlendControl blendControl;

        /// <summary>
        /// Filled lazily by the ApplicationContext getter from the first parent that supplies a
        /// non-null context.
        /// </summary>
        private IApplicationContext applicationContext;

        /// <summary>
        /// Static because the limit applies to the handle total across all view areas;
        /// ReleaseResources compares the platform's handle count against it.
        /// </summary>
        private static uint maxRetainedWindowHandles = DefaultMaxHandles/2;

        /// <summary>
        /// Indicates the maximum number of Window Handles (HWND-s) the WPF user interface elements are allowed to occupy at a given time.
        /// If reached, ViewAreas that are not visible will begin to release their handles.
        /// This is set statically because one viewer cannot know how much is occupied by the others,
        /// and it is the sum that matters. 
        /// </summary>
        public static uint MaxRetainedWindowHandles
        {
            get { return maxRetainedWindowHandles; }
            set { maxRetainedWindowHandles = value; }
        }

        /// <summary>
        /// The Viewer which is the parent of this BasicViewArea.
        /// </summary>
        public IViewer Viewer
        {
            // Searched up the parent chain on every access; null when this area is not inside an
            // IViewer.
            get { return FormUtil.FindParent(this, typeof(IViewer)) as IViewer; }
        }

        private bool pictorialMode;
        
        /// <summary>
        /// Allow for image-only rendering.
        /// </summary>
        public bool PictorialMode
        {
            get { return pictorialMode; }
            set
            {
                // Acts only on a change, so setting the same value again does not rebuild layers.
                if (pictorialMode != value)
                {
                    // Stored before the loop because the Create and Remove methods read it:
                    // creation returns null in pictorial mode, and cluster 0's graphics and
                    // shutter layers can be removed only in pictorial mode. Switching on removes
                    // them for every cluster; switching off re-creates them.
                    pictorialMode = value;
                    for (int cluster = 0; cluster < ClusterCount; cluster++)
                    {
                        if(pictorialMode)
                        {
                            RemoveGfxArea(cluster);
                            RemoveShutterArea(cluster);
                            RemoveVVCGfxArea(cluster);
                        }
                        else
                        {
                            CreateGfxArea(cluster);
                            CreateShutterArea(cluster);
                            CreateVVCGfxArea(cluster);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// MinimizeCaching
        /// </summary>
        public bool MinimizeCaching
        {
            set
            {
                // Forwarded to every ImageArea child, including BlendArea layers, which are
                // created as ImageArea subclasses; the value is not stored on this class.
                foreach (Control control in Controls)
                {
                    ImageArea imageArea = control as ImageArea;
                    if (imageArea != null)
                    {
                        imageArea.MinimizeCaching = value;
                    }
                }                
            }
        }

        /// <summary>
        /// True between BeginUpdate and EndUpdate; InvalidateTree and OnInvalidated return early
        /// while it is set, and RequestInvalidate only records the request.
        /// </summary>
        private bool updating;
        /// <summary>
        /// Records that a repaint was pending or requested during an update, so EndUpdate issues
        /// one RequestInvalidate afterwards.
        /// </summary>
        private bool invalidateLater;

        /// <summary>
        /// The display engine provides the option to enhance the contrast of the graphic text annotations.
        /// </summary>
        public bool ContrastedGraphics
        {
            get { return propertyManager.ContrastedGraphics; }
            set
            {
                // Only a change is applied. The value is kept in propertyManager so GfxArea layers
                // created later start with it, and it is pushed to each existing cluster's
                // GfxArea. The array has null entries for clusters without one, such as in
                // pictorial mode.
                if (propertyManager.ContrastedGraphics != value)
                {
                    propertyManager.ContrastedGraphics = value;
                    Control[] prev = this[typeof(GfxArea)];
                    foreach (GfxArea area in prev)
                        if (area != null)
                            area.ContrastedGraphics = value;
                }
            }
        }

        /// <summary>
        /// The display engine provides the option to outline the graphic text annotations.
        /// </summary>
        public bool OutlinedGraphics
        {
            get { return propertyManager.OutlinedGraphics; }
            set
            {
                // Handled the same way as ContrastedGraphics: stored for future layers and pushed
                // to every existing GfxArea.
                if (propertyManager.OutlinedGraphics != value)
                {
                    propertyManager.OutlinedGraphics = value;
                    Control[] prev = this[typeof(GfxArea)];
                    foreach (GfxArea area in prev)
                        if (area != null)
                            area.OutlinedGraphics = value;
                }
            }
        }

        /// <summary>
        /// The display engine provides the option to anti-alias graphics.
        /// </summary>
        public bool SmoothenedGraphics
        {
            get { return propertyManager.SmoothenedGraphics; }
            set
            {
                // Handled the same way as ContrastedGraphics: stored for future layers and pushed
                // to every existing GfxArea.
                if (propertyManager.SmoothenedGraphics != value)
                {
                    propertyManager.SmoothenedGraphics = value;
                    Control[] prev = this[typeof(GfxArea)];
                    foreach (GfxArea area in prev)
                        if (area != null)
                            area.SmoothenedGraphics = value;
                }
            }
        }

        /// <summary>
        /// The width of a printed pixel in meters.
        /// </summary>
        public virtual float CellWidth
        {
            get
            {
                float value;
                // Taken from the cluster 0 image area when it exists. Otherwise an info message is
                // logged and the pixel width reported by Resolution for this control is used.
                ImageArea image = BottomImageArea;
                if (image != null)
                {
                    value = image.CellWidth;
                }
                else
                {
// ReSharper disable once ExplicitCallerInfoArgument
                    JLog.Info = "CellWidth undefined";
                    value = Resolution.GetPixelWidth(this);
                }
                return value;
            }
            // Any write throws InvalidOperationException; the value is always derived.
            set { throw new InvalidOperationException("Cannot set CellWidth"); }
        }

        /// <summary>
        /// The height of a printed pixel in meters.
        /// </summary>
        public virtual float CellHeight
        {
            // Derived as width times ratio, for example a width of 0.0002 and a ratio of 1.5 give
            // a height of 0.0003.
            get { return CellWidth*CellSizeRatio; }
        }

        /// <summary>
        /// The width to height aspect ratio of a printed pixel.
        /// </summary>
        public virtual float CellSizeRatio
        {
            get
            {
                float value;
                // Uses the same fallback as CellWidth: the cluster 0 image area if present,
                // otherwise Resolution's ratio for this control, with an info log.
                ImageArea image = BottomImageArea;
                if (image != null)
                {
                    value = image.CellSizeRatio;
                }
                else
                {
// ReSharper disable once ExplicitCallerInfoArgument
                    JLog.Info = "CellSizeRatio undefined";
                    value = Resolution.GetPixelSizeRatio(this);
                }
                return value;
            }
            set { throw new InvalidOperationException("Cannot set CellSizeRatio"); }
        }

        /// <summary>
        /// Indicates that the ViewArea is being dragged.
        /// </summary>
        public virtual bool Dragged
        {
            // Read by NeedsPrioritizedUpdate when PaintMode is DraggedArea.
            get { return propertyManager.Dragged; }
            set { propertyManager.Dragged = value; }
        }

        /// <summary>
        /// Indicates the clusters present, if any. null, if the ViewArea displays a simple image/presentation pair.
        /// </summary>
        public string[] Clusters
        {
            // Returns the array held by this instance, not a copy.
            get { return clusters; }
        }

        /// <summary>
        /// Counts cluster names, not layers or models: null names count as 1 and an empty array
        /// counts as 0. For example, Init with three images and no names leaves this at 1.
        /// </summary>
        internal int ClusterCount
        {
            get
            {
                if (clusters == null)
                    return 1;
                return clusters.Length;
            }
        }

        /// <summary>
        /// Finds a layer's cluster index by walking the levels for its type from base + 0 upward
        /// until a level is empty, and returns the matching index or -1. ImageArea matching uses
        /// assignability, so BlendArea layers are found too, while the other three types must match
        /// exactly. A layer beyond an empty level is never reached.
        /// </summary>
        internal int ClusterLevelOf(Control ctrl)
        {
            int clusterLevel = 0;

            if (typeof (ImageArea).IsAssignableFrom(ctrl.GetType()))
            {
                Control areaCluster = GetLayer(ImageAreaLevel + clusterLevel);
                while (areaCluster != null)
                {
                    if (ReferenceEquals(ctrl, areaCluster))
                        return clusterLevel;
                    clusterLevel++;
                    areaCluster = GetLayer(ImageAreaLevel + clusterLevel);
                }
            }
            else if (ctrl.GetType().Equals(typeof (ShutterArea)))
            {
                // Shutter layers have base level 0, so their level equals the cluster index.
                Control areaCluster = GetLayer(clusterLevel);
                while (areaCluster != null)
                {
                    if (ReferenceEquals(ctrl, areaCluster))
                        return clusterLevel;
                    clusterLevel++;
                    areaCluster = GetLayer(clusterLevel);
                }
            }
            else if (ctrl.GetType().Equals(typeof (GfxArea)))
            {
                Control areaCluster = GetLayer(GFX_LEVEL + clusterLevel);
                while (areaCluster != null)
                {
                    if (ReferenceEquals(ctrl, areaCluster))
                        return clusterLevel;
                    clusterLevel++;
                    areaCluster = GetLayer(GFX_LEVEL + clusterLevel);
                }
            }
            else if (ctrl.GetType().Equals(typeof (VvcGfxArea)))
            {
                Control areaCluster = GetLayer(VVC_GFX_LEVEL + clusterLevel);
                while (areaCluster != null)
                {
                    if (ReferenceEquals(ctrl, areaCluster))
                        return clusterLevel;
                    clusterLevel++;
                    areaCluster = GetLayer(VVC_GFX_LEVEL + clusterLevel);
                }
            }
            return -1;
        }

        /// <summary>
        /// Turns a cluster name into its index; the first match wins when names repeat. A null or
        /// empty name, or names rejected by the Utils.IsNullOrEmpty check, give 0. An unknown name
        /// is logged as an error and also gives 0, so lookups fall back to cluster 0.
        /// </summary>
        private int ClusterToLevel(string cluster)
        {
            int level = 0;
            if (!string.IsNullOrEmpty(cluster) && !Utils.IsNullOrEmpty(clusters))
            {
                bool found = false;
                for (int ndx = 0; ndx < clusters.Length; ndx++)
                {
                    if (clusters[ndx] == cluster)
                    {
                        level = ndx;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
// ReSharper disable once ExplicitCallerInfoArgument
                    JLog.Error = "Unknown cluster:" + cluster;
                }
            }
            return level;
        }

        /// <summary>
        /// Maps a layer type and cluster index to its level and returns the layer there, or null
        /// when it is absent. Types other than the four layer kinds also give null, unlike the
        /// single-argument indexer, which throws. Any ImageArea subtype maps to the image levels.
        /// </summary>
        internal Control this[Type type, int level]
        {
            get
            {
                Control control = null;
                if (typeof (ImageArea).IsAssignableFrom(type))
                {
                    control = GetLayer(ImageAreaLevel + level);
                }
                else if (type.Equals(typeof (ShutterArea)))
                {
                    control = GetLayer(level);
                }
                else if (type.Equals(typeof (GfxArea)))
                {
                    control = GetLayer(GFX_LEVEL + level);
                }
                else if (type.Equals(typeof (VvcGfxArea)))
                {
                    control = GetLayer(VVC_GFX_LEVEL + level);
                }
                return control;
            }
        }

        internal Control this[Type type, string cluster]
        {
            // Unknown names resolve to cluster 0, so a lookup by name returns that cluster's layer
            // rather than null.
            get { return this[type, ClusterToLevel(cluster)]; }
        }

        internal Control[] this[Type type]
        {
            get
            {
                // Sized by ClusterCount, so layers beyond the named cluster count are not
                // included. Missing layers leave null entries, and a type other than the four
                // layer kinds throws ArgumentException.
                Control[] temp = new Control[ClusterCount];
                for (int cluster = 0; cluster < temp.Length; cluster++)
                {
                    if (typeof (ImageArea).IsAssignableFrom(type))
                    {
                        temp[cluster] = GetLayer(ImageAreaLevel + cluster);
                    }
                    else if (type.Equals(typeof (ShutterArea)))
                    {
                        temp[cluster] = GetLayer(cluster);
                    }
                    else if (type.Equals(typeof (GfxArea)))
                    {
                        temp[cluster] = GetLayer(GFX_LEVEL + cluster);
                    }
                    else if (type.Equals(typeof (VvcGfxArea)))
                    {
                        temp[cluster] = GetLayer(VVC_GFX_LEVEL + cluster);
                    }
                    else
                    {
                        throw new ArgumentException("Not a main layer:" + type.Name);
                    }
                }
                return temp;
            }
        }

        /// <summary>
        /// ReleaseResources
        /// </summary>
        public void ReleaseResources()
        {
            // A limit of 0 destroys the handle at once, regardless of visibility or handle count.
            if (maxRetainedWindowHandles == 0)
            {
                DestroyHandle();
                return;
            }
            // With a non-zero limit, only a hidden control whose handle exists gives it up, and
            // only once the platform's handle count exceeds the limit.
            uint current = PlatformUSER32.WindowHandleCount;
            if (current > maxRetainedWindowHandles &&
                !Visible && IsHandleCreated)
            {
                DestroyHandle();
            }
        }

        internal ImageArea BottomImageArea
        {
            // The cluster 0 image area, created in InitControl and never removed by
            // RemoveImageArea; it provides cell metrics and is invalidated and rebuilt on behalf
            // of the whole view.
            get { return GetLayer(ImageAreaLevel) as ImageArea; }
        }

        /// <summary>
        /// Matrix
        /// </summary>
        public Matrix2D GetMatrix(string cluster)
        {
            // An unknown name resolves to cluster 0; returns null only when that cluster has no
            // image area.
            ImageArea area = this[typeof(ImageArea), cluster] as ImageArea;
            if (area == null) return null;
            return area.Matrix;
        }
        
        /// <summary>
        /// ProjectionPlane
        /// </summary>
        public IImagePlane GetProjectionPlane(string cluster)
        {
            // Same name resolution as GetMatrix; null when the resolved cluster has no image area.
            ImageArea area = this[typeof(ImageArea), cluster] as ImageArea;
            if (area == null) return null;
            return area.ProjectionPlane;
        }

        /// <summary>
        /// ImageModel
        /// </summary>
        public IImageModel GetImageModel(string cluster)
        {
            // Same name resolution as GetMatrix; null when the resolved cluster has no image area.
            ImageArea area = this[typeof(ImageArea), cluster] as ImageArea;
            if(area == null) return null;
            return area.ImageModel;
        }

        /// <summary>
        /// PresentationModel
        /// </summary>
        public IPresentationModel GetPresentationModel(string cluster)
        {
            // Same name resolution as GetMatrix; null when the resolved cluster has no image area.
            ImageArea area = this[typeof(ImageArea), cluster] as ImageArea;
            if (area == null) return null;
            return area.PresentationModel;
        }

        /// <summary>
        /// HasGfxPlugins
        /// </summary>
        public bool HasGfxPlugins
        {
            get
            {
                IViewer viewer = Viewer;
                // True when plugins are set either on this area's property manager or on the
                // parent viewer; without a viewer only the local setting counts.
                return propertyManager.HasGfxPlugins || (viewer != null && viewer.HasGfxPlugins);
            }
        }

        private IDisplacementMatrixProvider DisplacementMatrixProvider
        {
            get
            {
                // Searched up the parent chain on every access, so InitInternal repeats the search
                // each time it reads this property.
                IGetDisplacementMatrixProvider i = (IGetDisplacementMatrixProvider) FormUtil.FindParent(this, typeof (IGetDisplacementMatrixProvider));
                if (i == null)
                    return null;
                return i.DisplacementMatrixProvider;
            }
        }

        #region Constructor(s)

        /// <summary>
        /// Constructor
        /// </summary>
        public BasicViewArea():this(ViewMode.Software)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public BasicViewArea(ViewMode mode)
        {
            // Both must be set before InitControl: layer creation passes viewMode on, and
            // CreateGfxArea reads the graphics flags from propertyManager.
            viewMode = mode;
            propertyManager = new ViewAreaPropertyManager(this);
            InitControl();
        }

        private void InitControl()
        {
            // SuspendLayout and ResumeLayout(false) group the four Controls.Add calls, and no
            // layout pass is forced at the end.
            SuspendLayout();

            // The control paints itself without erasing the background first, repaints on resize,
            // and does all painting in WM_PAINT.
            SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);

            BackColor = Color.Black;

            Name = "BasicViewArea";
            // Cluster 0 always starts with all four layers, because pictorialMode is false at
            // construction.
            CreateImageArea(0);
            CreateGfxArea(0);
            CreateVVCGfxArea(0);
            CreateShutterArea(0);
            ResumeLayout(false);
        }

        /// <summary>
        /// Init
        /// </summary>
        public void Init(IImageModel anImage, IPresentationModel aPresentation)
        {
            // Wraps each model in a one-element array, or passes null, and supplies no cluster
            // names.
            IImageModel[] images = (anImage != null)?new IImageModel[] {anImage}:null;
            IPresentationModel[] presentations = (aPresentation != null)?new IPresentationModel[] {aPresentation}:null;
            Init(images, presentations, null);
        }
        
        /// <summary>
        /// Init the viewarea with an array of images and presentations.
        /// </summary>
        public void Init(IImageModel[] images, IPresentationModel[] presentations, string[] clusterNames)
        {
            // The try/finally ensures updating is cleared even if InitInternal throws, and any
            // repaint requested meanwhile is issued once by EndUpdate.
            BeginUpdate();
            try
            {
                InitInternal(images, presentations, clusterNames);
            }
            finally
            {
                EndUpdate();
            }
        }
        
        private void InitInternal(IImageModel[] images, IPresentationModel[] presentations, string[] clusterNames)
        {
            // we should start with dispose of the blendControl, because there use of invalidated ImageArea layers
            if (blendControl != null)
            {
                blendControl.Dispose();
                blendControl = null;
            }
            // Starts from the old ClusterCount and advances while an image layer exists at the
            // next level, so extra layers beyond the named count are still visited. For example,
            // null names with image layers at clusters 0 to 2 give 3.
            int prevClusterCount = ClusterCount;
            while (GetLayer(ImageAreaLevel + prevClusterCount) != null)
                prevClusterCount++;
            // ClsuterNames are independent from the images and presentation length.
            clusters = clusterNames;
            
            // Takes the longer of the two arrays: three images and two presentations give 3, and
            // both null give 0, which empties every cluster.
            int nClusters = 0;
            if (images != null)
                nClusters = Math.Max(nClusters, images.Length);
            if (presentations != null)
                nClusters = Math.Max(nClusters, presentations.Length);
            
            // A BlendControl is built only for more than one cluster; it receives the models, the
            // new names, this view area and the displacement matrix provider.
            if (nClusters > 1)
                blendControl = new BlendControl(images, presentations, clusters, this, DisplacementMatrixProvider);
            // Loops up to the larger of the new and old counts, so surplus layers from the
            // previous Init have their models reset and are then removed.
            for (int cluster = 0; cluster < Math.Max(nClusters, prevClusterCount); cluster++)
            {
                ImageArea area = this[typeof (ImageArea), cluster] as ImageArea;
                GfxArea gfxArea = this[typeof (GfxArea), cluster] as GfxArea;
                ShutterArea shutterArea = this[typeof (ShutterArea), cluster] as ShutterArea;
                VvcGfxArea vvcGfxArea = this[typeof (VvcGfxArea), cluster] as VvcGfxArea;

                IImageModel image = null;
                IPresentationModel presentation = null;

                // Missing layers are created only for clusters in the new range. In pictorial
                // mode, only the image area is created, because the other Create methods return
                // null.
                if (cluster < nClusters)
                {
                    if (area == null)
                    {
                        area = CreateImageArea(cluster) as ImageArea;
                    }
                    if (gfxArea == null)
                    {
                        gfxArea = CreateGfxArea(cluster) as GfxArea;
                    }
                    if (vvcGfxArea == null)
                    {
                        vvcGfxArea = CreateVVCGfxArea(cluster) as VvcGfxArea;
                    }
                    if (shutterArea == null)
                    {
                        shutterArea = CreateShutterArea(cluster) as ShutterArea;
                    }
                    
                    // An empty array counts as null, giving a null model. Otherwise each non-null
                    // array must hold at least nClusters entries, or indexing past its end throws
                    // IndexOutOfRangeException.
                    image = (images == null || images.Length == 0)? null:images[cluster];
                    presentation = (presentations == null || presentations.Length == 0)? null:presentations[cluster];
                }

                if (area != null)
                {
                    // The new model is assigned before the previous one is deactivated, and the
                    // new one is activated afterwards; nothing happens when the same reference is
                    // passed again.
                    IImageModel prevImage = area.ImageModel;
                    if (!ReferenceEquals(prevImage, image))
                    {
                        area.ImageModel = image;
                        if (prevImage != null)
                        {
                            prevImage.DeActivate();
                        }
                        if (image != null)
                        {
                            image.Activate();

                            // A default PresentationModel is created only when a new image arrives
                            // without a presentation. If the same image is passed again with a
                            // null presentation, the area's presentation is set to null.
                            if(presentation == null)
                            {
// ReSharper disable once ExplicitCallerInfoArgument
                                JLog.Info = "Create a default presentation";
                                presentation = new PresentationModel();
                            }
                        }
                    }
                    // Same replace, deactivate and activate order as the image model, applied to
                    // the presentation, including a default one created just above.
                    IPresentationModel prevPresentation = area.PresentationModel;
                    if (!ReferenceEquals(prevPresentation, presentation))
                    {
                        area.PresentationModel = presentation;
                        if (prevPresentation != null)
                        {
                            prevPresentation.DeActivate();
                        }
                        if (presentation != null)
                        {
                            presentation.Activate();
                        }
                    }
                }
                if (gfxArea != null)
                {
                    // The graphics, VvcGfxArea and shutter layers all receive the same
                    // presentation as the image area, including a default-created one.
                    gfxArea.PresentationModel = presentation;
                }
                if (vvcGfxArea != null)
                {
                    vvcGfxArea.ImageModel = image;
                    // The displacement matrix is looked up by the image's frame of reference UID,
                    // so the image model must implement IFrameOfReference or the cast throws.
                    // Without an image or a provider, an identity Matrix3D is used.
                    if (image != null && DisplacementMatrixProvider != null)
                    {
                        vvcGfxArea.DisplacementMatrix = DisplacementMatrixProvider.GetMatrix(((IFrameOfReference)image).FrameOfReferenceUid);
                    }
                    else
                    {
                        vvcGfxArea.DisplacementMatrix = new Matrix3D();
                        vvcGfxArea.DisplacementMatrix.SetToIdentity();
                    }
                    vvcGfxArea.PresentationModel = presentation;
                }
                if (shutterArea != null)
                {
                    //currently no ImageModel is used;
                    shutterArea.PresentationModel = presentation;
                }

                // These clusters have already had their models set to null and the old ones
                // deactivated. RemoveImageArea keeps level 0, and the other removers keep it
                // outside pictorial mode, so Clear leaves cluster 0's layers in place but empty.
                if (cluster >= nClusters)
                {
                    RemoveImageArea(cluster);
                    RemoveGfxArea(cluster);
                    RemoveShutterArea(cluster);
                    RemoveVVCGfxArea(cluster);
                }
            }
            // The cluster 0 image area is rebuilt only when the cluster count changed, for example
            // going from one image to two.
            if (nClusters != prevClusterCount)
            {
                ImageArea area = BottomImageArea;
                if (area != null)
                    area.ReBuild();
            }
        }

        /// <summary>
        /// Undisplay ViewArea
        /// </summary>
        public void Clear()
        {
            // Runs Init with no models and no names: every cluster's models are deactivated,
            // layers beyond cluster 0 are removed, and any BlendControl is disposed.
            Init(null, null, null);
        }

        #endregion
        
        #region Painting

        /// <summary>
        /// SetGfxPlugins.
        /// </summary>
        public void SetGfxPlugins(Type[] plugins)
        {
            // Repaints directly, rather than through RequestInvalidate, and only when the property
            // manager reports that the setting changed.
            if (propertyManager.SetGfxPlugins(plugins))
                InvalidateTree();
        }


        private void BeginUpdate()
        {
            // A pending posted request is moved into invalidateLater and its flag cleared. A
            // queued InvalidateTree that runs during the update returns early, and EndUpdate
            // requests the repaint again.
            invalidateLater = requestedInvalidate;
            updating = true;
            if (requestedInvalidate)
            {
                requestedInvalidate = false;
            }
        }

        private void EndUpdate()
        {
            // Cleared first so the RequestInvalidate below does not simply defer itself again.
            updating = false;
            if (invalidateLater)
            {
                RequestInvalidate();
            }
        }

        /// <summary>
        /// RequestInvalidate
        /// </summary>
        public void RequestInvalidate()
        {
            // While updating, the request is only recorded for EndUpdate.
            if (updating)
            {
                invalidateLater = true;
                return;
            }
            // Coalesces requests: at most one InvalidateTree is posted until the flag is cleared,
            // and only when the area reports being on screen.
            if (!requestedInvalidate && !IsDisposed)
            {
                if(IsOnScreen())
                {
                    requestedInvalidate = true;
                    Control control = Viewer as Control;
                    if (control != null && !control.IsDisposed)
                    {
                        if (control.IsHandleCreated)
                        {
                            // BeginInvoke queues InvalidateTree on the viewer's thread and returns
                            // at once, so the repaint happens later; it requires the viewer's
                            // handle to exist.
                            control.BeginInvoke(new MethodInvoker(InvalidateTree));
                        }
                    }
                }
            }
        }

        private void InvalidateTree()
        {
            // Skipped during an update, and when the control is disposed, has no handle or is off
            // screen.
            if (updating)
                return;
            if (!IsDisposed && IsHandleCreated)
            {
                if (IsOnScreen())
                {
                    Invalidate();

                    // Update paints synchronously instead of waiting for the queued WM_PAINT;
                    // whether it runs is decided by PaintMode.
                    if (NeedsPrioritizedUpdate(this))
                        Update();
                }
            }
        }

        ///<summary>
        /// Check if the paint needs to be priotitized.
        ///</summary>
        public static bool NeedsPrioritizedUpdate(IViewArea viewArea)
        {
            // None never prioritizes. Default prioritizes only while MessageFilter.IsActive() is
            // true, DraggedArea only while the given area is dragged, and Always every time.
            // Because && binds tighter than ||, the three cases are independent.
            return (PaintMode == ForcedPaintMode.Default && MessageFilter.IsActive() ||
                (PaintMode == ForcedPaintMode.DraggedArea && viewArea.Dragged)|| PaintMode == ForcedPaintMode.Always);
        }

        /// <summary>
        /// OnInvalidated
        /// </summary>
        protected override void OnInvalidated(InvalidateEventArgs ev)
        {
            // During an update, neither the image area nor the base class is notified, so no
            // Invalidated event is raised.
            if (updating)
                return;

            ImageArea area = BottomImageArea;
            // The cluster 0 image area is invalidated only when it has exactly this control's
            // size.
            if (area != null && area.Size == Size)
            {
                area.Invalidate();
            }
            base.OnInvalidated(ev);
        }
        #endregion

        internal void SynchronizeClusters()
        {
            // Clears the pending flag so the next RequestInvalidate posts again, and validates the
            // BlendControl when there is more than one cluster.
            requestedInvalidate = false;
            if (blendControl != null)
                blendControl.Validate();
        }

        #region IPrint Interface

        /// <summary>
        /// Print current content of ViewArea.
        /// </summary>
        public override void Print(RenderEventArgs ev, Color background)
        {
        }

        /// <summary>
        /// Print.
        /// </summary>
        public virtual void Print(IPixMap pixmap, ImageType imageType, Rectangle clip, Point dst, Color background)
        {
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Dispose
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Clear runs only on an explicit dispose of a control not yet disposed, so models are
            // deactivated while the layers still exist; base.Dispose always runs.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    Clear();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Returns the existing layer when one is present. Off the control's thread, it re-runs
        /// itself through a blocking Invoke. Cluster 0 gets an ImageArea and higher clusters a
        /// BlendArea; the level is set before the layer is added to Controls.
        /// </summary>
        private Control CreateImageArea(int level)
        {
            Control control = this[typeof(ImageArea), level];
            if (control == null)
            {
                if (InvokeRequired)
                {
                    control = (Control)Invoke(new AreaCreator(CreateImageArea), new object[] { level });
                }
                else
                {
                    if (level == 0)
                    {
                        control = new ImageArea(viewMode);
                    }
                    else
                    {
                        control = new BlendArea(viewMode);
                    }
                    ((ImageArea)control).Level = ImageAreaLevel + level;
                    Controls.Add(control);
                }
            }
            return control;
        }

        /// <summary>
        /// Level 0 is never removed. Off-thread calls re-run through Invoke, and the layer is taken
        /// out of Controls before it is disposed.
        /// </summary>
        private void RemoveImageArea(int level)
        {
            if (level == 0)
            {
                return;
            }
            Control control = GetLayer(ImageAreaLevel + level);
            if (control != null)
            {
                if (InvokeRequired)
                {
                    Invoke(new AreaRemover(RemoveImageArea), new object[] { level });
                    return;
                }
                Controls.Remove(control);
                control.Dispose();
            }
        }

        /// <summary>
        /// Returns null in pictorial mode. A new GfxArea copies the three graphics flags from
        /// propertyManager, so it matches what the property setters pushed to existing layers.
        /// </summary>
        private Control CreateGfxArea(int level)
        {
            if(pictorialMode)
            {
                return null;
            }

            Control control = GetLayer(GFX_LEVEL + level);
            if (control == null)
            {
                if (InvokeRequired)
                {
                    control = (Control)Invoke(new AreaCreator(CreateGfxArea), new object[] { level });
                }
                else
                {
                    control = new GfxArea();
                    ((GfxArea) control).ContrastedGraphics = propertyManager.ContrastedGraphics;
                    ((GfxArea) control).OutlinedGraphics = propertyManager.OutlinedGraphics;
                    ((GfxArea) control).SmoothenedGraphics = propertyManager.SmoothenedGraphics;
                    ((GfxArea) control).Level = GFX_LEVEL + level;
                    Controls.Add(control);
                }
            }
            return control;
        }

        private void RemoveGfxArea(int level)
        {
            // Level 0 is removed only in pictorial mode; other levels are removed in any mode,
            // marshalled to the control's thread when needed.
            if(!pictorialMode && level == 0)
            {
                return;
            }
            Control control = GetLayer(GFX_LEVEL + level);
            if (control != null)
            {
                if(InvokeRequired)
                {
                    Invoke(new AreaRemover(RemoveGfxArea), new object[] { level });
                    return;
                }
                Controls.Remove(control);
                control.Dispose();
            }
        }

        /// <summary>
        /// Returns null in pictorial mode; otherwise returns the existing layer, or creates one
        /// with this area's viewMode on the control's thread.
        /// </summary>
        private Control CreateVVCGfxArea(int level)
        {
            if (pictorialMode)
            {
                return null;
            }

            Control control = GetLayer(VVC_GFX_LEVEL + level);
            if (control == null)
            {
                if (InvokeRequired)
                {
                    control = (Control)Invoke(new AreaCreator(CreateVVCGfxArea), new object[] { level });
                }
                else
                {
                    control = new VvcGfxArea();
                    ((VvcGfxArea) control).ViewMode = viewMode;
                    ((VvcGfxArea)control).Level = VVC_GFX_LEVEL + level;
                    Controls.Add(control);
                }
            }
            return control;
        }

        private void RemoveVVCGfxArea(int level)
        {
            // Level 0 is removed only in pictorial mode, with the same marshalling and
            // remove-then-dispose order as RemoveImageArea.
            if (!pictorialMode && level == 0)
            {
                return;
            }
            Control control = GetLayer(VVC_GFX_LEVEL + level);
            if (control != null)
            {
                if (InvokeRequired)
                {
                    Invoke(new AreaRemover(RemoveVVCGfxArea), new object[] { level });
                    return;
                }
                Controls.Remove(control);
                control.Dispose();
            }
        }

        /// <summary>
        /// Shutter layers use the cluster index itself as their level; returns null in pictorial
        /// mode and otherwise creates the layer on the control's thread if it is missing.
        /// </summary>
        private Control CreateShutterArea(int level)
        {
            if (pictorialMode)
            {
                return null;
            }

            Control control = GetLayer(level);
            if (control == null)
            {
                if (InvokeRequired)
                {
                    control = (Control)Invoke(new AreaCreator(CreateShutterArea), new object[] { level });
                }
                else
                {
                    control = new ShutterArea();
                    ((ShutterArea) control).Level = level;
                    Controls.Add(control);
                }
            }
            return control;
        }

        private void RemoveShutterArea(int level)
        {
            // Level 0 is removed only in pictorial mode, with the same marshalling and
            // remove-then-dispose order as RemoveImageArea.
            if (!pictorialMode && level == 0)
            {
                return;
            }
            Control control = GetLayer(level);
            if (control != null)
            {
                if (InvokeRequired)
                {
                    Invoke(new AreaRemover(RemoveShutterArea), new object[] { level });
                    return;
                }
                Controls.Remove(control);
                control.Dispose();
            }
        }

        /// <summary>
        /// ApplicationContext.
        /// </summary>
        public IApplicationContext ApplicationContext
        {
            get
            {
                // The search starts at Parent rather than this control. Only a non-null result is
                // cached, so the search repeats while no ancestor supplies a context.
                if (applicationContext == null)
                {
                    IGetApplicationContext iGet = (IGetApplicationContext)FormUtil.FindParent(Parent, typeof(IGetApplicationContext));
                    if (iGet != null)
                    {
                        applicationContext = iGet.ApplicationContext;
                    }
                }
                return applicationContext;
            }
            // Assigned values are ignored; the context always comes from an ancestor.
            set
            {}
        }

        /// <summary>
        /// Explicit IGrid implementation that reads and writes the control's own Size.
        /// </summary>
        Size IGrid.Size
        {
            get { return Size; }
            set { Size = value; }
        }
    }
}
