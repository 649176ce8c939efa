using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Line Model.
    /// </summary>
    public class GfxLineModel : GfxGeneric2DModel
    {
        //----------------------------------------
        #region Properties

        /// <summary>
        /// Sets the size.
        /// </summary>
        /// <value>The size.</value>
        public virtual float Size
        {
            // Write-only: resizes the segment through LineF and replaces both points, which resets
            // the created check and raises a change.
            set
            {
                // Needs both points to be set; a line that is still NaN gives NaN endpoints.
                PointF p1 = this[0];
                PointF p2 = this[1];
                LineF line = new LineF(p1, p2);
                line.Size = value;
                Coords = new PointF[] { line.P1, line.P2 };
            }
        }

        #endregion Properties

        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxLineModel"/> class.
        /// </summary>
        public GfxLineModel()
            : base()
        {
            // Two NaN points, so the line counts as created only after both ends have been placed.
            Coords = Util2D.CreateNaNPointF(2);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxLineModel"/> class.
        /// </summary>
        /// <param name="begin">The begin.</param>
        /// <param name="end">The end.</param>
        public GfxLineModel(PointF begin, PointF end)
            : base()
        {
            Coords = new PointF[] { begin, end };
        }

        #endregion Constructors/Destructor

        //----------------------------------------
        #region Protected Methods

        /// <summary>
        /// Constrains the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        protected internal override void Constrain(int index)
        {
            // Constraints are skipped until both ends exist, because derived values would
            // otherwise be computed from NaN.
            if (!Created)
            {
                return;
            }

            base.Constrain(index);
        }

        #endregion Protected Methods
    }
}
