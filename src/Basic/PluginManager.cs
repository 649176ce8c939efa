using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Provides methods for runtime loading of assemblies that contain certain plug-in
    /// </summary>
    public static class PluginManager
    {
        /// <summary>
        /// The assemblies map is keyed by type name, the types map by the full plug-in string as
        /// requested.
        /// </summary>
        private static readonly Dictionary<string, Assembly> assemblies = new Dictionary<string, Assembly>();
        private static readonly List<string> assemblyNames = new List<string>();
        private static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        
        private static bool alwaysPopup = false;
        /// <summary>
        /// Gets and sets if the plugin manager should always prompt
        /// UI (Open dialog) to select assembly if not found in specified
        /// assemblies.
        /// </summary>
        public static bool AlwaysPopup
        {
            get
            {
                return alwaysPopup;
            }

            set
            {
                alwaysPopup = value;
            }
        }

        /// <summary>
        /// Clears all assemblies for being used
        /// </summary>
        public static void Clear()
        {
            assemblies.Clear();
            assemblyNames.Clear();
            types.Clear();
        }

        /// <summary>
        /// Adds assembly for being used
        /// </summary>
        /// <param name="assembly">Assembly file name (or path)</param>
        public static void Add(string assembly)
        {
            if (assembly != null)
            {
                // Newer additions go to the front of the list, so they are searched before older
                // ones. Repeated names keep their original position.
                if (!assemblyNames.Contains(assembly))
                {
                    // Insert at first position (not at last)
                    assemblyNames.Insert(0, assembly);
                }
            }
        }

        /// <summary>
        /// Gets the type for specified plugin class
        /// </summary>
        /// <param name="pluginClass">Plugin class name with namespace</param>
        /// <param name="popupUI">Whether to popup UI if specified plugin class is not found</param>
        /// <returns>Type of the plugin class</returns>
        public static Type GetType(string pluginClass, bool popupUI)
        {
            Type type;
            // A cached null is ignored, so the lookup is retried; only successful lookups are
            // stored.
            if (types.TryGetValue(pluginClass, out type))
            {
                if (type != null)
                {
                    return type;
                }
            }

            popupUI = popupUI || AlwaysPopup;

            string typeName;
            
            // Add path if needed
            if (StringUtils.OccurencesOf(pluginClass, ',') == 1)
            {
                string assemblyName = StringUtils.LeftString(pluginClass, ',');
                if(assemblyName != null)
                {
                    Add(assemblyName);
                }
                
                typeName = StringUtils.RightString(pluginClass, ',');
            }
            else
            {
                // Contains more than one ',' or none at all
                typeName = pluginClass;
            }

            if (string.IsNullOrEmpty(typeName))
            {
                return null;
            }


            // First try with plugin
            Assembly assembly = FindAssembly(typeName, popupUI);
            if (assembly != null)
            {
                assemblies[typeName] = assembly;
                type = assembly.GetType(typeName);
            }

            // Then try Add-In types
            if (type == null)
            {
                type = BaseWrapper.GetType(typeName);
            }

            // Then try aliases known to the broker
            if (type == null)
            {
                IBroker broker = BaseWrapper.Broker;
                if (broker != null && broker.HasAlias(pluginClass))
                {
                    // Resolving a broker alias creates a throwaway instance just to learn its
                    // type.
                    type = ((object)broker.CreateInstance(pluginClass)).GetType();
                }
            }

            if (type == null)
            {
                JLog.Info = pluginClass + " not available";
            }
            else
            {
                // Results are cached under the original string, including any assembly part, so
                // later calls must pass the same string to hit the cache.
                types[pluginClass] = type;
            }

            return type;
        }

        /// <summary>
        /// Finds an assembly containing specified plug-in class.
        /// </summary>
        /// <param name="pluginClass">Plugin class</param>
        /// <param name="popupUI">Whether to popup UI if specified plugin class is not found</param>
        /// <returns>Assembly containing specified plug-in if found, null otherwise</returns>
        private static Assembly FindAssembly(string pluginClass, bool popupUI)
        {
            Assembly assembly;
            // A cached assembly skips the search, but it is only cached for a type name once that
            // type has been resolved from it.
            if (!assemblies.TryGetValue(pluginClass, out assembly) || assembly == null)
            {
                foreach (string assemblyName in assemblyNames)
                {
                    try
                    {
                        try
                        {
                            // Load by name is tried first; LoadFile, which needs a path, is the
                            // fallback when that fails.
                            assembly = BaseWrapper.Load(assemblyName);
                        }
                        catch
                        {
                            JLog.Info = "Assembly.Load() failed for:" + assemblyName;
                            try
                            {
                                assembly = Assembly.LoadFile(assemblyName);
                            }
                            catch
                            {
                                JLog.Info = "Assembly.LoadFile() failed for:" + assemblyName;
                            }
                        }

                        if (assembly != null)
                        {
                            try
                            {
                                Type type = assembly.GetType(pluginClass);
                                if (type != null)
                                {
                                    // FOUND!
                                    return assembly;
                                }
                            }
                            catch
                            {
                                //Never mind
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        JLog.Info = e;
                    }
                    // Resetting on every pass stops an assembly that lacks the type from leaking
                    // past the loop and being returned.
                    assembly = null;
                }
            }

            // Try to get plugin from UI
            if (assembly == null)
            {
                if (popupUI)
                {
                    try
                    {
                        OpenFileDialog dialog = new OpenFileDialog();
                        dialog.RestoreDirectory = true;
                        dialog.AddExtension = true;
                        dialog.Multiselect = false;
                        dialog.Filter = "Assemblies (*.dll)|*.dll|Exe Files (*.exe)|*.exe|All Files (*.*)|*.*";
                        dialog.FilterIndex = 1;
                        dialog.Title = "Select Assembly for " + pluginClass;
                        // The dialog is modal, so this method must run on a UI-capable thread.
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            string path = dialog.FileName;
                            assembly = Assembly.LoadFile(path);
                            if (assembly != null)
                            {
                                try
                                {
                                    Type type = assembly.GetType(pluginClass);
                                    if (type != null)
                                    {
                                        // Add path to be accessed later
                                        Add(path);
                                        return assembly;
                                    }
                                    else
                                    {
                                        assembly = null;
                                    }
                                }
                                catch
                                {
                                    //Never mind
                                    assembly = null;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures in the dialog path are logged and shown to the user, and null
                        // is returned.
                        JLog.Error = e;
                        JLog.Popup = e;
                        assembly = null;
                    }
                }
            }

            return assembly;
        }
    }


}
