using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces
{
	/// <summary>
	/// Summary description for INotifier.
	/// </summary>
	public interface INotifier : IConsolidate, IDisposable
	{
		NotifierSyncMode SyncMode { get; set; }
		NotifierState State { set; get; }
	
		/// <summary>
		/// Touch marks the notifier changed; Flush delivers pending changes, which matters in
		/// ASynchronous mode.
		/// </summary>
		void Touch();
		void Flush();

		/// <summary>
		/// Handlers receive the sender and a free-form argument whose type depends on the notifier.
		/// </summary>
		event NotifierChangeHandler Change;
	}
	/// <summary>
	/// Summary description for NotifierChangeHandler.
	/// </summary>
	public delegate void NotifierChangeHandler(object sender, object arg);
	/// <summary>
	/// Summary description for NotifierState.
	/// </summary>
	public enum NotifierState
	{
		/// <summary>
		/// Ignore is a third state distinct from Disabled, so do not treat State as a boolean.
		/// </summary>
		Enabled, Disabled, Ignore
	}
	/// <summary>
	/// Summary description for NotifierSync.
	/// </summary>
	public enum NotifierSyncMode
	{
		Synchronous, ASynchronous
	}
}
