namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IFreeze.
	/// </summary>
	public interface IFreeze
	{
		/// <summary>
		/// Freeze can be both read and written by callers.
		/// </summary>
		bool	Freeze { set; get;}
	}
}
