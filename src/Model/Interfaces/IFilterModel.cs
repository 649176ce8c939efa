using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for Filter.
	/// </summary>
	public interface IFilterModel : IModel
	{
		/// <summary>
		/// Filters chain through Predecessor; a cycle in the chain would never terminate.
		/// </summary>
		IFilterModel Predecessor {set;get;}
	}
}
