/*
 * An image model that joins a pixel map, the geometry of its image plane, a frame of reference and
 * an identifier, and adds an image type and a region of interest.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
	/// <summary>
	/// Summary description for ImageModel.
	/// </summary>
	public interface IImageModel : IModel, Zentevik.EvvaVex.Private.Interfaces.Viewing.Display.IUID, IPixMap, IImagePlane, IFrameOfReference
	{
		ImageType		ImageType {get;}
		Rectangle		RegionOfInterest {get;set;}
		/// <summary>
		/// Init takes a separate pixel map and image type, even though the model is itself an
		/// IPixMap.
		/// </summary>
		void			Init(IPixMap pixmap, ImageType imageType);
	}
}
