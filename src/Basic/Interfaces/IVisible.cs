namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IVisible.
	/// </summary>
	public interface IVisible
	{
		/// <summary>
		/// Visible can be both read and written by callers.
		/// </summary>
		bool Visible {set;get;}
	}
}
