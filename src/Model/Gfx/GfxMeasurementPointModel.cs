using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// Measurement Point Model object
    /// </summary>
    public class GfxMeasurementPointModel : GfxStringModel
    {
        /// <summary>
        /// default Measurement Point Model constructor
        /// </summary>
        public GfxMeasurementPointModel()
            : base()
        {
            // Unlike a plain label, this one shows a box at its anchor point.
            ControlMarker = Marker.Box;
        }
    }
}
