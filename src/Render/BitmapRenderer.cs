#region Using Directives

using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
    /// <summary>
    /// Paints the non-zero cells of an overlay bitmap with one brush.
    /// </summary>
    public class BitmapRenderer
    {
        /// <summary>
        /// Overlay bitmap to be rendered.
        /// </summary>
        OverlayBitMap bitmap;

        /// <summary>
        /// Overlay brush to be rendered.
        /// </summary>
        readonly Brush brush;

        #region Properties

        /// <summary>
        /// Overlay bitmap to be rendered.
        /// </summary>
        /// <value>The overlay bitmap.</value>
        public virtual OverlayBitMap Bitmap
        {
            get
            {
                return bitmap;
            }
            set
            {
                bitmap = value;
            }
        }
        #endregion

        #region Constructors & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapRenderer"/> class.
        /// </summary>
        /// <param name="aBitmap">A bitmap.</param>
        /// <param name="aBrush">A brush.</param>
        public BitmapRenderer(OverlayBitMap aBitmap, Brush aBrush)
        {
            this.bitmap = aBitmap;
            this.brush = aBrush;
        }

        public void Dispose()
        {
            this.bitmap = null;
        }

        #endregion Constructors

        public virtual void Draw(RenderEventArgs ev, Matrix2D matrix)
        {
            if (this.bitmap == null)
            {
                return;
            }
            SolidBrush brush = this.brush as SolidBrush;
            // A fully transparent solid brush would draw nothing, so the method returns early.
            if (brush != null && brush.Color.A == 0)
            {
                return;
            }

            Size size = this.bitmap.Size;

            Size cellCount = new Size(size.Width, this.bitmap.Size.Height);
            // Transformation to the texture space
            Matrix2D textSpaceMatrix = new Matrix2D(
                    1f / cellCount.Width, 0, 0,
                    0, 1f / cellCount.Height, 0);
            // Transformation to screen space
            Matrix2D screenMatrix = matrix * textSpaceMatrix;

            // O P T I M I Z A T I O N
            // Region outside the inner rectangle does not contain any data
            Rectangle region = new Rectangle(this.bitmap.InnerRectangle.X, this.bitmap.InnerRectangle.Y,
                this.bitmap.InnerRectangle.Width, this.bitmap.InnerRectangle.Height);

            Rectangle repaintArea = ev.ClipRectangle;
            if (repaintArea.Size.IsEmpty == false)
            {
                // Clipping is done in GDI mode only. The repaint rectangle is mapped back into
                // cell space and padded by one cell on each side, so cells cut by the clip edge
                // are still painted.
                if (ev.ViewMode.IsDirect3D == false)
                {
                    // We Design repaint clipping around screen space to avoid clipping noise
                    // caused by degenerating pixels being clipped away
                    Matrix2D inverse = screenMatrix.CreateInverse();
                    PointF p0 = new PointF(repaintArea.X - 0.5f, repaintArea.Y - 0.5f);
                    PointF p1 = p0 * inverse;

                    PointF p2 = new PointF(repaintArea.X + repaintArea.Width, repaintArea.Y + repaintArea.Height);
                    PointF p3 = p2 * inverse;


                    Rectangle repaintRectangle = new Rectangle((int)Math.Floor(Math.Min(p1.X, p3.X)) - 1,
                                                               (int)Math.Floor(Math.Min(p1.Y, p3.Y)) - 1,
                                                               (int)Math.Ceiling(Math.Abs(p3.X - p1.X)) + 2,
                                                               (int)Math.Ceiling(Math.Abs(p3.Y - p1.Y)) + 2);

                    region = Rectangle.Intersect(region, repaintRectangle);
                }
            }

            System.Drawing.Drawing2D.GraphicsState restore = ev.Graphics.Save();
            ev.Graphics.Transform = screenMatrix.GdiMatrix;
            // Each row is scanned left to right, and each run of non-zero cells becomes one
            // 1-cell-high rectangle. For example, the row 0,1,1,0 gives one fill at x=1 with width
            // 2.
            for (int y = region.Y; y < region.Y + region.Height; y++)
            {
                // Start with an empty span of a set length.
                int spanLength = 0;
                int x;
                for (x = region.X; x < region.X + region.Width; x++)
                {
                    // If the expanding span is in an overlay background 
                    if (this.bitmap[y, x] != 0)
                    {
                        // Then update the span counter
                        spanLength++;
                    }
                    else
                    {
                        // Else,if we have a span whose length we can check, AND 
                        // if the span length is more than zero (actually one), then we paint the span
                        if (spanLength > 0)
                        {
                            // Draw long horizontal line with length equal to the counted span
                            GraphicsUtil.FillRectangle(ev, this.brush, x - spanLength, y, spanLength, 1);
                            spanLength = 0;
                        }
                        // If not in the overlay, then reset the length counter
                    }
                }

                // This is only a special case line painting for currently but not yet countied overlayBackground part 
                if (spanLength > 0)
                {
                    // Draw long horizontal line with length equal to the counted span
                    GraphicsUtil.FillRectangle(ev, this.brush, x - spanLength, y, spanLength, 1);
                }

            }
            // Restores the transform saved before drawing, so later painters are unaffected.
            ev.Graphics.Restore(restore);
        }
    }
}
