/*
 * Gives static access to shared services. Every member that needs services goes through Broker,
 * which fetches the process-wide broker on each read. CreateMemoryManager and Log create named
 * instances from that broker. GetType and Load first try AssemblyUtil and fall back to plain
 * reflection when it returns null.
 */
using Zentevik.EvvaVex.Public.Interfaces.Log;
using System;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using System.Reflection;
using IBroker = Zentevik.EvvaVex.Public.Interfaces.Miscellaneous.IBroker;
using Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	public static class BaseWrapper
	{
		/// <summary>
		/// Cached only after a successful creation, so while no broker exists the field stays null
		/// and each read of Log tries again.
		/// </summary>
		private static ILogging log;

		/// <summary>
		/// Creates the memory manager.
		/// </summary>
		public static IMemoryManager CreateMemoryManager()
		{
			// Stays null, and is returned as null, when there is no broker or the created instance
			// does not implement IMemoryManagerEx.
			IMemoryManagerEx memoryManager = null;
			if (Broker != null)
			{
				memoryManager = Broker.CreateInstance("MemoryManager") as IMemoryManagerEx;
				if (memoryManager != null)
				{
					((IMemoryManager)memoryManager).DefaultPolicy = memoryManager.CreatePolicy(3, 0);
					memoryManager.PrimitiveArrayFactoryEnabled = true;
					// The array factory is switched on only when the same memory manager object
					// also implements IArrayFactory.
					IArrayFactory factory = memoryManager as IArrayFactory;
					if (factory != null)
					{
						factory.Enabled = true;
					}
				}
			}

			return memoryManager;
		}


		/// <summary>
		/// gets the logger
		/// </summary>
		public static ILogging Log
		{
			get
			{
				if (log == null)
				{
					if (Broker != null)
					{
						log = Broker.CreateInstance("ILogging") as ILogging;
					}
				}
				return log;
			}
		}

		private static Type FindType(string className)
		{
			Type result = null;
			if (className != null)
			{
				try
				{
					// For a name without an assembly qualifier, Type.GetType searches only the
					// calling assembly and mscorlib, so the loaded assemblies are scanned next.
					result = Type.GetType(className);
					if (result == null)
					{
						Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
						if (assemblies != null)
						{
							foreach (Assembly assembly in assemblies)
							{
								// The first loaded assembly that knows the name wins; later
								// matches are never seen.
								result = assembly.GetType(className);
								if (result != null)
								{
									return result;
								}
							}
						}
					}
				}
				catch
				{
					// Do nothing.
				}
			}

			return result;
		}

		public static Type GetType(string className)
		{
			Type result = AssemblyUtil.GetType(className);

			// Only when AssemblyUtil cannot resolve the name does the reflection search over
			// loaded assemblies run.
			if (result == null)
				result = FindType(className);

			return result;
		}

		public static IBroker Broker
		{
			get
			{
				return Zentevik.EvvaVex.Private.Base.Utilities.Brokering.Broker.GetBroker(null);
			}
		}

		public static Assembly Load(string assemblyName)
		{
			Assembly asssembly = AssemblyUtil.Load(assemblyName);
			// Unlike GetType, this fallback is not guarded, so a failing Assembly.Load throws to
			// the caller.
			if (asssembly == null)
				asssembly = Assembly.Load(assemblyName);
			return asssembly;
		}

		public static string InstallDir
		{
			get
			{
				return NativeConfiguration.InstallDir;
			}
		}
	}

}
