namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Marks the geometry a scene is viewed through (frame, cone or ribbon).
	/// </summary>
	public interface IViewGeometry
	{
	}
}
