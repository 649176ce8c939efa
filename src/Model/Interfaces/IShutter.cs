namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Marks a graphic that masks the image outside its shape.
	/// </summary>
	public interface IShutter
	{
	}
}
