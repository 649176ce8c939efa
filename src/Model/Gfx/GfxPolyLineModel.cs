/*
 * Defines a polyline model that adds nothing of its own to the generic 2D model and hands each
 * constructor's arguments straight to the matching base constructor.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    public class GfxPolyLineModel : GfxGeneric2DModel
    {
        #region IGfxPolyLineModel Members

        public GfxPolyLineModel()
            : base()
        {

        }
        public GfxPolyLineModel(int nrOfCoords)
            : base(nrOfCoords) { }
        public GfxPolyLineModel(Interfaces.IGfxGeneric2DModel template): base(template) { }


        #endregion IGfxPolyLineModel Members

    }
}
