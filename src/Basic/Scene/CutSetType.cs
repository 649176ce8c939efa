namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
	/// <summary>
	/// Summary description for CutSetType.
	/// </summary>
	public enum CutSetType
	{
		/// <summary>
		/// Selects whether cuts are combined by intersection or by union.
		/// </summary>
		Intersection, Union
	}
}
