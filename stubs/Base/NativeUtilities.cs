// Stand-in for the platform assembly Zentevik.EvvaVex.Private.Base.Utilities (NativeUtilities):
// the install folder and loading assemblies and types from it.
using System;
using System.IO;
using System.Reflection;

namespace Zentevik.EvvaVex.Private.Base.Utilities.NativeUtilities
{
	/// <summary>
	/// Configuration of the installed program.
	/// </summary>
	public static class NativeConfiguration
	{
		/// <summary>
		/// The program's folder: the directory of the entry assembly (the application base when
		/// there is no entry assembly).
		/// </summary>
		public static string InstallDir
		{
			get
			{
				Assembly entry = Assembly.GetEntryAssembly();
				return entry != null ? Path.GetDirectoryName(entry.Location) : AppDomain.CurrentDomain.BaseDirectory;
			}
		}
	}

	/// <summary>
	/// Loads assemblies from the install folder and finds types in them.
	/// </summary>
	public static class AssemblyUtil
	{
		/// <summary>
		/// Returns the loaded assembly of that simple name, or loads the file name, name.dll or
		/// name.exe from the install folder (a rooted path is taken as it is); null if none exists.
		/// </summary>
		public static Assembly Load(string assemblyName)
		{
			if (string.IsNullOrEmpty(assemblyName))
			{
				return null;
			}
			foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (string.Equals(loaded.GetName().Name, assemblyName, StringComparison.OrdinalIgnoreCase))
				{
					return loaded;
				}
			}
			foreach (string file in new string[] { assemblyName, assemblyName + ".dll", assemblyName + ".exe" })
			{
				string path = Path.Combine(NativeConfiguration.InstallDir, file);
				if (File.Exists(path))
				{
					return Assembly.LoadFrom(path);
				}
			}
			return null;
		}

		/// <summary>
		/// Finds a type by its name; an assembly-qualified name ("Type, Assembly") loads the
		/// assembly through Load. Returns null when it is not found.
		/// </summary>
		public static Type GetType(string className)
		{
			if (string.IsNullOrEmpty(className))
			{
				return null;
			}
			try
			{
				Type type = Type.GetType(className);
				int comma = className.IndexOf(',');
				if (type == null && comma > 0)
				{
					Assembly assembly = Load(className.Substring(comma + 1).Split(',')[0].Trim());
					if (assembly != null)
					{
						type = assembly.GetType(className.Substring(0, comma).Trim());
					}
				}
				return type;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
