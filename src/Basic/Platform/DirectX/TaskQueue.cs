using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

using _Log    = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using _Thread = System.Threading.Thread;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
  /// <summary>
  /// Implements a task queue.
  /// </summary>
  internal sealed class TaskQueue : IDisposable
  {

   #region Constants
   /// <summary>
   /// Follows the Invoke method to wakeup the invoking thread
   /// afer the preceeding task has executed.
   /// </summary>
   private delegate void WakeupDelegate ();

   /// <summary>
   /// The timeout (in ms) to wait for a task to finish executing.
   /// </summary>
   private const int          Timeout      = 5000;
   #endregion

   #region Fields
   /// <summary>
   /// The name of the queue.
   /// </summary>
   private readonly string    name;

   /// <summary>
   /// The queue of received tasks.
   /// </summary>
   private readonly Queue<System.Delegate> 
                              taskQueue    = new Queue<System.Delegate> ();
   /// <summary>
   /// The lock of object which is used to synchronized 
   /// the thread which is executing tasks.
   /// </summary>
   /// <remarks>
   /// This pattern ensures that exactely one thread is executing
   /// tasks at any given time.
   /// </remarks>
   private readonly object    excecuteLock = new object ();

   /// <summary>
   /// The Thread in which the tasks will be (potentially) executed.
   /// </summary>
   private _Thread            taskThread;

   /// <summary>
   /// The Thread executing the tasks.
   /// </summary>
   private _Thread            excecutionThread;

   /// <summary>
   /// The currently executed task.
   /// </summary>   
   private Delegate           executing;
   
   /// <summary>
   /// Specifies whether this object is disposed.
   /// </summary>
   private bool               disposed;
   #endregion

   #region Properties
   /// <summary>
   /// The name of the queue.
   /// </summary>
   public string Name 
   {
    get {return name;}
   }

   /// <summary>
   /// The number of queued tasks.
   /// </summary>
   public int Count 
   {
    get {return taskQueue.Count;} 
   }

   /// <summary>
   /// Specifies whether tasks have to be invoked in the task thread.
   /// </summary>
   public bool InvokeRequired 
   {
    // False when single-threaded, so every call then runs on the caller's thread.
    get {return taskThread != null && !_Thread.CurrentThread.Equals (taskThread);}
   }
   #endregion

   /// <summary>
   /// Instantiates a TaskQueue.
   /// </summary>
   /// <param name="aName">name of the task queue</param>
   /// <param name="multiThreaded">
   /// Specifies whether tasks will be posted in another thread.
   /// </param>
   public TaskQueue (string aName, bool multiThreaded)
   {
    name = aName;
    // Without a worker thread, BeginInvoke falls back to a synchronous Invoke.
    if (multiThreaded) 
    {
     taskThread            = new _Thread (TaskExecuter);
     taskThread.Name       = name + " TaskThread";
     // Background, so a queue that is never disposed does not keep the process alive.
     taskThread.IsBackground = true;
     taskThread.Start ();
    }
   }

   /// <summary>
   /// Executes the current task
   /// </summary>
   /// <param name="task">the task to execute</param>
   internal void Execute (Delegate task)
   {
    // The lock keeps tasks from running at the same time; the first thread to execute is recorded,
    // and a later thread is only logged, not refused.
    lock (excecuteLock) 
    {
     _Thread currentThread = _Thread.CurrentThread;

     if (excecutionThread == null) 
     {
      excecutionThread = currentThread;
     }

     if (!currentThread.Equals (excecutionThread))
     {
      _Log.JLog.Error = "Execution in wrong thread";
     }

     // DynamicInvoke wraps any exception the task throws in a TargetInvocationException.
     task.DynamicInvoke ();
    }
   }

   /// <summary>
   /// Queues the task for processing.
   /// </summary>
   /// <param name="task">the task to queue</param>
   /// <remarks>
   /// The caller will return immediately. 
   /// </remarks>
   public void BeginInvoke (Delegate task)
   {
    if (disposed) 
    {
     throw new InvalidOperationException ("Disposed");
    }

    // Single-threaded queues cannot defer work, so the task runs now and the caller blocks.
    if (taskThread == null) 
    {
     _Log.JLog.Error = "Only possible in a multithreaded environment";
     Invoke (task);
     return;
    }

    lock (taskQueue) 
    {
     taskQueue.Enqueue (task);
     // Wakes the worker if it is waiting on an empty queue.
     Monitor.Pulse (taskQueue);
    }
   }

   /// <summary>
   /// Queues the task for processing and waits.
   /// </summary>
   /// <param name="task">the task to qeueu</param>
   /// <remarks>
   /// The caller will block until the task has been processed.
   /// </remarks>
   public void Invoke (Delegate task)
   {
    if (disposed) 
    {
     throw new InvalidOperationException ("Disposed");
    }

    if (!InvokeRequired)
    {
     Execute (task);
     return;
    }

    // A fresh lock per call, so concurrent Invoke calls each wait for their own wakeup.
    object sync = new object ();
    WakeupDelegate wakeup = delegate () 
    {
     lock (sync) { Monitor.PulseAll (sync); }
    };

    // The sync lock is held while queuing, so the wakeup task cannot pulse before Monitor.Wait has
    // released the lock and started waiting.
    lock (sync)
    {   
     BeginInvoke (task);
     // the wake up task will finish execution
     BeginInvoke (wakeup);
     // After the timeout the caller goes on even if the task has not run; a slow task then still
     // runs later.
     if (!Monitor.Wait (sync, Timeout))
     {
      _Log.JLog.Info = "Invoke Timeout";
     } 
    }
   }

   /// <summary>
   /// The task executing thread method.
   /// </summary>
   private void TaskExecuter () 
   {
    NextTask ();
    // Dispose clears taskThread, which ends this loop after the current pass.
    while (taskThread != null) 
    {
     try 
     {
      while (executing != null)
      {
       Execute (executing);
       NextTask ();
      }
      lock (taskQueue) 
      {
       if (taskQueue.Count == 0) 
       {
        // The timed wait means the loop checks taskThread again at least every Timeout ms even
        // with no pulse.
        Monitor.Wait (taskQueue, Timeout);
       }
       NextTask ();
      }
     }
     catch (ThreadAbortException) 
     {
      _Log.JLog.Error  = "Thread Aborted";
      taskThread = null;
      // ResetAbort cancels the abort; taskThread is already null, so the loop ends normally.
      _Thread.ResetAbort ();
     }
     catch (Exception x) 
     {
      _Log.JLog.Error = x;
      // The failing task is dropped so the loop does not run it again; later queued tasks still
      // run.
      executing = null;
     }
    }
   }

   /// <summary>
   /// Takes the next task out of the queue
   /// </summary>
   private void NextTask ()
   {
    lock (taskQueue) 
    {
     if (taskQueue.Count > 0) 
     {
      executing = taskQueue.Dequeue ();
     }
     else
     {
      executing = null;  
     }
    }
   }

   /// <summary>
   /// Clears the task queue.
   /// </summary>
   public void Clear()
   {
    lock (taskQueue) 
    {
     // Discarded tasks never run, but queued wakeups are fired so that blocked Invoke callers
     // return.
     while (taskQueue.Count > 0) 
     {
      Delegate task      = taskQueue.Dequeue ();
      WakeupDelegate wad = task as WakeupDelegate;
      if (wad != null)
      {
       _Log.JLog.Info = "Unblock waiting delegates";
       wad.DynamicInvoke ();
      }
     }
    }
   }

   /// <summary>
   /// Disposes this instance.
   /// </summary>
   public void Dispose ()
   {
    if (!disposed)
    {
     if (taskThread != null) 
     {
      // teminate the thread
      lock (taskQueue) 
      {
       // Set under the queue lock and followed by a pulse so the waiting worker sees it right
       // away.
       taskThread = null;
       Monitor.Pulse (taskQueue);
      }
     }
     Clear ();
     // Set after Clear, so tasks queued during disposal are also drained.
     disposed = true;
    }
   }

   /// <summary>
   /// Provides a string representation of this instance.
   /// </summary>
   /// <returns>a string representation of this instance</returns>
   public override string ToString()
   {
    StringBuilder sb = new StringBuilder ();
    sb.AppendLine ("TaskQueue:"+Name);
    sb.AppendLine (taskThread != null ? 
      "MultiThreaded:" : "SingleThreaded");
    return sb.ToString ();
   }
 }
}
