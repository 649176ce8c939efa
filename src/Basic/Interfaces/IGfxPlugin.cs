namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for IGfxPlugin.
	/// </summary>
	public interface IGfxPlugin : IPrint
	{
		/// <summary>
		/// The owner supplies the image and presentation data the plugin prints against.
		/// </summary>
		IGfxPluginOwner	Owner {set;get;}
	}
}
