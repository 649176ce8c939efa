namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IText.
	/// </summary>
	public interface IText
	{
		/// <summary>
		/// Text can be both read and written by callers.
		/// </summary>
		string Text { set; get; }
	}
}
