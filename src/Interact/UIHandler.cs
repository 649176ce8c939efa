/*
 * Base for mouse and key handlers attached to a UI pane. Start records the pick point and
 * registers the handler as the pane's EventHandler. IsStarted checks that registration by
 * reference, and Stop restores the default cursor and clears it. Subclasses branch on IsStarted to
 * tell the first event of a drag from later ones.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Reflection;
	using System.Windows.Forms;

	public abstract class UIHandler
	{
		private IUIPane uiPane;
		private Point pickPoint;

		public Point PickPoint { get => this.pickPoint; set => this.pickPoint = value; }
		public IViewArea ViewArea => this.uiPane != null ? this.uiPane.ViewArea : null;

		public IUIPane UIPane { get => this.uiPane; set => this.uiPane = value; }

		public virtual void Start(EventArgs args)
		{
			if ((object)args is MouseEventArgs mouse)
			{
				this.PickPoint = new Point(mouse.X, mouse.Y);
			}
			else
			{
				// Without mouse arguments, Cursor.Position supplies screen coordinates rather than
				// pane coordinates.
				this.PickPoint = System.Windows.Forms.Cursor.Position;
			}

			this.uiPane.EventHandler = this;
		}

		public virtual void Stop()
		{
			this.Cursor = Cursors.Default;
			this.uiPane.EventHandler = null;
		}

		public bool IsStarted() => this.uiPane != null && object.ReferenceEquals(this.uiPane.EventHandler, this);

		/// <summary>
		/// Write-only; ignored when no pane is attached.
		/// </summary>
		protected Cursor Cursor { set { if (this.uiPane != null) ((Control)this.uiPane).Cursor = value; } }

		/// <summary>
		/// The default records the pick point from mouse arguments, logs the event name and returns
		/// false, meaning not handled.
		/// </summary>
		public virtual bool HandleEvent(EventInfo info, EventArgs args)
		{
			if (args is MouseEventArgs)
			{
				this.pickPoint = new Point(((MouseEventArgs)args).X, ((MouseEventArgs)args).Y);
			}

			bool result = false;

			try
			{
				Log.JLog.Info = "-HandleEvent-" + info.Name;
			}
			catch (Exception ex)
			{
				Log.JLog.Error = ex;
			}

			return result;
		}
	}
}
