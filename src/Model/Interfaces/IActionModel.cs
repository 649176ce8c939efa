using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for IAction.
	/// </summary>
	public interface IActionModel : IModel
	{
		bool	Active			{set;get;}
		/// <summary>
		/// AutoDeactivate lets the action clear Active by itself.
		/// </summary>
		bool	AutoDeactivate	{set;get;}
	}
}
