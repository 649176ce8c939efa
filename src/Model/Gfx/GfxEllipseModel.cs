using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Ellipse Model.
    /// </summary>
    public class GfxEllipseModel : GfxGeneric2DModel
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
                // Returns a new shape value on every call.
                return new GfxShape(2);
            }
        }

        #endregion Properties

        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxEllipseModel"/> class.
        /// </summary>
        public GfxEllipseModel()
            : base()
        {
            // Four NaN slots: two major-axis endpoints, then two minor-axis endpoints.
            Coords = Util2D.CreateNaNPointF(4);
            Closed = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxEllipseModel"/> class.
        /// </summary>
        /// <param name="major1">The major1.</param>
        /// <param name="major2">The major2.</param>
        /// <param name="minor1">The minor1.</param>
        /// <param name="minor2">The minor2.</param>
        public GfxEllipseModel(PointF major1, PointF major2, PointF minor1, PointF minor2)
            : base()
        {
            // The order matters: the major points come first, so the Transformation frame is
            // aligned with the major axis.
            Coords = new PointF[] { major1, major2, minor1, minor2 };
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
            // No constraint applies until all four points exist.
            if (!Created)
            {
                return;
            }

            base.Constrain(index);
        }

        #endregion Protected Methods
    }
}
