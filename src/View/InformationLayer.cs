/*
 * Resolves a cell position in the view to a 3D point for a named cluster, and exposes the image
 * renderer and pipeline text behind that cluster. It reaches its data through the parent
 * ViewArea's current area, indexed by area type and cluster. Picking tries the overlaid VvcGfx
 * graphics first when allowed, then the image's scene renderer, then plain plane geometry. A
 * defined result is finally mapped through the inverse of the frame's displacement matrix when one
 * exists.
 */
using System.Windows.Forms;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
    public sealed class InformationLayer : TransparentLayer
    {
        /// <summary>
        /// Starts hidden and docked to fill its parent, so once made visible it covers the whole
        /// view area.
        /// </summary>
        public InformationLayer()
        {
            Dock = DockStyle.Fill;
            Visible = false;
        }

        private bool pickVvcGfx = true;
        public bool AllowPickOverlaidVvcGfx
        {
            get { return pickVvcGfx; }
            set { pickVvcGfx = value; }
        }

        public Point3F GetPickedPoint(Point cellPoint, string cluster)
        {
            // Stays Undefined until a pick stage succeeds, and each later stage runs only while it
            // is still undefined.
            Point3F point = Point3F.Undefined;

            // A defined hit on the overlaid graphics skips image picking entirely.
            if (AllowPickOverlaidVvcGfx)
            {
                VvcGfxArea vvcGfxArea = (Parent as ViewArea).CurrentArea[typeof(VvcGfxArea), cluster] as VvcGfxArea;
                Point3F gfxPoint = vvcGfxArea.Pick(cellPoint);
                if (gfxPoint.IsDefined)
                {
                    point = gfxPoint;
                }
            }

            ImageArea imageArea = (Parent as ViewArea).CurrentArea[typeof(ImageArea), cluster] as ImageArea;
            if (!point.IsDefined && imageArea != null)
            {
                // Inverting the area matrix takes the point from screen cells back into image
                // pixel coordinates.
                PointF imagePoint = cellPoint * imageArea.Matrix.CreateInverse();
                ImageRenderer imageRenderer = imageArea.ImageRenderer;
                if (imageRenderer != null)
                {
                    bool resolved = false;

                    try
                    {
                        // The renderer stays accessed for the pipeline lookup, the composition and
                        // the pick. The finally block releases it even if one of them throws.
                        imageRenderer.Access();

                        SceneRenderer sceneRenderer = imageRenderer.Pipeline.GetRenderer(typeof(SceneRenderer)) as SceneRenderer;
                        if (sceneRenderer != null)
                        {
                            // Composing first brings the pipeline up to date before the scene is
                            // picked.
                            imageRenderer.Compose();

                            point = sceneRenderer.Pick(imagePoint);
                        }
                        else
                        {
                            // With no scene renderer in the pipeline, the point is computed from
                            // the plane geometry after the renderer has been released.
                            resolved = true;
                        }
                    }
                    finally
                    {
                        imageRenderer.DeAccess();
                    }

                    if (resolved)
                    {
                        IImagePlane imagePlane = imageArea.ImageModel;
                        if (imagePlane != null)
                        {
                            // Walks from the plane origin along both axes by pixel index times
                            // cell size. For example, imagePoint (10, 4) with cell width 0.5 and
                            // height 0.25 gives Origin + 5·AxisX + 1·AxisY.
                            point = imagePlane.Origin + imagePlane.AxisX * (imagePoint.X * imagePlane.CellWidth) + imagePlane.AxisY * (imagePoint.Y * imagePlane.CellHeight);
                        }
                    }
                }
            }

            Matrix3D displacementMatrix = imageArea != null ? GetMatrix(imageArea) : null;
            if (point.IsDefined && displacementMatrix != null)
            {
                // convert into table specific coordinates
                Matrix3D abstractToPhysical = displacementMatrix.CreateInverse();
                // The displacement matrix maps into the abstract frame, so its inverse is applied;
                // without an image area or its matrix the point is returned unconverted.
                point *= abstractToPhysical;
            }

            return point;
        }

        /// <summary>
        /// Returns null unless the area has both an image model and a displacement provider. The
        /// matrix is looked up by the model's frame-of-reference UID.
        /// </summary>
        private static Matrix3D GetMatrix(ImageArea imageArea)
        {
            Matrix3D matrix = null;

            IFrameOfReference frameOfReference = imageArea.ImageModel;
            if (frameOfReference != null)
            {
                IDisplacementMatrixProvider displacementMatrixProvider = imageArea.DisplacementMatrixProvider;
                if (displacementMatrixProvider != null)
                {
                    matrix = displacementMatrixProvider.GetMatrix(frameOfReference.FrameOfReferenceUid);
                }
            }

            return matrix;
        }

        /// <summary>
        /// Composes the renderer before reading it, so the text holds the current transformation
        /// matrix followed by the pipeline's own string form. If the cluster has no renderer, a
        /// fixed message is returned instead.
        /// </summary>
        public string GetPipelineInfo(string cluster)
        {
            string info;

            ImageRenderer renderer = GetImageRenderer(cluster);
            if (renderer != null)
            {
                try
                {
                    renderer.Access();

                    renderer.Compose();

                    info = "renderMatrix:" + renderer.TransformationMatrix.ToString() + renderer.Pipeline.ToString();
                }
                finally
                {
                    renderer.DeAccess();
                }
            }
            else
            {
                info = "ImageRenderer not found";
            }

            return info;
        }

        /// <summary>
        /// Null when the cluster has no image area or that area has no renderer.
        /// </summary>
        public ImageRenderer GetImageRenderer(string cluster)
        {
            ImageRenderer renderer = null;

            ImageArea imageArea = (Parent as ViewArea).CurrentArea[typeof(ImageArea), cluster] as ImageArea;
            if (imageArea != null)
            {
                renderer = imageArea.ImageRenderer;
            }

            return renderer;
        }
    }
}
