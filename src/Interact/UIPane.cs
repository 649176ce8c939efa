/*
 * Turns every WinForms input event on this overlay pane into an EventInfo/EventArgs pair.
 * DispatchEvent either queues the pair for a background dispatcher thread or handles it at once.
 * The dispatcher marshals each item back to the UI thread with Invoke. DispatchEventNow first
 * offers the event to the private debug handlers, then to HandleSelf or an overriding HandleEvent.
 * HandleSelf uses the handler installed in EventHandler, or else asks UITable for a default one.
 * Static switches shared by all instances control queueing, private events and default handlers.
 * The pane also keeps a cursor stack and marks the view area under it as dragged while a mouse
 * button is down.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Interact
{
	using System.Collections.Generic;
	using System;
	using System.Configuration;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Reflection;
	using System.Threading;
	using System.Windows.Forms;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	/// <summary>
	/// Summary description for UIPane.
	/// </summary>
	public class UIPane : GlassPane, IUIPane
	{
		private static bool allowPrivateEvents = false;
		private static bool disableForeignHandler = false;
		private static bool defaultHandlersEnabled = false;
		private static bool propagateEvents = false;
		/// <summary>
		/// Events go through the dispatcher thread by default; SynchronousUpdate is the inverse
		/// view of this flag.
		/// </summary>
		private static bool useDispatchTread = true;

		public static bool SynchronousUpdate
		{
			get { return !useDispatchTread; }
			set { useDispatchTread = !value;}
		}
		public static bool AllowPrivateEvents
		{
			get { return allowPrivateEvents; }
			set { allowPrivateEvents = value; }
		}
		public static bool DisableForeignHandler
		{
			get { return disableForeignHandler; }
			set { disableForeignHandler = value; }
		}
		public static bool DefaultHandlersEnabled
		{
			get { return defaultHandlersEnabled; }
			set { defaultHandlersEnabled = value; }
		}
		public static bool PropagateEvents
		{
			get { return propagateEvents; }
			set { propagateEvents = value; }
		}

		static int eventCount = 0;
		public static int EventCount
		{
			get { return eventCount; }
		}
		/// <summary>
		/// Reads the application settings once per process; a failure is logged rather than
		/// breaking type initialisation.
		/// </summary>
		static UIPane()
		{
			try
			{
				Config();
			}
			catch(Exception e)
			{
				JLog.Error = e;
			}
		}

		public IViewArea ViewArea
		{
			get
			{
                return this.Underlying as IViewArea;
			}
		}	

		public Matrix2D GetViewMatrix(string cluster)
		{
			IViewArea area = this.ViewArea;
            if (area != null)
            {
                return area.GetMatrix(cluster);
            }
			else 
			{
				return new Matrix2D();
			}
		}
		public IImagePlane GetProjectionPlane(string cluster)
		{
			IViewArea area = this.ViewArea;
			if(area!=null)
				return area.GetProjectionPlane(cluster);
			return null;
		}
		public Point ViewLocation
		{
			get
			{
                IViewArea area = this.ViewArea;
				// The view area's screen origin is converted into this pane's client coordinates.
				if(area!=null)
                    return this.PointToClient(((System.Windows.Forms.Control)area).PointToScreen(Point.Empty));
				else 
					return Point.Empty;
			}
		}

		private object eventHandler;
		public object EventHandler
		{
			get { return eventHandler; }
			// Installing a handler captures the mouse for this pane; clearing it releases the
			// capture.
			set { eventHandler = value; this.Capture = (eventHandler != null); }
		}

		public UIPane()
		{
			this.Enabled = true;

			this.cursorStack = new CursorStack();
		}

        public Point UIPaneToViewArea(Point pt)
        {
            // Subtracts the view area's offset: with the view at (10,20), pane point (15,25)
            // becomes (5,5).
            Point p = this.ViewLocation;
            return new Point(pt.X - p.X,
                             pt.Y - p.Y);
        }

        private void StartDragging()
        {
            this.Dragged = this.Underlying;
			// Only a view area is flagged and gets the message filter; any other underlying
			// control is just recorded in Dragged.
			if(this.Dragged is IViewArea)
			{
				((this.Dragged as IViewArea) as IViewArea).Dragged = true;
				MessageFilter.Activate();
				this.Invalidate();
			}
        }
        private void StopDragging()
		{
			if(this.Dragged is IViewArea)
			{
				MessageFilter.DeActivate();
				((this.Dragged as IViewArea) as IViewArea).Dragged = false;
				this.Invalidate();
			}
			this.Dragged = null;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			try
			{
				// Drag and drop can only be enabled on an STA thread, so AllowDrop is left off
				// elsewhere.
				if(System.Threading.Thread.CurrentThread.GetApartmentState()==ApartmentState.STA)
				{
					AllowDrop = true;
				}
			}
			catch(InvalidOperationException ioe)
			{
				JLog.Error = ioe;
			}
			base.OnHandleCreated (e);
		}


		/// <summary>Queue, up to the point of parallel threads,
		/// and synchronise the processng of all events occurring on this UIPane instance.
		/// </summary>
		#region Event queueing
		private void DispatchEvent(EventInfo info, EventArgs args)
		{
			if(isBeingDisposed)
				return;

			// DragEnter always bypasses the queue so that it runs on the calling STA thread.
			if(useDispatchTread && info.Name!="DragEnter")
			{
				// Lazy initialisation of event queue
				if(eventQueue==null)
				{
					eventQueue = new Queue<EventQueueItem>();
				}
				if(dispatchThread==null)
				{
					// Started lazily on the first queued event as a background thread, so it does
					// not keep the process alive.
					dispatchThread = new Thread(new ThreadStart(this.RunDispatcher));
					dispatchThread.Name = "DispatchThread";
					dispatchThread.IsBackground = true;
					dispatchThread.Start();
				}
				lock(eventQueue)
				{
					eventQueue.Enqueue(new EventQueueItem(info,args));
					// Wakes the dispatcher if it is waiting on the queue.
					Monitor.Pulse(eventQueue);
				}
			}
			else
			{
				/* To pass OnDrop events from the operating system
				to system components a sta thread is neccessary. For the
				DirectX issue, see MessageFilter. For DragEnter, see OnDrop
				in IconAgent.
				DragEnter is dispatched without the help of the DispatchThread
				to speed up the handling and to provide a sta thread.
				*/
				DispatchEventNow(new EventQueueItem(info,args));
			}
			eventCount++;
		}

		private void RunDispatcher()
		{
			while(dispatchThread!=null)
			{
				try
				{
					EventQueueItem item = null;
					lock(eventQueue)
					{
						if(eventQueue.Count>0)
						{
							// Consecutive events with the same name collapse to the newest one.
							// For example, a queue of MouseMove, MouseMove, MouseUp dispatches
							// only the second MouseMove in this pass and the MouseUp in the next.
							item = eventQueue.Dequeue();
							while(eventQueue.Count>0)
							{
								EventQueueItem nextItem = eventQueue.Peek();
								if(!nextItem.Info.Name.Equals(item.Info.Name))
									break;
								else
									item = eventQueue.Dequeue();
							}
						}
						else
						{
							// The one-second timeout lets the loop recheck dispatchThread, which
							// Dispose and synchronous mode set to null.
							Monitor.Wait(eventQueue,1000);
						}
					}
					if(item!=null && !isBeingDisposed)
						this.Invoke(new DispatchDelegate(this.DispatchEventNow), new object[] {item});
					// Switching to synchronous mode ends this loop after the current pass.
					if(!useDispatchTread)
						dispatchThread = null;
				}
				catch(ThreadAbortException)
				{
					dispatchThread = null;
					Thread.ResetAbort();
				}
				catch(Exception e)
				{
					JLog.Error = e;
				}
			}
		}

	
		/// <summary>
		/// Propagate Event to appropriate handler
		/// </summary>

		private void DispatchEventNow(EventQueueItem item)
		{
			if(isBeingDisposed)
				return;

			try
			{
				// Private handlers get the first chance; a true result stops the event there.
				if(!HandlePrivateEvents(item.Info,item.Args))
				{
					if(disableForeignHandler)
					{
						HandleSelf(item.Info,item.Args); 
					}
					else
					{
						this.HandleEvent(item.Info, item.Args);
					}
				}
			}
			catch(Exception e)
			{
				JLog.Error = e;
			}
		}
		#endregion Event queueing
		private bool HandlePrivateEvents(EventInfo info, EventArgs args)
		{
            // Debug private event handler
            // Hold shift, control and alt and double click in the upper left corner

			if(info.Name=="DoubleClick" 
				&& Control.ModifierKeys==(Keys.Shift | Keys.Control | Keys.Alt)
				)
			{
				Point cp = CursorPosition;
                // The first such double click within 5 pixels of the corner only enables private
                // events; later ones open the service handler.
                if (cp.X < 5 && CursorPosition.Y < 5)
                {
                    if (!allowPrivateEvents)
                    {
                        allowPrivateEvents = true;
                        return true;
                    }
                    else 
                    {
                        UIHandler serviceHandler = new ServiceHandler();
                        serviceHandler.UIPane = this;
                        return serviceHandler.HandleEvent(info, args);
                    }
                }
			}

			// DEBUGGING INSERT
			if(!allowPrivateEvents)
				return false;
			


			// Special HIK - Handle ctrl + l keydown event
            if (info.Name == "KeyDown"
                && Control.ModifierKeys == Keys.Control
                && ((System.Windows.Forms.KeyEventArgs)args).KeyCode == Keys.L)
            {
                Basic.ExternalTools.MAPUtilInvoke("ShowLoupe", FormUtil.GetTopOwner(this));
                return true;
            }


			// The full-screen handler is created once and then receives every remaining event
			// while private events are on.
			if(this.fullScreenHandler==null)
			{
				this.fullScreenHandler = new FullScreenHandler();
				this.fullScreenHandler.UIPane = this;
			}
			return this.fullScreenHandler.HandleEvent(info,args);
		}

		private bool HandleSelf(EventInfo info,EventArgs args)
		{
			if(!DefaultHandlersEnabled)
				return false;

			bool handled = false;
			try
			{
                // Check for existing handler
				if(this.EventHandler==null)
				{
                    // Default handler
					UIHandler handler = UITable.GetEventHandler(info,args);
					if(handler!=null)
					{
						handler.UIPane=this;
						handled = handler.HandleEvent(info,args);
					}
				}
				else
				{
					if(this.EventHandler is UIHandler)
					{
						handled = ((UIHandler)this.EventHandler).HandleEvent(info,args);
					}
					else
					{
						JLog.Error = new Msg("Unexpected eventHandler", this.EventHandler);
						// An installed handler of the wrong type is dropped so later events fall
						// back to UITable.
						eventHandler = null;
					}
				}
			}
			catch(Exception e)
			{
				JLog.Error = e;
				// A failing handler is uninstalled so that it does not keep receiving events.
				eventHandler = null;	// reset
			}
			return handled;
		}

		protected internal virtual bool HandleEvent(EventInfo info,EventArgs args)
		{
			return HandleSelf(info,args);
		}
		/*-------------------------------------------------------------
		 General methods
		 */
		public void PopCursor(object owner)
		{
			lock(cursorStack)
			{
				cursorStack.Pop(owner);
				// After popping, the cursor shown is the stack entry at index 0, or the saved
				// cursor once the stack is empty.
				if(cursorStack.Count>0)
				{
					Cursor = (Cursor) cursorStack[0];
				}
				else if(originalCursor!=null)
				{
					Cursor = originalCursor;
				}
			}
		}

		public void PushCursor(object owner, Cursor cursor)
		{
			lock(cursorStack)
			{
				// The cursor from before the first push is saved so PopCursor can restore it.
				if(cursorStack.Count==0)
				{
					originalCursor = Cursor;
				}
				Cursor = cursor;
				cursorStack.Push(owner,cursor);
			}
		}
		public override void Print(RenderEventArgs ev,System.Drawing.Color background)
		{
		}

        protected override void OnClick(EventArgs args)
        {
            this.Focus();
            EventInfo info = this.GetType().GetEvent("Click");
            this.DispatchEvent(info, args);
        }

        protected override void OnDoubleClick(EventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("DoubleClick");
            this.DispatchEvent(info, args);
        }

        protected override void OnDragOver(DragEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("DragOver");
            this.DispatchEvent(info, args);
        }

        protected override void OnDragEnter(DragEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("DragEnter");
            this.DispatchEvent(info, args);
        }

        protected override void OnDragLeave(EventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("DragLeave");
            this.DispatchEvent(info, args);
        }

        protected override void OnDragDrop(DragEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("DragDrop");
            this.DispatchEvent(info, args);
        }

        protected override void OnMouseEnter(EventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("MouseEnter");
            this.DispatchEvent(info, args);
        }

        protected override void OnMouseLeave(EventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("MouseLeave");
            this.DispatchEvent(info, args);
        }

        protected override void OnMouseHover(EventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("MouseHover");
            this.DispatchEvent(info, args);
        }

        protected override void OnMouseWheel(MouseEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("MouseWheel");
            this.DispatchEvent(info, args);
        }

        protected override void OnMouseDown(MouseEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("MouseDown");
            this.DispatchEvent(info, args);

            // Dragging starts after the MouseDown is dispatched; on MouseUp it stops before the
            // event is dispatched.
            this.StartDragging();
        }

        protected override void OnMouseUp(MouseEventArgs args)
		{
			EventInfo info = this.GetType().GetEvent("MouseUp");
			this.StopDragging();
			this.DispatchEvent(info, args);
		}

        protected override void OnMouseMove(MouseEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("MouseMove");
            this.DispatchEvent(info, args);
        }


        protected override void OnKeyDown(KeyEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("KeyDown");
            this.DispatchEvent(info, args);
        }

        protected override void OnKeyUp(KeyEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("KeyUp");
            this.DispatchEvent(info, args);
        }

        protected override void OnKeyPress(KeyPressEventArgs args)
        {
            EventInfo info = this.GetType().GetEvent("KeyPress");
            this.DispatchEvent(info, args);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Arrow keys and Delete are declared input keys so that they reach OnKeyDown instead
            // of moving the focus.
            return base.IsInputKey(keyData)
                || (keyData == Keys.Up)
                || (keyData == Keys.Left)
                || (keyData == Keys.Right)
                || (keyData == Keys.Down)
                || (keyData == Keys.Delete);
        }

        private bool isBeingDisposed = false;
		protected override void Dispose(bool disposing)
		{
			isBeingDisposed = true;
			if(!this.IsDisposed)
			{
                // Clearing the thread reference and pulsing the queue lets a waiting dispatcher
                // wake up and leave its loop.
                dispatchThread = null;
				if(eventQueue!=null)
				{
					lock(eventQueue)
					{
						eventQueue.Clear();
						Monitor.Pulse(eventQueue);
					}
				}
				eventHandler = null;
			}
			base.Dispose (disposing);
		}

		private Cursor originalCursor = null;
		private readonly CursorStack cursorStack;
        private Queue<EventQueueItem> eventQueue;
        private Thread dispatchThread;

		private UIHandler fullScreenHandler;

		private class EventQueueItem
		{
			public EventQueueItem(EventInfo inf, EventArgs arg)
			{
				info = inf;
				args = arg;
			}
			private readonly EventInfo info;
			public EventInfo Info
			{
				get{ return info;}
			}
			private readonly EventArgs args;
			public EventArgs Args
			{ 
				get {return args;}
			}
		}

		private delegate void DispatchDelegate(EventQueueItem item);

		private static void Config()
		{
			// Private events are enabled only when the setting is exactly "true"; a missing
			// setting keeps the current value.
			string a = ConfigurationManager.AppSettings["UIPane.allowPrivateEvents"];
			if(a!=null)
				allowPrivateEvents = a.Equals("true");

		}

	}
}
