/*
 * Renders a graphics model onto a GDI+ surface carried by RenderEventArgs, or into a pixmap by
 * drawing into a temporary bitmap and stencilling it. The public Draw overloads walk every visible
 * layer of the model. For each layer they draw its optional back bitmap, then pass each 2D child
 * to DrawBranch; 3D children are first projected onto ProjectionPlane. DrawBranch picks a shape
 * routine, recurses into child elements with the child transformation composed onto its matrix,
 * then draws selection handles and control markers on top. The instance flags for contrasted,
 * outlined and smoothened graphics are read by the draw routines, while ShutterColor and
 * ShuttersEnabled are static and shared by every renderer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using GraphicsPath = System.Drawing.Drawing2D.GraphicsPath;
using InterpolationMode = System.Drawing.Drawing2D.InterpolationMode;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
    //------------------------------------------------------------------
    //  GfxRenderer
    //------------------------------------------------------------------
    public class GfxRenderer : IDisposable
    {
        //--------------------------------
        //  Properties
        //--------------------------------
        private bool contrastedGraphics;
        /// <summary>
        /// When set, strokes and markers are first drawn four times in a contrasting colour,
        /// shifted one pixel up, right, down and left, and then drawn normally on top, giving a
        /// halo.
        /// </summary>
        private bool outlinedGraphics;
        /// <summary>
        /// When set, DrawBranch switches the target Graphics to anti-aliasing before it draws an
        /// element; nothing in this class switches it back.
        /// </summary>
        private bool smoothenedGraphics;

        // ProjectionPlane
        public IImagePlane ProjectionPlane { get; set; }

        // ShutterColor
        public static Color ShutterColor
        {
            // The default is read lazily from ShutterConstants.SHUTTER_COLOR whenever the backing
            // field is empty, so assigning Color.Empty makes the next read return the default
            // again.
            get { if (shutterColor.IsEmpty) shutterColor = ShutterConstants.SHUTTER_COLOR; return shutterColor; }
            set { shutterColor = value; }
        }
        /// <summary>
        /// Static, so one shutter colour applies to every renderer; it is used only when a
        /// shutter's own FillColor is empty.
        /// </summary>
        static Color shutterColor = Color.Empty;

        // ShuttersEnabled
        public static bool ShuttersEnabled
        {
            get { return shuttersEnabled; }
            set { shuttersEnabled = value; }
        }
        /// <summary>
        /// Static and true by default; when false, DrawBranch returns early for every IShutter
        /// element, so its children, selection and markers are skipped too.
        /// </summary>
        static bool shuttersEnabled = true;

        // ContrastedGraphics
        public bool ContrastedGraphics
        {
            // The flag is passed to DrawUtil.CreateBrush and CreatePen in most fill and stroke
            // calls, and when it is set, text without an explicit shadow colour gets a derived
            // shadow.
            get { return contrastedGraphics; }
            set { contrastedGraphics = value; }
        }

        // OutlinedGraphics
        public bool OutlinedGraphics
        {
            get { return outlinedGraphics; }
            set { outlinedGraphics = value; }
        }

        // SmoothenedGraphics
        public bool SmoothenedGraphics
        {
            get { return smoothenedGraphics; }
            set { smoothenedGraphics = value; }
        }

        // Gfx
        public IGfxModel Gfx { get; set; }

        //--------------------------------
        //  Methods
        //--------------------------------

        //  constructors
        public GfxRenderer(IGfxModel gfx)
        {
            // A null model is allowed: NeedsRendering then returns false and the Draw overloads
            // draw nothing.
            Gfx = gfx;
        }

        //  Dispose
        public virtual void Dispose()
        {
            // Only the reference is dropped; the model itself is not disposed here.
            Gfx = null;
        }

        //  NeedsRendering
        public virtual bool NeedsRendering()
        {
            // Returns true as soon as one visible layer is found, so a null model, null or empty
            // Names, or all-hidden layers all give false.
            if (Gfx != null)
            {
                string[] names = Gfx.Names;
                for (int i = 0; (names != null) && (i < names.Length); i++)
                {
                    string layerName = names[i];
                    IGfxLayerModel layer = Gfx[layerName];
                    if (layer.Visible)
                        return true;
                }
            }
            return false;
        }

        //------------------
        //  Draw
        //------------------
        #region "Draw"

        //  render the alpha-channel only
        public virtual void Draw(IPixMap pixmap, Matrix2D imageMatrix, AbstractPixel drawValue)
        {
            // Passing a null device matrix makes the private Draw build one from the clip
            // rectangle, which here is the full pixmap size.
            Draw(pixmap, imageMatrix, null, drawValue);
        }

        //  render the alpha-channel only
        public virtual void Draw(IPixMap pixmap, Matrix2D imageMatrix, Matrix2D deviceMatrix, AbstractPixel drawValue)
        {
            Size gfxSize = pixmap.Size;

            // A premultiplied ARGB bitmap the size of the pixmap is the scratch surface; it is
            // filled with fully transparent black next, so only pixels the layers touch carry
            // alpha.
            Bitmap bitmap = new Bitmap(gfxSize.Width, gfxSize.Height, PixelFormat.Format32bppPArgb);
            Graphics gfx = Graphics.FromImage(bitmap);
            RenderEventArgs gfxArgs = new RenderEventArgs(gfx, new Rectangle(Point.Empty, gfxSize), ViewMode.Software);
            GraphicsUtil.FillRectangle(gfxArgs, DrawUtil.CreateBrush(System.Drawing.Color.FromArgb(0), contrastedGraphics), 0f, 0f, gfxSize.Width, gfxSize.Height);

            // Layers are drawn into the scratch bitmap exactly as they would be onto a screen
            // surface.
            Draw(gfxArgs, imageMatrix, deviceMatrix, Gfx);

            PixMapMerger pixmapMerger = new PixMapMerger(pixmap);
            // The drawn bitmap acts as a stencil, so drawValue is written into the pixmap where
            // the bitmap was drawn on.
            pixmapMerger.Stencil(bitmap, drawValue);

            // The scratch bitmap is released only after the stencil has been applied.
            bitmap.Dispose();
        }

        //  RenderEventArgs
        public virtual void Draw(RenderEventArgs ev, Matrix2D imageMatrix)
        {
            // No device matrix is supplied, so one is derived from ev.ClipRectangle for elements
            // that are not image-relative.
            Draw(ev, imageMatrix, null, Gfx);
        }
        public virtual void Draw(RenderEventArgs ev, Matrix2D imageMatrix, Matrix2D deviceMatrix)
        {
            Draw(ev, imageMatrix, deviceMatrix, Gfx);
        }

        /// <summary>
        /// Shared by all public overloads. Layers are visited in the order of the model's Names;
        /// null and hidden layers are skipped.
        /// </summary>
        private void Draw(RenderEventArgs ev, Matrix2D imageMatrix, Matrix2D deviceMatrix, IGfxModel aGfxRoot)
        {
            if (aGfxRoot == null)
                return;

            // The fallback device matrix is built at most once, at the first visible layer, and
            // reused for every later layer.
            var tVWPMatrix = deviceMatrix;
            string[] names = aGfxRoot.Names;
            for (int i = 0; (names != null) && (i < names.Length); i++)
            {
                string layerName = names[i];
                IGfxLayerModel gfxLayer = aGfxRoot[layerName];

                if (gfxLayer != null)
                {
                    if (gfxLayer.Visible == false)
                    {
                        continue;
                    }

                    if (tVWPMatrix == null)
                    {
                        Rectangle tBounds = ev.ClipRectangle;
                        // With an empty clip size no device matrix can be derived, so the method
                        // logs and returns, which also abandons all remaining layers.
                        if (tBounds.Size.IsEmpty)
                        {
                            JLog.Info = "ev.ClipRectangle == null";
                            return;
                        }

                        // The fallback matrix is made solely from the clip rectangle's width and
                        // height; the rectangle's position is not used.
                        tVWPMatrix = new Matrix2D(tBounds.Width, 0.0f, 0.0f, 0.0f, tBounds.Height, 0.0f);
                    }

                    OverlayBitMap backBitMap = gfxLayer.BackBitMap;
                    if (backBitMap != null)
                    {
                        Color bitmapColor = backBitMap.Color;
                        // A back bitmap with no colour of its own takes the layer's colour.
                        if (bitmapColor.IsEmpty)
                            bitmapColor = gfxLayer.Color;

                        Brush bitmapBrush = DrawUtil.CreateBrush(bitmapColor, contrastedGraphics);

                        // Image-relative content uses imageMatrix; anything else, or any content
                        // when imageMatrix is null, uses the device matrix.
                        if (!gfxLayer.ImageRelative || (imageMatrix == null))
                        {
                            BitmapRenderer bitmapRenderer = new BitmapRenderer(backBitMap, bitmapBrush);
                            bitmapRenderer.Draw(ev, tVWPMatrix);
                        }
                        else
                        {
                            BitmapRenderer bitmapRenderer = new BitmapRenderer(backBitMap, bitmapBrush);
                            bitmapRenderer.Draw(ev, imageMatrix);
                        }
                    }


                    IList<IGfxGenericModel> children = gfxLayer.Children;
                    if (!Utils.IsNullOrEmpty(children))
                    {
                        // Iterating over a copy means the layer's own list may change while its
                        // children are drawn without breaking the enumeration.
                        children = new List<IGfxGenericModel>(children);
                        foreach (IGfxGenericModel gfxEntry in children)
                        {
                            if (gfxEntry is IGfxGeneric2DModel)
                            {
                                IGfxGeneric2DModel gfx2D = gfxEntry as IGfxGeneric2DModel;
                                if (!gfx2D.ImageRelative || (imageMatrix == null))
                                {
                                    DrawBranch(ev, gfx2D, tVWPMatrix);
                                }
                                else
                                {
                                    DrawBranch(ev, gfx2D, imageMatrix);
                                }
                            }
                            else if (gfxEntry is IGfxGeneric3DModel)
                            {
                                // A 3D entry becomes zero or more 2D elements; a null result (no
                                // ProjectionPlane) draws nothing. Projected elements always use
                                // the device matrix, never imageMatrix.
                                IGfxGeneric2DModel[] gfxs = CreateProjection(gfxEntry as IGfxGeneric3DModel);
                                if (gfxs != null)
                                {
                                    foreach (IGfxGeneric2DModel gfx2D in gfxs)
                                    {
                                        DrawBranch(ev, gfx2D, tVWPMatrix);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        //------------------
        //  DrawCircle
        //------------------
        #region "DrawCircle"

        //  - DrawCircle
        private void DrawCircle(RenderEventArgs ev, IGfxGeneric2DModel gfx, Matrix2D matrix)
        {
            // JLog.Assert is set with each precondition: a circle shape with exactly two
            // coordinates.
            JLog.Assert = (gfx.Shape.IsCircle);
            JLog.Assert = (gfx.CoordinateCount == 2);
            PointF[] coords = gfx.Coords;
            PointF upLeft = coords[0];
            PointF botRight = coords[1];

            // Both points are mapped to device space before any size is measured, so the radius is
            // in pixels.
            upLeft *= matrix;
            botRight *= matrix;

            LineF line = new LineF(upLeft, botRight);
            // The Size of the line between the two device points is taken as the radius and
            // doubled; e.g. a Size of 5 gives a diameter of 10, which is passed with the first
            // point to the fill and draw calls.
            float radius = (line.Size);

            float diameter = radius * 2;

            if (gfx is IShutter)
            {
                var bounds = new LineF(upLeft, botRight).Size;

                // Sampling density follows the size: one sample per 5 units, but never fewer than
                // 32. A Size of 400 gives 80 samples, while 100 would give 20 and is raised to 32.
                int sampleCount = (int)(bounds / 5);
                if (sampleCount < 32)
                    sampleCount = 32;

                PointF[] points = GraphicSampler.SampleCircle(upLeft, botRight, sampleCount);
                var path = new GraphicsPath();
                path.AddLines(points);

                // A shutter fills everything inside the clip rectangle that lies outside the
                // sampled circle, masking the area around it. It uses the element's fill colour,
                // or ShutterColor if that is empty, and is not affected by the contrast flag.
                GraphicsUtil.FillPathExterior(ev,
                    DrawUtil.CreateBrush(gfx.FillColor.IsEmpty ? ShutterColor : gfx.FillColor),
                    ev.ClipRectangle,
                    path);
            }
            else
            {
                Color fillColor = gfx.FillColor;
                // Non-shutter circles are filled only when the fill colour has some opacity; an
                // alpha of 0 means outline only.
                if (fillColor.A > 0)
                {
                    GraphicsUtil.FillCircle(ev, DrawUtil.CreateBrush(gfx.FillColor, contrastedGraphics), upLeft.X, upLeft.Y, (float)diameter);
                }
            }

            if (gfx.Color.A > 0)
            {
                // LineWidth is in points and is converted to whole pixels using the surface's
                // vertical DPI.
                int lineWidth = Resolution.PointsToPixels(gfx.LineWidth, ev.Graphics.DpiY);

                if (outlinedGraphics)
                {
                    // The halo pen uses the contrasting colour at the same width and style; it is
                    // drawn before the main stroke so the real outline ends up on top.
                    Pen pen = DrawUtil.CreatePen(ColorUtils.Contrast(gfx.Color), gfx.LineStyle, lineWidth);

                    for (int i = 0; i < outlineOffsets.Length; i++)
                        GraphicsUtil.DrawCircle(ev, pen, upLeft.X + outlineOffsets[i].X, upLeft.Y + outlineOffsets[i].Y, (float)diameter);
                }

                GraphicsUtil.DrawCircle(ev, DrawUtil.CreatePen(gfx.Color, gfx.LineStyle, lineWidth, contrastedGraphics), upLeft.X, upLeft.Y, (float)diameter);
            }
        }

        #endregion

        //------------------
        //  DrawEllipse
        //------------------
        #region "DrawEllipse"

        //  - DrawEllipse
        private void DrawEllipse(RenderEventArgs ev, IGfxGeneric2DModel gfx, Matrix2D matrix)
        {
            JLog.Assert = (gfx.Shape.IsEllipse);
            // Ellipses need exactly four coordinates; all four are mapped to device space and
            // passed on together.
            JLog.Assert = (gfx.CoordinateCount == 4);
            PointF[] coords = gfx.Coords;
            PointF p1 = coords[0] * matrix;
            PointF p2 = coords[1] * matrix;
            PointF p3 = coords[2] * matrix;
            PointF p4 = coords[3] * matrix;

            if (gfx is IShutter)
            {
                var bU = new LineF(p1, p2).Size;
                var bV = new LineF(p3, p4).Size;
                var bounds = Math.Max(bU, bV);

                // The larger of the two spans sets the density, one sample per 10 units with a
                // minimum of 32; spans of 500 and 300 give 50 samples.
                int sampleCount = (int)(bounds / 10);
                if (sampleCount < 32)
                    sampleCount = 32;

                PointF[] points = GraphicSampler.SampleEllipse(p1, p2, p3, p4, sampleCount);
                var path = new GraphicsPath();
                path.AddLines(points);

                // As for circles, a shutter fills the clip area outside the sampled ellipse
                // instead of the ellipse itself.
                GraphicsUtil.FillPathExterior(ev,
                    DrawUtil.CreateBrush(gfx.FillColor.IsEmpty ? ShutterColor : gfx.FillColor),
                    ev.ClipRectangle,
                    path);
            }
            else
            {
                Color fillColor = gfx.FillColor;
                if (fillColor.A > 0)
                {
                    GraphicsUtil.FillEllipse(ev,
                        DrawUtil.CreateBrush(gfx.FillColor, contrastedGraphics),
                        p1, p2, p3, p4);
                }
            }

            if (gfx.Color.A > 0)
            {
                int lineWidth = Resolution.PointsToPixels(gfx.LineWidth, ev.Graphics.DpiY);

                if (outlinedGraphics)
                {
                    Pen pen = DrawUtil.CreatePen(ColorUtils.Contrast(gfx.Color), gfx.LineStyle, lineWidth);

                    for (int i = 0; i < outlineOffsets.Length; i++)
                    {
                        PointF outlineOffset = outlineOffsets[i];
                        GraphicsUtil.DrawEllipse(ev, pen, Util2D.Add(p1, outlineOffset), Util2D.Add(p2, outlineOffset), Util2D.Add(p3, outlineOffset), Util2D.Add(p4, outlineOffset));
                    }
                }

                GraphicsUtil.DrawEllipse(ev, DrawUtil.CreatePen(gfx.Color, gfx.LineStyle, lineWidth, contrastedGraphics), p1, p2, p3, p4);
            }

        }

        #endregion


        //------------------
        //  DrawBezier
        //------------------
        #region "DrawBezier"

        //  - DrawBezier
        private void DrawBezier(RenderEventArgs ev, IGfxGeneric2DModel gfx, Matrix2D matrix)
        {
            // Any number of coordinates is accepted; the count decides whether the curve is closed
            // or open.
            JLog.Assert = (gfx.Shape.IsBezier);
            PointF[] coords = gfx.Coords;

            // Transform coordinates...
            for (int i = 0; i < coords.Length; i++)
                coords[i] *= matrix;

            GraphicsPath myPath = new GraphicsPath();
            // Only a closed element with at least three points becomes a closed cardinal spline
            // that can be filled; otherwise it is an open curve that is stroked only.
            if (gfx.Closed && (coords.Length > 2))
            {
                myPath.AddClosedCurve(coords);

                if (gfx is IShutter)
                {
                    GraphicsUtil.FillPathExterior(ev,
                        DrawUtil.CreateBrush(gfx.FillColor.IsEmpty ? ShutterColor : gfx.FillColor),
                        ev.ClipRectangle,
                        myPath);
                }
                else
                {
                    Color fillColor = gfx.FillColor;
                    if (fillColor.A > 0)
                    {
                        Brush brush = DrawUtil.CreateBrush(fillColor, contrastedGraphics);
                        GraphicsUtil.FillPath(ev, brush, myPath);
                    }
                }
            }
            else
            {
                if (coords.Length == 1)
                {
                    PointF singlePoint = coords[0];
                    // A lone point is doubled so AddCurve gets at least two points, producing a
                    // zero-length curve at that spot.
                    coords = new PointF[2] { singlePoint, singlePoint };
                }

                myPath.AddCurve(coords);
            }


            if (gfx.Color.A > 0)
            {
                int lineWidth = Resolution.PointsToPixels(gfx.LineWidth, ev.Graphics.DpiY);
                
                if (outlinedGraphics)
                {
                    Pen pen = DrawUtil.CreatePen(ColorUtils.Contrast(gfx.Color), gfx.LineStyle, lineWidth);

                    for (int i = 0; i < outlineOffsets.Length; i++)
                    {
                        PointF outlineOffset = outlineOffsets[i];
                        // The path is moved by the offset, stroked, then moved back by the
                        // opposite offset, so it is in its original place when the main stroke is
                        // drawn.
                        myPath.Transform(new Matrix(1, 0, 0, 1, outlineOffset.X, outlineOffset.Y));
                        GraphicsUtil.DrawPath(ev, pen, myPath, gfx.BeginPointStyle, gfx.EndPointStyle);
                        myPath.Transform(new Matrix(1, 0, 0, 1, -outlineOffset.X, -outlineOffset.Y));
                    }
                }

                GraphicsUtil.DrawPath(ev, DrawUtil.CreatePen(gfx.Color, gfx.LineStyle, lineWidth, contrastedGraphics),
                    myPath, gfx.BeginPointStyle, gfx.EndPointStyle);
            }
        }

        #endregion


        //------------------
        //  DrawGfx
        //------------------
        #region "DrawGfx"

        //  - DrawGfx
        private void DrawGfx(RenderEventArgs ev, IGfxGeneric2DModel gfx, Matrix2D matrix)
        {
            // Draws a polygon or polyline from the element's coordinates; it is also the fallback
            // shape and draws the frame of images and selected text boxes.
            PointF[] coords = gfx.Coords;

            // Transform coordinates...
            for (int i = 0; i < coords.Length; i++)
                coords[i] *= matrix;

            GraphicsPath myPath = new GraphicsPath();
            // Closed elements with at least three points become a fillable polygon (or shutter
            // mask); all others become an open polyline.
            if (gfx.Closed && (coords.Length > 2))
            {
                myPath.AddPolygon(coords);

                if (gfx is IShutter)
                {
                    GraphicsUtil.FillPathExterior(ev,
                        DrawUtil.CreateBrush(gfx.FillColor.IsEmpty ? ShutterColor : gfx.FillColor),
                        ev.ClipRectangle,
                        myPath);
                }
                else
                {
                    Color fillColor = gfx.FillColor;
                    if (fillColor.A > 0)
                    {
                        Brush brush = DrawUtil.CreateBrush(fillColor, contrastedGraphics);
                        GraphicsUtil.FillPath(ev, brush, myPath);
                    }
                }
            }
            else
            {
                if (coords.Length == 1)
                {
                    PointF singlePoint = coords[0];
                    // A single point is doubled so AddLines gets a degenerate two-point segment.
                    coords = new PointF[2] { singlePoint, singlePoint };
                }
                
                myPath.AddLines(coords);
            }

            if (gfx.Color.A > 0)
            {
                int lineWidth = Resolution.PointsToPixels(gfx.LineWidth, ev.Graphics.DpiY);

                if (outlinedGraphics)
                {
                    Pen pen = DrawUtil.CreatePen(ColorUtils.Contrast(gfx.Color), gfx.LineStyle, lineWidth);

                    for (int i = 0; i < outlineOffsets.Length; i++)
                    {
                        PointF outlineOffset = outlineOffsets[i];
                        // The same translate, draw, translate-back pattern as for Bezier curves
                        // keeps the path in place for the main stroke.
                        myPath.Transform(new Matrix(1, 0, 0, 1, outlineOffset.X, outlineOffset.Y));
                        GraphicsUtil.DrawPath(ev, pen, myPath, gfx.BeginPointStyle, gfx.EndPointStyle);
                        myPath.Transform(new Matrix(1, 0, 0, 1, -outlineOffset.X, -outlineOffset.Y));
                    }
                }

                GraphicsUtil.DrawPath(ev, DrawUtil.CreatePen(gfx.Color, gfx.LineStyle, lineWidth, contrastedGraphics),
                    myPath, gfx.BeginPointStyle, gfx.EndPointStyle);
            }

        }

        #endregion


        //------------------
        //  DrawImageRect
        //------------------
        #region "DrawImageRect"

        //  - DrawImageRect
        private void DrawImageRect(RenderEventArgs ev, GfxImageModel gfx, Matrix2D matrix)
        {
            PointF[] coords = gfx.Coords;
            byte[] imageData = gfx.ImageData;
            Size imageSize = gfx.ImageSize;

            // Initialize image...
            if ((imageData != null) && !imageSize.IsEmpty)
            {
                // Coordinates 0 and 2 are taken as opposite corners of the image rectangle in
                // model space.
                PointF upLeft = coords[0];
                PointF botRight = coords[2];
                RectangleF bounds = new RectangleF(upLeft, new SizeF(botRight.X - upLeft.X, botRight.Y - upLeft.Y));
                // For images that are not image-relative, the bounds are mapped to device space,
                // fitted to the image's height-to-width ratio (0.5 for a 200x100 image), then
                // mapped back with the inverse matrix.
                if (!gfx.ImageRelative && gfx.PreserveAspectRatio)
                {
                    // Preserve aspect ratio
                    RectangleF deviceBounds = bounds * matrix;
                    Util2D.SetAspectRatio(ref deviceBounds, (float)imageSize.Height / (float)imageSize.Width, true);
                    bounds = deviceBounds * matrix.CreateInverse();
                }

                // The Graphics state is saved because the interpolation mode and transform are
                // changed below; the finally block restores it even if drawing fails.
                GraphicsState state = ev.Graphics.Save();

                // The pixel array is pinned so its address stays fixed while a bitmap is created
                // over it; the handle is freed in the finally block.
                GCHandle imageHandle = GCHandle.Alloc(imageData, GCHandleType.Pinned);
                try
                {
                    {
                        // Whether the surface is in SourceCopy compositing mode is passed on to
                        // CreateBitmap.
                        bool sourceCopy = ev.Graphics.CompositingMode == CompositingMode.SourceCopy;
                        Image bm = BitmapUtils.CreateBitmap(imageHandle.AddrOfPinnedObject(),
                            imageSize,
                            sourceCopy);

                        if (gfx.Interpolated)
                            ev.Graphics.InterpolationMode = InterpolationMode.Bilinear;
                        else
                            ev.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;

                        // The model-to-device matrix is appended to the Graphics transform, so the
                        // image is drawn straight into the model-space bounds.
                        Matrix wm = ev.Graphics.Transform;
                        wm.Multiply(matrix.GdiMatrix);
                        ev.Graphics.Transform = wm;

                        GraphicsUtil.DrawImage(ev, bm, bounds);

                        bm.Dispose();
                    }
                }
                finally
                {
                    imageHandle.Free();
                    ev.Graphics.Restore(state);
                }
            }

            // The element's outline is drawn by DrawGfx after the Graphics state is restored, with
            // the same matrix, whether or not image data was present.
            DrawGfx(ev, gfx, matrix);
        }

        #endregion


        //------------------
        //  DrawText
        //------------------
        #region "DrawText"

        //  - DrawText
        private void DrawText(RenderEventArgs ev, IGfxStringModel gfx, Matrix2D matrix)
        {
            
            // Empty or null text draws nothing, not even a shadow or background.
            string text = gfx.Text;
            string[] lines;
            int lineCount;
            Font font;
            ContentAlignment alignment;
            PointF[] coords;
            Brush brush;

            // Text...
            if (!string.IsNullOrEmpty(text))
            {
                // Data...
                font = gfx.Font;
                alignment = gfx.Alignment;
                coords = ((GfxGeneric2DModel)gfx).Coords;
                // The text is split into lines that are drawn one below another around a single
                // anchor point.
                lines = StringUtils.StringToArray(text);
                lineCount = lines.Length;

                PointF location = coords[0];

                PointF location2 = location * matrix;

                // Initialize...
                font = font ?? FontFactory.PreferredFont;

                // Compute line height...
                SizeF size = ev.Graphics.MeasureString("M", font);
                // Line height is the rounded height of a measured "M" in the chosen font, and
                // lines are spaced by this amount.
                int height = (int)Math.Round(size.Height);
                // Lines are centred vertically on the anchor. With 3 lines of height 14 the offset
                // is 14, so the lines sit at y-14, y and y+14. Integer division rounds down: 2
                // lines of height 15 give 7.
                int yOffset = ((lineCount - 1) * height / 2);

                // Compute shadow color
                Color shadowColor = gfx.TextShadowColor;
                // An explicit shadow colour always wins; one is derived from the text colour only
                // in contrasted mode.
                if (contrastedGraphics && shadowColor.IsEmpty)
                    shadowColor = ColorUtils.CreateShadowColor(gfx.Color);

                // The text brush is created without the contrast flag, unlike shape fills.
                brush = DrawUtil.CreateBrush(gfx.Color);

                // Draw lines...
                for (int i = 0; i < lineCount; i++)
                {
                    GraphicsUtil.DrawString(
                        ev,
                        brush, font, alignment,
                        lines[i],
                        location2.X, (location2.Y - yOffset) + (i * height),
                        shadowColor, gfx.TextBackColor
                        );
                }
            }
        }

        #endregion


        //------------------
        //  DrawTextBox
        //------------------
        #region "DrawTextBox"

        //  - DrawTextBox
        private void DrawTextBox(RenderEventArgs ev, GfxTextBoxModel gfx, Matrix2D matrix)
        {

            string text = gfx.Text;

            // Text...
            if (!string.IsNullOrEmpty(text))
            {
                // Data...
                PointF[] pCoords = gfx.Coords;
                // Coordinates are mapped into a separate device array, and their bounding
                // rectangle becomes the text area.
                PointF[] devCoords = new PointF[pCoords.Length];
                for (int i = 0; i < pCoords.Length; i++)
                    devCoords[i] = pCoords[i] * matrix;

                Font font = gfx.Font;

                // Initialize...
                font = font ?? FontFactory.PreferredFont;

                // Intialize and configure text area...
                TextArea textarea = new TextArea(text, font);
                textarea.Bounds = Util2D.GetBoundingRect(devCoords);
                textarea.ForeColor = gfx.Color;
                textarea.BackColor = gfx.TextBackColor;

                // Compute shadow color
                Color shadowColor = gfx.TextShadowColor;
                if (contrastedGraphics && shadowColor.IsEmpty)
                    shadowColor = ColorUtils.CreateShadowColor(gfx.Color);
                textarea.ShadowColor = shadowColor;

                TextDirection textDirection;
                Gradient direction;
                // The requested direction is turned into a unit vector: (0,-1) bottom-up, (0,1)
                // top-down, (1,0) horizontal.
                if (gfx.TextDirection == TextDirection.VerticalBottomUp)
                {
                    direction = new Gradient(0f, -1f);
                }
                else if (gfx.TextDirection == TextDirection.VerticalTopDown)
                {
                    direction = new Gradient(0f, 1f);
                }
                else
                {
                    direction = new Gradient(1f, 0f);
                }

                // Mapping the vector through the matrix makes the drawn direction follow the
                // view's rotation or flip.
                Gradient gradient = direction * matrix;

                // The dominant axis of the mapped vector decides the direction; e.g. a horizontal
                // vector that maps to (0,-1) becomes bottom-up, while an exact diagonal counts as
                // horizontal.
                if (Math.Abs(gradient.Y) > Math.Abs(gradient.X))
                {
                    if (gradient.Y < 0)
                    {
                        textDirection = TextDirection.VerticalBottomUp;
                    }
                    else
                    {
                        textDirection = TextDirection.VerticalTopDown;
                    }
                }
                else
                {
                    textDirection = TextDirection.Horizontal;
                }

                // With rotation disallowed, the text is forced horizontal whatever the transform
                // gives; single-line text also sets UseMinimumDimensionForAutoFont.
                if (gfx.AllowRotation == false)
                {
                    textarea.UseMinimumDimensionForAutoFont = true;
                    textDirection = TextDirection.Horizontal;
                }
                else if (StringUtils.LineCount(gfx.Text) == 1)
                {
                    textarea.UseMinimumDimensionForAutoFont = true;
                }

                textarea.TextDirection = textDirection;

                var alignment = gfx.Alignment;

                textarea.ContentAlignment = alignment;
                // The column of the content alignment decides near, far or centre string
                // alignment; any other value leaves the text area's default.
                switch (alignment)
                {
                    case ContentAlignment.TopLeft:
                    case ContentAlignment.MiddleLeft:
                    case ContentAlignment.BottomLeft:
                        textarea.StringAlignment = StringAlignment.Near;
                        break;
                    case ContentAlignment.TopRight:
                    case ContentAlignment.MiddleRight:
                    case ContentAlignment.BottomRight:
                        textarea.StringAlignment = StringAlignment.Far;
                        break;
                    case ContentAlignment.TopCenter:
                    case ContentAlignment.MiddleCenter:
                    case ContentAlignment.BottomCenter:
                        textarea.StringAlignment = StringAlignment.Center;
                        break;
                }

                // Draw text area...
                textarea.Draw(ev);
            }
        }

        #endregion


        //------------------
        //  DrawBranch
        //------------------
        #region "DrawBranch"

        static readonly PointF[] outlineOffsets = new PointF[] {
        new PointF(0,-1), new PointF(1, 0),	new PointF(0, 1), new PointF(-1, 0)
    };

        //  - DrawBranch
        private void DrawBranch(RenderEventArgs ev, IGfxGeneric2DModel gfx, Matrix2D matrix)
        {
            // Smoothing is set before the visibility checks, so even a skipped element leaves
            // anti-aliasing on for later drawing.
            if (smoothenedGraphics) 
                ev.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            
            // A null, uncreated or invisible element returns at once, with no children, selection
            // or markers drawn.
            if ((gfx == null) || !gfx.Created || !gfx.Visible)
            {
                return;
            }

            if (!ShuttersEnabled && gfx is IShutter)
            {
                return;
            }

            if (matrix == null)
            {
                // A missing matrix is replaced by a default Matrix2D, so the shape routines always
                // get one.
                matrix = new Matrix2D();
            }

            // virtual parent?
            if (!gfx.IsVirtualParent)
            {
                // Draw figure...
                if (gfx is GfxStringModel)
                {
                    // The type checks come before the shape flags, so text, text boxes and images
                    // use their own routines whatever their Shape says.
                    DrawText(ev, (GfxStringModel)gfx, matrix);
                }
                else if (gfx is GfxTextBoxModel)
                {
                    // A selected text box first draws its frame through DrawGfx, then its text on
                    // top.
                    if (gfx.Selected)
                    {
                        DrawGfx(ev, gfx, matrix);
                    }

                    DrawTextBox(ev, (GfxTextBoxModel)gfx, matrix);
                }
                else if (gfx is GfxImageModel)
                {
                    DrawImageRect(ev, (GfxImageModel)gfx, matrix);
                }
                else if (gfx.Shape.IsCircle)
                {
                    DrawCircle(ev, gfx, matrix);
                }
                else if (gfx.Shape.IsEllipse)
                {
                    DrawEllipse(ev, gfx, matrix);
                }
                else if (gfx.Shape.IsBezier)
                {
                    DrawBezier(ev, gfx, matrix);
                }
                else if (gfx.Coords.Length > 1 || gfx.ControlMarker == Marker.None)
                {
                    DrawGfx(ev, gfx, matrix);
                }
            }

            // Draw children...
            if (gfx.Children != null)
            {
                // Children get the parent matrix multiplied by the parent's own Transformation; a
                // virtual parent draws nothing itself but still draws its children this way.
                Matrix2D cm = gfx.Transformation;
                Matrix2D m = matrix * cm;
                foreach (IGfxGeneric2DModel iter in gfx.Children)
                {
                    DrawBranch(ev, iter, m);
                }
            }

            // Draw selection...
            if (gfx.Selected)
            {
                // Selection handles and markers use the parent's matrix, not the composed child
                // one, and are drawn after the children so they stay on top.
                DrawSelection(ev, gfx, matrix);
            }

            // Draw markers...
            if (gfx.ControlMarker != Marker.None)
            {
                DrawMarkers(ev, gfx, matrix);
            }
        }

        #endregion


        //------------------
        //  CreateProjection
        //------------------
        #region "CreateProjection"

        //  - CreateProjection
        private IGfxGeneric2DModel[] CreateProjection(IGfxGeneric3DModel gfx)
        {
            // A null return means no ProjectionPlane is set; the error is logged and the caller
            // draws nothing for the 3D element.
            IGfxGeneric2DModel[] retCode = null;

            if (ProjectionPlane != null)
                retCode = gfx.ProjectNormalizedOn(ProjectionPlane);
            else
            {
                JLog.Error = "ProjectionPlane undefined";
            }
            return retCode;
        }

        #endregion


        //------------------
        //  Draw Helpers
        //------------------
        #region "Draw Helpers"

        //  - DrawSelection
        private static void DrawSelection(
            RenderEventArgs ev, IGfxGeneric2DModel gfx, Matrix2D matrix
        )
        {
            // Only the first CoordinateCount points get handles: 7x7 squares starting 3 pixels up
            // and left, so each is centred on its device point.
            PointF[] coords = gfx.Coords;
            int count = (gfx.CoordinateCount);
            for (int i = 0; i < count; i++)
            {
                PointF coord = coords[i];
                PointF devCoord = coord * matrix;

                GraphicsUtil.Draw3DRectangle(ev, MIPColors.GFX_HANDLE,
                    devCoord.X - 3F, devCoord.Y - 3F,
                    7F, 7F, true, 2.0f);
            }
        }

        //  - DrawMarkers
        private void DrawMarkers(RenderEventArgs ev, IGfxGeneric2DModel gfx, Matrix2D matrix)
        {
            // A fully transparent element colour hides its markers too.
            if (gfx.Color.A == 0)
                return;

            int lineWidth = Resolution.PointsToPixels(gfx.LineWidth, ev.Graphics.DpiY);

            // Marker size is twice the line width, made odd when the line width is odd: width 3
            // gives 6 and then 7, while width 4 stays 8.
            int markerSize = lineWidth * 2;
            if ((lineWidth & 0x01) == 0x01) //odd
                markerSize |= 0x01; //make odd

            PointF[] coords = gfx.Coords;
            int count = (gfx.CoordinateCount);
            for (int i = 0; i < count; i++)
            {
                PointF coord = coords[i];
                PointF devCoord = coord * matrix;

                if (outlinedGraphics)
                {
                    // Marker halos always use a solid 1-pixel pen in the contrasting colour,
                    // whatever the element's line style.
                    Pen pen = DrawUtil.CreatePen(ColorUtils.Contrast(gfx.Color), DashStyle.Solid, 1);

                    for (int j = 0; j < outlineOffsets.Length; j++)
                        GraphicsUtil.DrawMarker(ev, markerSize, pen, gfx.ControlMarker, Util2D.Add(devCoord, outlineOffsets[j]));
                }

                GraphicsUtil.DrawMarker(ev, markerSize,
                    DrawUtil.CreatePen(gfx.Color, DashStyle.Solid, 1, contrastedGraphics), gfx.ControlMarker, devCoord);
            }
        }
        #endregion
    }
}
