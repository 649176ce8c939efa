/*
 * Holds named graphic layers, each at an integer level, plus a default layer. Layers are added
 * with a level and are then looked up, moved to another level or removed by name.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IGfxModel.
	/// </summary>
	public interface IGfxModel : IModel, IVisible
	{
		IGfxLayerModel	DefaultLayer {get;}
		string[]		Names {get;}
		/// <summary>
		/// Put takes no name; the layer is later reached by the Name it carries as a model.
		/// </summary>
		void			Put(IGfxLayerModel layer, int level);
		void			Remove(string name);
		IGfxLayerModel	this[string name] {get;}
		void			SetLevel(string name, int level);
		int				GetLevel(string name);
	}
}
