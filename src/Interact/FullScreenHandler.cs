/*
 * Toggles a viewer in and out of a FullScreenForm. A double-click in a viewer whose parent is
 * already a FullScreenForm disposes that form, and a double-click with Alt+Ctrl held wraps the
 * viewer in a new one. Escape disposes the enclosing FullScreenForm.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
	using Zentevik.EvvaVex.Private.Viewing.Display.Interact;
	using Zentevik.EvvaVex.Private.Viewing.Display.View;
	using System;
	using System.Windows.Forms;

	public class FullScreenHandler : ViewAreaUIHandler
	{
		public override bool HandleEvent(System.Reflection.EventInfo info, EventArgs args)
		{
			bool result = false;

			if (info.Name == "DoubleClick")
			{
				Control viewer = FormUtil.FindParent((Control)UIPane,
					typeof(IViewer));
				Control parent = viewer != null ? viewer.Parent : null;

				// ModifierKeys must equal Alt|Control exactly, so Alt+Ctrl+Shift does not open
				// full screen. With no viewer found, parent is null and nothing happens.
				if (parent is FullScreenForm
					|| Control.ModifierKeys == (Keys.Alt | Keys.Control))
				{
					if (parent is FullScreenForm)
					{
						parent.Dispose();
					}
					else
					{
						// The new form is not stored here; it is found again later through
						// viewer.Parent or FindForm.
						new FullScreenForm(viewer);
					}

					result = true;
				}
			}
			else
			{
				if (info.Name == "KeyDown")
				{
					Control form = ((Control)UIPane).FindForm();
					if (form is FullScreenForm
						&& ((KeyEventArgs)args).KeyCode == Keys.Escape)
					{
						form.Dispose();
						result = true;
					}
				}
			}

			return result;
		}
	}
}
