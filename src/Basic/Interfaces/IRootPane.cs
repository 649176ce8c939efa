using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{ 
	/// <summary>
	/// Provides a root pane container, that can be used to
	/// place content objects (IContent pattern)
	/// </summary>
	public interface IRootPane
	{
		/// <summary>
		/// The glass pane is layered over the content pane.
		/// </summary>
		Control ContentPane { get; set;}
		Control GlassPane   { get; set;}
	}
}
