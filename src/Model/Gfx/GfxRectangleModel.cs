/*
 * A 2D rectangle stored as four corners in cyclic order. After a corner is set, Constrain moves
 * that corner's two neighbours so the figure stays rectangular, working on coordinates multiplied
 * by Scale and dividing them back afterwards.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// rectangle model
    /// </summary>
    public class GfxRectangleModel : GfxGeneric2DModel
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public GfxRectangleModel()
        {
            Coords = Util2D.CreateNaNPointF(4);
            Closed = true;
        }
        /// <summary>
        /// constructor for defined coordinates
        /// </summary>
        /// <param name="topLeft"></param>
        /// <param name="bottumRight"></param>
        public GfxRectangleModel(PointF topLeft, PointF bottumRight)
        {
            // Corners go round the shape in the order top-left, top-right, bottom-right,
            // bottom-left.
            Coords = new PointF[] { topLeft, new PointF(bottumRight.X, topLeft.Y), bottumRight, new PointF(topLeft.X, bottumRight.Y) };
            Closed = true;
        }

        /// <summary>
        /// Constrain is called after setting a particular point. In this case, we adjust the other coordinates pertinently so 
        /// the Shape stays a rectangle
        /// </summary>
        /// <param name="index"></param>
        protected internal override void Constrain(int index)
        {
            // Nothing is adjusted while any corner is still undefined.
            if (!Created)
                return;

            base.Constrain(index);
            PointF[] newCoords = Coords;
            SizeF size = Scale;
            // An empty Scale returns early, before any coordinates are scaled or divided.
            if (size.IsEmpty)
                return;
            if (index >= 0)
            {
                for (int i = 0; i < newCoords.Length; i++)
                {
                    PointF point = newCoords[i];
                    newCoords[i] = new PointF(point.X * this.Scale.Width, point.Y * this.Scale.Height);
                }
                // Indices wrap modulo 4 through the mask. For index 0 the opposite corner is 2,
                // and neighbours 1 and 3 are each moved to the foot of the perpendicular from
                // corner 0 onto their line toward corner 2. For index 3 the opposite corner is 1
                // and the neighbours are 0 and 2.
                int forbidden = (index + 2) & 0x03;
                int pointToAdjust = (index + 1) & 0x03;
                LineF line = new LineF(newCoords[pointToAdjust].X, newCoords[pointToAdjust].Y, newCoords[forbidden].X, newCoords[forbidden].Y);
                newCoords[pointToAdjust] = Util2D.GetProjectionPoint(line, newCoords[index]);

                pointToAdjust = (index + 3) & 0x03;
                line = new LineF(newCoords[pointToAdjust].X, newCoords[pointToAdjust].Y, newCoords[forbidden].X, newCoords[forbidden].Y);
                newCoords[pointToAdjust] = Util2D.GetProjectionPoint(line, newCoords[index]);

                // Scaling before the projection and dividing afterwards makes the right angles
                // hold in scaled units rather than in normalized ones.
                for (int i = 0; i < newCoords.Length; i++)
                {
                    PointF point = newCoords[i];
                    newCoords[i] = new PointF(point.X / this.Scale.Width, point.Y / this.Scale.Height);
                }
                State = Basic.Interfaces.NotifierState.Ignore;
                this.Coords = newCoords;
                State = Basic.Interfaces.NotifierState.Enabled;
            }
        }

        /// <summary>
        /// Completes a parallelogram by adding the step from coord0 to coord1 to coord2: (0,0),
        /// (2,0) and (0,1) give (2,1).
        /// </summary>
        private PointF ComputeFourthPoint(PointF coord0, PointF coord1, PointF coord2)
        {
            float delta_x = (coord1.X - coord0.X);
            float delta_y = (coord1.Y - coord0.Y);
            PointF coord3 = new PointF(coord2.X + delta_x, coord2.Y + delta_y);
            return coord3;
        }
    }
}
