/*
 * Chooses a default UI handler for one event from its name, the mouse buttons held and the
 * modifier keys. Exact modifier matches are checked first. Ctrl+Alt mouse gestures are only a
 * fallback, and anything unmatched returns null.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using System.Reflection;
	using System.Windows.Forms;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	/// <summary>
	/// Summary description for UITable.
	/// </summary>
	/// 
	public sealed class UITable
	{
		private UITable()
		{
		}

		public static UIHandler GetEventHandler(EventInfo info,EventArgs args)
		{
			UIHandler handler = null;// no handler so far

			if(info.Name=="MouseDown")
			{  // delay to make mousedown, mouseup<->mouseclick and mousedown, mouseup, mousedown <-> dblclick distinguishable
				// A MouseDown is delayed by 100 ms before its handler is chosen.
				Basic.Utils.Sleep(100);
			}

			// Modifier comparisons are exact, so Ctrl+Alt with the left button skips these
			// branches and reaches the fallback below.
			if(info.Name=="MouseDown" && Control.MouseButtons==MouseButtons.Left && Control.ModifierKeys==0)
			{
				handler = new GfxHandler();
			}
			else if(info.Name=="MouseDown" && Control.MouseButtons==MouseButtons.Left && Control.ModifierKeys==Keys.Alt)
			{
				handler = new GfxHandler();
				// ConstructionType is static, so this choice applies to every GfxHandler, not just
				// this instance.
				GfxHandler.ConstructionType = typeof(GfxPolyLineModel);
			}

			else if(info.Name=="MouseDown" && Control.MouseButtons==MouseButtons.Right && Control.ModifierKeys==Keys.Alt)
			{
				handler = new GfxHandler();
				GfxHandler.ConstructionType = typeof(GfxMeasurementPointModel);
			}
				
			else if(info.Name=="MouseDown" && Control.MouseButtons==MouseButtons.Left && Control.ModifierKeys==Keys.Control)
			{
				handler = new PanHandler();
			}
			else if(info.Name=="MouseDown" && Control.MouseButtons==MouseButtons.Left && Control.ModifierKeys==Keys.Shift)
			{
				handler = new LutHandler();
			}
			else if(info.Name=="KeyDown" )
			{
				// Any KeyDown produces a handler: Ctrl gives spatial handling, all other keys go
				// to text editing.
				if(Control.ModifierKeys==Keys.Control )
				{
					handler = new SpatialHandler();
				}
				else
				{
					handler = new TextEditHandler();
				}
			}
			if(handler==null)
			{
				// The fallback needs exactly Ctrl+Alt; pressing both buttons zooms, the left
				// button pans and the right button adjusts the LUT.
				if(Control.ModifierKeys!=(Keys.Alt | Keys.Control))
					return null;

				if(info.Name=="MouseDown" && Control.MouseButtons==(MouseButtons.Left|MouseButtons.Right))
				{
					handler = new ZoomHandler();
				}
				else if(info.Name=="MouseDown" && Control.MouseButtons==MouseButtons.Left)
				{
					handler = new PanHandler();
				}
				else if(info.Name=="MouseDown" && Control.MouseButtons==MouseButtons.Right) 
				{
					handler = new LutHandler();
				}
			}
			return handler;
		}		
	}
}
