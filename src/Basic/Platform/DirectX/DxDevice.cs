/*
 * Keeps one wrapper per graphics adapter around a Direct3D Device and stores the wrappers in a
 * static array indexed by adapter. Assigning AdapterConfiguration disposes every existing wrapper
 * and builds new ones. When every member of an adapter group is enabled and full screen, those
 * adapters share one DeviceConfig. Callers find a wrapper by adapter index, by control, or by a
 * node id mapped to an adapter. Calls that must run on the device's thread are forwarded through
 * the config's TaskQueue when InvokeRequired. Per-window swap chains, the full-screen swap chain
 * and ReleaseResources subscribers are all released whenever the Device is lost, reset or
 * disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
    // A helper class for Device. It handles all Device calls on the dxThread. 
    // Device created on one thread may not be used on another thread. This class makes sure a Device only is used by its dxThread.
    // Furthermore it prevents allocating resources after the Device has been disposed (In that case the Microsoft.DirectX.DirectX.DirectXException is thrown when trying to free them by calling Dispose.)
    public class DxDevice : IDisposable
    {
        /// <summary>
        /// Reset sleeps 2000/retries ms before each attempt. That is 100 ms on the first try
        /// (2000/20), 200 ms after ten failures and 2000 ms on the last try.
        /// </summary>
        private const int MaxResetRetries = 20;
        private const int MinResetDelay = 100;    // milliseconds

        #region static
        /// <summary>
        /// Holds a clone of the configuration last applied, or null before one is set and after
        /// DeleteAllDevices. Entries are indexed by adapter number.
        /// </summary>
        private static AdapterConfig[] adapterConfiguration = null;
        /// <summary>
        /// Changed only by the constructor and Dispose(bool), and only written to the log.
        /// </summary>
        private static int deviceCount = 0;                                             // # of instances!
        /// <summary>
        /// Has one slot per adapter, sized by DeviceConfig.AdapterCount. Slots are null for
        /// adapters without a device, and the whole array is null when no device exists.
        /// </summary>
        private static DxDevice[] devices = null;
        private static readonly object devicesLock = new object();
        private static readonly object releaseResourcesLock = new object();
        /// <summary>
        /// Filled lazily by GetNodeId(int). Each adapter gets a new Guid, which is registered with
        /// the GpuResourceManager config under "#" plus the adapter index. DeleteAllDevices
        /// unregisters these and clears the map.
        /// </summary>
        private static readonly Dictionary<int, Guid> adapterToNodeId = new Dictionary<int, Guid>();
        private static bool presentInDxThread = false;
        /// <summary>
        /// This and lastAdapterId form a one-entry cache for GetDevice(Guid), guarded by
        /// getDeviceLock, so repeated lookups of the same node skip the GpuResourceManager.
        /// </summary>
        private static Guid lastNodeId = Guid.Empty;
        private static int lastAdapterId = 0;
        private static readonly object getDeviceLock = new object();
        /// <summary>
        /// Applies the default configuration through the property setter, so devices are built when
        /// the type is first used.
        /// </summary>
        static DxDevice()
        {
            AdapterConfiguration = DeviceConfig.DefaultAdapterConfig;
        }

        /// <summary>
        /// When true, Present and GetSwapChain called off the device's thread are marshalled onto
        /// it; when false they run on the caller's thread.
        /// </summary>
        public static bool PresentInDxThread
        {
            get { return presentInDxThread; }
            set { presentInDxThread = value; }
        }

        public static bool UseFlipEx
        {
            get { return DeviceConfig.UseFlipEx; }
            set
            {
                if (DeviceConfig.UseFlipEx != value)
                {
                    DeviceConfig.UseFlipEx = value;
                    // Assigning null tears down all devices through DeleteAllDevices. Assigning
                    // the saved array afterwards makes them be created again under the changed
                    // flip setting.
                    AdapterConfig[] config = AdapterConfiguration;
                    AdapterConfiguration = null;
                    AdapterConfiguration = config;
                }
            }
        }

        public static AdapterConfig[] AdapterConfiguration
        {
            get { return adapterConfiguration; }
            set
            {
                try
                {
                    // On failure, the error is logged, every device is reset and the stored
                    // configuration is cleared, so the retry cannot return early on equality. A
                    // second failure propagates to the caller.
                    SetAdapterConfig(value);
                }
                catch (Exception ex)
                {
                    JLog.Error = ex;
                    ResetAll();
                    adapterConfiguration = null;
                    SetAdapterConfig(value);
                }
            }
        }
        /// <summary>
        /// Returns early when the configuration is unchanged. Otherwise it disposes every device
        /// (which also clears adapterConfiguration and the node map), stores a clone, and creates
        /// devices for adapters that have no DeviceConfig yet. Example: adapters 0 and 1 form a
        /// group and both are enabled and full screen. At i = 0, one DeviceConfig for {0,1} is made
        /// and two DxDevices share it.
        /// </summary>
        private static void SetAdapterConfig(AdapterConfig[] value)
        {
            if (Compare.Equals(adapterConfiguration, value))
            {
                return;
            }
            DeleteAllDevices();
            // Array.Clone copies only the array, so later edits to the caller's array don't change
            // the stored configuration, but the AdapterConfig objects are shared.
            adapterConfiguration = value == null ? null : value.Clone() as AdapterConfig[];
            if (adapterConfiguration == null)
            {
                return;
            }
            // With 3 entries on a 2-adapter machine, only adapters 0 and 1 are considered.
            int n = Math.Min(adapterConfiguration.Length, DeviceConfig.AdapterCount);
            for (int i = 0; i < n; i++)
            {
                if (DeviceConfig.GetDeviceConfig(i) == null)
                {
                    bool fullScreenGroup = true;
                    int[] group = DeviceConfig.GetGroupMembers(i);
                    foreach (int j in group)
                    {
                        // Every index in the group is used to index adapterConfiguration. A group
                        // member beyond the configuration length makes the group not full screen.
                        if ((j >= adapterConfiguration.Length) || (!adapterConfiguration[j].Enabled) || (!adapterConfiguration[j].IsFullScreen))
                        {
                            fullScreenGroup = false;
                        }
                    }

                    DeviceConfig createConf = null;
                    // A full-screen group takes its VSync from adapter i. Outside such a group, a
                    // disabled adapter gets no device.
                    if (fullScreenGroup)
                    {
                        createConf = new DeviceConfig(group, true, adapterConfiguration[i].VSync);
                    }
                    else if (adapterConfiguration[i].Enabled)
                    {
                        createConf = new DeviceConfig(new int[] { i }, adapterConfiguration[i].IsFullScreen, adapterConfiguration[i].VSync);
                    }
                    if (createConf != null)
                    {
                        // The array is allocated on the first device created. Each adapter of the
                        // group gets its own DxDevice, all sharing createConf.
                        lock (devicesLock)
                        {
                            foreach (int adapter in createConf.AdapterGroup)
                            {
                                if (devices == null)
                                {
                                    devices = new DxDevice[DeviceConfig.AdapterCount];
                                }
                                if (devices[adapter] != null)
                                {
                                    // should never happen
                                    throw new InvalidOperationException("DxDevice already created");
                                }
                                devices[adapter] = new DxDevice(adapter, createConf);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the node to an adapter through the GpuResourceManager, reusing the cached pair
        /// when the node repeats. The result is null if no devices have been built.
        /// </summary>
        public static DxDevice GetDevice(Guid nodeId)
        {
            int adapterId;
            lock (getDeviceLock)
            {
                if (lastNodeId == nodeId)
                {
                    adapterId = lastAdapterId;
                }
                else
                {
                    adapterId = GpuResourceManager.GetInstance().GetAdapterId(nodeId);
                    lastNodeId = nodeId;
                    lastAdapterId = adapterId;
                }
            }
            return GetDevice(adapterId);
        }

        /// <summary>
        /// Returns null when no preferred adapter is reported. Otherwise it goes through GetNodeId,
        /// which registers the adapter's node before the lookup.
        /// </summary>
        public static DxDevice GetDevice(System.Windows.Forms.Control control)
        {
            int adapterId = DeviceConfig.GetPreferredAdapter(control);
            if (adapterId < 0)
            {
                return null;
            }
            else
            {
                Guid nodeId = GetNodeId(adapterId);
                return GetDevice(nodeId);
            }
        }

        public static Guid GetNodeId(System.Windows.Forms.Control control)
        {
            int adapterId = DeviceConfig.GetPreferredAdapter(control);
            return GetNodeId(adapterId);
        }

        /// <summary>
        /// A negative adapter maps to Guid.Empty. The first call for an adapter creates its node,
        /// and later calls return the same Guid until DeleteAllDevices clears the map.
        /// </summary>
        public static Guid GetNodeId(int adapterId)
        {
            if (adapterId < 0)
            {
                return Guid.Empty;
            }
            if (!adapterToNodeId.ContainsKey(adapterId))
            {
                Guid nodeId = Guid.NewGuid();
                adapterToNodeId[adapterId] = nodeId;
                GpuResourceManager.GetConfigInstance().AddNodeToGroup(nodeId, "#" + adapterId);
            }
            return adapterToNodeId[adapterId];
        }

        /// <summary>
        /// Returns a copy, so callers can iterate without holding devicesLock. Entries may be null,
        /// and the result is null when no device exists.
        /// </summary>
        public static DxDevice[] Devices
        {
            get
            {
                DxDevice[] ret;
                lock (devicesLock)
                {
                    ret = devices == null ? null : (DxDevice[])devices.Clone();
                }
                return ret;
            }
        }

        /// <summary>
        /// While true, Present returns without presenting.
        /// </summary>
        public static bool Freeze { get; set; }

        /// <summary>
        /// The adapter index is not range-checked, so an index beyond the array throws when devices
        /// exist.
        /// </summary>
        public static DxDevice GetDevice(int adapter)
        {
            DxDevice device;
            lock (devicesLock)
            {
                device = devices == null ? null : devices[adapter];
            }
            return device;
        }

        // Returns the TaskQueue associated with the dxThread
        private TaskQueue DxQueue
        {
            get { return config.TaskQueue; }
        }

        // This is the low level "event"
        public event System.EventHandler ReleaseResources
        {
            add
            {
                lock (releaseResourcesLock)
                {
                    releaseResources += value;
                }
            }

            remove
            {
                lock (releaseResourcesLock)
                {
                    releaseResources -= value;
                }
            }
        }
        #endregion

        #region Data
        private readonly Color backgroundColor = Color.Black;
        private readonly int adapter;
        internal DeviceConfig config;
        private bool disposed = false;
        /// <summary>
        /// Created lazily by GetSwapChain in full-screen mode, returned for every handle, and
        /// disposed in DisposeSwapChains.
        /// </summary>
        private SwapChain fullScreenSwapChain = null;
        private WeakEvent releaseResources = new WeakEvent();
        /// <summary>
        /// Windowed swap chains keyed by target window handle. Every access locks the dictionary
        /// itself.
        /// </summary>
        private Dictionary<IntPtr, SwapChain> swapChains = new Dictionary<IntPtr, SwapChain>();
        #endregion

        #region Construction
        /// <summary>
        /// Subscribes to the shared Device's lifecycle events, so each loss, reset or disposal
        /// releases this wrapper's resources. Dispose(bool) unsubscribes.
        /// </summary>
        private DxDevice(int anAdapter, DeviceConfig conf)
        {
            JLog.Info = "nr of DxDevices: " + (++deviceCount);
            adapter = anAdapter;
            config = conf;
            Device device = config.Device;
            device.Disposing += OnDeviceDisposing;
            device.DeviceLost += OnDeviceLost;
            device.DeviceReset += OnDeviceReset;

        }
        #endregion

        #region the public interface
        /// <summary>
        /// Returns silently when disposed, frozen, or given a null or already disposed chain. If
        /// CheckCooperativeLevel fails, this frame is dropped and recovery is attempted instead.
        /// Exceptions are logged, not thrown.
        /// </summary>
        public void Present(SwapChain swapChain)
        {
            if (IsDisposed || Freeze || swapChain == null)
            {
                return;
            }

            if (PresentInDxThread && InvokeRequired)
            {
                // Re-enters Present on the device's thread, where InvokeRequired is false, so
                // execution reaches the real present.
                MethodInvoker task = delegate { Present(swapChain); };
                Invoke(task);
                return;
            }

            if (swapChain.Disposed)
            {
                return;
            }

            try
            {
                Device dev = swapChain.Device;
                if (dev != null && dev.CheckCooperativeLevel())
                {
                    swapChain.Present();
                }
                else
                {
                    JLog.Info = "Recovering lost device";
                    AttemptRecovery();
                }
            }
            catch (Exception ex)
            {
                JLog.Error = "swapChain.Present failed:" + ex.Message;
            }
        }

        /// <summary>
        /// After disposal the task is dropped without running, and the same holds for Invoke.
        /// </summary>
        public void BeginInvoke(Delegate task)
        {
            if (!IsDisposed)
            {
                DxQueue.BeginInvoke(task);
            }
        }

        public void Invoke(Delegate task)
        {
            if (!IsDisposed)
            {
                DxQueue.Invoke(task);
            }
        }

        public bool InvokeRequired
        {
            get
            {
                return DxQueue.InvokeRequired;
            }
        }

        public System.Windows.Forms.Screen Screen
        {
            get
            {
                return DeviceConfig.AdapterToScreen(adapter);
            }
        }

        public int Adapter
        {
            get
            {
                return adapter;
            }
        }

        public Device Device
        {
            get
            {
                return (config == null) ? null : config.Device;
            }
        }

        /// <summary>
        /// Clears queued tasks first. Off the device's thread it reposts itself asynchronously, so
        /// the caller returns before the reset happens. The GpuResourceManager is disabled for the
        /// whole reset. After all 20 attempts fail, the last exception is logged and the method
        /// returns without throwing.
        /// </summary>
        public void Reset()
        {
            if (IsDisposed)
            {
                return;
            }
            DxQueue.Clear();
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(Reset));
                return;
            }
            JLog.Info = "Reset";
            GpuResourceManager.GetConfigInstance().Enabled = false;

            int retries = MaxResetRetries;
            while (retries > 0)
            {
                try
                {
                    if (IsDisposed)
                    {
                        break;
                    }
                    // Resources are released before every attempt, because Device.Reset needs the
                    // swap chains and subscribers' resources freed first.
                    ReleaseAllResources();
                    Utils.Sleep(2000/retries);
                    PresentParameters[] presentParameter = config.PresentParameters;

                    Device.Reset(presentParameter);
                    // Setting retries to zero ends the loop after a successful reset.
                    retries = 0;
                }
                catch (Exception ex)
                {
                    JLog.Info = ex.Message + " retry:" + retries;
                    retries--;
                    if (retries == 0)
                    {
                        JLog.Error = ex;
                    }
                }
            }
            GpuResourceManager.GetConfigInstance().Enabled = true;
        }

        /// <summary>
        /// Snapshots the array under the lock, so each Reset runs without holding devicesLock.
        /// Resets called from other threads are only queued, so the logged manager state may come
        /// before them.
        /// </summary>
        public static void ResetAll()
        {
            IList<DxDevice> list = null;
            lock (devicesLock)
            {
                if (devices != null)
                {
                    list = new List<DxDevice>(devices);
                }
            }
            if (list != null)
            {
                foreach (DxDevice device in list)
                {
                    if (device != null)
                    {
                        device.Reset();
                    }
                }
            }
            JLog.Info = GpuResourceManager.GetInstance().ToString();
        }

        public void Clear()
        {
            Clear(backgroundColor);
        }

        /// <summary>
        /// Clears the current render target. The depth buffer is also cleared to 1, but only when
        /// depth-stencil surfaces are created and the pixel shader major version is at least 3.
        /// Stencil is cleared to 0.
        /// </summary>
        public void Clear(Color color)
        {
            ClearFlags flags;
            if (InvokeRequired)
            {
                MethodInvoker task = delegate { Clear(color); };
                Invoke(task);
                return;
            }
            flags = ClearFlags.Target;
            if (DeviceConfig.CreateDepthStencilSurface && DeviceConfig.PixelShaderVersion.Major >= 3)
            {
                flags |= ClearFlags.ZBuffer;
            }

            Device.Clear(flags, color, 1f, 0);
        }

        public void Clear(Surface surface)
        {
            Clear(surface, backgroundColor);
        }

        /// <summary>
        /// Binds the surface as render target 0 inside a scene. The finally ensures EndScene runs
        /// even if Clear throws.
        /// </summary>
        public void Clear(Surface surface, Color color)
        {
            if (InvokeRequired)
            {
                MethodInvoker task = delegate { Clear(surface, color); };
                Invoke(task);
                return;
            }
            BeginScene(surface);
            try
            {
                Clear(color);
            }
            finally
            {
                EndScene();
            }
        }

        /// <summary>
        /// A surface from another device is logged and the render target is left unchanged, but the
        /// scene still begins.
        /// </summary>
        public void BeginScene(Surface renderTarget)
        {
            Device device = Device;
            if (renderTarget.Device != Device)
            {
                JLog.Error = "Wrong device";
            }
            else
            {
                device.SetRenderTarget(0, renderTarget);
            }
            device.BeginScene();
        }

        public void EndScene()
        {
            Device.EndScene();
        }

        public Color BackgroundColor
        {
            get { return backgroundColor; }
        }

        public Caps Caps
        {
            get { return DeviceConfig.GetCaps(adapter); }
        }

        /// <summary>
        /// In full-screen mode the handle and size are ignored and one shared chain is returned:
        /// the group chain at this adapter's ordinal when multi-head, otherwise chain 0. In
        /// windowed mode a cached chain is reused only if its handle and back-buffer size match.
        /// Example: a window resized from 800x600 to 1024x768 has its old chain released and a new
        /// 1024x768 chain created. A zero handle or zero size gives null.
        /// </summary>
        public SwapChain GetSwapChain(IntPtr handle, int width, int height)
        {
            if (IsDisposed)
            {
                return null;
            }

            SwapChain swapChain = null;
            if (PresentInDxThread && InvokeRequired)
            {
                // The closure assigns swapChain on the device's thread. If the device is disposed
                // meanwhile, Invoke drops the task and null is returned.
                MethodInvoker task = delegate { swapChain = GetSwapChain(handle, width, height); };
                Invoke(task);
            }
            else if (config.IsFullScreen)
            {
                if (fullScreenSwapChain == null)
                {
                    if (config.IsMultiHead)
                    {
                        fullScreenSwapChain = Device.GetSwapChain(Caps.AdapterOrdinalInGroup);
                    }
                    else
                    {
                        fullScreenSwapChain = Device.GetSwapChain(0);
                    }
                }
                swapChain = fullScreenSwapChain;
            }
            else
            {
                if (handle == IntPtr.Zero || width == 0 || height == 0)
                {
                    return null;
                }
                lock (swapChains)
                {
                    swapChain = swapChains.ContainsKey(handle) ? swapChains[handle] : null;
                    if (swapChain != null)
                    {
                        if (swapChain.PresentParameters.DeviceWindowHandle != handle || swapChain.PresentParameters.BackBufferWidth != width || swapChain.PresentParameters.BackBufferHeight != height)
                        {
                            // Release also drops chains for this handle held by the other devices.
                            Release(handle);
                            swapChain = null;
                        }
                    }
                    if (swapChain == null)
                    {
                        swapChain = CreateSwapChain(handle, width, height);
                        if (swapChain != null)
                        {
                            swapChains[handle] = swapChain;
                        }
                    }
                }
            }
            return swapChain;
        }
        #endregion

        #region helpers
        /// <summary>
        /// Copies this device's first present parameters and overrides only the handle and
        /// back-buffer size, so the chain inherits format and the other settings. A lost device is
        /// logged and gives null.
        /// </summary>
        private SwapChain CreateSwapChain(IntPtr targetHandle, int width, int height)
        {
            if (targetHandle == IntPtr.Zero || width == 0 || height == 0)
            {
                return null;
            }
            PresentParameters presentParameter = config.PresentParameters[0].Clone() as PresentParameters;
            presentParameter.DeviceWindowHandle = targetHandle;
            presentParameter.BackBufferWidth = width;
            presentParameter.BackBufferHeight = height;
            try
            {
                return new SwapChain(Device, presentParameter);
            }
            catch (DeviceLostException ex)
            {
                JLog.Error = ex;
                return null;
            }
            catch (OutOfVideoMemoryException)
            {
                JLog.Info = "OutOfVideoMemoryException. Nr of swapChains = " + swapChains.Count;
                // On out-of-video-memory, every swap chain and cached GPU resource is freed before
                // one more attempt. A second failure propagates. The caller's lock on swapChains is
                // let go meanwhile, because the dxThread takes it to dispose the swap chains.
                System.Threading.Monitor.Exit(swapChains);
                try
                {
                    ReleaseAllResources();
                }
                finally
                {
                    System.Threading.Monitor.Enter(swapChains);
                }
                // Purging after the release makes sure cached GPU resources are gone before the
                // single retry.
                GpuResourceManager.GetConfigInstance().PurgeAllResources();
                return new SwapChain(Device, presentParameter);
            }
        }

        /// <summary>
        /// Detaches the array under the lock and disposes the devices outside it. Because devices
        /// is already null, each Dispose leaves the array untouched. Node ids are then unregistered
        /// and the configuration cleared. The finally re-enables GPU resources even when a step
        /// throws.
        /// </summary>
        private static void DeleteAllDevices()
        {
            GpuResourceManager.GetConfigInstance().Enabled = false;          // To avoid deadlocks we have to disable GpuResources
            try
            {
                DxDevice[] list = null;
                lock (devicesLock)
                {
                    if (devices != null)
                    {
                        list = devices;
                        devices = null;
                    }
                }
                if (list != null)
                {
                    foreach (DxDevice device in list)
                    {
                        if (device != null)
                        {
                            device.Dispose();
                        }
                    }
                }
                DeviceConfig.DeleteAllDevices();
                foreach (Guid cookie in adapterToNodeId.Values)
                {
                    GpuResourceManager.GetConfigInstance().RemoveNodeFromGroup(cookie);
                }
                adapterToNodeId.Clear();
                adapterConfiguration = null;
            }
            finally
            {
                GpuResourceManager.GetConfigInstance().Enabled = true;
            }
        }

        /// <summary>
        /// Copies the keys under the lock and releases each one outside it, because Release locks
        /// every device's dictionary in turn. The full-screen chain is disposed afterwards.
        /// </summary>
        private void DisposeSwapChains()
        {
            IList list;
            lock (swapChains)
            {
                list = new List<IntPtr>(swapChains.Keys);
            }
            foreach (IntPtr swapChain in list)
            {
                Release(swapChain);
            }
            if (fullScreenSwapChain != null)
            {
                fullScreenSwapChain.Dispose();
                fullScreenSwapChain = null;
            }
        }

        /// <summary>
        /// Removes and disposes the chain for this handle, first on this device and then on every
        /// device in a snapshot of the array, including this one again, where nothing remains.
        /// Unknown handles are ignored.
        /// </summary>
        public void Release(IntPtr handle)
        {
            ReleaseSharedHandle(handle);

            // This may seem strange, but there is a weird behavior if there are multiple applications runing from multiple threads...
            IList<DxDevice> list = null;
            lock (devicesLock)
            {
                if (devices != null)
                {
                    list = new List<DxDevice>(devices);
                }
            }
            if (list != null)
            {
                foreach (DxDevice device in list)
                {
                    if (device != null)
                    {
                        device.ReleaseSharedHandle(handle);
                    }
                }
            }
        }

        private void ReleaseSharedHandle(IntPtr handle)
        {
            lock (swapChains)
            {
                SwapChain swapChain = swapChains.ContainsKey(handle) ? swapChains[handle] : null;
                if (swapChain != null)
                {
                    swapChains.Remove(handle);
                    swapChain.Dispose();
                }
            }
        }

        private void OnDeviceDisposing(Object sender, EventArgs ea)
        {
            JLog.Info = "OnDeviceDisposing";
            ReleaseAllResources();
        }

        private void OnDeviceLost(Object sender, EventArgs args)
        {
            JLog.Info = "OnDeviceLost:" + adapter;
            ReleaseAllResources();
        }

        /// <summary>
        /// After resources are released, the reset Device is initialized again unless this wrapper
        /// is disposed. All forms are then invalidated so they repaint and request new swap chains.
        /// </summary>
        private void OnDeviceReset(Object sender, EventArgs args)
        {
            JLog.Info = "OnDeviceReset";
            ReleaseAllResources();
            if (!IsDisposed)
            {
                DeviceConfig.InitializeDevice(Device);
                JLog.Info = "Schedule rerendering of all forms";
                FormUtil.InvalidateAll();
            }
        }

        /// <summary>
        /// Always runs synchronously on the device's thread. It disposes the swap chains, drops
        /// pending tasks, notifies subscribers and then forces a garbage collection, in that order.
        /// </summary>
        private void ReleaseAllResources()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(ReleaseAllResources));
                return;
            }
            JLog.Info = "ReleaseAllResources";
            DisposeSwapChains();
            DxQueue.Clear();
            releaseResources.Notify(this, null);
            GC.Collect();
        }

        /// <summary>
        /// Resets only when the Device exists, is not disposed and fails the cooperative-level
        /// check. From another thread Reset is only queued, so the success message means the reset
        /// was scheduled.
        /// </summary>
        public void AttemptRecovery()
        {
            if (IsDisposed)
            {
                return;
            }
            Device dev = Device;
            if (dev != null && !dev.Disposed && !dev.CheckCooperativeLevel())
            {
                try
                {
                    Reset();
                    JLog.Info = "Successfully reset device";
                }
                catch (DeviceLostException)
                {
                    JLog.Error = "Not able to reset";
                }
            }
        }
        #endregion

        #region ToString
        /// <summary>
        /// Counts non-null devices and their windowed chains; full-screen chains are not counted.
        /// Caps come from the default adapter's hardware device type.
        /// </summary>
        public static string Info
        {
            get
            {
                int swapChainsCount = 0;
                int deviceCounter = 0;
                if (devices != null)
                {
                    foreach (DxDevice device in devices)
                    {
                        if (device != null)
                        {
                            swapChainsCount += device.swapChains.Count;
                            deviceCounter++;
                        }
                    }
                }

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append("DxDevice");
                sb.Append("\n" + SdkInfo);
                sb.Append("\n    Number of devices:" + deviceCounter);
                sb.Append("\n    Number of swapChains:" + swapChainsCount);
                sb.Append("\n    Caps:" + new Msg(Manager.GetDeviceCaps(Manager.Adapters.Default.Adapter, DeviceType.Hardware)));

                sb.Append("\nGpuResourceManager:\n" + new Msg(GpuResourceManager.GetInstance()));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Tries SDK versions 1 to 99 and, for each, DLL revisions 1 to 99 with D3DXCheckVersion,
        /// returning the first accepted pair. That is up to 9801 checks before the fallback string.
        /// </summary>
        public static string SdkInfo
        {
            get
            {
                for (uint i = 1; i < 100; i++)
                {
                    for (uint dllRev = 1; dllRev < 100; dllRev++)
                    {
                        if (DynamicBinding.D3DXCheckVersion(i, dllRev))
                        {
                            return "Sdk=" + i + " dll=" + dllRev;
                        }
                    }
                }
                return "Sdk=??? dll=???";
            }
        }
        #endregion

        #region IDisposable
        public bool IsDisposed
        {
            get { return disposed; }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Repeated calls do nothing. Resources are released before disposed is set and before
        /// config is nulled, because ReleaseAllResources, DxQueue and Device all go through config.
        /// The slot is cleared only if the array still exists.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                ReleaseAllResources();
                disposed = true;

                Device device = Device;
                device.Disposing -= OnDeviceDisposing;
                device.DeviceLost -= OnDeviceLost;
                device.DeviceReset -= OnDeviceReset;

                lock (devicesLock)
                {
                    if (devices != null)
                    {
                        devices[adapter] = null;
                    }
                }
                config = null;

                if (disposing)
                {
                    GC.SuppressFinalize(this);
                }

                JLog.Info = "nr of DxDevices: " + (--deviceCount);
            }
        }

        /// <summary>
        /// Equality and hash use only the adapter index, so wrappers for the same adapter compare
        /// equal even across configuration rebuilds.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is DxDevice) && adapter == ((DxDevice)obj).adapter;
        }

        public override int GetHashCode()
        {
            return adapter;
        }

        /// <summary>
        /// Dispose(false) skips SuppressFinalize. Any exception is logged rather than escaping the
        /// finalizer.
        /// </summary>
        ~DxDevice() // finalizer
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
    }
}
