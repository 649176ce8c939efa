/*
 * Hands out integer handles for byte buffers, registered by New in a shared table. Lock pins the
 * buffer and returns its address. Unlock hands the buffer to Cache and keeps only the key. Free
 * releases the buffer to ArrayFactory. Calls are expected in the order New, then Lock/Unlock
 * pairs, then Free.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
	internal class VVCAllocation
	{
		public static nint New(int size)
		{
			VVCAllocation vVCAllocation = new VVCAllocation(size);
			int uid;
			lock (allocations)
			{
				// Zero is skipped so a handle never equals IntPtr.Zero; for example, a counter
				// that reaches 0 moves on to 1.
				allocationCounter++;
				if (allocationCounter == 0)
				{
					allocationCounter++;
				}

				uid = allocationCounter;
				allocations.Add(uid, vVCAllocation);
			}
			return new IntPtr(uid);
		}

		public static nint Lock(IntPtr uid, out bool reallocated)
		{
			VVCAllocation vVCAllocation;
			lock (allocations)
			{
				vVCAllocation = (VVCAllocation)allocations[uid.ToInt32()];
			}
			return vVCAllocation.Lock(out reallocated);
		}

		public static void Unlock(IntPtr uid)
		{
			VVCAllocation vVCAllocation;
			lock (allocations)
			{
				vVCAllocation = (VVCAllocation)allocations[uid.ToInt32()];
			}
			vVCAllocation.Unlock();
		}

		public static void Free(IntPtr uid)
		{
			VVCAllocation vVCAllocation;
			lock (allocations)
			{
				vVCAllocation = (VVCAllocation)allocations[uid.ToInt32()];
				allocations.Remove(uid.ToInt32());
			}
			vVCAllocation.Free();
		}

		public static uint Available()
		{
			return uint.MaxValue;
		}

		internal VVCAllocation(int aSize)
		{
			size = aSize;
		}

		internal nint Lock(out bool reallocated)
		{
			// Locking an already pinned buffer returns the same address with reallocated false.
			if (handle.IsAllocated)
			{
				reallocated = false;
			}
			else
			{
				reallocated = false;
				Array array = null;
				// The key is set by Unlock. If Cache no longer returns the array, a new buffer is
				// created, and reallocated true tells the caller the earlier contents are gone.
				if (key != null)
				{
					array = (Cache.Remove(key) as Array);
					key = null;
				}
				if (array == null)
				{
					array = ArrayFactory.Create(typeof(byte), size);
					reallocated = true;
				}
				handle = System.Runtime.InteropServices.GCHandle.Alloc(array, System.Runtime.InteropServices.GCHandleType.Pinned);
			}
			return handle.AddrOfPinnedObject();
		}

		internal void Unlock()
		{
			if (!handle.IsAllocated)
			{
				return;
			}
			Array array = handle.Target as Array;
			key = Cache.Put(array);
			handle.Free();
		}

		internal void Free()
		{
			Array array = null;
			// A pinned buffer is unpinned first; otherwise it is taken back from Cache by key.
			if (handle.IsAllocated)
			{
				array = (handle.Target as Array);
				handle.Free();
			}
			else if (key != null)
			{
				array = (Cache.Remove(key) as Array);
			}
			if (array != null)
			{
				ArrayFactory.ReUse(array);
			}
			key = null;
		}

		private static System.Collections.Hashtable allocations = new System.Collections.Hashtable();

		private static int allocationCounter = 42;

		private int size;

		private System.Runtime.InteropServices.GCHandle handle;

		private object key;
	}
}
