/*
 * A 3D polyline whose plain projection becomes a GfxPolyLineModel; point storage and projection
 * come from GfxGeneric3DModel, and each constructor passes straight to it.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// a generic polyline in 3D
    /// </summary>
    public class GfxPolyLine3DModel : GfxGeneric3DModel
    {        
        /// <summary>
        /// projection type
        /// </summary>
        protected override Type ProjectionType
        {
            get { return typeof(GfxPolyLineModel); }
        }

        public GfxPolyLine3DModel()
        {
        }

        public GfxPolyLine3DModel(int nrOfCoords)
            : base(nrOfCoords)
        {
        }

        public GfxPolyLine3DModel(IGfxGeneric3DModel template)
            : base(template)
        {
        }
    }
}
