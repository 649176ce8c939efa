using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Base of models and functions that report changes through the Change event. Each change
	/// issues a new time stamp. Changes are queued and merged by Collapse; they are delivered at once
	/// (Synchronous) or on a pool thread (ASynchronous). While State is Disabled they are held and
	/// delivered when it returns to Enabled; while Ignore they are dropped.
	/// </summary>
	public abstract class Notifier : INotifier
	{
		private TimeStamp timeStamp = TimeStamp.Next;
		private NotifierState state = NotifierState.Enabled;
		private List<object> pending = new List<object>();
		private CollapseHandler collapser;

		/// <summary>
		/// When set, each delivery logs the handlers it calls.
		/// </summary>
		public static bool LogCallbacks { get; set; }

		public event NotifierChangeHandler Change;

		public NotifierSyncMode SyncMode { get; set; }

		public NotifierState State
		{
			get
			{
				return state;
			}
			set
			{
				state = value;
				if (value == NotifierState.Enabled && pending.Count > 0)
				{
					Deliver();
				}
			}
		}

		/// <summary>
		/// Set while the object is being disposed; changes are then no longer delivered.
		/// </summary>
		protected bool Disposing { get; set; }

		public bool IsDisposed { get; private set; }

		#region INotifier Members

		public void Touch()
		{
			NotifyChange(null);
		}

		/// <summary>
		/// Delivers the pending changes on the caller's thread, unless State is Disabled.
		/// </summary>
		public void Flush()
		{
			object[] arguments;
			lock (pending)
			{
				if (state == NotifierState.Disabled || pending.Count == 0)
				{
					return;
				}
				arguments = pending.ToArray();
				pending.Clear();
			}
			NotifierChangeHandler handler = Change;
			if (handler == null)
			{
				return;
			}
			if (LogCallbacks)
			{
				JLog.Callback(this, handler, false);
			}
			foreach (object argument in arguments)
			{
				handler(this, argument);
			}
		}

		#endregion INotifier Members

		#region IConsolidate Members

		public virtual TimeStamp Consolidate()
		{
			lock (pending)
			{
				return timeStamp;
			}
		}

		public virtual void DeConsolidate()
		{
			lock (pending)
			{
				timeStamp = TimeStamp.Next;
			}
		}

		public virtual bool IsConsolidated(TimeStamp aTimeStamp)
		{
			lock (pending)
			{
				return timeStamp.Equals(aTimeStamp);
			}
		}

		#endregion IConsolidate Members

		/// <summary>
		/// A memberwise copy with no listeners, nothing pending and a new time stamp.
		/// </summary>
		public virtual object Clone()
		{
			Notifier clone = (Notifier)MemberwiseClone();
			clone.Change = null;
			clone.pending = new List<object>();
			clone.collapser = null;
			clone.timeStamp = TimeStamp.Next;
			clone.Disposing = false;
			clone.IsDisposed = false;
			return clone;
		}

		protected void NotifyChange()
		{
			NotifyChange(null);
		}

		/// <summary>
		/// Marks a change (new time stamp) and queues the argument for the listeners.
		/// </summary>
		protected virtual void NotifyChange(object argument)
		{
			DeConsolidate();
			if (Disposing || IsDisposed || state == NotifierState.Ignore)
			{
				return;
			}
			lock (pending)
			{
				Collapse(pending, argument);
			}
			if (state == NotifierState.Enabled)
			{
				Deliver();
			}
		}

		/// <summary>
		/// Merges an argument into the pending list; by default an equal one already pending absorbs
		/// it.
		/// </summary>
		protected virtual void Collapse(List<object> argumentList, object argument)
		{
			if (!argumentList.Contains(argument))
			{
				argumentList.Add(argument);
			}
		}

		private void Deliver()
		{
			if (SyncMode == NotifierSyncMode.Synchronous)
			{
				Flush();
				return;
			}
			CollapseHandler handler;
			lock (pending)
			{
				if (collapser == null)
				{
					collapser = new CollapseHandler(delegate { Flush(); });
				}
				handler = collapser;
			}
			handler.Start();
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				Disposing = true;
				IsDisposed = true;
				Change = null;
				if (disposing)
				{
					if (collapser != null)
					{
						collapser.Dispose();
					}
					GC.SuppressFinalize(this);
				}
			}
		}

		#endregion IDisposable Members

		~Notifier()
		{
			Dispose(false);
		}
	}
}
