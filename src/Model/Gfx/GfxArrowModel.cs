using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Arrow Model.
    /// </summary>
    public class GfxArrowModel : GfxLineModel
    {
        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxArrowModel"/> class.
        /// </summary>
        public GfxArrowModel()
            : base()
        {
            // The arrowhead goes on the first point and a plain end cap on the second.
            BeginPointStyle = Marker.Arrow;
            EndPointStyle = Marker.LineEnd;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxArrowModel"/> class.
        /// </summary>
        /// <param name="begin">The begin.</param>
        /// <param name="end">The end.</param>
        public GfxArrowModel(PointF begin, PointF end) : this()
        {
            // Replacing Coords after this() keeps the marker styles set there.
            Coords = new[] { begin, end };
        }

        #endregion Constructors/Destructor
    }
}
