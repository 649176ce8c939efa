/*
 * Serves as the base class for ArrayFactory and Cache and as the central point for memory
 * reporting and cleanup. At static initialization it asks BaseWrapper for an external array
 * factory. When that yields an IArrayFactory, ArrayFactory sends allocation and pooling to it, and
 * Cache sets its size budget through it. MinimizeMemoryUsage releases what Cache, Trash,
 * ArrayFactory and Garbage hold, then forces a collection.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory
{
	using System;
	using System.Management;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;

	using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

	public class MemoryManager
	{
		private static IArrayFactory arrayFactory = null;

		private static bool collectingGarbage = false;

		/// <summary>
		/// On failure the error is logged and arrayFactory stays null, so ArrayFactory uses its own
		/// pool.
		/// </summary>
		static MemoryManager()
		{
			try
			{
				Config();
			}
			catch(Exception e)
			{
				JLog.Error = e;
			}
		}

		public static IArrayFactory PrimitiveArrayFactory
		{
			get
			{
				return arrayFactory;
			}
		}

		public static bool PrimitiveArrayFactoryEnabled
		{
			get
			{
				return arrayFactory != null;
			}
			// Each assignment first runs MinimizeMemoryUsage. Disabling switches the factory off
			// through both interfaces and drops it; enabling creates one again only when none is
			// held.
			set
			{
				MinimizeMemoryUsage();
				if(!value)
				{
					if(arrayFactory != null)
					{
						((IMemoryManagerEx)arrayFactory).PrimitiveArrayFactoryEnabled = false;
						arrayFactory.Enabled = false;
						arrayFactory = null;
					}
				}
				else
				{
					if(arrayFactory == null)
					{
						Config();
					}
				}
			}
		}

		public static long HeapSize
		{
			get
			{
				long s = GC.GetTotalMemory(false);
				return s;
			}
		}

		public static long UsedSize
		{
			get
			{
				// GetTotalMemory(true) forces a collection before measuring, so this read is much
				// more expensive than HeapSize.
				long s = GC.GetTotalMemory(true);
				return s;
			}
		}

		//The privateMemory is the number of bytes on the process.

		//The virtualMemory is the number of bytes the process uses in the virtual address space

		static readonly System.Diagnostics.Process currentProcess =
			System.Diagnostics.Process.GetCurrentProcess();

		public static string MemoryUsageFull
		{
			get
			{

				try
				{
					long privateMemory = currentProcess.PrivateMemorySize64/1024;
					long virtualMemory = currentProcess.VirtualMemorySize64/1024;

					return "Memory Usage: \n"
						+ "heapSize: " + HeapSize/1024 + " kB\n"
						+ "privateMemory: " + privateMemory + " kB\n"
						+ "virtualMemory: " + virtualMemory + " kB\n"
						+ "workingSet: " + WorkingSet/1024 + " kB"
						;

				}
				catch (Exception e)
				{
					JLog.Error = e;
					return "Memory Usage Unknown";
				}
			}
		}


		public static string MemoryUsage
		{
			get
			{
				long t = HeapSize;
				return ("TotalMemory: " + t/1024 + "k");
			}
		}

		public static long WorkingSet
		{
			get
			{
				return Environment.WorkingSet;
			}
		}

		public static string WorkingSetString
		{
			get
			{
				return ("WorkingSet: " + Environment.WorkingSet/1024 + "kB");
			}
		}

		public static string CacheUsage
		{
			get
			{
				long csize = Cache.Size;
				long tsize = Trash.Size;

				return ("Cache:" + csize/1024 + "kB, Trash:" + tsize/1024 + "kB");
			}
		}

		public static string Info
		{
			get
			{
				string info = MemoryUsageFull + "\n";
				info += Cache.Info + Trash.Info + ArrayFactory.Info + Garbage.Info;
				return info;
			}
		}

		protected internal MemoryManager()
		{
		}

		public static void MinimizeMemoryUsage()
		{
			if(arrayFactory != null)
			{
				if(arrayFactory.Enabled)
				{
					// Switching the external factory off and on again makes it release what it
					// holds while staying usable.
					arrayFactory.Enabled = false;
					((IMemoryManagerEx)arrayFactory).PrimitiveArrayFactoryEnabled = false;
					arrayFactory.Enabled = true;
					((IMemoryManagerEx)arrayFactory).PrimitiveArrayFactoryEnabled = true;
				}

			}

			// Cache is flushed first because its flush hands arrays to ArrayFactory.ReUse.
			// Flushing ArrayFactory afterwards drops those pooled references too.
			Cache.Flush();
			Trash.Flush();
			ArrayFactory.Flush();
			Garbage.Flush();

			CollectGarbage();
		}

		public static void CollectGarbage()
		{
			// The flag skips a nested or concurrent call. The second caller logs instead and
			// blocks for about 20 ms by joining its own thread.
			if(!collectingGarbage)
			{
				collectingGarbage = true;
				GC.Collect();
				collectingGarbage = false;
			}
			else
			{
				JLog.Info = "already collecting garbage!!!";
				System.Threading.Thread.CurrentThread.Join(20);
			}
		}

		/// <summary>
		/// Returns obj only when it is one of the array types that ArrayFactory.IsPrimitive
		/// accepts, and null otherwise.
		/// </summary>
		protected static Array AsPrimitiveArray(object obj)
		{
			Array array = obj as Array;
			if(array != null)
			{
				if(!ArrayFactory.IsPrimitive(array))
				{
					array = null;
				}
			}
			return array;
		}

		private static void Config()
		{
			// The as cast leaves arrayFactory null when the created object is not an
			// IArrayFactory.
			arrayFactory = BaseWrapper.CreateMemoryManager() as IArrayFactory;
		}
	}
}
