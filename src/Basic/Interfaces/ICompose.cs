namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Objects requiring multiple steps when generating their content 
	/// can enable this interface to be seen as a whole.
	/// </summary>
	public interface ICompose
	{
		/// <summary>
		/// Composes a content, which usually takes a long time.
		/// </summary>
		void	Compose		();
		/// <summary>
		/// Decomposes the content, enforce update
		/// </summary>
		void	DeCompose	();

		/// <summary>
		/// Indicates if a content is already composed
		/// </summary>
		/// <returns>true or false</returns>
		bool	IsComposed	();
	}
}
