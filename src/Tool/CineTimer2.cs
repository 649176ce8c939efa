using System;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
  /// <summary>
  /// Fires on the UI thread, so the handler never runs concurrently with itself; busy only guards
  /// against reentry from message pumping inside the callback.
  /// </summary>
  public class CineTimerForms : System.Windows.Forms.Timer, ICineTimer
  {
		#region ICineTimer Members
		public float FramesPerSecond
		{
			get	{ return fps; }
			set
			{ 
				fps = value;
				// Interval is in milliseconds; 10 fps gives 100 ms and a rate near zero gives
				// int.MaxValue.
				int interval = Compare.Equals(value, 0, 0.1f) ? int.MaxValue : (int)(1000f / value);
				if (interval != intervalMs)
				{
					intervalMs = interval;
					Interval = intervalMs;
				}
			}
		}

		public bool Skip
		{
			get { return skip; }
			set	{ skip = value;	}
		}
		#endregion


		private float fps;
		private bool skip;

		
		private int intervalMs = 1000;
		private CallBack callback;
    private bool busy;
		private int sheduled;
		private StopWatch stopWatch;

		public delegate void CallBack(int skip);

    public CineTimerForms(CallBack aCallback)
    {
      callback = aCallback;
    }

		public new void Start()
		{
			// Subscribes here and unsubscribes in Stop; calling Start twice without Stop would run
			// the handler twice per tick.
			Tick += new EventHandler(NextFramehandler);
			base.Start();
			stopWatch = new StopWatch();
		}

		public new void Stop()
		{
			base.Stop();
			Tick -= new EventHandler(NextFramehandler);
		}

    private void NextFramehandler(object sender, EventArgs e)
    {
			stopWatch.Start();
			sheduled++;
			// A reentrant tick only adds to the count; the outer loop runs it.
			if (busy) return;

      busy = true;
			do
			{
				try
				{
					int skip = 0;
          if(Skip)
          {
            // With 3 pending ticks the callback is told to skip 2 frames and a single pass is left
            // to run.
            skip = sheduled -1;
            sheduled = 1;
          }
          callback.DynamicInvoke(skip);
				}
				catch (Exception e2)
				{
					JLog.Error = e2;
				}
				finally
				{
					sheduled--;
				}
			} 
			while (sheduled > 0);
			busy = false;
		}
	}

  /// <summary>
  /// Fires on pool threads, so busy and the count are shared between threads without a lock.
  /// </summary>
  public class CineTimerTimers : System.Timers.Timer, ICineTimer
  {
		#region ICineTimer Members
		public float FramesPerSecond
		{
			get	{ return fps; }
			set
			{ 
				fps = value;
				int interval = Compare.Equals(value, 0, 0.1f) ? int.MaxValue : (int)(1000f / value);
				if (interval != intervalMs)
				{
					intervalMs = interval;
					Interval = intervalMs;
				}
			}
		}

		public bool Skip
		{
			get { return skip; }
			set	{ skip = value;	}
		}
		#endregion


		private float fps;
		private bool skip;

		
		private int intervalMs = 1000;
		private CallBack callback;
    private bool busy;
		private int sheduled;
		private StopWatch stopWatch;

		public delegate void CallBack(int skip);

    public CineTimerTimers(CallBack aCallback)
    {
      callback = aCallback;
    }

		public new void Start()
		{
			// Same pairing rule as the forms timer: each Start must be matched by Stop.
			Elapsed += new ElapsedEventHandler(NextFramehandler);
			base.Start();
			stopWatch = new StopWatch();
		}

		public new void Stop()
		{
			base.Stop();
			Elapsed -= new ElapsedEventHandler(NextFramehandler);
		}

    private void NextFramehandler(object sender, ElapsedEventArgs e)
    {
			stopWatch.Start();
			sheduled++;
			if (busy) return;

      busy = true;
			do
			{
				try
				{
					int skip = 0;
          if(Skip)
          {
            skip = sheduled -1;
            sheduled = 1;
          }
          callback.DynamicInvoke(skip);
				}
				catch (Exception e2)
				{
					JLog.Error = e2;
				}
				finally
				{
					sheduled--;
				}
			} 
			while (sheduled > 0);
			busy = false;
		}
	}
}
