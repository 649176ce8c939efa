using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IGfxLayerModel.
	/// </summary>
	public interface IGfxLayerModel : IGfxGeneric2DModel
	{
		/// <summary>
		/// The layer keeps its own bitmap behind the drawn graphics.
		/// </summary>
		OverlayBitMap	BackBitMap {set;get;}
	}
}
