/*
 * Tries to recover from an OutOfMemoryException by releasing held memory in escalating steps, and
 * rethrows once nothing is left to release. Repeated failures with the same allocation stamp
 * advance a retry level kept between calls, so each retry frees more: half the trash, then all of
 * it, then half the cache, then all of it.
 */
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory
{
  public static class OutOfMemoryHandler
  {
	static OutOfMemoryHandler()
	{
	  busy = false;
	  retry = 0;
	  previousAllocationStamp = TimeStamp.Undefined;
	}

	public static void Handle(OutOfMemoryException oom, TimeStamp allocationStamp)
	{
	  // busy is read outside the lock, so a concurrent call only logs, waits 50 ms and returns
	  // without freeing anything.
	  if (busy)
	  {
		Log.JLog.Info = "Out of memory handling BUSY!!!";
		Utils.Sleep(50);
		return;
	  }
	  HandleIt(oom, allocationStamp);
	}

	private static void HandleIt(OutOfMemoryException oom, TimeStamp allocationStamp)
	{
	  lock (typeof (OutOfMemoryHandler))
	  {
		busy = true;
		try
		{
		  // update retry counter
		  if (allocationStamp.Equals(previousAllocationStamp))
		  {
			retry++;
		  }
		  else
		  {
			previousAllocationStamp = allocationStamp;
			retry = 0;
		  }

		  Log.JLog.Info = "Out of memory: " + retry + ":" + MemoryManager.MemoryUsage;

		  // always flush garbage
		  Garbage.Flush();

		  // invalidate memory
		  switch (retry)
		  {
			case 0:
			  if (Trash.Flush(0.5f))
			  {
				break;
			  }
			  ++retry;
			  // A step that frees nothing falls through to the next step in the same call. For
			  // example, with an empty trash, level 0 moves on to level 2, and if
			  // Cache.Flush(0.5f) succeeds, the next call with that stamp starts at level 3.
			  goto case 1;

			case 1:
			  if (Trash.Flush(1))
			  {
				break;
			  }
			  ++retry;
			  goto case 2;

			case 2:
			  if (Cache.Flush(0.5f))
			  {
				break;
			  }
			  ++retry;
			  goto case 3;

			case 3:
			  if (Cache.Flush(1))
			  {
				break;
			  }
			  ++retry;
			  goto default;

			default:
			  // no more memory to flush, throw oom
			  Log.JLog.Info = "OutOfMemoryException cannot be handled.\n" + MemoryManager.Info;
			  retry = 0;
			  previousAllocationStamp = TimeStamp.Undefined;
			  Log.JLog.Error = oom;
			  throw oom;
		  }
		  GC.Collect();
		}
		finally
		{
		  busy = false;
		}
	  }
	}

	#region variables ...

	private static bool busy;

	private static TimeStamp previousAllocationStamp;

	private static int retry;

	#endregion variables
  }
}
