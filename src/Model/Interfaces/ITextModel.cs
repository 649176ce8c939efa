namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Model holding a text.
	/// </summary>
	public interface ITextModel : IModel
	{
		/// <summary>
		/// Text can be both read and written by callers.
		/// </summary>
		string	Text {set;get;}
	}
}
