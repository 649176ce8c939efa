using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Cross Model.
    /// </summary>
    public class GfxCrossModel : GfxLineModel
    {
        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxCrossModel"/> class.
        /// </summary>
        public GfxCrossModel()
            : base()
        {
            // The child is placed in the parent's normalized frame: x=0.5 is the midpoint of the
            // main line, and ±14 extends across it in the scaled perpendicular direction.
            GfxLineModel horizontal = new GfxLineModel(new PointF(0.5f, -14), new PointF(0.5f, 14));
            AddChild(horizontal);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxCrossModel"/> class.
        /// </summary>
        /// <param name="begin">The begin.</param>
        /// <param name="end">The end.</param>
        public GfxCrossModel(PointF begin, PointF end) : this()
        {
            // The main line's endpoints are set after this(), so the crossing child is already
            // attached.
            Coords = new[] { begin, end };
        }

        #endregion Constructors/Destructor

        //----------------------------------------
        #region Overrides

        /// <summary>
        /// Constrains the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        protected internal override void Constrain(int index)
        {
            // No constraint applies until both ends exist.
            if (!Created)
            {
                return;
            }

            base.Constrain(index);
        }

        #endregion Overrides
    }
}
