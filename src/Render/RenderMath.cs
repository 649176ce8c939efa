/*
 * Geometry helpers that link an input image, world coordinates in millimetres, and view pixels.
 * Input helpers prefer the scene's result over the plain image. The world-to-view helpers invert
 * the input-to-view matrix and map view corners, taken at -0.5 as pixel edges, into input pixels.
 * They scale those by cell size into millimetres and compose with the plane's world-to-plane
 * matrix. GetWorldToViewPixels chains these into one world-to-pixel matrix, and most helpers
 * return null or Empty on null input.
 */
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Render {

    public sealed class RenderMath {
        /// <summary>
        /// Private constructor: the class holds only static helpers.
        /// </summary>
        private RenderMath() { }

        public static IImagePlane GetInputPlane(IPresentationModel presState, IImageModel image) {
            IImagePlane inputPlane = null;
            if (presState != null) {
                // A non-empty scene's plane is preferred; the image is used only when there is no
                // scene plane.
                inputPlane = GetSceneViewPlane(presState.Scene);
            }
            if (inputPlane == null) {
                inputPlane = image;
            }
            if (inputPlane != null && presState != null) {
                float inputWidth = presState.Transformation.CalibratedSrcPixelWidth;
                float inputRatio = presState.Transformation.CalibratedSrcPixelSizeRatio;
                // When both calibrated values are numbers, a copy gets cell width = width and
                // height = width times ratio; for example width 0.2 mm and ratio 1.5 give 0.2 x
                // 0.3 mm cells.
                if (!float.IsNaN(inputWidth) && !float.IsNaN(inputRatio)) {
                    inputPlane = new ImagePlane(inputPlane) {
                        CellWidth = inputWidth,
                        CellHeight = inputWidth * inputRatio,
                    };
                }
            }
            return inputPlane;
        }

        private static IImagePlane GetSceneViewPlane(ISceneModel sceneModel) {
            IImagePlane ip = null;
            if (sceneModel != null && !sceneModel.IsEmpty) {
                ip = sceneModel.ImagePlane;
            }
            return ip;
        }


        public static IGrid GetInputGrid(IPresentationModel presState, IImageModel image) {
            // Requires non-null presState and Scene; falls back to the image when the scene has no
            // result grid.
            IGrid grid = presState.Scene.SceneResultGrid;
            return grid != null ? grid : image;
        }

        public static IGrid GetOutputGrid(Control viewArea) {
            if (viewArea == null) {
                return null;
            }
            // Reads the control's DPI per axis to express one screen pixel in millimetres.
            Graphics g = viewArea.CreateGraphics();
            var w = Resolution.PixelsToMillimeters(1, g.DpiX);
            var h = Resolution.PixelsToMillimeters(1, g.DpiY);
            g.Dispose();
            // The last argument is the vertical-to-horizontal pixel size ratio, so equal DPI on
            // both axes gives 1.
            return new Grid(viewArea.Width, viewArea.Height, w, h / w);
        }


        public static RectangleF GetVisibleImageRect(Matrix2D inputToView, Control viewarea) {
            if (viewarea == null || inputToView == null) {
                return RectangleF.Empty;
            }

            Matrix2D viewToInput = inputToView.CreateInverse();

            // Pixel centres sit on integer coordinates, so -0.5 and size-0.5 are the outer edges
            // of the view.
            PointF viewUpperLeft = new PointF( -.5f,             -.5f);
            PointF viewLowerRight = new PointF(viewarea.Width - .5f, viewarea.Height - .5f);

            PointF inUL = viewUpperLeft * viewToInput;
            PointF inLR = viewLowerRight * viewToInput; ;

            // Min and Abs keep a positive width and height when the mapping mirrors or rotates the
            // image.
            RectangleF region = new RectangleF(System.Math.Min(inLR.X, inUL.X), System.Math.Min(inLR.Y, inUL.Y),
                System.Math.Abs(inLR.X - inUL.X), System.Math.Abs(inLR.Y - inUL.Y));

            return region;
        }

        public static Matrix3D GetWorldToViewMM(IImagePlane inputPlane, Matrix2D inputToView) {
            if (inputPlane == null || inputToView == null) {
                return null;
            }

            Matrix2D viewToInput = inputToView.CreateInverse();

            PointF UL = new PointF(-.5f, -.5f) * viewToInput;
            // Shifts by +0.5 so the input pixel edge becomes origin 0, then scales by cell size.
            // For example, UL = (9.5, 19.5) with 0.5 mm cells gives (5, 10) mm.
            PointF ul = new PointF((UL.X + .5f) * inputPlane.CellWidth, (UL.Y + .5f) * inputPlane.CellHeight);

            Matrix2D m = (Matrix2D) viewToInput.Clone();
            // Unity removes rotation and scale, so the matrix holds only the view origin's offset
            // in input millimetres.
            m.SetToUnity();
            m[0, 2] = ul.X;
            m[1, 2] = ul.Y;
            Matrix3D inplaneToView = new Matrix3D(
                m[0, 0], m[0, 1], 0f, m[0, 2], 
                m[1, 0], m[1, 1], 0f, m[1, 2], 
                 0f,    0f,       1f, 0f
            );
            // Inverting the translation gives a matrix that moves input-plane millimetres so the
            // view's upper-left edge becomes the origin.
            Matrix3D worldToView = inplaneToView.CreateInverse();

            // world -> input -> view
            ImagePlane ip = new ImagePlane(inputPlane);
            Matrix3D worldToInput = ip.WorldToPlane;
            // Returns null when the plane has no world-to-plane matrix.
            Matrix3D ret = worldToInput != null ? worldToView * worldToInput : null;
            return ret;
        }

        public static SizeF GetViewInWorldMM(IImagePlane inputPlane, Matrix2D inputToView, Size viewSize) {
            if (inputPlane == null || inputToView == null) {
                return SizeF.Empty;
            }

            Matrix2D viewToInput = inputToView.CreateInverse();

            PointF UL = new PointF(-.5f, -.5f) * viewToInput;
            PointF LR = new PointF(viewSize.Width - .5f, viewSize.Height - .5f) * viewToInput;
            PointF ul = new PointF((UL.X + .5f) * inputPlane.CellWidth, (UL.Y + .5f) * inputPlane.CellHeight);
            PointF lr = new PointF((LR.X + .5f) * inputPlane.CellWidth, (LR.Y + .5f) * inputPlane.CellHeight);

            SizeF inworldsize = new SizeF(System.Math.Abs(lr.X - ul.X), System.Math.Abs(lr.Y - ul.Y));
            // When the off-diagonal term dominates, the view is turned about 90 degrees against
            // the input, so width and height are swapped to match the view axes.
            if (System.Math.Abs(viewToInput[0, 1]) > System.Math.Abs(viewToInput[0, 0])) {
                inworldsize = new SizeF(inworldsize.Height, inworldsize.Width);
            }
            // Example: a 100x50 view, identity mapping and 0.2 mm cells map the corners to (0, 0)
            // and (20, 10) mm, giving 20 x 10.
            return inworldsize;
        }

        public static Matrix3D GetWorldToViewPixels(IImagePlane inputPlane, Matrix2D inputToView, Size viewInPixels) {
            if (inputPlane == null || inputToView == null) {
                return null;
            }

            SizeF viewSizeInMm = GetViewInWorldMM(inputPlane, inputToView, viewInPixels);
            // The empty/NaN check also prevents the division by zero in GetViewMMToPixels.
            if (viewSizeInMm.IsEmpty || Util2D.IsNaN(viewSizeInMm)) {
                return null;
            }
            Matrix3D worldToInputToViewMm = GetWorldToViewMM(inputPlane, inputToView);   
            if (worldToInputToViewMm == null) {
                return null;
            }
            // Example: 100 pixels over 20 mm gives 5 pixels per mm, so 0 mm lands on pixel edge
            // -0.5.
            Matrix2D viewMmToPixels = GetViewMMToPixels(viewSizeInMm, viewInPixels);
            Matrix3D viewMmToPix = new Matrix3D(
                viewMmToPixels[0, 0], viewMmToPixels[0, 1], 0f, viewMmToPixels[0, 2], 
                viewMmToPixels[1, 0], viewMmToPixels[1, 1], 0f, viewMmToPixels[1, 2], 
                0f, 0f,       1f, 0f
            );
            // world -> inputToView -> viewMmToPix
            Matrix3D world = viewMmToPix * worldToInputToViewMm;
            return world; 
        }

        public static Matrix3D GetWorldToViewPixels(IImagePlane projectionPlane) {
            if (projectionPlane == null) {
                return null;
            }
            // Uses the plane's own world-to-pixel matrix instead of deriving one from a view
            // transform.
            return new ImagePlane(projectionPlane).WorldToPlanePixels;
        }

        private static Matrix2D GetViewMMToPixels(SizeF viewInMM, Size viewInPixels) {
            // Scales millimetres to pixels per axis and shifts by -0.5 so that the millimetre
            // origin falls on the first pixel's outer edge.
            return new Matrix2D(viewInPixels.Width/viewInMM.Width, 0f, -.5f, 
                                0f, viewInPixels.Height/viewInMM.Height, -.5f);
        }
    }
}
