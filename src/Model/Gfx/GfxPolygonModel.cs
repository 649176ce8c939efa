namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// polygon model
    /// </summary>
    public class GfxPolygonModel : GfxGeneric2DModel
    {
        ///<summary>
        /// default constructor
        ///</summary>
        public GfxPolygonModel()
            : base()
        {
            // Closed, so the last vertex joins back to the first.
            Closed = true;
        }
        ///<summary>
        /// default constructor for a certain number of (undefined) coordinates
        ///</summary>
        ///<param name="nrOfCoords"></param>
        public GfxPolygonModel(int nrOfCoords)
            : base(nrOfCoords)
        {
            Closed = true;
        }
    }
}
