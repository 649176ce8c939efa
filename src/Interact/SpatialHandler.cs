/*
 * On KeyDown, F mirrors the image horizontally and R rotates it clockwise through the
 * transformation model. Both keys are marked handled; other keys and events return false.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Interact;

	using System.Reflection;
	using System.Windows.Forms;

	public class SpatialHandler : ViewAreaUIHandler
	{
		public override bool HandleEvent(EventInfo info, EventArgs args)
		{
			bool result = false;

			if (info.Name == "KeyDown")
			{
				KeyEventArgs key = (object)args as KeyEventArgs;
				ITransformationModel tmodel = GetTransformation(null);

				if (tmodel != null)
				{
					if (key.KeyCode == Keys.F)
					{
						tmodel.MirrorHorizontal();
						result = true;
						// Handled tells Windows Forms not to process the key further.
						key.Handled = true;
					}
					else if (key.KeyCode == Keys.R)
					{
						tmodel.RotateClockwise();
						result = true;
						key.Handled = true;
					}
				}
			}

			return result;
		}
	}
}
