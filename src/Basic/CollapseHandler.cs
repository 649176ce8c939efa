using System;
using System.Threading;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Defines a class used anywhere, where repative calls should be filtered
	/// to one.
	/// </summary>
	public sealed class CollapseHandler : IDisposable
	{
		private int collapsePeriod;
		/// <summary>
		/// Volatile so the unlocked null checks in Start and SyncHandler see writes made on other
		/// threads.
		/// </summary>
		private volatile WaitCallback callback;
		private volatile WaitCallback syncHandler;
		private readonly object handling = new object();
				
		/// <summary>
		/// Creates a CollapsHandler with a callback.
		/// </summary>
		/// <param name="aCallback">The callback.</param>
		public CollapseHandler(WaitCallback aCallback)
		{
			callback = aCallback;
		}

		#region Public methods

		/// <summary>
		/// Starts the collapsing callback.
		/// </summary>
		public void Start()
		{
			Start(-1);
		}
		
		/// <summary>
		/// Starts the collapsing callback.
		/// </summary>
		/// <param name="aCollapsePeriod">The collapse period in milliseconds. -1 is default.</param>
		public void Start(int aCollapsePeriod)
		{
			if (IsDisposed)
			{
				return;
			}
			
			collapsePeriod = aCollapsePeriod;
			// A period of 0 runs the callback synchronously on the caller's thread and bypasses
			// collapsing.
			if (collapsePeriod == 0) 
			{
				if (callback != null)
				{
					callback(null);
				}	
			} 
			else if (syncHandler == null) 
			{
				lock (this) 
				{
					if (syncHandler == null) 
					{
						syncHandler = SyncHandler;
						ThreadPool.QueueUserWorkItem(syncHandler);
					}
				}
			}
		}

		private void SyncHandler(object state) 
		{
			if (IsDisposed) 
			{
				return;
			}
			
			if (syncHandler == null) 
			{
				return;
			}
			
			// (Maybe) wait for other CollapseHandlers at other threads
			// to obtain their callbacks.
			lock (handling) 
			{
				if (collapsePeriod > 0)
				{
					Thread.Sleep(collapsePeriod);
				}
			}
			
			if (syncHandler == null) 
			{
				return;
			}
			
			// Create new.
			lock (this) 
			{
				// Cleared before the callback runs, so a Start arriving during the callback queues
				// a new item and is not lost.
				syncHandler = null;
			}
			
			// Obtain a local referance.
			lock (handling) 
			{
				WaitCallback cb = callback;
				if (cb != null)
				{
					try
					{
						cb(null);
					}
					catch (ObjectDisposedException ex)
					{
						JLog.Info = ex;
					}
					catch (Exception ex)
					{
						JLog.Error = ex;
					}
				}
			}
		}

		#region IDisposable Members

		/// <summary>
		/// Indicates if the object has been disposed.
		/// </summary>
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// See IDisposable.
		/// </summary>
		public void Dispose() 
		{
			Dispose(true);
		}
		
		#endregion

		private void Dispose(bool disposing) 
		{
			if (!IsDisposed) 
			{
				// Set before the fields are cleared, so a queued SyncHandler sees IsDisposed and
				// returns.
				IsDisposed = true;
				
				if (disposing) 
				{
					GC.SuppressFinalize(this);
				}
				
				lock (this) 
				{
					syncHandler = null;
					callback = null;
				}
			}	
		}

		#endregion Public methods

		/// <summary>
		/// Destructor for implicit Dispose.
		/// </summary>
		~CollapseHandler() 
		{
			Dispose(false);
		}
	}

}
