namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// A list of images that is itself an image: the selected item.
	/// </summary>
	public interface IImageListModel : IImageModel, IOneOfListModel<IImageModel>
	{
	}
}
