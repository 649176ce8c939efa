using System;
using System.Threading;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Async implements a simple class for handling asynchronous batches.
	/// </summary>
	public sealed class Async
	{
		/// <summary>
		/// No argument delegate.
		/// </summary>
		public delegate void Delegate();
		
		/// <summary>
		/// Single argument delegate.
		/// </summary>
		public delegate void DelegateArg (object arg);

		/// <summary>
		/// Private constructor; the class is used only through its static members.
		/// </summary>
		private Async()
		{
		}

		private static void Ready(IAsyncResult call)
		{
			// Do nothing.
		}

		/// <summary>
		/// Starts the asynchronous delegate.
		/// </summary>
		/// <param name="aDelegate">The delegate.</param>
		/// <param name="argument">The argument.</param>
		public static void Start(DelegateArg aDelegate, object argument)
		{
			// The delegate runs on a thread-pool thread with no callback, and EndInvoke is never
			// called. Any exception it throws is therefore never seen by the caller.
			aDelegate.BeginInvoke(argument, null, null);
		}

		/// <summary>
		/// Overload. Starts the asynchronous delegate.
		/// </summary>
		/// <param name="aDelegate">The delegate.</param>
		public static void Start(Delegate aDelegate)
		{
			aDelegate.BeginInvoke(null, null);
		}

		/// <summary>
		/// Starts the asynchronous delegate and wait.
		/// </summary>
		/// <param name="aDelegate">The delegate.</param>
		public static void StartAndWait(Delegate aDelegate)
		{
			AsyncCallback callback = new AsyncCallback(Ready);
			// EndInvoke blocks until the delegate completes and rethrows its exception on this
			// thread. Ready is just an empty completion callback.
			IAsyncResult result = aDelegate.BeginInvoke(callback, null);
			aDelegate.EndInvoke(result);
		}

		/// <summary>
		/// Tests AsyncBatch for code verification.
		/// </summary>
		public static void Test()
		{
			// Starts two concurrent runs, each of which logs once a second for about 30 seconds.
			string msg = "just an argument";
			Start(new DelegateArg(TestIt), msg);
			Start(new Delegate(TestIt));
		}

		private static void TestIt(object msg)
		{
			JLog.Info = msg;
			TestIt();
		}

		private static void TestIt()
		{
			// Each delegate run gets its own thread-pool thread here, so the name is set on that
			// thread.
			Thread.CurrentThread.Name = "Async Test Thread";
			JLog.Info = Thread.CurrentThread;
			for (int i = 0; i < 30; i++) 
			{
				Utils.Sleep(1000);
				JLog.Info = Thread.CurrentThread.Name;		
			}
			JLog.Info = Thread.CurrentThread.Name + " Done.";
		}
	}

}
