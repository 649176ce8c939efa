namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for ISelect.
	/// </summary>
	public interface ISelect
	{
		/// <summary>
		/// Selectable governs whether Selected may be set.
		/// </summary>
		bool		Selected	{ set; get; }
		bool		Selectable	{ set; get; }
	}
}
