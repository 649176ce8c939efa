/*
 * A pane that holds an event handler object, exposes its view area and converts pane points into
 * view-area coordinates.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	/// <summary>
	/// Summary description for IUIPane.
	/// </summary>
	public interface IUIPane
	{
		object			EventHandler {set;get;}
		IViewArea		ViewArea {get;}

		Point	UIPaneToViewArea (Point pt);
	}
}
