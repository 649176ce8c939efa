using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IImageFormat.
	/// </summary>
	public interface IImageFormat
	{
		/// <summary>
		/// Depth is passed together with the image type and is not derived from it.
		/// </summary>
		void	SetImageFormat	(ImageType imageType, int depth);
	}
}
