/*
 * Keeps three points and, whenever one is placed, stretches the side opposite it if that side is
 * shorter than a seventh of the side from the previous point to the placed one. Moves go through
 * the base indexer, so each ends in this Constrain and a change notification.
 */
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Triangle Model.
    /// </summary>
    public class GfxTriangleModel : GfxGeneric2DModel
    {
        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxTriangleModel"/> class.
        /// </summary>
        public GfxTriangleModel()
        {
            Coords = Util2D.CreateNaNPointF(3);
            Closed = true;
        }

        #endregion Constructors/Destructor

        //----------------------------------------
        #region Protected Methods

        /// <summary>
        /// Translates the coordinate at.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="tX">The t X.</param>
        /// <param name="tY">The t Y.</param>
        /// <returns></returns>
        protected internal override bool TranslateCoordAt(int index, float tX, float tY)
        {
            PointF point = this[index];
            // Writing through the indexer runs SetCoordAt's duplicate check, Constrain and
            // NotifyChange.
            this[index] = new PointF(point.X + tX, point.Y + tY);

            return true;
        }

        /// <summary>
        /// Constrains the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        protected internal override void Constrain(int index)
        {
            if (!Created)
            {
                return;
            }

            // Index -1, sent by the Scale setter, leaves the points alone.
            if (index >= 0)
            {
                // Coords is a copy, so the edits below apply only through the assignment back.
                PointF[] coords = Coords;

                // Neighbours wrap around: index 0 gives prev 2 and next 1, and index 2 gives prev
                // 1 and next 0.
                int prev = (index + 2) % 3;
                int next = (index + 1) % 3;

                LineF third = new LineF(coords[prev].X, coords[prev].Y, coords[next].X, coords[next].Y);
                LineF base00 = new LineF(coords[prev].X, coords[prev].Y, coords[index].X, coords[index].Y);
                float height = base00.Size;
                float len = third.Size;
                // For example, a 70-long side from prev to the placed point and a 5-long opposite
                // side resizes that opposite side to 10.
                if (len < height / 7)
                {
                    third.Size = height / 7;
                    coords[prev] = third.P1;
                    coords[next] = third.P2;
                }

                State = NotifierState.Ignore;
                Coords = coords;
                State = NotifierState.Enabled;
            }
        }

        #endregion Protected Methods
    }
}
