namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IName.
	/// </summary>
	public interface IName
	{
		/// <summary>
		/// Name can be both read and written by callers.
		/// </summary>
		string	Name { set; get;}
	}
}
