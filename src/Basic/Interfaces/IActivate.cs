namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IActivate.
	/// </summary>
	public interface IActivate
	{
		/// <summary>
		/// Activates a component
		/// </summary>
		void		Activate	();
		/// <summary>
		/// Deactivates a component
		/// </summary>
		void		DeActivate	();
		/// <summary>
		/// Indicates whether a component is active or not
		/// </summary>
		bool		IsActive	();
	}
}
