/*
 * Creates and tracks Direct3D devices, each shared by a group of display adapters, and answers
 * static queries about the adapters. Adapter count, caps, pixel shader version and adapter device
 * names are read once and cached in static fields. Each DeviceConfig builds one hidden window per
 * adapter: a borderless topmost form in full-screen mode, or a 1x1 control in windowed mode. It
 * then creates the device on its own task queue, stores it in the GPU resource manager under every
 * adapter of the group, and registers itself in a static list for lookup by adapter. Disposal runs
 * on the same task queue, clears the device for the group and posts disposal of the windows to
 * their own threads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Security.Permissions;

using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
    /// <summary>
    /// Each instance owns one device for the adapters in adapterGroup. The first entry is the
    /// adapter the device is created on and the one used to read it back.
    /// </summary>
    public class DeviceConfig : IDisposable
    {
        /// <summary>
        /// Device window for full-screen mode: a black, borderless, topmost form covering the
        /// bounds of the adapter's screen.
        /// </summary>
        private class FullScreenForm : Form
        {
            public FullScreenForm(int adapter)
            {
                // Matched by DeActivate in Dispose, which the IsDisposed check lets run at most
                // once per form.
                BugFilter.Activate();
                Name = Text = "Adapter:" + adapter;
                // The previously active form is captured before this topmost window gets a handle.
                // Activation is then posted back to it, so keyboard focus returns there once the
                // constructor is done.
                Form activeForm = ActiveForm;

                DockPadding.All = 0;
                ShowIcon = false;
                ShowInTaskbar = false;
                Margin = new Padding(0,0,0,0);
                AutoScaleMode = AutoScaleMode.None;
                AutoSize = false;
                MinimizeBox = false;
                MaximizeBox = false;
                ControlBox = false;
                SizeGripStyle = SizeGripStyle.Hide;
                FormBorderStyle = FormBorderStyle.None;
                TopLevel = true;
                TopMost = true;
                BackColor = Color.Black;

                // When no screen matches, the form keeps its default bounds and only an error is
                // logged. The full-screen back buffer size is later taken from these bounds.
                Screen screen = AdapterToScreen(adapter);
                if (screen != null) Bounds = screen.Bounds;
                else JLog.Error = "No screen for adapter:" + adapter;
                // Forces the native window to exist now, so it can serve as device window without
                // Show being called.
                CreateHandle();
                if (activeForm != null) activeForm.BeginInvoke((MethodInvoker) activeForm.Activate);
            }

            /// <summary>
            /// Any paint request pushes the form to the back of the z-order instead of drawing.
            /// </summary>
            override protected void OnPaint(PaintEventArgs ev) { SendToBack(); }
            override protected void OnPaintBackground(PaintEventArgs ev) { SendToBack(); }
            /// <summary>
            /// Lets the form be shown without taking activation away from the current window.
            /// </summary>
            override protected bool ShowWithoutActivation { get { return true; } }

            /// <summary>
            /// DestroyHandle runs only on explicit disposal, because the finalizer path must not
            /// touch the native window.
            /// </summary>
            override protected void Dispose(bool disposing)
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        DestroyHandle();
                    }
                    BugFilter.DeActivate();
                }
                base.Dispose(disposing);
            }
        }
		
		/// <summary>
		/// Device window for windowed mode: a 1x1 control placed at the top-left corner of the
		/// adapter's screen. Windowed parameters use a zero back buffer size, so the device sizes
		/// its back buffer from this window.
		/// </summary>
		private class DeviceControl : Control
        {
            public DeviceControl(int adapter)
            {
                Screen screen = AdapterToScreen(adapter);
                if (screen != null) Bounds = new Rectangle(screen.Bounds.Location, new Size(1, 1));
                else JLog.Error = "No screen for adapter:" + adapter;
                CreateHandle();
            }

            /// <summary>
            /// Deliberately draws nothing.
            /// </summary>
            override protected void OnPaint(PaintEventArgs ev) { }

            override protected void Dispose(bool disposing)
            {
                if (disposing)
                {
                    DestroyHandle();
                }
                base.Dispose(disposing);
            }
        }
        
		#region constants
        /// <summary>
        /// Null until PixelShaderVersion is first read. After that it holds the detected version,
        /// or 0.0 when detection failed.
        /// </summary>
        private static Version pixelShaderVersion = null;
        /// <summary>
        /// Default threshold of 3.0 used by Available. It can be changed through
        /// MinimumPixelShaderVersion.
        /// </summary>
        private static Version minimumPixelShaderVersion = new Version(3, 0);
        /// <summary>
        /// Guards the lazily built adapterToDeviceName cache.
        /// </summary>
        static object lockObject = new object();
        #endregion

        #region Delegates
        /// <summary>
        /// Signature of the built-in static CreateNewDevice. A delegate assigned to DeviceCreator
        /// replaces it and must fill parms with one entry per adapter in the group.
        /// </summary>
        public delegate Device CreateDevice(int[] adapterGroup,
                                            bool fullScreen,
                                            bool vsync,
                                            out PresentParameters[] parms);
        #endregion

        #region public members
        /// <summary>
        /// True when the detected version is at least the minimum. For example, detecting 2.0 gives
        /// false with the default 3.0 minimum, and true once the minimum is lowered to 2.0. Any
        /// exception is logged as info and reported as false.
        /// </summary>
        public static bool Available
        {
            get
            {
                try
                {
                    return PixelShaderVersion >= minimumPixelShaderVersion;
                }
                catch (Exception e)
                {
                    JLog.Info = "DirectX not available: " + e.Message;
                }
                return false;
            }
        }
        /// <summary>
        /// Null when DirectX is not available. Otherwise it returns one entry per adapter, with the
        /// enabled, full-screen and vsync flags read from the resource manager config by adapter
        /// index.
        /// </summary>
        public static AdapterConfig[] DefaultAdapterConfig
        {
            get
            {
                if (!Available) return null;

                IGpuResourceManagerConfig config = GpuResourceManager.GetConfigInstance();
                AdapterConfig[] _defaultAdapterConfig = new AdapterConfig[AdapterCount];

                for (int i = 0; i < _defaultAdapterConfig.Length; i++)
                {
                    bool isEnabled = config.IsEnabled(i);
                    bool isFullScreen = config.IsFullScreen(i);
                    bool vSync = config.VSync(i);
                    _defaultAdapterConfig[i] = new AdapterConfig(isFullScreen, vSync, isEnabled);
                }
                return _defaultAdapterConfig;
            }
        }
        /// <summary>
        /// Integration framework should set this to external device creation method
        /// </summary>
        public static CreateDevice DeviceCreator { get; set; }
        /// <summary>
        /// Read by InitializeDevice to decide whether a shared depth-stencil surface is created.
        /// </summary>
        static bool createDepthStencilSurface = true;
        public static bool CreateDepthStencilSurface
        {
            get { return createDepthStencilSurface; }
            set { createDepthStencilSurface = value; }
        }
        /// <summary>
        /// When set, device creation adds EnablePresentStatistics, and windowed parameters go
        /// through SetFlipEx.
        /// </summary>
        internal static bool UseFlipEx { get; set; }
		/// <summary>
		/// Passed to the TaskQueue constructor, so it is read only when a DeviceConfig is
		/// constructed.
		/// </summary>
		static bool multiThreaded = true;
        /// <summary>
        /// Enables or disables multithreaded mode. Changes are only effective after a near restart
        /// (disposing of all active DeviceConfig objects).
        /// </summary>
        public static bool MultiThreaded
        {
            get { return multiThreaded; }
            set { multiThreaded = value; }
        }
        /// <summary>
        /// Minimum shader version to use. Setting this to pixelshader v2 will make
        /// older hardware fall back to a non-shader rendering path.
        /// </summary>
        public static Version MinimumPixelShaderVersion
        {
			get { return minimumPixelShaderVersion; }
			set { minimumPixelShaderVersion = value; }
        }
        /// <summary>
        /// determined minimum available Pixel shader Version 
        /// </summary>
        public static Version PixelShaderVersion
        {
            get
            {
                // Detection runs once and looks only at adapter 0. The result, including the 0.0
                // recorded for no adapters or an exception, is cached and never retried.
                if (pixelShaderVersion == null)
                {
                    try
                    {
                        if (AdapterCount > 0)
                        {
                           Caps caps = GetCaps(0);
                              pixelShaderVersion = caps.PixelShaderVersion;
                        }
                        else
                        {
                            pixelShaderVersion = new Version(0, 0);
                        }
                        JLog.Info = "Your pixelShaderVersion = " + pixelShaderVersion;
                    }
                    catch (Exception e)
                    {
                        JLog.Error = e;
                        pixelShaderVersion = new Version(0,0);
                    }
                }
                return pixelShaderVersion;
            }
        }

        /// <summary>
        /// -1 means not yet queried. The first read fixes the count for the rest of the process.
        /// </summary>
        static int adapterCount = -1;

        /// <summary>
        /// returns number of adapters
        /// </summary>
        public static int AdapterCount
        {
            get
            {
                if (adapterCount < 0)
                {
                    adapterCount = Manager.Adapters.Count;
                    if (adapterCount == 0) JLog.Info = "AdapterCount == 0";
                }
                return adapterCount;
            }
        }
        /// <summary>
        /// Copied into every PresentParameters built by CreatePresentParameters.
        /// </summary>
        static int backBufferCount = 2;
		/// <summary>
        /// backbuffercount to be used for rotation
        /// </summary>
        public static int BackBufferCount
        {
            get { return backBufferCount; }
            set { backBufferCount = value; }
        }
        /// <summary>
        /// Used both for reading caps and for creating devices. Caps are cached on first use with
        /// the device type current at that moment.
        /// </summary>
        static DeviceType deviceType = DeviceType.Hardware;
        public static DeviceType DeviceType
        {
            get { return deviceType; }
            set { deviceType = value; }
        }
        /// <summary>
        /// An adapter is a master when its caps name it as its own master adapter ordinal.
        /// </summary>
        public static bool IsMaster(int adapter)
        {
            Caps caps = DeviceConfig.GetCaps(adapter);
            return adapter == caps.MasterAdapterOrdinal;
        }
        public static int GetMaster(int adapter)
        {
            Caps caps = DeviceConfig.GetCaps(adapter);
            return caps.MasterAdapterOrdinal;
        }
        /// <summary>
        /// Takes the centre of the top-level window and returns the adapter of the first screen
        /// containing it. For example, a window at (100,100) of size 800x600 has its centre at
        /// (500,400). If no screen contains the centre, the first screen overlapping the window is
        /// used, and -1 is returned when none does.
        /// </summary>
        public static int GetPreferredAdapter(Control control)
        {
            Control window = FormUtil.GetTopLevelControl(control);
            Point center = new Point(window.Location.X + window.Size.Width / 2, window.Location.Y + window.Size.Height / 2);
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.Bounds.Contains(center))
                    return ScreenToAdapter(screen);
            }
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.Bounds.IntersectsWith(window.Bounds))
                    return ScreenToAdapter(screen);
            }
            return -1;
        }
        /// <summary>
        /// Returns the master first, then every other adapter with the same master, in ascending
        /// order. For example, if adapters 1 and 2 both report master 1, GetGroupMembers(2) returns
        /// [1, 2].
        /// </summary>
        public static int[] GetGroupMembers(int adapter)
        {
            List<int> adapters = new List<int>();

            int master = GetMaster(adapter);
            int count = AdapterCount;

            adapters.Add(master);
            for (int i = 0; i < count; i++)
            {
                if ((GetMaster(i) == master) && (i != master))
                {
                    adapters.Add(i);
                }
            }
            return adapters.ToArray();
        }
        private static Caps[] deviceCaps = null;
        /// <summary>
        /// Indexes outside 0..AdapterCount-1 throw. For example, with two adapters, adapter 2
        /// throws.
        /// </summary>
        public static Caps GetCaps(int adapter)
        {
            if (!Utils.IsBounded(0, adapter, AdapterCount - 1))
                throw new InvalidOperationException("No such adapter:" + adapter);
            // The field is read once outside the lock. The cache is filled under the type lock for
            // all adapters at once, and the null check is repeated inside, so concurrent first
            // callers query the caps only once.
            Caps[] caps = deviceCaps;
            if (caps == null)
            {
                try
                {
                    lock (typeof(DeviceConfig))
                    {
                        if (deviceCaps == null)
                        {
                            deviceCaps = new Caps[AdapterCount];
                            for (int i = 0; i < deviceCaps.Length; i++)
                            {
                                deviceCaps[i] = Manager.GetDeviceCaps(i, DeviceType);
                            }
                        }
                        caps = deviceCaps;
                    }
                }
                catch (Exception e)
                {
                    // On failure, the error is logged and a default-constructed Caps is returned
                    // instead of throwing.
                    JLog.Error = "Error retrieving Caps of adapter nr: " + adapter + ". " + e.Message;
                    return new Caps();
                }
            }
            return caps[adapter];
        }
		/// <summary>
		/// Drops the device-name cache so the next GetDeviceName reads the names again. Each
		/// constructor calls it.
		/// </summary>
		private static void ClearAdapterToDeviceName()
        {
            lock (lockObject)
            {
                adapterToDeviceName = null;
            }
        }
		/// <summary>
		/// The first element is the adapter the device is created on and the key used by the Device
		/// getter.
		/// </summary>
		private readonly int[] adapterGroup;
        private PresentParameters[] presentParameters;
        /// <summary>
        /// The device windows taken from presentParameters. They are kept so Dispose can dispose
        /// them.
        /// </summary>
        private Control[] windows;
        private TaskQueue taskQueue;
        private readonly bool fullScreen;
        private readonly bool vSync;

        //  Maintaining of array "adapterToDeviceName" is optimisation for methods: AdapterToScreen and ScreenToAdapter.
        static string[] adapterToDeviceName;
		/// <summary>
		/// Allocates the cache on demand with one slot per adapter and fills each slot on first
		/// request, all under lockObject. An index outside the array throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static string GetDeviceName(int adapter)
        {
            string deviceName;
            lock (lockObject)
            {
                if (adapterToDeviceName == null)
                    adapterToDeviceName = new string[AdapterCount];
                if (adapterToDeviceName[adapter] == null)
                    adapterToDeviceName[adapter] = Manager.Adapters[adapter].Information.DeviceName;
                deviceName = adapterToDeviceName[adapter];
            }
            return deviceName;
        }

        /// <summary>
        /// Returns the first screen whose device name contains the adapter's device name as a
        /// substring, or null when none does.
        /// </summary>
        public static Screen AdapterToScreen(int adapter)
        {
            string deviceName = GetDeviceName(adapter);
            foreach (Screen screen in Screen.AllScreens)
            {
                if (screen.DeviceName.Contains(deviceName)) return screen;
            }
            return null;
        }

        /// <summary>
        /// Reverse of AdapterToScreen: returns the first adapter whose device name is contained in
        /// the screen's name, or -1.
        /// </summary>
        public static int ScreenToAdapter(Screen screen)
        {
            string deviceName = screen.DeviceName;
            for (int i = 0; i < AdapterCount; i++)
            {
                string adapterDeviceName = GetDeviceName(i);
                if ((adapterDeviceName != null) && deviceName.Contains(adapterDeviceName))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Registry of live instances, searched by GetDeviceConfig. Entries are added in the
        /// constructor and emptied by DeleteAllDevices.
        /// </summary>
        static readonly List<DeviceConfig> deviceConfigs = new List<DeviceConfig>();
        internal static DeviceConfig GetDeviceConfig(int adapter)
        {
            lock (deviceConfigs)
            {
                foreach (DeviceConfig deviceConfig in deviceConfigs)
                {
                    if (deviceConfig.Contains(adapter)) return deviceConfig;
                }
            }
            return null;
        }
        /// <summary>
        /// Copies and clears the registry under its lock. The instances are then disposed outside
        /// the lock, so their Dispose calls do not run while the registry is locked. Afterwards it
        /// forces a collection and logs the resource manager state.
        /// </summary>
        internal static void DeleteAllDevices()
        {
            List<DeviceConfig> devConfigs;
            lock (deviceConfigs)
            {
                devConfigs = new List<DeviceConfig>(deviceConfigs);
                deviceConfigs.Clear();
            }
            foreach (DeviceConfig dconfig in devConfigs)
            {
                dconfig.Dispose();
            }
            GC.Collect();
            JLog.Info = GpuResourceManager.GetInstance().ToString();
        }
        /// <summary>
        /// The device lives in the GPU resource manager, keyed by adapter. The setter stores the
        /// same device for every adapter in the group, and the getter reads it back through the
        /// first one; Dispose sets it to null.
        /// </summary>
        internal Device Device
        {
            get { return GpuResourceManager.GetInstance().GetDevice(adapterGroup[0]); }
            private set
            {
                foreach (int adapter in adapterGroup)
                {
                    GpuResourceManager.GetInstance().SetDevice(adapter, value);
                }
            }
        }
        internal bool IsFullScreen { get { return fullScreen; } }
        internal int[] AdapterGroup { get { return adapterGroup; } }
        internal bool IsMultiHead { get { return adapterGroup.Length > 1; } }

        internal bool Contains(int adapter)
        {
            foreach (int adapt in adapterGroup)
            {
                if (adapt == adapter) return true;
            }
            return false;
        }

        #endregion

        #region constructor
        /// <summary>
        /// The order of steps is: clear the name cache, store settings, and build a queue name,
        /// such as "adapter:0 1 " for group {0, 1}. Then the task queue is created, and the
        /// instance is registered before its device exists. Any exception from device creation
        /// propagates out of the constructor.
        /// </summary>
        internal DeviceConfig(int[] group, bool isFullScreen, bool vsync)
        {
            ClearAdapterToDeviceName();
            adapterGroup = group;
            fullScreen = isFullScreen;
            vSync = vsync;

            String name = "adapter:";
            foreach (int adapt in group) name += adapt + " ";

            taskQueue = new TaskQueue(name, MultiThreaded);
            lock (deviceConfigs)
            {
                deviceConfigs.Add(this);
            }

            CreateNewDevice();
        }
        #endregion

		#region public methods
        internal TaskQueue TaskQueue { get { return taskQueue; } }

		/// <summary>
		/// Runs creation on the task queue under the same type lock GetCaps uses, so device
		/// creation and caps loading are serialized. A failed attempt is logged and followed by a
		/// 100 ms sleep. With retry starting at 16, the first failure logs "retry = 15". The
		/// seventeenth failure finds retry at 0 and rethrows, so at most 17 attempts are made.
		/// </summary>
		private void CreateNewDevice()
        {
            // Error handling, due to fact that invoked actions do not throw their own exceptions

            Exception error = null;
            TaskQueue.Invoke((MethodInvoker)delegate
                {
                    try
                    {
                        lock (typeof(DeviceConfig))
                        {
                            PresentParameters[] parms = null;
                            Device device = null;
                            int retry = 16;
                            while (device == null)
                            {
                                try
                                {
                                    device = CreateNewDevice(adapterGroup, fullScreen, vSync, out parms);
                                }
                                catch
                                {
                                    if (retry-- > 0)
                                    {
                                        JLog.Error = "Create Device failed. retry = " + retry;
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                    Utils.Sleep(100);
                                }
                            }
                            // PresentParameters is assigned first because its setter records the
                            // device windows that Dispose later releases.
                            PresentParameters = parms;
                            Device = device;
                        }
                    }
                    catch (Exception e)
                    {
                        JLog.Error = e;
                        error = e;
                    }
                });
            // The exception recorded in the closure is rethrown here after Invoke returns, wrapped
            // with the original as its inner exception.
            if (error != null) throw new Exception("CreateDevice Failed", error);
        }

		#endregion
		#region internal methods
		/// <summary>
		/// Uses DeviceCreator when one is set, and InitializeDevice is not called on that path.
		/// Otherwise it builds the present parameters and reads the caps of the first adapter. It
		/// creates the device on that adapter, with the first device window as focus window and the
		/// flags chosen below.
		/// </summary>
		private static Device CreateNewDevice(int[] adapterGroup,
                                              bool fullScreen,
                                              bool vsync,
                                              out PresentParameters[] parms)
        {
            if (DeviceCreator != null)
            {
                return DeviceCreator(adapterGroup, fullScreen, vsync, out parms);
            }
            else
            {
                parms = CreatePresentParameters(adapterGroup, fullScreen, vsync);

                CreateFlags flags;
                Caps caps = GetCaps(adapterGroup[0]);
                if (caps.DeviceCaps.SupportsHardwareTransformAndLight)
                {
                    // Hardware vertex processing is chosen only when the first adapter reports
                    // hardware transform and lighting.
                    flags = CreateFlags.HardwareVertexProcessing;
                }
                else
                {
                    flags = CreateFlags.SoftwareVertexProcessing;
                }
                // Set regardless of the MultiThreaded property, which only controls the task
                // queue.
                flags |= CreateFlags.MultiThreaded | CreateFlags.FpuPreserve;
                if (UseFlipEx) flags |= CreateFlags.EnablePresentStatistics;
                if (adapterGroup.Length > 1)
                {
                    // Required for a single device that spans several adapters of one group.
                    flags |= CreateFlags.AdapterGroupDevice;
                }
                Device device = new Device(adapterGroup[0], DeviceType, parms[0].DeviceWindow, flags, parms);
                // The EventHandling mechanism in the PowerGraphics SDK relies on the device reset event 
                // being triggered by the GPURM. But as DeviceResetEventHandling code can be put inside the 
                // SDK by customers using the EventHandling interfaces provided by the PowerGraphics SDK, we
                // must make sure that this case does not apply to end-customers...
                Device.IsUsingEventHandlers = false;

                InitializeDevice(device);
                return device;
            }
        }

        /// <summary>
        /// Applies only to devices reporting pixel shader major version 3 or higher. It sets fixed
        /// render state: no culling, fog, lighting, specular or stencil, with depth testing on and
        /// depth writes off.
        /// </summary>
        internal static void InitializeDevice(Device device)
        {
            if (device.DeviceCaps.PixelShaderVersion.Major >= 3)
            {
                device.RenderState.CullMode = Cull.None;
                device.RenderState.DitherEnable = false; 
                device.RenderState.FogEnable = false;
                device.RenderState.Lighting = false;
                device.RenderState.SpecularEnable = false;
                device.RenderState.StencilEnable = false;
                device.RenderState.ZBufferEnable = true;
                device.RenderState.ZBufferWriteEnable = false;

                if (CreateDepthStencilSurface)
                {
                    // Width and height are maximized independently over all screens. For example,
                    // screens of 1600x1200 and 1920x1080 give a 1920x1200 surface. Because
                    // EnableAutoDepthStencil is false, this is the only depth-stencil surface the
                    // device gets.
                    Size size = Size.Empty;
                    foreach (Screen screen in Screen.AllScreens)
                    {
                        size.Width = Math.Max(size.Width, screen.Bounds.Width);
                        size.Height = Math.Max(size.Height, screen.Bounds.Height);
                    }
                    Surface surface = device.CreateDepthStencilSurface(size.Width, size.Height, DepthFormat.D24S8, MultiSampleType.None, 0, true);
                    device.DepthStencilSurface = surface;
                }
            }
        }

        /// <summary>
        /// Builds one entry per adapter of the group, in group order, so entry 0 belongs to the
        /// adapter the device is created on.
        /// </summary>
        private static PresentParameters[] CreatePresentParameters(int[] adapterGroup,
                                                                   bool fullScreen,
                                                                   bool vsync)
        {
            PresentParameters[] parameters = new PresentParameters[adapterGroup.Length];
            for (int i = 0; i < adapterGroup.Length; i++)
            {
                int adapter = adapterGroup[i];
                PresentParameters presentParms = new PresentParameters();
                presentParms.Windowed = !fullScreen;
                if (fullScreen)
                {
                    JLog.Info = "Initialize full screen mode";
                    FullScreenForm fullScreenForm = new FullScreenForm(adapter);
                    // Forms after the first are owned by the first form.
                    if (i > 0) fullScreenForm.Owner = parameters[0].DeviceWindow as Form;
                    presentParms.DeviceWindow = fullScreenForm;
                    presentParms.BackBufferFormat = Format.X8R8G8B8;
                    // The full-screen back buffer matches the form, and so the screen bounds found
                    // for the adapter.
                    presentParms.BackBufferWidth = fullScreenForm.Bounds.Width;
                    presentParms.BackBufferHeight = fullScreenForm.Bounds.Height;
                }
                else
                {
                    JLog.Info = "Initialize windowed mode";
                    DeviceControl deviceControl = new DeviceControl(adapter);
                    presentParms.DeviceWindow = deviceControl;
                    // Unknown format with zero width and height lets the device take the display
                    // format and the device window's client size.
                    presentParms.BackBufferFormat = Format.Unknown;
                    presentParms.BackBufferWidth = 0;
                    presentParms.BackBufferHeight = 0;
                }
                // Vsync presents once per refresh interval; otherwise presentation is immediate.
                presentParms.PresentationInterval = vsync ? PresentInterval.One : PresentInterval.Immediate;
                presentParms.BackBufferCount = BackBufferCount;
                presentParms.MultiSample = MultiSampleType.None;
                // The SetFlipEx path applies only to windowed mode; full-screen mode always gets a
                // lockable back buffer.
                if ((UseFlipEx) && !fullScreen)
                {
                    SetFlipEx(presentParms);
                }
                else
                {
                    SetLockableBackBuffer(presentParms);
                }
                presentParms.EnableAutoDepthStencil = false;

                parameters[i] = presentParms;
            }
            return parameters;        
        }

        /// <summary>
        /// Discard swap effect with a back buffer that can be locked.
        /// </summary>
        private static void SetLockableBackBuffer(PresentParameters presentParms)
        {
            presentParms.SwapEffect = SwapEffect.Discard;
            presentParms.PresentFlag = PresentFlag.LockableBackBuffer;
        }
        
		/// <summary>
		/// Uses Discard with no present flags only when Direct3D extensions are available and
		/// desktop composition is on. Otherwise it falls back to SetLockableBackBuffer.
		/// </summary>
		static void SetFlipEx(PresentParameters presentParms)
        {
            if (Manager.ExtensionsAvailable && DwmApi.DwmIsCompositionEnabled())
            {
                presentParms.SwapEffect = SwapEffect.Discard;
                presentParms.PresentFlag = PresentFlag.None;
            }
            else
            {
                SetLockableBackBuffer(presentParms);
            }
        }

        /// <summary>
        /// Out-of-range adapters give a message string instead of an exception. Otherwise it
        /// concatenates adapter information, display modes, caps, screen information and available
        /// texture memory, separated by dashed lines.
        /// </summary>
        public static String GetAdapterInfo(int adapter)
        {
            if (!Utils.IsBounded(0, adapter, AdapterCount - 1))
                return "No such adapter:" + adapter;

            AdapterInformation adapterInfo = Manager.Adapters[adapter];
            Screen screen = AdapterToScreen(adapter);
            Caps caps = GetCaps(adapter);

            StringBuilder b = new StringBuilder();
            b.Append("Adapter Information:\n");
            b.Append(ObjectInfo.ToString(adapterInfo.Information));
            b.Append("\nCurrentDisplayMode:\n" + adapterInfo.CurrentDisplayMode);
            b.Append(ObjectInfo.ToString(adapterInfo.SupportedDisplayModes));
            b.Append("\n----------------------------------------\n");
            b.Append("Caps:\n" + ObjectInfo.ToString(caps));
            b.Append("\n----------------------------------------\n");
            b.Append("Screen Information:\n" + GetScreenInfo(screen));
            b.Append("\n----------------------------------------\n");
            b.Append("Available memory:" + AvailableTextureMemory(adapter));
            b.Append("\n----------------------------------------\n");
            return b.ToString();
        }
        /// <summary>
        /// Returns 0 when no registered DeviceConfig contains the adapter.
        /// </summary>
        public static uint AvailableTextureMemory(int adapter)
        {
            uint available = 0;
            DeviceConfig deviceConfig = DeviceConfig.GetDeviceConfig(adapter);
            if (deviceConfig != null)
            {
                available = deviceConfig.Device.AvailableTextureMemory;
            }
            return available;
        }

        private static string GetScreenInfo(Screen screen)
        {
            // Keeps only the text before the first NUL character of the screen's string form.
            return screen.ToString().Split(new char[] { '\0' })[0];
        }
        public override string ToString()
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine("TaskQueue:" + TaskQueue);
            b.AppendLine(fullScreen ? "FullScreen:" : "Windowed");
            return b.ToString();
        }
        #endregion

        #region freeing resources
        public void Dispose()
        {
            Dispose(true);
        }
        /// <summary>
        /// Acts only while taskQueue is non-null, so a second call does nothing. The queued
        /// delegate clears the device for the whole group and posts disposal of each window,
        /// logging when a window or the window array is missing. Afterwards the queue itself is
        /// disposed and released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            MethodInvoker invoker = null;
            if (taskQueue != null)
            {
                TaskQueue worker = taskQueue;
                if (invoker == null)
                    invoker = delegate
                    {
                        Device = null;
                        if (windows != null)
                        {
                            foreach (Control window in windows)
                            {
                                if (window == null) JLog.Error = "Disposing corrupted DeviceConfig";
                                else Dispose(window);
                            }
                            windows = null;
                        }
                        else JLog.Error = "Disposing corrupted DeviceConfig";
                    };
                worker.Invoke(invoker);
                presentParameters = null;
                taskQueue.Dispose();
                taskQueue = null;

                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }
            }
        }
        /// <summary>
        /// BeginInvoke posts Dispose to the thread owning the control's handle and returns at once.
        /// Both window classes create their handle in the constructor, so the handle exists here.
        /// </summary>
        private static void Dispose(Control ctrl)
        {
            ctrl.BeginInvoke((MethodInvoker)ctrl.Dispose);
        }
        /// <summary>
        /// Exceptions during finalization are logged rather than allowed to escape the finalizer.
        /// </summary>
        ~DeviceConfig()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception e)
            {
                JLog.Error = e;
            }
        }
        #endregion

        #region public properties
        internal PresentParameters[] PresentParameters
        {
            get { return presentParameters; }
            // Rebuilds windows from the DeviceWindow of each entry. A missing window is logged and
            // left null in the array.
            private set
            {
                presentParameters = value;
                windows = new Control[presentParameters.Length];
                for (int i = 0; i < presentParameters.Length; i++)
                {
                    windows[i] = presentParameters[i].DeviceWindow;
                    if (windows[i] == null)
                    {
                        JLog.Error = String.Format("PresentParameters[{0}] has no deviceWindow", i);
                    }
                }
            }
        }
        #endregion
    }
}
