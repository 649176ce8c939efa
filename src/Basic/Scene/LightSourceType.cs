namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
	/// <summary>
	/// Summary description for LightSourceType.
	/// </summary>
	public enum LightSourceType
	{
		/// <summary>
		/// Parallel light has one direction everywhere, while diverging light spreads from a point.
		/// </summary>
		Parallel, Diverging
	}
}
