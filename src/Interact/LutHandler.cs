/*
 * Adjusts LUT contrast and brightness by dragging. The first event starts the handler and records
 * the starting values. The first move past a 2-pixel dead band locks the mode: mostly horizontal
 * movement changes contrast, and mostly vertical movement changes brightness. Each later move
 * recomputes from the starting values and the total offset from PickPoint until MouseUp.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Interact;

	using System.Windows.Forms;

	public class LutHandler : ViewAreaUIHandler
	{
		private const int MODE_NONE = 0;
		private const int MODE_BRIGHTNESS = 1;
		private const int MODE_CONTRAST = 2;

		private float initialContrast;
		private float initialBrightness;
		private int mode;

		public override bool HandleEvent(System.Reflection.EventInfo info, EventArgs args)
		{
			bool result = false;

			if (!IsStarted())
			{
				Start(args);
				ILutModel lmodel = GetLut(null);
				if (lmodel != null)
				{
					initialContrast = lmodel.Contrast;
					initialBrightness = lmodel.Brightness;
				}

				mode = MODE_NONE;
				Cursor = Cursors.Cross;
				result = true;
			}
			else if (info.Name == "MouseUp")
			{
				Stop();
				result = true;
			}
			else
			{
				if (info.Name == "MouseMove")
				{
					Control viewArea = (Control)ViewArea;
					ILutModel lmodel = GetLut(null);
					MouseEventArgs mouse = (object)args as MouseEventArgs;
					if (mouse != null && lmodel != null)
					{
						float ydiff = mouse.X - PickPoint.X;
						float xdiff = mouse.Y - PickPoint.Y;

						// The mode is chosen only once per drag; inside the dead band it stays
						// MODE_NONE and nothing changes.
						if (mode == MODE_NONE)
						{
							if (Math.Abs(ydiff) > Math.Abs(xdiff) + 2)
							{
								mode = MODE_CONTRAST;
								Cursor = Cursors.VSplit;
							}
							else if (Math.Abs(xdiff) > Math.Abs(ydiff) + 2)
							{
								mode = MODE_BRIGHTNESS;
								Cursor = Cursors.HSplit;
							}
							else
							{
								mode = MODE_NONE;
							}
						}

						if (mode == MODE_CONTRAST)
						{
							// A drag the full view width changes contrast by 1. With positive
							// starting contrast the step shrinks by 5c+1. Example: c=0.2 in a
							// 400-pixel view gives 200/800 = 0.25, and the result is clamped to
							// ±0.99.
							float scaleFactor = 1 / (float)viewArea.Width;
							if (initialContrast > 0)
							{
								scaleFactor /= 5 * initialContrast + 1;
							}

							float newContrast = Utils.Bound(-0.99f,
									initialContrast + ydiff * scaleFactor, 0.99f);
							// ContrastStretch is cleared before each manual value is written.
							lmodel.ContrastStretch = false;
							lmodel.Contrast = newContrast;
						}
						else
						{
							if (mode == MODE_BRIGHTNESS)
							{
								float scaleFactor = 1 / (float)viewArea.Height;
								if (initialContrast > 0)
								{
									scaleFactor /= 5 * initialContrast + 1;
								}

								// Moving up (smaller Y) raises brightness unless the LUT is
								// inverted, which flips the sign.
								float signedydiff = lmodel.Invert ? xdiff : -xdiff;
								float newBrightness = Utils.Bound(-0.99f,
										initialBrightness + signedydiff * scaleFactor, 0.99f);
								lmodel.ContrastStretch = false;
								lmodel.Brightness = newBrightness;
							}
						}
					}
				}
			}

			return result;
		}
	}
}
