namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using System.Windows.Forms;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


	/// <summary>
	/// Summary description for ZoomHandler.
	/// </summary>
	public class ZoomHandler : ViewAreaUIHandler
	{
		public override bool HandleEvent(System.Reflection.EventInfo info, EventArgs args)
		{
			bool handled = false;
			// The first event this handler gets starts the zoom and records the starting zoom and
			// fit size; later moves scale from these values, not from the current ones.
			if(!IsStarted())
			{
				Start(args);
				this.trafo = this.GetTransformation(null);
				if(this.trafo!=null)
				{
					initialZoom = this.trafo.ZoomFactor;
					initialFitSize = this.trafo.FitSize;
				}
				this.Cursor = Cursors.HSplit;
				handled = true;
			}
			else if(info.Name=="MouseUp")
			{
				Stop();
				handled = true;
			}
			else if(info.Name=="MouseMove")
			{
				MouseEventArgs mouseArgs = args as MouseEventArgs;
				Control control = (Control)this.ViewArea;
				if(control!=null && mouseArgs!=null && this.trafo!=null)
				{
					// Two screen heights give the ability to zoom 2x2
					// in both directions
					float scale = 2f/control.Height;
					float dy = mouseArgs.Y-this.PickPoint.Y;

					// Upper part of window, shrink object, lower, magnify.
					float z = (dy<0) ? 1-dy*scale : 1/(1+dy*scale);

					// Limit extreme values, the transforms occationally fails for plausability reasons.
					// Be generous nevertheless.
					float newZoom = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Bound(0.005f, this.initialZoom*z, 500f);
					this.trafo.ZoomFactor = newZoom;

					// There is a bug in fitsize, that makes it accumulate extreme values when zooming is used
					System.Drawing.SizeF fitSize = this.initialFitSize;
					fitSize.Width = Utils.Bound(0.05f,fitSize.Width/z,20f);
					fitSize.Height = Utils.Bound(0.005f,fitSize.Height/z,200f);
					this.trafo.FitSize = fitSize;

					handled = true;
				}
			}
			return handled;
		}

		public override void Stop()
		{
			this.trafo = null;
			base.Stop ();
		}

		ITransformationModel trafo=null;
		float initialZoom = 1;
		System.Drawing.SizeF initialFitSize = new System.Drawing.SizeF(1,1);

	}
}
