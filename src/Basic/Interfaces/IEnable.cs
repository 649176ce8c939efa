namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IEnable.
	/// </summary>
	public interface IEnable
	{
		/// <summary>
		/// Enabled can be both read and written by callers.
		/// </summary>
		bool	Enabled { set; get; }
	}
}
