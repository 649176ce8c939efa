/*
 * Runs a callback at a set frame rate from a System.Threading.Timer, handing each tick to the
 * thread pool. Ticks that arrive while the callback is still running are not run in parallel. They
 * are counted in sheduled and passed on in one later call as a tick count, so a slow callback sees
 * fewer calls, each carrying more ticks.
 */
using System;
using System.Threading;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
  public class CineTimer : IDisposable
  {
		public float FramesPerSecond
		{
			get	{ return fps; }
			set
			{ 
				fps = value;
				// A rate that Compare.Equals finds within 0.1 of zero pushes the next tick
				// int.MaxValue ms away. Otherwise the interval is 1000/fps, so 25 fps gives 40 ms.
				int interval = Compare.Equals(value, 0, 0.1f) ? int.MaxValue : (int)(1000f / fps);
				if (interval != intervalMs)
				{
					intervalMs = interval;
					lock (this)
					{
						// There is no timer before Start, so a rate set earlier takes effect when
						// Start builds the timer from intervalMs.
						if (timer != null)
						{
							JLog.Info = fps + " / " + intervalMs;
							timer.Change(intervalMs, intervalMs);
						}
					}
				}
			}
		}
		private float fps;
		
		private int intervalMs = 1000;
		private Timer timer;
		private CallBack callback;
    private bool busy;
		private int sheduled;

		public delegate void CallBack(int ticks);

    public CineTimer(CallBack aCallback)
    {
      callback = aCallback;
    }

		public void Start()
		{
			lock (this)
			{
				if (timer == null) timer = new Timer(TimerHandler, null, intervalMs, intervalMs);
			}
		}

		public void Stop()
		{
			lock (this)
			{
				if (timer != null)
				{
					timer.Dispose();
					timer = null;
				}
			}
		}
		
		public void Dispose()
		{
			Stop();
			callback = null;
		}

    private void TimerHandler(Object obj)
    {
			ThreadPool.QueueUserWorkItem(HandleTick);
		}

    private void HandleTick(Object obj)
    {
			Interlocked.Increment(ref sheduled);

			lock (this)
			{
				// A tick that arrives during a run leaves only its increment behind, and the
				// running loop below collects it.
				if (busy) return;
				busy = true;
			}
			try
			{
				bool again;
				do
				{
					try
					{
						int nRun = sheduled;
            // This leaves 1 in sheduled for the decrement in finally. With 3 ticks pending, the
            // callback gets 3 and sheduled falls back to 0. If 2 ticks come in during the
            // callback, it ends at 2, so again is true and the next pass gets 2.
            Interlocked.Add(ref sheduled, -nRun +1);
	          callback.DynamicInvoke(nRun);
					}
					catch (Exception e)
					{
						JLog.Error = e;
					}
					finally
					{
            again = Interlocked.Decrement(ref sheduled) > 0;
					}
				} 
				while (again);
			}
      finally
      {
        busy = false;
      }
		}
	}
}
