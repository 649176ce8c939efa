/*
 * Hands out primitive arrays and keeps a pool of released ones to cut allocation, and adds helpers
 * to resize, concatenate, fill and copy arrays. Create first asks
 * MemoryManager.PrimitiveArrayFactory when one is set. Otherwise Find searches the pool that ReUse
 * fills, grouped by GroupIndex of the length, and Create allocates only on a miss. Pooled arrays
 * are held through weak references, so the collector can still reclaim them, and every pool access
 * locks on typeof(ArrayFactory). Create retries after OutOfMemoryException through
 * OutOfMemoryHandler, and the copy helpers send large copies to IppWrapper or split native copies
 * across threads.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory
{
	using System;
	using System.Collections.Generic;
	using System.Collections;
	using System.Runtime.InteropServices;
	using System.Security;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

	public sealed class ArrayFactory : Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.MemoryManager
	{
		/// <summary>
		/// Counted in elements, not bytes. ReUse drops and Find skips arrays shorter than this, so
		/// small arrays are always freshly allocated.
		/// </summary>
		private static int  minimumReUseSize          = 256;
		/// <summary>
		/// Maps a GroupIndex value to weak references of released arrays whose lengths fall in that
		/// group. An entry is handed out only if its length and element type match the request
		/// exactly.
		/// </summary>
		private static readonly Dictionary<long, List<WeakReference>>
			sizeGroups = new Dictionary<long, List<WeakReference>>();

		private static bool enabled = true;

		public static bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
				// Disabling empties the pool at once. While disabled, ReUse ignores arrays and
				// Find returns null.
				if(!enabled)
				{
					Flush();
				}
			}
		}

		public static int MinimumReUseSize
		{
			get
			{
				return minimumReUseSize;
			}
			set
			{
				minimumReUseSize = value;
			}
		}
		/// <summary>
		/// The default of 1 keeps Copy(IntPtr, IntPtr, long) single-threaded. Values above 1 enable
		/// CopyMT for copies over 1,000,000 bytes.
		/// </summary>
		private static int nrOfCopyThreads = 1;

		public static int NrOfCopyThreads
		{
			set
			{
				nrOfCopyThreads = value;
			}
			get
			{
				return nrOfCopyThreads;
			}
		}
		/// <summary>
		/// Copies of at most this many elements use Array.Copy even when IppWrapper is enabled.
		/// </summary>
		private const int MinimumIppCopyThreshold = 1024;                                                                 

		private ArrayFactory()
		{
		}

	
		/// <summary>
		/// Supports byte, sbyte, short, ushort, int, uint, long, float and double. Other element
		/// types throw ArgumentException, which is not retried. An array taken from the pool is not
		/// cleared, so it still holds whatever its last user wrote.
		/// </summary>
		public static Array Create(Type c, long size)
		{
			int exceptionCount = 0;
			TimeStamp ts = TimeStamp.Undefined;
			Array array;
			while(true)
			{
				try
				{
					// Reset on each pass so that every OutOfMemoryException gets a fresh
					// TimeStamp.Next for the handler.
					ts = TimeStamp.Undefined;
					// With an external factory set, allocation and pooling are left entirely to it
					// and the local pool is bypassed.
					if(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.MemoryManager.PrimitiveArrayFactory != null) {
						array = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.MemoryManager.PrimitiveArrayFactory.GetArray(size, c);
					} else {
						array = Find(c, size);
						if(array == null)
						{
							if(c == typeof(byte))
							{
								array = new byte[size];
							}
							else if(c == typeof(sbyte))
							{
								array = new sbyte[size];
							}
							else if(c == typeof(short))
							{
								array = new short[size];
							}
							else if(c == typeof(ushort))
							{
								array = new ushort[size];
							}
							else if(c == typeof(int))
							{
								array = new int[size];
							}
							else if(c == typeof(uint))
							{
								array = new uint[size];
							}
							else if(c == typeof(long))
							{
								array = new long[size];
							}
							else if(c == typeof(float))
							{
								array = new float[size];
							}
							else if(c == typeof(double))
							{
								array = new double[ size];
							}
							else
							{
								throw new ArgumentException("Not supported:" + c.FullName);
							}
						}
					}
					break;
				}
				catch(OutOfMemoryException e)
				{
					if(!ts.Defined)
					{
						ts = TimeStamp.Next;
					}
					try
					{
						// Up to 30 failures are passed to OutOfMemoryHandler before the next
						// attempt. The 31st rethrows the original exception, which the inner catch
						// logs with type and size before it leaves Create.
						if(++exceptionCount > 30)
						{
							throw;
						}
						OutOfMemoryHandler.Handle(e, ts);
					}
					catch(OutOfMemoryException)
					{
						JLog.Error = "OutOfMemory while allocating: " + c
							+ " size:" + size;
						throw;
					}
				}
			}
			return array;
		}

	
		/// <summary>
		/// The clone has the same element type and length as the source. It may come from the pool,
		/// so it relies on Array.Copy overwriting every element.
		/// </summary>
		public static Array Clone(Array array)
		{
			Type etype = array.GetType().GetElementType();
			long arraySize = array.LongLength;
			Array cloneArray = Create(etype, arraySize);
			Array.Copy(array, 0, cloneArray, 0, arraySize);
			return cloneArray;
		}

		/// <summary>
		/// Precondition: the caller must stop using the array after this call and must not pass the
		/// same array twice, because each call adds another reference that Find can hand out again.
		/// </summary>
		public static void ReUse(Array array)
		{
			if(!enabled)
			{
				return;
			}

			if(array.Length < MinimumReUseSize)
			{
				return;
			}

			lock(typeof(ArrayFactory))
			{
				if(Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.MemoryManager.PrimitiveArrayFactory != null) {
					Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.MemoryManager.PrimitiveArrayFactory.PutArray(array);
				} else {
					long l = GroupIndex(array.LongLength);
					if(!sizeGroups.ContainsKey(l))
					{
						sizeGroups[l] = new List<WeakReference>();
					}
					List<WeakReference> arrayList = sizeGroups[l];
					// Uses a weak reference without resurrection tracking, so a pooled array that
					// nothing else holds can still be collected; Find then prunes its entry.
					WeakReference r = new WeakReference(array, false);
					arrayList.Add(r);
				}
			}
		}

		/// <summary>
		/// Counts the octal digits of size. For example, 256 shifts to 32, 4 and 0, giving 3, while
		/// 512 gives 4. So group 3 holds lengths 64 to 511, and each group spans a factor of eight.
		/// </summary>
		private static long GroupIndex(long size)
		{
			int l = 0;
			for(; size > 0; size >>= 3)
			{
				l++;
			}
			return l;
		}

		// null if not found
		private static Array Find(Type c, long size)
		{
			// Mirrors the checks in ReUse, so requests that could never match return without
			// taking the lock.
			if(!enabled)
			{
				return null;
			}

			if(size < MinimumReUseSize)
			{
				return null;
			}

			Array entry = null;
			lock(typeof(ArrayFactory))
			{
				long gi = GroupIndex(size);
				if(!sizeGroups.ContainsKey(gi))
				{
					return null;
				}
				List<WeakReference> arrayList = sizeGroups[gi];
				List<WeakReference> toDelete  = new List<WeakReference>();
				foreach(WeakReference r in arrayList)
				{
					try
					{
						// Target is read first and IsAlive checked after it, because the array may
						// be collected in between. An InvalidOperationException is also treated as
						// a dead entry.
						entry = r.Target as Array;
						if(!r.IsAlive)
						{
							entry = null;
						}
					}
					catch(InvalidOperationException)
					{
						entry = null;
					}
					if(entry == null)
					{
						toDelete.Add(r);
					}
					else if(entry.LongLength == size && c == entry.GetType().GetElementType())
					{
						// Removing inside foreach is tolerated only because break follows at once,
						// before the enumerator advances again.
						arrayList.Remove(r);
						break;
					}
					// Clears non-matching live entries so that only a match leaves the loop as the
					// result.
					entry = null;
				}
				// Dead references found before the match are pruned here, because removing them
				// inside the loop would invalidate the enumerator.
				foreach(WeakReference wr in toDelete)
				{
					arrayList.Remove(wr);
				}
				return entry;
			}
		}

		public static bool IsPrimitive(Array array)
		{
			// This test decides which arrays Resize takes from the pool and which values Cache
			// hands back to ArrayFactory.ReUse through AsPrimitiveArray.
			return array is byte[] || array is short[] || array is int[] || array is long[] || array is float[] || array is double[];
		}

		/// <summary>
		/// The result holds the first min(old, new) elements. For example, 5 elements resized to 3
		/// keeps the first 3. For primitive arrays the new array may come from the pool, so
		/// elements past the copied range keep stale values rather than zeros. A copy failure is
		/// logged and the partly filled array is still returned.
		/// </summary>
		public static Array Resize(Array array, long newSize)
		{
			Array newArray = null;
			Type t = array.GetType().GetElementType();
			long arraySize = array.LongLength;
			if(IsPrimitive(array))
			{
				try
				{
					newArray = Create(t, newSize);
				}
				catch(ArgumentException)
				{
					newArray = null;
				}
			}
			if(newArray == null)
			{
				// Used for non-primitive element types, or when Create rejects the type.
				// CreateInstance gives a freshly zeroed or null-filled array.
				newArray = Array.CreateInstance(t, new long[]{newSize});
			}
			try
			{
				Array.Copy(array, 0, newArray, 0, Math.Min(arraySize, newSize));
			}
			catch(Exception e)
			{
				JLog.Error = e;
			}
			return newArray;
		}

	
		/// <summary>
		/// The element type comes from the first element's runtime type, so later elements must be
		/// assignable to it or SetValue throws. Null and empty lists give null, not an empty array.
		/// </summary>
		public static Array ToArray(IList list)
		{
			if(list == null)
			{
				return null;
			}
			int size = list.Count;
			if(size == 0)
			{
				return null;
			}
			Type resultType = list[0].GetType();
			Array array = Array.CreateInstance(resultType, size);
			for(int i = 0; i < size; i++)
			{
				array.SetValue(list[i], i);
			}
			return array;
		}

	
		/// <summary>
		/// Taking the element type from the caller lets lists of mixed runtime types convert, as
		/// long as every element fits resultType.
		/// </summary>
		public static Array ToArray(IList list, Type resultType)
		{
			if(list == null)
			{
				return null;
			}
			int size = list.Count;
			if(size == 0)
			{
				return null;
			}
			Array array = Array.CreateInstance(resultType, size);
			for(int i = 0; i < size; i++)
			{
				array.SetValue(list[i], i);
			}
			return array;
		}

	
		/// <summary>
		/// If either side is null or empty, the other array itself is returned, not a copy; if both
		/// are, array2 is returned. Otherwise array1 is resized to s1 + s2 and array2 is copied
		/// after it. For example, lengths 3 and 2 give a 5-element array with array2 at indices 3
		/// and 4.
		/// </summary>
		public static Array Concatenate(Array array1, Array array2)
		{
			if(array1 == null || array1.Length == 0 || array2 == null || array2.Length == 0)
			{
				return (array1 == null || array1.Length == 0) ? array2 : array1;
			}
			Array resultArray;
			Type elementType = array1.GetType();
			if(elementType.IsArray)
			{
				long s1 = array1.LongLength, s2 = array2.LongLength;
				resultArray = Resize(array1, s1 + s2);
				try
				{
					Array.Copy(array2, 0, resultArray, s1, s2);
				}
				catch(Exception e)
				{
					JLog.Error = e;
				}
			}
			else
			{
				throw new ArgumentException("Not supported:" + elementType.FullName);
			}
			return resultArray;
		}

	
		/// <summary>
		/// Works only for arrays whose runtime type casts to object[], that is, arrays of reference
		/// types. The array grows by one and the element goes last.
		/// </summary>
		public static Array AddElement(Array array, object element)
		{
			int l = array.Length;
			array = Resize(array, l + 1);
			((object[]) array)[l] = element;
			return array;
		}

	
		/// <summary>
		/// Matches by reference identity and removes only the first match. An absent element throws
		/// ArgumentException.
		/// </summary>
		public static Array RemoveElement(Array array, object element)
		{
			int l = array.Length;
			for(int i = 0; i < l; i++)
			{
				if(object.ReferenceEquals(((object[]) array)[i], element))
				{
					return RemoveElement(array, i);
				}
			}
			throw new ArgumentException("element not present in array:" + Utils.Id(element))
				;
		}

	
		public static Array RemoveElement(Array array, int index)
		{
			int aSize = array.Length;
			if(index >= aSize)
			{
				throw new IndexOutOfRangeException(index + " >= " + aSize);
			}
			// Shifts the tail left in place, so the input array is changed before the shorter copy
			// is made. For example, [a,b,c,d] with index 1 gives mSize 2, the array becomes
			// [a,c,d,d], and Resize to 3 returns [a,c,d].
			int mSize = aSize - index - 1;
			if(mSize > 0)
			{
				Array.Copy(array, index + 1, array, index, mSize);
			}
			array = Resize(array, aSize - 1);
			return array;
		}


		public static void Fill(sbyte[] array, sbyte val)
		{
			// The cast through object works because the runtime treats arrays of same-size signed
			// and unsigned integers as interchangeable, so the bit pattern of val is written.
			Fill((byte[]) (object) array, (byte) val);
		}

		/// <summary>
		/// Without IppWrapper, the filled prefix doubles on each pass. For size 6, copies of 1, 2
		/// and 2 elements fill indices 1, 2-3 and 4-5, so about log2(size) Array.Copy calls are
		/// needed.
		/// </summary>
		public static void Fill(byte[] array, byte val)
		{
			int size = array.Length;
			if(size > 0)
			{
				if(IppWrapper.Enabled)
				{
					// The array is passed as a single row whose width is its length, and the
					// rectangle covers the whole row.
					IppWrapper.Fill(val, array, new System.Drawing.Size(size, 1),
						new System.Drawing.Rectangle(0, 0, size, 1));
				}
				else
				{
					array[0] = val;
					for(int i = 1; i < size; i += i)
					{
						Array.Copy(array, 0, array, i, size - i < i ? size - i : i);
					}
				}
			}
		}

		public static void Fill(short[] array, short val)
		{
			Fill((ushort[]) (object) array, (ushort) val);
		}

		/// <summary>
		/// Same doubling scheme and IppWrapper path as the byte overload.
		/// </summary>
		public static void Fill(ushort[] array, ushort val)
		{
			int size = array.Length;
			if(size > 0)
			{
				if(IppWrapper.Enabled)
				{
					IppWrapper.Fill(val, array, new System.Drawing.Size(size, 1),
						new System.Drawing.Rectangle(0, 0, size, 1));
				}
				else
				{
					array[0] = val;
					for(int i = 1; i < size; i += i)
					{
						Array.Copy(array, 0, array, i, size - i < i ? size - i : i);
					}
				}
			}
		}

		public static void Fill(int[] array, int val)
		{
			Fill((uint[]) (object) array, (uint) val);
		}

		public static void Fill(uint[] array, uint val)
		{
			int size = array.Length;
			if(size > 0)
			{
				if(IppWrapper.Enabled)
				{
					IppWrapper.Fill(val, array, new System.Drawing.Size(size, 1),
						new System.Drawing.Rectangle(0, 0, size, 1));
				}
				else
				{
					array[0] = val;
					for(int i = 1; i < size; i += i)
					{
						Array.Copy(array, 0, array, i, size - i < i ? size - i : i);
					}
				}
			}
		}

		/// <summary>
		/// Every slot gets the same reference, not a copy of val.
		/// </summary>
		public static void Fill(object[] array, object val)
		{
			int size = array.Length;
			if(size > 0)
			{
				array[0] = val;
				for(int i = 1; i < size; i += i)
				{
					Array.Copy(array, 0, array, i, size - i < i ? size - i : i);
				}
			}
		}


		/// <summary>
		/// Counts above MinimumIppCopyThreshold go through IppWrapper when it is enabled. Smaller
		/// counts, and all counts while it is disabled, use Array.Copy.
		/// </summary>
		public static void Copy(byte[] src, long srcIndex, byte[] dst, long dstIndex, long count)
		{
			if(count > MinimumIppCopyThreshold && IppWrapper.Enabled)
			{
				IppWrapper.Copy(src, srcIndex, dst, dstIndex, count);
			}
			else
			{
				Array.Copy(src, srcIndex, dst, dstIndex, count);
			}
		}

		public static void Copy(Array src, Array dst, long count)
		{
			if(count > MinimumIppCopyThreshold && IppWrapper.Enabled)
			{
				IppWrapper.Copy(src, dst, count);
			}
			else
			{
				Array.Copy(src, dst, count);
			}
		}
                        

		/// <summary>
		/// The copy is multithreaded only when NrOfCopyThreads exceeds 1 and more than 1,000,000
		/// bytes are copied. The pointers must stay valid for the whole length while the copy runs.
		/// </summary>
		public static void Copy(IntPtr src, IntPtr dst, long nrBytes)
		{
			if(nrOfCopyThreads > 1 && nrBytes > 1000000)
			{
				CopyMT(src, dst, nrBytes);
			}
			else
			{
				CopyST(src, dst, nrBytes);
			}
		}

		/// <summary>
		/// Splits the work into nrOfCopyThreads parts. l chunks of step bytes are started through
		/// BeginInvoke, and the calling thread copies the rest, which is step plus any remainder.
		/// For example, 10,000,001 bytes with 4 threads gives a step of 2,500,000, async chunks at
		/// 0, 2,500,000 and 5,000,000, and the caller copies 2,500,001 bytes from 7,500,000.
		/// </summary>
		private static unsafe void CopyMT(IntPtr srcPtr, IntPtr dstPtr, long nrBytes)
		{
			byte* src = (byte*) srcPtr;
			byte* dst = (byte*) dstPtr;
			int l = nrOfCopyThreads - 1;
			CopyDelegate[] copyks = new CopyDelegate[l];
			IAsyncResult[] iars  = new IAsyncResult[l];
			long step = nrBytes/(l + 1);
			long s = 0;
			for(int i = 0; i < l; i++)
			{
				copyks[i] = new CopyDelegate(CopyST);
				iars[i] = copyks[i].BeginInvoke(new IntPtr(src + s),
					new IntPtr(dst + s), step, null, null);
				s += step;
			}
			CopyST(new IntPtr(src + s), new IntPtr(dst + s), nrBytes - s);
			// EndInvoke waits for each chunk, so the method returns only after every part is done,
			// and an exception from a chunk surfaces here.
			for(int i = 0; i < l; i++)
			{
				copyks[i].EndInvoke(iars[i]);
			}
		}


		private delegate void CopyDelegate(IntPtr src, IntPtr dst,
			long nrBytes);

		[DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory", SetLastError = false)]
		[SuppressUnmanagedCodeSecurity]
		private static extern unsafe void MoveMemory(void* dst,void* src, int nrBytes);

		[DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl)]
		private static extern void memcpy(IntPtr dst, IntPtr src, int nrBytes);


		private static unsafe void CopyST(IntPtr src, IntPtr dst,
			long nrBytes)
		{
			if(IppWrapper.Enabled)
			{
				IppWrapper.Copy(src, dst, nrBytes);
			}
			else
			{
				byte* src1 = (byte*) src;
				byte* dst1 = (byte*) dst;
				// MoveMemory takes an int count, so larger copies go in chunks. For example,
				// 5,000,000,000 bytes are copied as 2,147,483,647, 2,147,483,647 and 705,032,706.
				if(nrBytes <= int.MaxValue)
				{
					MoveMemory(dst1, src1, (int) nrBytes);
				}
				else
				{
					int step = int.MaxValue;
					do
					{
						MoveMemory(dst1, src1, step);
						src1 = src1 + step;
						dst1 = dst1 + step;
						nrBytes -= step;
						step =(int) Math.Min(step, nrBytes);
					}
					while(step > 0);
				}
			}
		}


		/// <summary>
		/// Drops every pooled reference and leaves the arrays to the collector. Returns true if any
		/// size group existed, even an empty one.
		/// </summary>
		public static bool Flush()
		{
			bool result = false;
			lock(typeof(ArrayFactory))
			{
				if(sizeGroups.Count > 0)
				{
					result = true;
					sizeGroups.Clear();
				}
			}
			return result;
		}

		/// <summary>
		/// Lists each size group and, for every weak reference, whether its array is still alive.
		/// </summary>
		public static string Info
		{
			get
			{
				lock(typeof(ArrayFactory))
				{
					string info = "\nArrayFactory INFO:\n";
					foreach(long key in sizeGroups.Keys)
					{
						info += "sizeGroup " + key + "\n";
						List<WeakReference> wl = sizeGroups[key];
						foreach(WeakReference wr in wl)
						{
							info += "\talive:" 
								+ wr.IsAlive
								+ " " + Utils.Id(wr.Target) + "\n";
						}
					}
					return info;
				}
			}
		}
	}
}
