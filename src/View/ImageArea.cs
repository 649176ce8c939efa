/*
 * Builds the image-display control that turns an image model plus a presentation model into a
 * configured ImageRenderer, which does the actual drawing. Changes on either model raise events
 * that invalidate the renderer. The base class then asks CreateRenderer for a renderer, either
 * reusing the previous one or building a new one from the current Hints. The same hints feed two
 * print paths: one paints into a Graphics, the other copies a composed raster into an IPixMap.
 * Each invalidation or return to visibility also re-checks whether the control must switch between
 * single and double buffering.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;

using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View {
    /// <summary><para>
    /// The ImageArea eats a list of IImageModels. The IImageModels and their IDPipelines 
    /// are wrapped in Renderers. The ImageArea does not itself do rendering, it specifies 
    /// the rendering process and passes it to Renderers which in turn pass the rendering to 
    /// IDPipelines.
    /// </para><para>
    /// The ImageArea has a list of Renderers, one for each IImageModel, and a 
    /// WeaverRenderer wrapping the other Renderers. The WeaverRenderer itself can also be
    /// used as an IImageModel and know also how to do rendering. These stacked weaver 
    /// renderers in turn wrap the IImageModels underlying each laye.
    /// </para><para>
    /// In fact the ImageArea can be used to display also any 2D section of the resulting 
    /// stacking all layers of the ImageArea.
    /// </para>
    /// </summary>   
    public class ImageArea : AbstractImageArea, IPrintPixMap {

        /// <summary>
        /// Backing field for ImageModel; the setter keeps exactly one Change subscription on
        /// whichever model is current.
        /// </summary>
        private IImageModel imageModel;
        /// <summary>The content of the ImageArea. may be an IImageModel or an IImageListModel</summary>
        public virtual IImageModel ImageModel { 
            get { return imageModel; }
            set { 
                // The identity check stops assigning the same model from subscribing twice or
                // invalidating the renderer for nothing.
                if (imageModel != value) {
                    if (imageModel != null) imageModel.Change -= new NotifierChangeHandler(ImChanged);
                    imageModel = value;
                    if (imageModel != null) imageModel.Change += new NotifierChangeHandler(ImChanged);
                    // Passing this as sender with a null argument is the case ImChanged accepts as
                    // a self-triggered refresh.
                    ImChanged(this, null);
                }
            }
        }

        private IPresentationModel presentationModel;
        /// <summary>Entity that supervises the rendering process and parameters</summary>
        public IPresentationModel PresentationModel { 
            get { return presentationModel; }
            set {
                // Same swap pattern as ImageModel; PsChanged(this, null) always invalidates
                // because a null argument skips the aspect test.
                if (presentationModel != value) {
                    if (presentationModel != null) presentationModel.Change -= new NotifierChangeHandler(PsChanged);
                    presentationModel = value;
                    if (presentationModel != null) presentationModel.Change += new NotifierChangeHandler(PsChanged);
                    PsChanged(this, null);
                }
            }
        }

        /// <summary>Do we have to render images?</summary>
        protected override bool HasImagesToDisplay { 
            get {
                // True as soon as either model is set, even if the image model is still null.
                return imageModel != null || presentationModel != null;
            }
        }

        /// <summary>
        /// Read only by Hints when the renderer is (re)configured; setting it does not itself
        /// invalidate anything.
        /// </summary>
        private Boolean transient;
        /// <summary>For high performance rendering the transient image can be rendered on 
        /// the fly while the user is currently moving (translating, rotating, zooming, 
        ///	.. ) the mouse. If user stops to move as the requested quality will not be 
        ///	referred from the just rendered image, so it has then to be rerendered.
        ///</summary>
        public Boolean Transient { 
            get { return transient; }
            set { transient = value; }
        }

        /// <summary>
        /// Copied onto every renderer built or recycled by CreateRenderer; print renderers ignore
        /// it and always minimize caching.
        /// </summary>
        private bool minimizeCaching;
        public bool MinimizeCaching { 
            get { 
                return minimizeCaching; 
            }
            set { minimizeCaching = value; }
        }

        /// <summary>Is there a source of displacement matrices to compensate across frames of reference?</summary>
        public IDisplacementMatrixProvider DisplacementMatrixProvider { 
            get {
                // Looked up again on every read, so moving the control under another parent
                // changes the provider without notice.
                IGetDisplacementMatrixProvider parent = FormUtil.FindParent(this, typeof(IGetDisplacementMatrixProvider)) as IGetDisplacementMatrixProvider;
                if (parent == null) return null;
                return parent.DisplacementMatrixProvider;
            }
        }

        /// <summary>What is the projection described by a cut of a volume in the ImageArea?</summary>
        public IImagePlane ProjectionPlane {
            get {
                Size size = Size;
                // A zero-sized control has no pixel grid to project onto, so no plane is returned.
                if (size.Width == 0 || Size.Height == 0 ) return null;                
                ImageRenderer rd = ImageRenderer;
                if (rd == null) return null;
                IImageModel imageModel = null;
                // For a list model only the first entry defines the input plane; an empty list
                // leaves the local model null and lets GetInputPlane decide.
                if (this.imageModel is IImageListModel) {	// only the first of no interest cause we have possibly displaced images
                    if (((IImageListModel)this.imageModel).Count > 0)
                        imageModel = ((IImageListModel)this.imageModel)[0];
                } else {
                    imageModel = this.imageModel;
                }
                IImagePlane inputPlane = RenderMath.GetInputPlane(PresentationModel, imageModel);            
                if (inputPlane == null) return null;
                // The result maps world coordinates to view pixels for the current renderer
                // transform and control size; a null result ends the lookup.
                Matrix3D win2view2Pixel = RenderMath.GetWorldToViewPixels(inputPlane, rd.TransformationMatrix, Size);
                if (win2view2Pixel == null) return null;
                Matrix3D m = win2view2Pixel;   
                // The inverse maps pixel coordinates back to world space and is used for the cell
                // sizes and the origin.
                Matrix3D pixel2win = m.CreateInverse();    
                ImagePlane ip = new ImagePlane();
                ip.Size = Size;
                // Cell width is the world length of a one-pixel step along x; for example, if one
                // pixel spans 0.5 world units, the segment from (0,0,0) to (1,0,0) maps to length
                // 0.5.
                ip.CellWidth = (new Line3F(0,0,0,1,0,0) * pixel2win).Size;
                ip.CellHeight = (new Line3F(0,0,0,0,1,0) * pixel2win).Size;
                // The plane axes are the first two rows of the forward matrix, normalized to unit
                // length.
                ip.AxisX = new Point3F(m[0,0],m[0,1],m[0,2]).AsUnitVector;
                ip.AxisY = new Point3F(m[1,0],m[1,1],m[1,2]).AsUnitVector;
                // The origin is pixel (0,0,0) carried back into world space.
                ip.Origin = Point3F.Empty * pixel2win;
                return ip;
            }
        }

        /// <summary>
        /// Without an argument the control renders in software mode.
        /// </summary>
        public ImageArea() : this(ViewMode.Software) {}

        public ImageArea(ViewMode viewMode) : base(viewMode) {}

        private void ImChanged(object sender, object arg) {
            // Only an image model or the control itself may raise this; any other sender throws.
            if ( !(sender is IImageModel || object.ReferenceEquals(sender,this)) ) throw new Exception("Unexpected sender:"+sender);
            InvalidateRenderer();
        }

        private void PsChanged(object sender, object arg) {
            // A null argument comes from the setter and always invalidates; with an argument,
            // InvalidateNeeded decides.
            if (arg == null || InvalidateNeeded(sender, arg))
                InvalidateRenderer();
        }

        private bool InvalidateNeeded(object sender, object arg) {
            bool needed = false;
            if (sender is IPresentationModel) {
                // Any one of the listed aspects is enough; other aspect changes leave the current
                // renderer in place.
                if (arg!=null && arg is AspectArgs) {
                    AspectArgs aa = (AspectArgs) arg;
                    if (aa.Contains(AspectArgs.LUT))             needed = true;
                    if (aa.Contains(AspectArgs.TRANSFORM))  needed = true;
                    if (aa.Contains(AspectArgs.FILTER))          needed = true;
                    if (aa.Contains(AspectArgs.MIXING))          needed = true;
                    if (aa.Contains(AspectArgs.BLENDING))       needed = true;
                    if (aa.Contains(AspectArgs.SCENE))          needed = true;
                    if (aa.Contains(AspectArgs.MODALITYLUT))          needed = true;
                }
            } else if (object.ReferenceEquals(sender, this) ) {
                needed = true;
            } else {
                // An unknown sender is only logged and does not cause an invalidation.
                JLog.Info = sender;
                JLog.Info = arg;
            }
            return needed;
        }

        protected override void OnInvalidated(InvalidateEventArgs ev) {
            // Buffering is re-evaluated before every invalidation so the base paint already uses
            // the right mode.
            ValidateBuffering();
            base.OnInvalidated(ev);
        }

        protected override void OnVisibleChanged(EventArgs ev) {
            if (this.Visible) ValidateBuffering();
            base.OnVisibleChanged(ev);
        }

        /// <summary><para>
        /// Check if double buffering is needed. This might save quite some paint time
        /// because PixMapImages do not have to be painted into every PaintEvent.
        /// </para><para>
        /// This only works if the ImageArea has a parent (to which it should
        /// hand on the Paint if needed for drawing the underlying bitmap.
        /// </para></summary>   
        private void ValidateBuffering() {            

            // Hidden controls are skipped; OnVisibleChanged repeats the check once the control is
            // shown.
            if (!this.Visible) return;
            if (Level != short.MinValue) return;	// we are buffered anyway by the toplevel image area of blendare ..

            // Any one of these conditions forces double buffering; with none of them the control
            // switches back to single buffering.
            bool needDoubleBuffering =  RetainedControl.ForceDoubleBufferring ||
                HasBlendArea || 
                HasGfxPlugins || HasGraphics || HasShutters;
            // The switch and its log entry only happen when the mode actually changes.
            if (needDoubleBuffering != DoubleBufferred) {
                DoubleBufferred = needDoubleBuffering;
                JLog.Info = "Switch to "+ (needDoubleBuffering ? "double":"single") +"Bufferred";
            }
        }

        protected override RenderHints Hints {
            get {
                IPresentationModel ps = PresentationModel;
                // A fresh default PresentationModel supplies values when none is set, so the hints
                // never read from null.
                if (ps == null) ps = new PresentationModel();
                RenderHints h = new RenderHints();
                // The quality is the Quality value 0 while transient and 1 otherwise.
                h.RenderQuality = (Quality) (Transient ? 0 : 1);
                h.Transformation = ps.Transformation;
                if (DisplacementMatrixProvider!=null) {
                    // A model that carries a frame of reference gets its own displacement;
                    // otherwise the provider is asked with null.
                    IFrameOfReference model = this.imageModel as IFrameOfReference;
                    if (model!=null)
                        h.DisplacementMatrix = DisplacementMatrixProvider.GetMatrix(model.FrameOfReferenceUid);
                    else
                        h.DisplacementMatrix = DisplacementMatrixProvider.GetMatrix(null);
                } else {
                    // Without a provider the displacement is the identity, so images are not
                    // shifted.
                    h.DisplacementMatrix = new Matrix3D();
                    h.DisplacementMatrix.SetToIdentity();
                }
                h.Lut = ps.Lut;
                h.ModalityLut = ps.ModalityLut;
                h.Filter = ps.Filter;
                h.Mixing = ps.Mixing;
                h.Blending  = ps.Blending;
                h.PixelWidth = CellWidth; 
                h.PixelSizeRatio = CellSizeRatio;
                h.PipelineCookie = ps.PipelineCookie;
                h.NodeId = NodeId;
                h.GammaCorrection = GetGammaCorrection();
                h.Scene = ps.Scene;
                h.SceneFrameRate = GetSceneFrameRate();
                h.ViewMode = ViewMode;
                h.Target = this.ViewArea;
                h.BackColor = BackColor;
                return h;
            }
        }

        protected override ImageRenderer CreateRenderer(ImageRenderer recycle) {
            // A renderer that is currently accessed cannot be replaced; the error is logged and
            // the same instance is returned unchanged.
            if (recycle!=null && recycle.IsAccessed()) {
                JLog.Error = "Cannot create new renderer while it is accessed.";
                return recycle;
            }

            ImageRenderer ir = null;
            IImageModel imageModel = ImageModel;
            if (imageModel != null) {
                RenderHints h = Hints;
                ColorScale cs = h.Lut.ColorScale;
                // Reuse is only considered when the old renderer still wraps the very same model
                // instance.
                if (recycle!=null && object.ReferenceEquals(recycle.In,imageModel)) {
                    ImageType rit = recycle.ImageTypeOut;
                    // The && terms group before ||: the renderer is kept either when there is no
                    // color scale, no blending and no scene, or when its output is already IntRGB.
                    // For example, an IntRGB renderer is reused even with blending active.
                    if ((cs == null || cs.IsEmpty) && h.Blending.IsEmpty && h.Scene.IsEmpty || rit == ImageType.IntRGB) {
                        ir = recycle;
                        // A reused renderer only receives the new size, hints and caching flag; it
                        // is not initialized again.
                        ir.Size = Size; ir.Hints = h; ir.MinimizeCaching = minimizeCaching;
                        return ir;
                    }
                }
                if (recycle!=null) {
                    // The old renderer is disposed before its replacement is created, so the two
                    // are never alive together.
                    recycle.Dispose();
                }                
                ir = new ImageRenderer(RenderContext);
                ir.MinimizeCaching = minimizeCaching;
                // The 8-bit gray output is chosen only in software mode, with no color scale, no
                // blending, no scene, and a byte or short gray input.
                bool g8 = h.ViewMode.IsSoftware && (cs==null || cs.IsEmpty) && h.Blending.IsEmpty && h.Scene.IsEmpty
                    && (imageModel.ImageType == ImageType.ByteGray || imageModel.ImageType == ImageType.ShortGray);
                if (h.ViewMode.IsSoftware) {
                    // The speed option or a disabled cache forces the IntRGB path instead of 8-bit
                    // gray.
                    if (AbstractImageArea.OptimizeForSpeeed || !Cache.Enabled) g8 = false;
                }
                if (g8) {
                    // hack .. vw doesn't yet handle 12bit, 16bit grayscale images.
                    h.RasterGrayDepth = new GrayPixelDepth(8);
                    ir.Init(imageModel, imageModel.ImageType, Size.Width, Size.Height, ImageType.ByteGray, h);
                } else {
                    ir.Init(imageModel, imageModel.ImageType, Size.Width, Size.Height, ImageType.IntRGB, h);
                }
                // When the renderer asks for an update, the control invalidates it through
                // RendererRequestsUpdate.
                ir.UpdateDelegate = new PixMapProcessor.UpdateRequestDelegate(RendererRequestsUpdate);
            } else {
                // Without a model any old renderer is disposed and null is returned.
                if (recycle!=null) {
                    recycle.Dispose();
                }
            }
            return ir;
        }

        private void RendererRequestsUpdate(object sender) {
            if (Notifier.LogCallbacks) JLog.Info = "RendererRequestsUpdate :"+Utils.Id(sender);
            // Same effect as a model change: the renderer is rebuilt or reconfigured on the next
            // paint.
            InvalidateRenderer();
        }

        protected ImageRenderer CreatePrintRenderer(Rectangle clip, ImageType rasterImageType, int rasterSampleDepth, Color rasterBackground) {
            IImageModel im = ImageModel;
            if (im == null) return null;
            IPresentationModel ps = PresentationModel;
            // Mirrors Hints' fallback so the transformation below always has a source.
            if (ps == null) ps = new PresentationModel();
            RenderHints h = Hints;
            // Printing always uses software rendering and the high quality, whatever the screen
            // mode is.
            h.ViewMode = ViewMode.Software;
            h.RenderQuality = Quality.High;
            h.BackColor = rasterBackground;                       
            // Only gray rasters carry an explicit gray depth, taken from the caller's sample
            // depth.
            if (rasterImageType == ImageType.ByteGray || rasterImageType == ImageType.ShortGray || rasterImageType == ImageType.IntGray) {
                h.RasterGrayDepth = new GrayPixelDepth(rasterSampleDepth);
            }
            // Gray inputs are processed with at least 12 bits before the output depth is applied.
            if (im.ImageType == ImageType.ByteGray || im.ImageType == ImageType.ShortGray || im.ImageType == ImageType.IntGray) {
                h.MinimumProcessingGrayDepth = new MinimumGrayPixelDepth(12);
            }
            // The transformation is built for the whole control grid but limited to the clip, so
            // the renderer produces only the clip's pixels.
            h.Transformation = TransformationModelFactory.Create(ps.Transformation, im, new Grid(Size.Width,Size.Height,CellWidth,CellSizeRatio), clip);
            ImageRenderer ir = new ImageRenderer(RenderContext);
            ir.MinimizeCaching = true;
            // The raster has the clip's size, not the control's size.
            ir.Init(im, im.ImageType, clip.Width, clip.Height, rasterImageType, h);                         
            return ir;
        }


        protected override void Dispose(bool disposing) {
            if (!IsDisposed) {
                if (disposing) {
                    // Assigning null through the setters removes the event subscriptions and
                    // invalidates the renderer.
                    ImageModel = null;
                    PresentationModel = null;
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>This ImageArea prints through underlying Renderers and IDPipelines.</summary>
        public override void Print(RenderEventArgs ev, Color background) {
            // Updating the resolution first keeps the cell sizes in line with the target Graphics.
            UpdateResolution(ev.Graphics);
            ImageRenderer ir;
            ImageRenderer temp = null;
            // The live on-screen renderer is reused only when the view modes match; otherwise a
            // temporary high-quality renderer is built for the clip.
            if (IsOnScreen()&&ViewMode.EqualsMode(ev.ViewMode)) {
                ir = ImageRenderer;
            }  else {
                temp = CreatePrintRenderer(ev.ClipRectangle, ImageType.IntRGB, 8, background);
                ir = temp;
            }
            if (ir!=null) {
                ImagePainter p = ir.GetImagePainter(PixelFormat.Format32bppPArgb);
                // The temporary raster starts at the clip's corner, so the Graphics is shifted
                // there for painting and shifted back afterwards.
                if (temp != null)
                    ev.Graphics.TranslateTransform(ev.ClipRectangle.X, ev.ClipRectangle.Y);
                p.PaintUnscaled(ev);	
                HasForeignPipeline = ir.HasForeignPipeline;
                if (temp != null) {
                    ev.Graphics.TranslateTransform(-ev.ClipRectangle.X, -ev.ClipRectangle.Y);
                    // A temporary renderer is kept, not disposed, when its blending marks it as
                    // underlying.
                    if ( !ir.Hints.Blending.Underlying.IsTrue ) 
                        temp.Dispose();
                }
                p.Dispose();
            }
        }

        public void Print(IPixMap pixmap, ImageType imageType, Rectangle clip, Point dst, Color background) {
            // The control adopts the pixmap's cell geometry before rendering, which changes its
            // later on-screen rendering too.
            CellWidth = pixmap.CellWidth;
            CellSizeRatio = pixmap.CellSizeRatio;
            // Clip and destination are adjusted together so that the copied block fits both the
            // control and the pixmap.
            ClipUtil.ClipRectangleAtPosition(Size,ref clip, pixmap.Size, ref dst);
            ImageRenderer ir = CreatePrintRenderer(clip, imageType, pixmap.SampleDepth, background);
            if (ir!=null) {
                // Access holds the renderer while it composes and its pixels are copied; the
                // finally block releases and disposes it even if copying throws.
                ir.Access();
                try {
                    ir.Compose();
                    PixelCopier.Copy(imageType, ir.Pixels, ir.Size, new Rectangle(Point.Empty,ir.Size),
                                     pixmap.Pixels, pixmap.Size, dst);
                    HasForeignPipeline = ir.HasForeignPipeline;
                }finally{
                    ir.DeAccess();
                    ir.Dispose();
                }
            }
        }
    }
}
