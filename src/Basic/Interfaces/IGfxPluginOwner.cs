/*
 * Declares what the owner of a graphics plugin exposes: image and presentation data arrays, a size
 * and a typed annotator lookup.
 */
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IGfxPluginOwner.
	/// </summary>
	public interface IGfxPluginOwner
	{
		object[]	ImageData			{get;}
		object[]	PresentationData	{get;}
		Size		Size				{get;}

		Annotator	GetAnnotator<Annotator>() where Annotator : class;
	}
}
