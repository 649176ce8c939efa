using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IIntegerModel.
	/// </summary>
	public interface IIntegerModel : IModel
	{
		/// <summary>
		/// Value can be both read and written by callers.
		/// </summary>
		int	Value {set;get;}
	}
}
