namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Provides the interface for an object that can bitblt it's contents
	/// </summary>
	public interface IBlit
	{
		bool	Blitable	{ get; }

		/// <summary>
		/// Callers are expected to check Blitable before composing through this path.
		/// </summary>
		void	Compose		(RenderEventArgs ev);
	}
}
