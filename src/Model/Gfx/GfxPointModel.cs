using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// point model 2D
    /// </summary>
    public class GfxPointModel : GfxGeneric2DModel
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public GfxPointModel()
        {
            // One NaN point marks the model as not yet placed.
            Coords = Util2D.CreateNaNPointF(1);
            /// assign start and end marker styles
            BeginPointStyle = Marker.Dot;
            EndPointStyle = Marker.Dot;
        }

        /// <summary>
        /// constructs a point model and sets one anchor point
        /// </summary>
        /// <param name="anchor"></param>
        public GfxPointModel(PointF anchor)
            : this()
        {
            // Replaces the NaN placeholder made by the default constructor.
            Coords = new PointF[] { anchor };
        }
    }
}
