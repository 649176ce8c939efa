using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// 3D point graphics
    /// </summary>
    public class GfxPoint3DModel : GfxGeneric3DModel
    {
        protected override Type ProjectionType
        {
            get { return typeof(GfxPointModel); }
        }

        /// <summary>
        /// default 3D point constructor
        /// </summary>
        public GfxPoint3DModel()
        {
            // A single undefined point, so Created stays false until an anchor is given.
            this.Coords = new Point3F[] { Point3F.Undefined };
            /// assign start and end marker styles
            BeginPointStyle = Marker.Dot;
            EndPointStyle = Marker.Dot;
        }
        /// <summary>
        /// 3D point constructor for a given coordinate
        /// </summary>
        /// <param name="anchor"></param>
        public GfxPoint3DModel(Point3F anchor)
            : this()
        {
            // Replaces the placeholder array, which also resets the validity scan.
            this.Coords = new Point3F[] { anchor };
        }
    }
}
