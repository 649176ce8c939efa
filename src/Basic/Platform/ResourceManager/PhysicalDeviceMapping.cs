using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using Direct3D = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager
{
    /// <summary>
    /// This class is used to store and manage information concerning displays, i.e. a list of AdapterInfo data
    /// In addition to caching and query, it also allows to define the association between display name and device.
    /// </summary>
    class PhysicalDeviceMapping
    {
        #region Constants

        private const string fileName= "Zentevik.EvvaVex.Private.Viewing.Display.Configuration.Services.GpuResourceManager.DeviceMapping.xml";
        private const string schemaName = "Zentevik.EvvaVex.Private.Viewing.Display.Configuration.Services.GpuResourceManager.DeviceMapping.xsd";

		private const string attAdapterID = "ID";
		private const string fullScreenID = "FullScreen";
		private const string vSyncID = "VSync";
		private const string enabledID = "Enabled";

        #endregion // Constants

        #region Fields

        private readonly Dictionary<string, AdapterInfo> deviceMapping;

        /// <summary>
        /// Storage for cached AdapterCount and LocalAdapter.
        /// </summary>
        /// Must be initialized at start up with the first call to AdapterCount
        private static int adapterCount = -1;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Initialize the mapping between displays and their AdapterInfo. The association is based on the data defined in
        /// the mapping file. 
        /// </summary>
        internal PhysicalDeviceMapping()
        {
            // Keyed by display group name; Dictionary.Add throws on a duplicate name, so a mapping
            // file that lists one group under two devices fails construction.
            deviceMapping = new Dictionary<string, AdapterInfo>();

            XmlDocument configDoc = GetMappingDoc();
            // Validation runs before any attribute is read, so the int.Parse and bool.Parse calls
            // below rely on the schema for well-formed values.
            ValidateAgainstXmlSchema(configDoc, schemaName);

            XmlNode nodeDevices = configDoc.DocumentElement;

            foreach (XmlNode nodeDevice in nodeDevices.ChildNodes)
            {
                int adapter=int.Parse(nodeDevice.Attributes[attAdapterID].Value);
                bool fullscreen = bool.Parse(nodeDevice.Attributes[fullScreenID].Value);
                // When VSync is absent, vertical sync follows the FullScreen setting: full-screen
                // adapters sync, windowed ones do not.
                bool vsync = nodeDevice.Attributes[vSyncID].Specified ? bool.Parse(nodeDevice.Attributes[vSyncID].Value) : fullscreen;
                bool enabled = bool.Parse(nodeDevice.Attributes[enabledID].Value);
                // Each child of a device node names one display group, so several groups can share
                // the same AdapterInfo values.
                foreach (XmlNode mapping in nodeDevice.ChildNodes)
                {
                    string groupName = mapping.Attributes["Name"].Value;
                    deviceMapping.Add(groupName, new AdapterInfo(adapter, fullscreen, vsync, enabled));
                    JLog.Info = groupName + " ID=" + adapter + " " + (fullscreen ? "fullScreen " : " ")
                        + (enabled ? "enabled" : "disabled");
                }
            }
        }

        #endregion // Constructor

        #region Methods

        /// <summary>
        /// Loads the device mapping document from the installation directory,
        /// or from the embedded resource when no such file exists.
        /// </summary>
        private static XmlDocument GetMappingDoc()
        {
            XmlDocument configDoc = new XmlDocument();
            // A null resolver stops the loader from fetching external DTDs or entities referenced
            // by the mapping file.
            configDoc.XmlResolver = null;

            // A file in the installation directory takes priority over the embedded resource, so a
            // site can override the mapping without rebuilding.
            string configPath = Path.Combine(BaseWrapper.InstallDir, @"Configuration\Services\GpuResourceManager\DeviceMapping.xml");
            if(File.Exists(configPath))
                configDoc.Load(configPath);
            else
            {
                Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName);
                if (resource == null)
                {
                    // Reached only when neither the installed file nor the embedded resource
                    // exists; the constructor cannot continue without a mapping.
                    throw new InvalidDataException("Can not find resource file " + fileName);
                }
                configDoc.Load(resource);
            }

            return configDoc;
        }
        
        /// <summary>Validates an XmlDocument against an XSD file, if this is specified against the xsd.</summary>
        /// <param name="doc">An XmlDocument.</param>
        /// <param name="aSchemaName">Name of the embedded schema against which to validate the xml file</param>
        private static void ValidateAgainstXmlSchema(XmlDocument doc, string aSchemaName)
        {
            Stream schemaStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(aSchemaName);
            // The schema is read from an embedded resource only; the installed override file is
            // still validated against the built-in schema.
            XmlSchema schema = XmlSchema.Read(schemaStream, null);

            doc.Schemas.Add(schema);
            // With a null handler, Validate throws XmlSchemaValidationException on the first error
            // instead of collecting errors.
            doc.Validate(null);
        }

        /// <summary>
        /// Returns the first mapping whose adapter ordinal is 0, or null when none exists; callers
        /// must handle null.
        /// </summary>
        private AdapterInfo GetDefaultAdapterInfo()
        {
            AdapterInfo adapterInfo = null; // if no default, ignore this device

            // Dictionary order is not defined, so if several groups use adapter 0, which one is
            // returned is not fixed.
            foreach (AdapterInfo info in deviceMapping.Values)
            {
                if (info.adapter == 0)
                {
                    adapterInfo = info;
                    break;
                }
            }

            if (adapterInfo == null)
            {
                JLog.Error="No devicemapping defined for Adapter 0";
            }

            return adapterInfo;
        }

        #endregion // Methods

        #region Properties

        /// <summary>
        /// Retrieve the number of adapters available to the system.
        /// </summary>
        public static int AdapterCount
        {
            get
            {
                // A negative count means "not yet queried"; the adapter count is read once and
                // cached for the process lifetime, so adapters added later are not seen.
                if (adapterCount < 0)
                {
                    adapterCount = Direct3D.Manager.Adapters.Count;
                }
                return adapterCount;
            }
        }

        #endregion // Properties

        #region Nested type: AdapterInfo

        /// <summary>
        /// This class holds the information that defines an adapter or display used by display group.
		/// When used by displays, it refers to the physical adapter meant to be used for a 3D device creation
        /// and the other fields purposes depends on what was nedded during development.
        /// At the time of the development, only the index and FullScreen attributes are used
        /// </summary>
        internal class AdapterInfo
        {
            internal readonly int adapter;				// Adapter ordinal. Used as parameter to create a DirectDevice so mandatory when used for a device
            internal readonly bool fullScreen;			// In order to ease the use of AdapterInfo
            internal readonly bool vSync;				// If this adapter must use vertical synchronisation. Is set in configuration file.
            internal readonly bool enabled;				// Set to true if our product must create a device upon his configuration/initialization. false to discard the device upon product configuration

            /// <summary>
            /// Initialize a new instance of the AdapterInfo class.
            /// </summary>
            /// <param name="anAdapter">The adapter number.</param>
            /// <param name="isFullScreen">whether or not it concerns full screen.</param>
            /// <param name="vsync">True if the hardware shoud use vertical synchronization.</param>
            /// <param name="isEnabled">boolean os is (or not) enabled.</param>
            internal AdapterInfo(int anAdapter, bool isFullScreen, bool vsync, bool isEnabled)
            {
                adapter = anAdapter;
                fullScreen = isFullScreen;
                vSync = vsync;
                enabled = isEnabled;
            }
        }

        #endregion // Nested type: AdapterInfo

        /// <summary>
        /// Resolves a group name to its adapter settings, falling back to the adapter-0 mapping
        /// when the name is unknown or the ordinal is out of range; may return null.
        /// </summary>
        internal AdapterInfo GetAdapterInfo(string groupName)
        {
            AdapterInfo adapterInfo;
            deviceMapping.TryGetValue(groupName, out adapterInfo);
            // A name of the form "#n" selects adapter n directly, reusing the settings of the
            // first mapping for that ordinal; e.g. "#1" matches an entry with adapter 1.
            if (adapterInfo == null && !String.IsNullOrEmpty(groupName) && groupName[0] == '#')
            {
                // Allow to set the index of adapter directly in a device configuration.
                // This is especially useful to specify to a VDisplay instance to use a specific GPU
                groupName = groupName.Remove(0, 1);
                // int.Parse throws FormatException for text such as "#abc"; the exception is not
                // caught here.
                int adapterId = int.Parse(groupName);
                foreach (AdapterInfo ai in deviceMapping.Values)
                    if(ai.adapter == adapterId)
                    {
                        adapterInfo = ai;
                        break;
                    }
            }

            if (adapterInfo == null)
            {
                JLog.Error = String.Format("GroupName {0} does not exist.",groupName);
                adapterInfo = GetDefaultAdapterInfo();
            }
            else if (adapterInfo.adapter > AdapterCount - 1)
            {
                JLog.Error = "Adapter index requested more than number of adapters in system: " + adapterInfo.adapter;
            }

            // Ensures the AdapterInfo's adapter does not face an index range issue
            if (adapterInfo != null && (adapterInfo.adapter < 0 || adapterInfo.adapter > AdapterCount - 1))
            {
                JLog.Info = "Assigning default Gpu device 0 for group " + groupName;
                adapterInfo = GetDefaultAdapterInfo(); // if 'adapter # is invalid, use default instead (default can still return null if there is no default adapter)
            }

            return adapterInfo;
        }
    }
}
