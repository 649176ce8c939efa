using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Circle Model.
    /// </summary>
    public class GfxCircleModel : GfxGeneric2DModel
    {
        //----------------------------------------
        #region Properties

        /// <summary>
        /// Gets the shape.
        /// </summary>
        /// <value>The shape.</value>
        public override GfxShape Shape
        {
            get
            {
                // Returns a new shape value on every call, so callers cannot share or mutate a
                // cached instance.
                return new GfxShape(3);
            }
        }

        #endregion Properties

        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxCircleModel"/> class.
        /// </summary>
        public GfxCircleModel()
            : base()
        {
            // Two NaN slots: the centre first, then a point on the rim, which together define the
            // radius.
            Coords = Util2D.CreateNaNPointF(2);
            Closed = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxCircleModel"/> class.
        /// </summary>
        /// <param name="center">The center.</param>
        /// <param name="pointOn">The point on.</param>
        public GfxCircleModel(PointF center, PointF pointOn)
            : base()
        {
            // Duplicate points are not rejected here; identical centre and rim points give a zero
            // radius.
            Coords = new PointF[] { center, pointOn };
            Closed = true;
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
            // Constraint runs only after both points are set, so the radius is never derived from
            // NaN.
            if (!Created)
            {
                return;
            }

            base.Constrain(index);
        }

        #endregion Protected Methods
    }
}
