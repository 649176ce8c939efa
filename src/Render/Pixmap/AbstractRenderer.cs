using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog;
using Msg = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.Msg;
using System.Text;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    // ==========================================================================================================
    // All renderers have to be derived from this class. This class creates the foundation to render a new Out-
    // PixMap based on the previous renderer IRenderer.In (= this.In) and a changeable matrix.
    // 19-05-2005:  renderers must declare themselves (by returning true in their version of the Render method)
    //              valid (subsequent call to Out := null) or invalid (By returning false).
    //              Invalid renderers may declare their Out member equal to their In member as output
    //              (see the SizeRenderer.Render for an example)
    //              Valid renderers must make sure their out (the result of the render step) is not
    //              transparent, that is: Out != In after a succesful call to Render()
    // The renderer is seperated into two important features.
    // Both are nessesary to be able to display an image.
    // The Orientation gives the renderer the possibility to rotate and/or flip the image
    // The Zoom factor and the Pan provides the renderer with the proper size.
    // The CompositeRenderer is a special renderer.
    // This renderer is composed of other DrawingAreaRenderers. 
    // ==========================================================================================================
    /// <summary>
    /// This class needs to be overidden by any class that performs rendering.
    /// It defines the basic interfaces IConsolidate, IGrid, IPixMap and IAccess.
    /// </summary>
    [Serializable]
    abstract public class AbstractRenderer : PixMapProcessor, IRenderer
    {
        /// <summary>
        /// Marks a rectangle as not yet defined. WindowOut tests for it with Util2D.IsNaN to tell
        /// whether Render has produced a window.
        /// </summary>
        protected internal static readonly RectangleF UNDEFINED_RECT = Util2D.NaNRectangleF;
        /// <summary>
        /// This is a relative tolerance, scaled by the window size before use. For example, a
        /// window 512 wide accepts a ROI width within 0.512 of it.
        /// </summary>
        protected internal const float ACCURACY = 0.001f; // for testing small deviations (comparing input and output sizes) only.

        // ----------------------------------------------------------------------
        // miscellaneous
        // ----------------------------------------------------------------------
        private ImageType imageTypeOut = ImageType.Undefined; // imageTypeIn is also defined. see corresponding property
        /// <summary>
        /// Stays undefined until a Render sets it, so WindowOut falls back to WindowIn. Compose
        /// resets it to undefined whenever Render reports false.
        /// </summary>
        private RectangleF windowOut = UNDEFINED_RECT;
        private RectangleF roi = UNDEFINED_RECT;
        /// <summary>
        /// Null until the first SetMatrix. Before then, SetMatrix does not invalidate and
        /// ComputeInputROI treats the matrix as identity.
        /// </summary>
        private Matrix2D appliedMatrix; // set (implicitly) by SetMatrix. default is undefined
        private bool cacheEnabled;
        /// <summary>
        /// Counts outstanding Access calls. Out is itself accessed exactly once while this is above
        /// zero, and Dispose and DeCompose throw unless it is zero.
        /// </summary>
        private int accessCount;
        private bool statisticsScheduled;
        /// <summary>
        /// Holds either convertor, created lazily by Pixels or Texture. It is disposed on the last
        /// DeAccess unless caching is on, and always on Dispose.
        /// </summary>
        private IDisposable converter;
        // ----------------------------------------------------------------------
        // this renderer status
        // ----------------------------------------------------------------------
        /// <summary>
        /// Valid indicates if this renderer needs to be recomposed or not.
        /// </summary>
        private bool valid = true;
        // ----------------------------------------------------------------------
        // Display Properties (Future)
        // ----------------------------------------------------------------------
        /// <summary>
        /// The rendering quality to use. Defaults to Quality.High
        /// </summary>
        private Quality quality = Quality.High;
        /// <summary>
        /// Stays Guid.Empty until SetParameter receives a Guid.
        /// </summary>
        private Guid nodeId = Guid.Empty;

        // ----------------------------------------------------------------------
        // Context
        // ----------------------------------------------------------------------
        private string context;

        // ==========================================================================================================
        // Renderers are combined with the + operator
        // ==========================================================================================================
        override public IPixMap In
        {
            get { return base.In; }
            set
            {
                // Renderers and null are stored as they are. Any other pixmap must first be
                // wrapped in a renderer.
                if (value == null || value is IRenderer)
                {
                    // Reassigning the same input does nothing, so it causes no invalidation.
                    if (!ReferenceEquals(value, In))
                    {
                        // A transparent Out is the old input. Clearing it first keeps Out from
                        // pointing at a pixmap this renderer no longer reads, and the Out setter
                        // does not dispose it because it is not owned here.
                        if (IsTransparent)
                        {
                            Out = null;
                        }
                        base.In = value;
                        // Detaching with null does not invalidate; Dispose relies on this when it
                        // takes the pipe apart.
                        if (value != null)
                        {
                            Valid = false;
                        }
                    }
                }
                // wrap non-renderers in a SourceRenderer
                else if (!(this is ISourceRenderer))
                {
                    // The wrapper goes through the renderer branch above when assigned, so
                    // invalidation and transparency handling still apply.
                    IRenderer renderer = new SourceRenderer(false);
                    renderer.In = value;
                    In = renderer;
                }
                else
                {
                    // A source renderer keeps the raw pixmap itself; wrapping here too would
                    // create a new SourceRenderer on every assignment without end.
                    base.In = value;
                }
            }
        }
        // ==========================================================================================================
        override public IPixMap Out
        {
            get { return base.Out; }

            set
            {
                // Replacing Out moves the access and, if owned, the lifetime from the old pixmap
                // to the new one.
                IPixMap oldOut = Out;
                if (!ReferenceEquals(value, oldOut))
                {
                    if (oldOut != null)
                    {
                        // Balances the Access that was forwarded to the old Out while this
                        // renderer was accessed.
                        if (0 < accessCount)
                        {
                            oldOut.DeAccess();
                        }
                        // IsTransparent is read before base.Out changes, so it compares the old
                        // Out with In. A transparent Out belongs to the previous renderer and must
                        // not be decomposed or disposed here.
                        if (!IsTransparent)
                        {
                            if (oldOut is ICompose)
                            {
                                ((ICompose)oldOut).DeCompose();
                            }
                            ((IDisposable)oldOut).Dispose();
                        }
                    }
                    // The new Out is accessed only while this renderer is accessed, matching what
                    // Access and DeAccess forward.
                    if (value != null && 0 < accessCount)
                    {
                        value.Access();
                    }
                    base.Out = value;
                }
            }
        }
        // ==========================================================================================================
        // Set and Get Methods
        // ==========================================================================================================
        
            public Guid NodeId
            {
                get { return nodeId; }
            }
        // ----------------------------------------------------------------------
        public static bool CanRender
        {
            get { return true; }
        }
        // ----------------------------------------------------------------------
        protected virtual bool IsTransparent
        {
            // Transparent means this renderer passes its input on as output, as Compose does after
            // Render returns false.
            get { return ReferenceEquals(Out, In); }
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// ImageType is only defined for the first renderer (in the chain).
        /// All other renderers get their ImageType from their own In object.
        /// </summary>
        virtual public ImageType ImageTypeIn
        {
            get
            {
                // Comes from the upstream renderer's output type; Undefined when In is not a
                // renderer.
                IRenderer renderer = In as IRenderer;
                return renderer == null ? ImageType.Undefined : renderer.ImageTypeOut;
            }

            // The base class always refuses this setter.
            set { throw new InvalidOperationException("Set ImageTypeIn not possible on " + GetType()); }
        }
        // ----------------------------------------------------------------------
        virtual public ImageType ImageTypeOut
        {
            get
            {
                IRenderer renderer = In as IRenderer;
                // Undefined falls through to the input's type, so a renderer that does not change
                // the type passes it along.
                return (imageTypeOut == ImageType.Undefined && renderer != null) ? renderer.ImageTypeOut : imageTypeOut;
            }

            set
            {
                if (imageTypeOut != value)
                {
                    imageTypeOut = value;
                    // A different output type means the current Out no longer matches, so the
                    // renderer must render again.
                    Valid = false;
                }
            }
        }
        // ----------------------------------------------------------------------
        // the roi is expressed in window coordinates
        virtual public RectangleF ImageDataRect
        {
            get
            {
                RectangleF ImageDataRect; // in this renderer's window coordinates

                IRenderer source = In as IRenderer;
                if (source != null)
                {
                    // The upstream rectangle is in the upstream window coordinates; it is mapped
                    // into this window below.
                    ImageDataRect = source.ImageDataRect;
                }
                else
                {
                    // Without an input renderer the rectangle is centred on pixels: size 512x512
                    // gives (-0.5, -0.5, 512, 512), so pixel 0 has its centre at 0.
                    ImageDataRect = new RectangleF(-0.5f, -0.5f, Size.Width, Size.Height);
                }
                // to convert from 'source window coordinates' to 'this window coordinates'
                // multiply by AppliedMatrix
                return ImageDataRect * AppliedMatrix;
            }
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Gets the Source renderer of this render pipeline
        /// </summary>
        protected IRenderer Source
        {
            get
            {
                // Walks In links back to the head of the chain, the renderer whose In is not a
                // renderer.
                IRenderer renderer = this;
                while (renderer.In is IRenderer)
                    renderer = renderer.In as IRenderer;

                // Null when this renderer has no renderer input, so Source never returns this
                // renderer itself.
                if (ReferenceEquals(renderer, this))
                    renderer = null;

                return renderer;
            }
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// The matrix that has actually been applied on the source window. 
        /// </summary>
        protected Matrix2D AppliedMatrix
        {
            get { return appliedMatrix; }
        }
        /// <summary>
        /// Gets the quality of the rendering process
        /// </summary>
        protected Quality Quality
        {
            get { return quality; }
        }

        // ----------------------------------------------------------------------
        protected bool StatisticsScheduled
        {
            get { return statisticsScheduled; }
            set { statisticsScheduled = value; }
        }
        /// <summary>
        /// Give the Renderer information of the Current display Properties.
        /// </summary>
        /// <param name="parm">Display Properties like nodeID and QualityMode</param>
        /// <returns>Returns a boolean whether the Renderer should be recompose. (False means that it doesn't nessescary need to be recomposed)</returns>
        virtual public bool SetParameter(object parm)
        {
            if (parm is Guid)
            {
                nodeId = (Guid)parm;
            }
            else if (parm is Quality)
            {
                quality = (Quality)parm;
            }

            return false;
        }
        // ----------------------------------------------------------------------
        override public Array Pixels
        {
            get
            {
                Array pixels = base.Pixels;
                if (pixels == null)
                {
                    if (converter == null)
                    {
                        converter = new Texture2PixelsConvertor(this);
                    }
                    pixels = ((Texture2PixelsConvertor)converter).Pixels;
                }
                return pixels;
            }
        }
        // ----------------------------------------------------------------------
        override public object Texture
        {
            get
            {
                object texture = base.Texture;
                if (texture == null)
                {
                    if (converter == null)
                    {
                        converter = new Pixels2TextureConvertor(this);
                    }
                    texture = ((Pixels2TextureConvertor)converter).Texture;
                }
                return texture;
            }
        }
        // ----------------------------------------------------------------------
        // SetMatrix for renderers that only support scaling or rotational component
        // return the remainder with respect to the requested matrix
        // ----------------------------------------------------------------------
        virtual public Matrix2D SetMatrix(Matrix2D matrix)
        {
            // The input renderer takes its share of the matrix first and returns what it could not
            // apply. This renderer then extracts its own share from that remainder.
            Matrix2D matrix2;
            IRenderer source = In as IRenderer;
            if (source != null)
            {
                matrix2 = source.SetMatrix(matrix);
            }
            else
            {
                matrix2 = matrix;
            }
            Matrix2D matrix1 = ExtractAppliedMatrix(matrix2);
            // Only a change after the first call invalidates, because a renderer with no matrix
            // yet has not rendered with one.
            if (appliedMatrix != null && !appliedMatrix.Equals(matrix1))
            {
                Valid = false;
            }
            appliedMatrix = matrix1;
            // Returns what is left for the renderers downstream. For example, if matrix2 is a
            // scale of 2 and this renderer extracts that scale, the remainder is identity.
            Matrix2D remainder = matrix2 * matrix1.CreateInverse();
            return remainder;
        }
        // ----------------------------------------------------------------------
        virtual protected Matrix2D ExtractAppliedMatrix(Matrix2D matrix)
        {
            // The base renderer applies nothing, so SetMatrix passes the remainder through
            // unchanged.
            return new Matrix2D();
        }
        // ----------------------------------------------------------------------
        //  ROI is used to specify the input rectangle: this rectangle (converted to input space) 
        //  may be used for rasterization (rendering). Only pixels that fall within the ROI may
        //  be displayed by the graphics card. Note that the renderer may not constrain output in  
        //  accordance with ROI because of the nature of rasterization.
        virtual public RectangleF ROI
        {
            get
            {
                return roi;
            }

            set
            {
                // Only a changed ROI invalidates this renderer.
                if (!Compare.Equals(roi, value))
                {
                    roi = value;
                    Valid = false;
                }

                // The input ROI is recomputed and pushed upstream on every set, even when this ROI
                // did not change. The input sees any change of appliedMatrix since the last set.
                IRenderer renderer = In as IRenderer;
                if (renderer != null)
                {
                    renderer.ROI = ComputeInputROI();
                }
            }
        }
        // ----------------------------------------------------------------------
        // window to be intersected with ROI: only used to compute WindowOut and 
        // meant to include clipping.
        virtual protected RectangleF WindowIn
        {
            // Requires In to be a renderer; the cast fails for a raw pixmap or null input.
            get { return ((IRenderer)In).WindowOut; }
        }
        // ----------------------------------------------------------------------
        // returns the source window
        virtual public RectangleF WindowOut
        {
            get
            {
                // called before Render
                if (Util2D.IsNaN(windowOut) && In != null)
                {
                    // The window is still undefined, because Render has not run or last reported
                    // false, so the input's window is used.
                    return WindowIn;
                }
                // called after Render
                RectangleF roiInThisWindowCoords = ROI;
                // A mismatch is only logged and windowOut is still returned. The tolerance is
                // relative: a width of 1000 accepts a difference of 1.
                if (!Compare.Equals(windowOut.Width, roiInThisWindowCoords.Width, ACCURACY * windowOut.Width)
                    || !Compare.Equals(windowOut.Height, roiInThisWindowCoords.Height, ACCURACY * windowOut.Height))
                {
                    Log.Info = "WindowOut does not match the ROI size."
                               + "\nRoi =\n" + roiInThisWindowCoords + "\nWindowOut =\n" + windowOut;
                }

                return windowOut;
            }

            set { windowOut = value; }
        }
        // ----------------------------------------------------------------------
        virtual public bool CacheEnabled
        {
            get { return cacheEnabled; }

            set
            {
                if (cacheEnabled != value)
                {
                    cacheEnabled = value;
                    // Enabling the cache invalidates so the next Compose produces an Out that can
                    // be cached. Disabling does not force a render.
                    if (value) Valid = false;

                    IPixMap pixMap = Out;
                    // Only an owned VolatilePixMap follows the setting; a transparent Out belongs
                    // to the input and is left untouched.
                    if (!IsTransparent && pixMap != null && pixMap is VolatilePixMap)
                    {
                        VolatilePixMap pixmap = (VolatilePixMap)pixMap;
                        pixmap.CacheEnabled = value;
                    }
                }
            }
        }

        // ----------------------------------------------------------------------
        // Context is only valid for the last renderer
        //
        // Context is used for the renderers such as Histogram, Volume rendering, 
        // MPR rendering and MIP rendering which uses different attributes from 
        // the pipe line.
        // ----------------------------------------------------------------------
        virtual public string Context
        {
            get { return context; }

            set { context = value; }
        }
        // ==========================================================================================================
        // Constructors and Destructor
        // ==========================================================================================================
        // ----------------------------------------------------------------------
        protected AbstractRenderer()
            : this(false)
        {
        }
        // ----------------------------------------------------------------------
        protected AbstractRenderer(bool enableCache)
        {
            // CacheEnabled goes through the property, which the constructors rely on. The field
            // starts false, so false is a no-op and true invalidates. A subclass override runs
            // here before that subclass's own constructor body.
            imageTypeOut = ImageType.Undefined;
            CacheEnabled = enableCache;
        }
        // ----------------------------------------------------------------------
        override protected void Dispose(bool disposing)
        {
            // Dispose() and Finalize() may only be called on a non-accessed renderer
            if (!IsDisposed)
            {
                // All accesses must be released first, because Out is still held on behalf of the
                // accessors.
                if (accessCount != 0)
                {
                    throw new InvalidOperationException("Disposed while accessCount = " + accessCount);
                }
                // Disposed whether or not disposing is true, releasing texture memory held by the
                // convertor.
                if (converter != null)
                {
                    converter.Dispose();
                    converter = null;
                }

                if (disposing)
                {
                    // Disposes the Out this renderer owns; a transparent Out is left to its
                    // renderer.
                    Out = null;
                    // first get rid of whole pipe, then undefined parameter (ImageTypeOut)
                    if (In is IRenderer)
                    {
                        // Detaching first (null does not invalidate) and then disposing the input
                        // tears down the whole upstream chain recursively. A raw pixmap input is
                        // not disposed here.
                        IPixMap input = In;
                        In = null;
                        ((IDisposable)input).Dispose();
                    }
                }
            }
            // The base class Dispose runs even when this object was already disposed.
            base.Dispose(disposing);
        }
        // ----------------------------------------------------------------------
        virtual protected RectangleF ComputeInputROI()
        {
            // inputROI := 'Re-project to input (source) window coordinates' and clip
            RectangleF inputROI;
            // The ROI is mapped back through the inverse of the applied matrix. For example, with
            // an applied scale of 2, ROI (0,0,200,200) becomes (0,0,100,100).
            if (appliedMatrix != null && !appliedMatrix.IsIdentity())
            {
                inputROI = roi * appliedMatrix.CreateInverse();
            }
            else
            {
                inputROI = roi;
            }
            // An empty input ROI throws instead of being passed upstream.
            if (Compare.Equals(inputROI, RectangleF.Empty))
            {
                throw new InvalidOperationException("inputROI undefined.");
            }

            return inputROI;
        }
        // ==========================================================================================================
        // All Renderers with * cache their Out image on non paint/size/zoom/etc. changes. 
        // So at the tail of the pipe there is at most one CacheRenderer and that has been 
        // placed by the viewer. *annotating rendererers could decide to cache as well (?)
        // ==========================================================================================================
        /// <summary>
        /// Prepare the renderer for displaying one more statistical values
        /// </summary>
        public void ScheduleStatistics()
        {
            StatisticsScheduled = true;
            // The Valid getter ANDs in the input's state, so invalidating the input makes both the
            // input and this renderer render again, and the statistics are then taken on that
            // render.
            IRenderer renderer = In as IRenderer;
            if (renderer != null)
            {
                renderer.Valid = false;
            }
            else
            {
                // With no input renderer, only this renderer can render again.
                Valid = false;
            }
        }
        // ==========================================================================================================
        // Access interface. This supports the pull mechanism. It is scope (lifetime) restricted 
        // and therefore needs to be defined first (i.e. before Compose)
        // ==========================================================================================================
        // ----------------------------------------------------------------------
        override public void Access()
        {
            // Only the first access forwards to Out; nested accesses just count.
            if (!IsAccessed() && Out != null)
            {
                Out.Access();
            }
            // The counter is raised even when Out is null; the Out setter accesses a later Out
            // while the count is above zero.
            accessCount++;
        }
        // ----------------------------------------------------------------------
        override public void DeAccess()
        {
            if (0 < accessCount)
            {
                accessCount--;
                // The last DeAccess releases Out. A convertor without caching is disposed, so its
                // texture is rebuilt on the next access.
                if (accessCount == 0 && Out != null)
                {
                    Out.DeAccess();
                    if (converter != null && !cacheEnabled)
                    {
                        // release Out's texture (from e.g. GPU memory) by disposing converter
                        converter.Dispose();
                        converter = null;
                    }
                }
            }
            else
            {
                // Unbalanced DeAccess calls throw instead of letting the counter go negative.
                throw new InvalidOperationException("Deaccessing unaccessed renderer.");
            }
        }
        // ----------------------------------------------------------------------
        override public bool IsAccessed()
        {
            return 0 < accessCount;
        }
        // ==========================================================================================================
        // Valid Flag: decides if the renderer has to execute (Render)
        // ==========================================================================================================
        virtual public bool Valid
        {
            get
            {
                // The flag is sticky. An invalid input clears it permanently (&=), so this
                // renderer stays invalid after the input recomposes, until its own Compose sets
                // Valid true.
                IRenderer renderer = In as IRenderer;
                bool inputValid = (renderer != null) ? renderer.Valid : true;
                valid &= inputValid;
                return valid;
            }
            set
            {
                // Setting the flag does not touch the input; only the getter folds the input in.
                valid = value;
            }
        }
        // ==========================================================================================================
        // Compose Interface. This supports the push mechanism. It is scope (lifetime) free and 
        // therefore is defined as a property. An input pix map remains accessed as long as its 
        // renderer is accessed. An output however is returned to the pool (not accesssed) 
        // once it is composed.
        // ==========================================================================================================
        // ----------------------------------------------------------------------
        override public bool IsComposed()
        {
            // Composed requires a valid state, an existing Out, and, if Out can compose, a
            // composed Out.
            return (Valid && Out != null && (!(Out is ICompose) || ((ICompose)Out).IsComposed()));
        }
        // ----------------------------------------------------------------------
        override public void DeCompose()
        {
            // Takes the same lock as Compose, so Out is not cleared during a render.
            lock(this)
            {
                // An accessed renderer still holds Out for its accessors, so it may not be freed.
                if (accessCount != 0)
                {
                    throw new InvalidOperationException("'decompose' sent to accessed renderer");
                }
                // free the Out by setting it to null
                Out = null;
            }
        }
        // ----------------------------------------------------------------------
        virtual protected void ComposeInput()
        {
            // Pulls the input up to date before this renderer reads it.
            ICompose compose = In as ICompose;
            if (compose != null && !compose.IsComposed())
            {
                compose.Compose();
            }
        }
        // ----------------------------------------------------------------------
        override public void Compose()
        {
            // A null event selects the parameterless Render overload.
            Compose(null);
        }
        // ----------------------------------------------------------------------
        /// <summary>
        /// Renders the "Out" object after the object is composed
        /// </summary>
        public virtual void Compose(RenderEventArgs ev)
        {
            // Serialises Compose and DeCompose on the same renderer.
            lock (this)
            {
                // someone should access the renderer to make it persist
                if (!IsAccessed())
                {
                    // Access is what keeps Out alive while it is composed; without it, a new Out
                    // would not be held by anyone.
                    throw new InvalidOperationException("'compose' sent to unaccessed renderer");
                }

                // An already composed renderer skips rendering but is still marked valid and still
                // gets ComposeDone.
                if (!IsComposed())
                {
                    if (In != null)
                    {
                        // protect the Out from being changed
                        if (IsTransparent)
                        {
                            Out = null;
                        }
                        // The input stays accessed for the whole render and is released in the
                        // finally block, even if Render throws.
                        In.Access();
                        try
                        {
                            ComposeInput();

                            bool isDone = ev != null ? Render(ev) : Render();

                            // invalid Renderer: Out = last renderer (or ? source if not available)
                            if (!isDone)
                            {
                                // Out becomes the input itself, so the renderer is transparent.
                                // The Out setter still disposes a previously owned Out, and a raw
                                // (non-renderer) input gives a null Out.
                                Out = In as IRenderer;
                                // Both are reset so WindowOut and ImageTypeOut fall back to the
                                // input's values.
                                windowOut = UNDEFINED_RECT;
                                imageTypeOut = ImageType.Undefined;
                            }
                            // valid
                            else
                            {
                                // renderer is consolidated, so Out is now not consolidated
                                if (Out != null)
                                {
                                    ((IConsolidate)Out).DeConsolidate();
                                }
                                //performance counters
                                if (StatisticsScheduled)
                                {
                                    // Statistics run once per ScheduleStatistics, only after a
                                    // successful render.
                                    PerformStatistics();
                                    StatisticsScheduled = false;
                                }
                            }
                        }
                        finally
                        {
                            In.DeAccess();
                        }
                    }
                    // else In == null it should be the SourceRenderer whe renderer still in base class
                    // from then on it isComposed since there is no Out to compose
                }
                // This also covers the case of no input, which counts as composed from then on.
                Valid = true;

                // Called after every Compose, including when nothing had to be rendered.
                ComposeDone();
            }
        }
        // ----------------------------------------------------------------------
        // override this if you want to invoke additional logic when the renderer
        // has executed the compose (maybe by e.g. doing only an informational
        // Log.info ...
        virtual protected void ComposeDone()
        {
        }
        // ----------------------------------------------------------------------
        // override this if you want to add additional logic to the compose to
        // do some performance measurements
        virtual protected void PerformStatistics()
        {
        }
        // ----------------------------------------------------------------------
        virtual protected bool Render()
        {
            // Subclasses must override the overload that Compose will call, which depends on
            // whether an event is passed.
            throw new NotImplementedException();
        }
        // ----------------------------------------------------------------------
        virtual protected bool Render(RenderEventArgs ev)
        {
            // Called by Compose only when a non-null event is passed.
            throw new NotImplementedException();
        }
        // ----------------------------------------------------------------------
        virtual protected void CreateOut(IPixMap template, Size sizeOut, bool setComposed)
        {
            // The template supplies sample layout and cell geometry, so it is required.
            if (template == null)
            {
                throw new InvalidOperationException("template == null");
            }

            // protect the Out from being changed
            if (IsTransparent)
            {
                Out = null;
            }

            int nrOfSamples = template.NrOfSamples;
            int bitsStored = template.BitsStored;
            int bitsAllocated = template.BitsAllocated;
            SampleMode sampleMode = template.SampleMode;
            // Rejected before any pixmap is created or reused.
            if (sampleMode == SampleMode.BandInterleaved)
            {
                throw new NotImplementedException("BAND_INTERLEAVED not supported");
            }
            IPixMap oldOut = Out;
            // A compatible old Out is reused to avoid allocation. Otherwise, the Out setter
            // disposes the old owned Out and accesses the new one if this renderer is accessed.
            if (!PixMapFactory.IsCompatible(oldOut, sizeOut, bitsStored, bitsAllocated, nrOfSamples, sampleMode))
            {
                // create new output pixmap
                VolatilePixMap newOut = new VolatilePixMap(sizeOut.Width,
                                                           sizeOut.Height,
                                                           bitsStored,
                                                           bitsAllocated,
                                                           nrOfSamples,
                                                           sampleMode,
                                                           ((IGrid)template).CellWidth,
                                                           ((IGrid)template).CellSizeRatio,
                                                           null);
                // The new pixmap follows this renderer's cache setting.
                newOut.CacheEnabled = CacheEnabled;
                Out = newOut;
            }
            else
            {
                // reuse old output pixmap
                ((IGrid)oldOut).CellWidth = ((IGrid)template).CellWidth;
                ((IGrid)oldOut).CellSizeRatio = ((IGrid)template).CellSizeRatio;
                ((IConsolidate)oldOut).DeConsolidate();
            }
            // Out is always ready for composition. Exception: a renderer which Out = Input.
            if (setComposed)
            {
                // Passing false leaves the new Out uncomposed.
                IPixMap newOut = Out;
                if (newOut is ICompose && !((ICompose)newOut).IsComposed())
                {
                    ((ICompose)newOut).Compose();
                }
            }
        }
        /// <summary>
        /// Rounds a pixel-centred float rectangle to the integer pixels it touches, then clips it
        /// to bounds. For example, X=1.3, W=2.4 gives start floor(1.8)=1, dx=0.8, width
        /// ceil(3.2)=4: pixels 1 to 4.
        /// </summary>
        protected static Rectangle RoundToDiscreteRectangle(RectangleF srcRect, Size bounds)
        {
            Point pt0 = new Point((int)Math.Floor(srcRect.X + 0.5f),
                                  (int)Math.Floor(srcRect.Y + 0.5f));
            float dx = srcRect.X + 0.5f - pt0.X;
            float dy = srcRect.Y + 0.5f - pt0.Y;
            Size size = new Size((int)Math.Ceiling(srcRect.Width + dx),
                                 (int)Math.Ceiling(srcRect.Height + dy));
            Rectangle dstRoi = new Rectangle(pt0, size);
            ClipUtil.ClipRectangleToSize(ref dstRoi, bounds);

            return dstRoi;
        }
        // ==========================================================================================================
        // Stuff
        // ==========================================================================================================
        public static AbstractRenderer operator +(IRenderer renderer1, AbstractRenderer renderer2)
        {
            // Sets renderer2.In = renderer1 and returns renderer2, so a + b + c chains left to
            // right with c as the tail. A null operand links nothing, and the result is renderer2
            // (possibly null).
            if (renderer1 != null && renderer2 != null)
            {
                renderer2.In = renderer1;
            }
            return renderer2;
        }
        override public string ToString()
        {
            StringBuilder log = new StringBuilder();
            string Transparent = IsTransparent ? " >>>> Transparent" : "";
            log.Append(this.GetType().FullName + Transparent + "\n");
            if (Out != null)
            {
                log.Append(
                    Msg.Format("Out.Size", Out != null ? ((IGrid)Out).Size.ToString() : "") +
                    Msg.Format("Out.CellSizeRatio", Out != null ? ((IGrid)Out).CellSizeRatio.ToString() : "") +
                    Msg.Format("Out.NrOfSamples", Out != null ? Out.NrOfSamples.ToString() : "")
                );
            }
            else
            {
                log.Append("Out = null\n");
            }
            log.AppendFormat("ImageTypeOut = {0}\n", ImageTypeOut);
            log.AppendFormat("ROI = {0}\n", ROI);
            log.AppendFormat("In.Size = {0}\n", In != null ? ((IGrid)In).Size.ToString() : "");
            log.AppendFormat("WindowOut = {0}\n", WindowOut);
            log.AppendFormat("WindowIn = {0}\n", WindowIn);
            log.AppendFormat("ImageDataRect = {0}\n", ImageDataRect);
            log.AppendFormat("AppliedMatrix = {0}\n", AppliedMatrix);
            log.Append(
                "valid:" + valid +
                " cacheEnabled:" + cacheEnabled +
                " accessCount:" + accessCount +
                "\n"
            );
            return log.ToString();
        }
    }
}
