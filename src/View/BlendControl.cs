using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
    /// <summary>
    /// The Blend control, once it is initialized with two images, will ensure that
    /// the image planes and transformation models hold the same geometrical information.
    /// Why two models, for one image? Because one image can have different PresentationStates,
    /// and there is one PresentationState model per ImageArea.
    /// 
    /// Invariant during the blending lifetime is : the 0 - indexed image must be the underlying.
    /// </summary>
    public class BlendControl : IDisposable
    {
        #region contants and static fields

        /// <summary>
        /// Global switch read by the constructor and by PropagateTransformation; when false the
        /// constructor returns before storing anything.
        /// </summary>
        private static bool enabled = true;
        /// <summary>
        /// Turns on only the in-plane distance check; the orientation check in
        /// PropagateTransformation runs regardless.
        /// </summary>
        private static bool validationEnabled = false;
        /// <summary>
        /// Tolerance on the cosine of the angle between plane normals: 1 - cos(1°) is about
        /// 0.000152, so normals up to roughly one degree apart compare equal to 1.
        /// </summary>
        private static float orientationPrecision = 1f - (float) System.Math.Cos((2 * System.Math.PI / 360)); // 1 degree

        #endregion

        #region instance fields

        /// <summary>
        /// Always length 2 after construction; index 0 is the underlying image, index 1 the
        /// superimposed one, kept in step with presentations and clusters.
        /// </summary>
        private IImageModel[] images;
        private IPresentationModel[] presentations;
        private string[] clusters;
        private IViewArea viewArea;
        private IPresentationModel underPresModel;
        private IDisplacementMatrixProvider displacementMatrixProvider;

        #endregion

        #region properties

        /// <summary>
        /// If blending is disabled, this BlendControl has no effect on its user at all.
        /// </summary>
        public static bool Enabled { get { return enabled; } set { enabled = value; } }

        /// <summary>
        /// Static, so it affects every BlendControl instance at once.
        /// </summary>
        public static bool ValidationEnabled { get { return validationEnabled; } set { validationEnabled = value; } }

        #endregion

        /// <summary>
        /// Constructor must specify arrays, identically sized, of respectively the images to blend, 
        /// their PresentationState models and clusters that contain the layers.
        /// </summary>
        /// <param name="theImages"></param>
        /// <param name="thePresentations"></param>
        /// <param name="theClusters"></param>
        public BlendControl(IImageModel[] theImages, IPresentationModel[] thePresentations,
                            string[] theClusters, IViewArea theViewArea,
                            IDisplacementMatrixProvider theDisplacementMatrixProvider)
        {
            // With blending disabled no fields are set, so later calls that read images or
            // presentations would meet null.
            if (!Enabled)
            {
                return;
            }
            // Collects all validation failures so every problem is logged before deciding whether
            // to propagate.
            bool ok = true;

            this.images = theImages;
            this.presentations = thePresentations;
            this.clusters = theClusters;
            this.viewArea = theViewArea;
            this.displacementMatrixProvider = theDisplacementMatrixProvider;

            // Only the length-2 shape is accepted; the swap and propagation below index 0 and 1
            // directly.
            if (images == null || images.Length != 2 || images[0] == null || images[1] == null)
            {
                JLog.Error = "Not all images present.";
                ok = false;
            }
            if (presentations == null || presentations.Length != 2 || presentations[0] == null ||
                presentations[1] == null)
            {
                JLog.Error = "Not all presentationstates present.";
                ok = false;
            }
            if (clusters == null || clusters.Length != 2 || clusters[0] == null || clusters[1] == null)
            {
                JLog.Error = "Not all clusters present.";
                ok = false;
            }
            // Guarded separately because the swap reads Blending on both presentations; images and
            // clusters are not null-checked here, so the swap assumes they were supplied.
            if (presentations != null && presentations[0] != null && presentations[1] != null)
            {
                // ensure underlying at position 0
                if (presentations[0].Blending.Underlying.IsFalse || presentations[1].Blending.Underlying.IsTrue)
                {
                    // Images, presentations and clusters are swapped together so that index i
                    // still refers to the same image in all three arrays. The caller's arrays are
                    // modified in place.
                    IImageModel imageModel = images[0];
                    images[0] = images[1];
                    images[1] = imageModel;
                    IPresentationModel psModel = presentations[0];
                    presentations[0] = presentations[1];
                    presentations[1] = psModel;
                    string cluster = clusters[0];
                    clusters[0] = clusters[1];
                    clusters[1] = cluster;
                }
                // Subscribes to the underlying model's change events after the swap, so the
                // subscription always follows whichever model ended up at index 0.
                UnderlyingPresentationModel = presentations[0];

                // Run after the swap: a pair where neither side, or both sides, claim to be
                // underlying still fails here.
                string txt = CheckBlendingAspects(presentations[0], presentations[1]);
                if (txt != null)
                {
                    JLog.Error = txt;
                    ok = false;
                }
                if (ok)
                {
                    // Only reached when every check passed; otherwise the models are left
                    // untouched.
                    PropagateTransformation();
                }
            }
        }

        /// <summary>
        /// Utility episode that enables or disables subscription to change notification of the underlying presentation.
        /// We must do this because if blending is switched off and the user changes magnification,
        /// we do not want to switch back to blending mode.
        /// </summary>
        private IPresentationModel UnderlyingPresentationModel
        {
            set
            {
                // Same reference is ignored, so assigning the current model twice does not
                // subscribe the handler twice.
                if (!ReferenceEquals(underPresModel, value))
                {
                    // No view area means no subscription was made, so there is nothing to detach.
                    if (viewArea != null && underPresModel != null)
                    {
                        underPresModel.Change -= PsChanged;
                    }
                    underPresModel = value;
                    // Subscription needs a view area because PsChanged re-initialises it.
                    if (viewArea != null && underPresModel != null)
                    {
                        underPresModel.Change += PsChanged;
                    }
                }
            }

            get { return underPresModel; }
        }

        private IPresentationModel SuperPresentationModel
        {
            get { return presentations[1]; }
        }

        /// <summary>
        /// Receiver part of the notifier subscription method. We only respond to blending aspect
        /// changing, and the consequence is that we switch off blending mode.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="arg"></param>
        private void PsChanged(object sender, object arg)
        {
            if (sender is IPresentationModel && arg != null && arg is AspectArgs)
            {
                // Aspect 64 is the only change handled here; every other aspect is ignored.
                if (((AspectArgs) arg).Contains(64) && UnderlyingPresentationModel != null)
                {
                    // Underlying is no longer true for the model at index 0, so the view area is
                    // re-initialised with the current arrays to rebuild the pairing.
                    if (UnderlyingPresentationModel.Blending.Underlying.IsFalse)
                    {
                        JLog.Info = "switch blending layers...";
                        viewArea.Init(images, presentations, clusters);
                    }
                }
            }
        }

        /// <summary>
        /// Intended for property testing only! Normally, this call is not needed;
        /// when a plugin provides a position correction matrix per image, then the blend
        /// control will propagate a transformation whenever needed.
        /// </summary>
        internal void Validate()
        {
            PropagateTransformation();
        }

        /// <summary>
        /// The actual 'application' of blending. It is assumed that the two image models do not 
        /// 'move around' (unmanaged !), that is, the immutable semantics of the Underlying property
        /// are preserved.
        /// 
        /// The propagation of a transformation is the mathematically nontrivial part. We locate a determined
        /// schematic projection plane for both images. There is always one if all planes present.
        /// For volume images, we take the transformation model's state (i.e. it has been seen by the user, even
        /// though it is a synthetic image plane).
        /// 
        /// Now we have two rectangles in 3D-space: if they lie in the same plane, and have the same aspect ratio values,
        /// then we can plainly say we have propagated a plane->plane - and-vice-versa-, homomorphic mapping.
        /// This isomorphy implies strict relations between (zoom, pan, rotation) of the corresponding planes.
        /// 
        /// Rotation first. If plane normals differ only by epsilon, then a common rotation angle equals
        /// the angle the common or uncommon horizontal axis has with the horizontal axis in its own plane.
        /// 
        /// Zoom second. If planes lie in-plane and the aspect ratios are equal, then any or both axes combined  
        /// define zoom. One of the factors CellWidth or CellHeight differ per image; ivm size may also differ
        /// thus if all images have the same CellWidth, the underlying zoomfactor equals the superimposed,
        /// if rotation is 0: otherwise, the zoom factor of the image is roted by a rotation matrix;
        /// the extent vector, i.e. 0.0 - (size.Width * CellWidth, size.Height * CellHeight) this extent
        /// vector obtains an in-plane extent vector.
        /// 
        /// Pan: if all factors equal, then the in-plane deviation of the image origins makes pan.
        /// </summary>
        private void
            PropagateTransformation()
        {
            // Also guards Validate, which can be called after Enabled was switched off.
            if (!Enabled)
            {
                return;
            }
            // one of the images may be volume: take the imagePlane from presentationModel.Scene
            IImagePlane underlyingImagePlane = DetermineImagePlane(images[0], UnderlyingPresentationModel, GetMatrix(images[0]));
            // Displacement matrices come from the provider per frame of reference; with no
            // provider the planes are used untransformed.
            IImagePlane superimposedImagePlane = DetermineImagePlane(images[1], SuperPresentationModel, GetMatrix(images[1]));

            string planeError = CheckImagePlanes(new IImagePlane[] {underlyingImagePlane, superimposedImagePlane});
            if (planeError != null)
            {
                JLog.Error = planeError;
                // Nothing is changed on the superimposed transformation when either plane is
                // incomplete.
                return;
            }
            // in-plane plane-to-plane wise determination of the pan and scale factors
            // we are talking here about an in-plane orthogonal projection that maps the smaller image plane -
            // preferable the under - completely in the larger plane.
            // So after blending, the underlying image may not move(!) and the superimposed inherits  it's parameters
            // only if they differ, which of course is a normal sitation.
            ITransformationModel underlyingTransformation = UnderlyingPresentationModel.Transformation;
            ITransformationModel superImposedTransformation = SuperPresentationModel.Transformation;

            // Notifications are suppressed while several properties change, so listeners see one
            // consistent state instead of partial updates; re-enabled at the end.
            superImposedTransformation.State = NotifierState.Ignore;
            superImposedTransformation.ScaleMode = underlyingTransformation.ScaleMode;
            // Scale mode must be copied before the switch below, which branches on the
            // superimposed scale mode.
            superImposedTransformation.Orientation = underlyingTransformation.Orientation;
            // beyond here, values MAY change, but projection must hold.

            if (images[1] is IVolumeModel)
            {
                // For a volume the visible plane comes from the scene, so the scene geometry is
                // aligned to the underlying plane first and the plane is read again afterwards.
                ISceneModel scene = SuperPresentationModel.Scene;
                scene.State = NotifierState.Ignore;
                IViewGeometry viewGeometry = scene.ViewGeometry;
                if (viewGeometry is FrameGeometry)
                {
                    FrameGeometry fg = (FrameGeometry) viewGeometry;
                    // Frame geometry is centred on the centre of the underlying pixels and takes
                    // its axes and physical extent. Example: 512 x 512 cells of 0.5 mm give an
                    // extent of 256 x 256 mm.
                    fg.Origin = GetCenterOfImage(underlyingImagePlane);
                    fg.AxisX = underlyingImagePlane.AxisX;
                    fg.AxisY = underlyingImagePlane.AxisY;
                    SizeF s = fg.Extent;
                    s.Width = underlyingImagePlane.Size.Width * underlyingImagePlane.CellWidth;
                    s.Height = underlyingImagePlane.Size.Height * underlyingImagePlane.CellHeight;
                    fg.Extent = s;
                    // Assigned back so the scene registers the modified geometry.
                    scene.ViewGeometry = fg;
                }

                if (viewGeometry is ConeGeometry)
                {
                    // Cone geometry takes only origin and axes; its extent is left unchanged.
                    ConeGeometry cg = (ConeGeometry) viewGeometry;
                    cg.Origin = GetCenterOfImage(underlyingImagePlane);
                    cg.AxisX = underlyingImagePlane.AxisX;
                    cg.AxisY = underlyingImagePlane.AxisY;
                    scene.ViewGeometry = cg;
                }
                // Re-read because the scene geometry just changed; the old superimposed plane no
                // longer applies.
                superimposedImagePlane = DetermineImagePlane(images[1], SuperPresentationModel, GetMatrix(images[1]));
                scene.State = NotifierState.Enabled;
            }
            Point3F dU = underlyingImagePlane.AxisX;
            Point3F dV = underlyingImagePlane.AxisY;
            Point3F nU = Point3F.CrossProduct(dU, dV).AsUnitVector;
            // Rows are the underlying in-plane axes and normal, so multiplying a vector by it
            // expresses that vector in underlying plane coordinates (X, Y in-plane, Z along the
            // normal).
            Matrix3D fromCommonVolume = new Matrix3D(
                dU.X, dU.Y, dU.Z, 0,
                dV.X, dV.Y, dV.Z, 0,
                nU.X, nU.Y, nU.Z, 0);

            Point3F translation = superimposedImagePlane.Origin - underlyingImagePlane.Origin;
            // Offset of the superimposed origin from the underlying origin in those coordinates; Z
            // is its distance from the underlying plane.
            Point3F putThere = translation * fromCommonVolume;

            // check: inplane-ness of projectionrect and superImposedRect
            if (ValidationEnabled && Compare.Floats(System.Math.Abs(putThere.Z), 0, System.Math.Max(underlyingImagePlane.Thickness, superimposedImagePlane.Thickness)) != 0)
            {
                JLog.Error = "Blended images are not inplane. Fault=" + putThere.Z + " mm";
            }
            // check: orientation similarity (and get the angle to set in transformationModel)
            Point3F superImposedNorm = Point3F.CrossProduct(superimposedImagePlane.AxisX, superimposedImagePlane.AxisY).AsUnitVector;
            // Both normals are unit vectors, so this is the cosine of the angle between the
            // planes.
            float cosAngle = Point3F.DotProduct(nU, superImposedNorm);

            // Only logs the deviation in degrees; propagation still proceeds.
            if (Compare.Floats(cosAngle, 1f, orientationPrecision) != 0)
            {
                JLog.Error = "Blended images are not oriented correctly. Fault=" +
                             (System.Math.Acos(cosAngle) * 180 / System.Math.PI) + " degrees";
            }

            // Physical extents in the plane's units: cell size times cell count.
            SizeF underlyingExtent = new SizeF(underlyingImagePlane.CellWidth * underlyingImagePlane.Size.Width, underlyingImagePlane.CellHeight * underlyingImagePlane.Size.Height);
            SizeF superimposedExtent = new SizeF(superimposedImagePlane.CellWidth * superimposedImagePlane.Size.Width, superimposedImagePlane.CellHeight * superimposedImagePlane.Size.Height);
            // calculate absolute top left(!) corner points of orignally selected areas
            PointF topLeftCorner = new PointF(underlyingTransformation.Center.X * underlyingExtent.Width - underlyingImagePlane.CellWidth / 2,
                                              underlyingTransformation.Center.Y * underlyingExtent.Height - underlyingImagePlane.CellHeight / 2);
            // Expresses that same point relative to the superimposed extent after shifting by the
            // in-plane origin offset. Example: corner 100 mm, offset X 20 mm, cell 1 mm, extent
            // 200 mm gives (100 - 19.5) / 200 = 0.4025.
            PointF target = new PointF((topLeftCorner.X - (putThere.X - superimposedImagePlane.CellWidth / 2)) / superimposedExtent.Width,
                                        (topLeftCorner.Y - (putThere.Y - superimposedImagePlane.CellHeight / 2)) / superimposedExtent.Height);
            // the target point is the relative top left corner of a copy of the used image part in relative
            // superImposed coordinates, but arbitrary, only concerned in the zoom factor.
            superImposedTransformation.Center = target;
            superImposedTransformation.CalibratedSrcPixelWidth = superimposedImagePlane.CellWidth;
            // Ratio height/width; 0.5 by 0.25 mm cells give 0.5. Zero cell width is excluded by
            // CheckImagePlanes.
            superImposedTransformation.CalibratedSrcPixelSizeRatio = superimposedImagePlane.CellHeight / superimposedImagePlane.CellWidth;
            switch (superImposedTransformation.ScaleMode)
            { // only ScaleToFit and TrueSize must be handled
                case TransformationMode.ScaleToFit:
                    // Fit size is relative to the image extent, so the underlying rendered
                    // physical size is converted into a fraction of the superimposed extent.
                    // Example: fit 1.0 over 200 mm rendered on a 400 mm superimposed extent gives
                    // 0.5.
                    SizeF underlyingFitSize = underlyingTransformation.FitSize;
                    SizeF underlyingRenderedSize = new SizeF(underlyingFitSize.Width * underlyingExtent.Width, underlyingTransformation.FitSize.Height * underlyingExtent.Height);
                    SizeF superRenderedSize = new SizeF(underlyingRenderedSize.Width / superimposedExtent.Width, underlyingRenderedSize.Height / superimposedExtent.Height);
                    superImposedTransformation.FitSize = superRenderedSize;
                    break;
                case TransformationMode.TrueSize:
                    // True size depends on the physical cell size, so equal zoom factors already
                    // match.
                    superImposedTransformation.ZoomFactor = underlyingTransformation.ZoomFactor;
                    break;
                case TransformationMode.Magnify:
                    // Scaled by the ratio of cell widths so both images show the same millimetres
                    // per screen pixel; 1 mm against 0.5 mm cells at zoom 2 gives 4.
                    superImposedTransformation.ZoomFactor = underlyingTransformation.ZoomFactor * superimposedImagePlane.CellWidth / underlyingImagePlane.CellWidth;
                    break;
                case TransformationMode.Stretch:
                default:
                    // Stretch and any other mode throw while superimposed notifications are still
                    // ignored, because the re-enable below is skipped.
                    throw new System.NotImplementedException(superImposedTransformation.ScaleMode.ToString());
            }
            superImposedTransformation.State = NotifierState.Enabled;
        }

        /// <summary>
        /// Model the views pixel-to-3D space affine transformation, i.e. 4 4x4 matrix we
        /// have for each image part that is visible in this imagearea.
        /// </summary>
        /// <param name="image"></param>
        private Matrix3D GetMatrix(IImageModel image)
        {
            // Null when there is no image or no provider; the plane is then transformed with a
            // null matrix.
            Matrix3D matrix = null;
            if (image != null && displacementMatrixProvider != null)
            {
                // The image must implement IFrameOfReference; any other image fails the cast.
                matrix = displacementMatrixProvider.GetMatrix(((IFrameOfReference) image).FrameOfReferenceUid);
            }
            return matrix;
        }

        /// <summary>
        /// Get either the underlying image directly, or extract it's pcs from a viewing unit.
        /// The returned copy may be modified.
        /// </summary>
        /// <param name="imageModel"></param>
        /// <param name="psModel"></param>
        /// <param name="displacementMatrix"></param>
        /// <returns></returns>
        private static IImagePlane DetermineImagePlane(IImageModel imageModel, IPresentationModel psModel, Matrix3D displacementMatrix)
        {
            // For a volume with no presentation or an empty scene, the volume itself is returned
            // as its plane.
            IImagePlane imagePlane = imageModel;
            if (imageModel is IVolumeModel)
            {
                if (psModel != null)
                {
                    ISceneModel sceneModel = psModel.Scene;
                    // An empty scene has no usable plane, so the fallback above is kept.
                    if (!sceneModel.IsEmpty)
                    { // added because of crash
                        imagePlane = sceneModel.ImagePlane;
                    }
                }
            }
            else
            {
                // Copied before transforming so the image model's own geometry is never altered.
                ImagePlane ip = new ImagePlane(imageModel);
                ip.Transform(displacementMatrix);
                imagePlane = ip;
            }
            return imagePlane;
        }

        /// <summary>
        /// Gets the middle point of a pcs. Note: not center of borders but center of actual image points!
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private static Point3F GetCenterOfImage(IImagePlane image)
        {
            // Size - 1 is used because the origin is the centre of the first pixel: 512 cells of 1
            // mm put the centre 255.5 mm along each axis.
            Point3F center = (Point3F)image.Origin;
            center += (image.AxisX * ((image.Size.Width - 1) * image.CellWidth) * 0.5f);
            center += (image.AxisY * ((image.Size.Height - 1) * image.CellHeight) * 0.5f);
            return center;
        }

        /// <summary>
        /// Check if both images have definitions needed for performing a blending.
        /// The definitions are raw images with image plane information, or 2d|3d renderings
        /// with a derived pcs. 
        /// </summary>
        /// <param name="images"></param>
        /// <returns></returns>
        private static string CheckImagePlanes(IImagePlane[] images)
        {
            // Both entries are checked and every problem is collected into one message.
            string[] title = new string[] {"underlying Image", "superimposed Image"};
            System.Text.StringBuilder txt = new System.Text.StringBuilder();
            for (int i = 0; i < 2; i++)
            {
                IImagePlane imagePlane = images[i];
                if (imagePlane == null)
                {
                    txt.Append(title[i] + " has no imagePlane info\n");
                }
                else
                {
                    // Copied, as elsewhere, before its properties are read.
                    imagePlane = new ImagePlane(imagePlane);
                    if (!imagePlane.Origin.IsDefined)
                    {
                        txt.Append(title[i] + " has no origin\n");
                    }
                    if (Compare.Equals(imagePlane.CellWidth, 0))
                    {
                        txt.Append(title[i] + " has no cellWidth\n");
                    }
                    if (Compare.Equals(imagePlane.CellHeight, 0))
                    {
                        txt.Append(title[i] + " has no cellHeight\n");
                    }
                    if (!imagePlane.AxisX.IsDefined || !imagePlane.AxisY.IsDefined)
                    {
                        txt.Append(title[i] + " has no orientation\n");
                    }
                }
            }
            // Null means both planes are usable.
            if (txt.Length > 0)
            {
                return txt.ToString();
            }
            return null;
        }

        /// <summary>
        /// All blend aspects is defined if all presentationState models of the images
        /// are defined.
        /// </summary>
        /// <param name="psUnder"></param>
        /// <param name="psSuper"></param>
        /// <returns></returns>
        private static string CheckBlendingAspects(IPresentationModel psUnder, IPresentationModel psSuper)
        {
            if (psUnder == null || psSuper == null)
            {
                return
                    "underlying presentationState = " + (psUnder == null ? "null" : "ok") +
                    "\nsuperimposed presentationState = " + (psSuper == null ? "null" : "ok");
            }
            // The pair must be exactly one underlying and one superimposed; an undefined flag on
            // either side fails.
            if (!psUnder.Blending.Underlying.IsTrue || !psSuper.Blending.Underlying.IsFalse)
            {
                string underlyingPos = (psUnder.Blending.Underlying.IsTrue ? "Underlying" : (psUnder.Blending.Underlying.IsFalse ? "Superimposed" : "Undefined"));
                string superImposedPos = (psSuper.Blending.Underlying.IsTrue ? "Underlying" : (psSuper.Blending.Underlying.IsFalse ? "Superimposed" : "Undefined"));
                return
                    "Not all blending aspects correctly defined.\nUnderlying position = " + underlyingPos + "\nSuperImposed position = " + superImposedPos;
            }
            return null;
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Detaches PsChanged from the underlying model so that model no longer keeps this
            // instance alive.
            UnderlyingPresentationModel = null;
        }

        #endregion
    }
}
