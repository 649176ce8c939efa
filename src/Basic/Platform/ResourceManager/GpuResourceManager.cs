using System;
using System.Collections.Generic;
using System.Threading;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager
{
    using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog;

    /// <summary>
    /// This is the class providing the resource management capability on the GPU
    /// </summary>
    /// <remarks>
    /// <para>
    /// At the initiation of the application, a fixed memory resource is assigned for graphic textures. This resource is 
    /// recycled when no more needed in order to the application to control better the entire memory resource on the GPU. 
    /// </para>
    /// <para>
    /// This class is designed to work with the RecycleBin class for the purpose of recycling textures. 
    /// And also it provides caching mechanism that caches any textures by the request. The purpose of this is 
    /// to the application can reuse these textures later it wants to get back, no need to deliver them from 
    /// the data source as the source can be expansive.
    /// </para>
    /// <para>
    /// The memory resource can be controlled by the size. The default size is 128MB, big enough to hold about 
    /// 20 to 30 CT/XR textures, CR textures are different.
    /// </para>
    /// <para>The following is an example of getting the singleton of the GpuResourceManager:
    /// <code>
    /// IGpuResourceManager gpuResourceManager = GpuResourceManager.GetInstance();
    /// </code></para>
    /// </remarks>
    public sealed class GpuResourceManager : IGpuResourceManager, IGpuResourceManagerConfig
    {
        /// <summary>
        /// Consecutive over-limit purges after which Purge switches to random eviction; also sets
        /// the recycle bin size per adapter.
        /// </summary>
        private const int STRATEGY_THRESHOLD = 16;

        /// <summary>
        /// Delay time before the recycle bin is enabled again.
        /// </summary>
        private const int RecycleBinPostpone = 7000;


        /// <summary>
        /// Group "zero" holds DoseView textures
        /// </summary>
        private const string SpecialGroup = "#0";


        private static GpuResourceManager instance = null;
        /// <summary>
        /// Compared with CacheSize, which counts only cached textures, not textures in use or in
        /// the recycle bin.
        /// </summary>
        private int maximumCacheSize = 128 * 1024 * 1024; // 128MB
        private bool recycleBinEnabled = true;

        // this list is to keep reference to the direct3d device
        private readonly Device[] devices = new Device[Manager.Adapters.Count];

        private bool cacheEnabled = true;
        private readonly IList<Texture> outstanding = new List<Texture>();
        private int purgeCount = 0;
        private bool randomPurgeStrategy = false;

        /// <summary>
        /// Counter, not a flag: each disable increments and each enable decrements, so the manager
        /// is enabled only when they balance to zero.
        /// </summary>
        private int enabled = 0;



        // a map to hold all the cached textures, the key is of reference type, the value is the actual cached texture(Texture)
        private readonly Dictionary<object, Texture> cache;

        // a list to hold keys in the cached map that in sequential order(oldest one lies at the begining of the list), 
        // these keys helps us find out the oldest cached texture for recycling
        private readonly IList<object> keyList;

        /// <summary>
        /// Maps a node to a group name used to look up its adapter; nodes with no entry go to
        /// SpecialGroup.
        /// </summary>
        private readonly Dictionary<Guid, string> nodeGroup;

        private readonly RecycleBin recycleBin;
        private readonly PhysicalDeviceMapping physicalDeviceMapping;

        private long allocatedSize;
        private int allocatedTextures;




        private static bool tracingEnabled = false;

        private GpuResourceManager()
        {
            this.cache = new Dictionary<object, Texture>();
            this.keyList = new List<object>();
            this.nodeGroup = new Dictionary<Guid, string>();
            this.physicalDeviceMapping = new PhysicalDeviceMapping();

            // At least 64 slots, or 16 per adapter when more than four adapters are present.
            int binSize = Math.Max(64, STRATEGY_THRESHOLD * Manager.Adapters.Count);
            this.recycleBin = new RecycleBin(binSize);
        }

        /// <summary>
        /// This is the methods to get the singleton of this ResourceManager.
        /// </summary>
        /// <returns>The IGpuResourceManager instance</returns>
        /// <remarks>
        /// <para>
        /// It uses double checking locking pattern to make sure that there is only one instance of the ResourceManager.
        /// </para>
        /// <para>
        /// We are required to not null check the return IGpuResourceManager instance.
        /// </para>
        /// <para>
        /// This methods is thread safe.
        /// </para>
        /// </remarks>
        public static IGpuResourceManager GetInstance()
        {
            if (instance == null)
            {
                // Locks the Type object, which any code in the process can also lock.
                lock (typeof(GpuResourceManager))
                {
                    if (instance == null)
                    {
                        instance = new GpuResourceManager();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// This is the methods to get the singleton of this ResourceManager for configuration.
        /// </summary>
        /// <returns>The IGpuResourceManagerConfig instance</returns>
        /// <remarks>
        /// <para>
        /// This method is all the same as GetInstance besides the return type.
        /// </para>
        /// <para>
        /// This methods is thread safe, same as GetInstance.
        /// </para>
        /// </remarks>
        public static IGpuResourceManagerConfig GetConfigInstance()
        {
            if (instance == null)
            {
                lock (typeof(GpuResourceManager))
                {
                    if (instance == null)
                    {
                        instance = new GpuResourceManager();
                    }
                }
            }

            return instance;
        }

        /// <summary>
        /// To get the state of this GpuResourceManager
        /// </summary>
        /// <returns>String representation of the GpuResourceManager</returns>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("GpuResourceManager");
            sb.Append("\n    Number of devices:" + this.NrOfLiveDevices);
            sb.Append("\n    Total size in cache (bytes):" + this.CacheSize);
            sb.Append("\n    Number of cached textures:" + this.cache.Keys.Count);
            for (int adapterId = 0; adapterId < this.devices.Length; adapterId++)
            {
                Device dev = this.devices[adapterId];
                if (dev != null)
                {
                    sb.Append(string.Format("\n    Adapter:{0} AvailableTextureMemory:{1}", adapterId, dev.AvailableTextureMemory));
                }
            }
            sb.Append("\n" + this.recycleBin);
            sb.Append("\noutstanding:" + this.outstanding.Count);
            return sb.ToString();
        }

        /// <summary>
        /// Configurable property to track all textures issued by this manager.
        /// </summary>
        /// <remarks>
        /// Default value is false
        /// </remarks>
        public static bool TracingEnabled
        {
            get { return tracingEnabled; }
            set { tracingEnabled = value; }
        }

        /// <inheritdoc />
        public bool IsFullScreen(int adapterId)
        {
            return this.physicalDeviceMapping.GetAdapterInfo("#" + adapterId).fullScreen;
        }

        /// <inheritdoc />
        public bool VSync(int adapterId)
        {
            return this.physicalDeviceMapping.GetAdapterInfo("#" + adapterId).vSync;
        }

        /// <inheritdoc />
        public bool IsEnabled(int adapterId)
        {
            return this.physicalDeviceMapping.GetAdapterInfo("#" + adapterId).enabled;
        }

        /// <inheritdoc />
        public long CacheSize
        {
            get
            {
                long totalSizeInCache = 0;
                lock (this.cache)
                {
                    foreach (Texture cachedTexture in this.cache.Values)
                    {
                        totalSizeInCache += Utilities.GetSizeInBytes(cachedTexture);
                    }
                }
                return totalSizeInCache;
            }
        }

        /// <inheritdoc />
        public long AllocatedSize
        {
            // Counts both textures handed out and textures held in the recycle bin, so it does not
            // fall when a texture is recycled.
            get { return this.allocatedSize + this.recycleBin.BinSize; }
        }

        /// <inheritdoc />
        public int AllocatedTextures
        {
            get { return this.allocatedTextures; }
        }

        /// <inheritdoc />
        public int MaximumCacheSize
        {
            get { return this.maximumCacheSize; }
            set { this.maximumCacheSize = value; }
        }


        /// <inheritdoc />
        public int RecycleSize
        {
            get { return this.recycleBin.Size; }
            set { this.recycleBin.Size = value; }
        }

        /// <inheritdoc />
        public int RecycleRecurrence
        {
            get { return this.recycleBin.Recurrence; }
            set { this.recycleBin.Recurrence = value; }
        }

        /// <inheritdoc />
        public void PurgeAllResources()
        {
            lock (this)
            {
                Log.Info = "PurgeAllResources";

                // Done first so textures released by FlushAllCache are disposed instead of being
                // kept in the recycle bin.
                this.PostponeRecycling();

                this.FlushAllCache();

                // Reset outright rather than decremented, since outstanding textures are no longer
                // counted after a purge.
                this.allocatedTextures = 0;
                this.allocatedSize = 0;

                // Flush the DSM VVC buffer pools.
                // Sequence is important, because there is no reference counting. First B, then A
                // * (A depends on B on death row / B might be used after ref-counting implemented / ..)
                try
                {
                    // Remove before Add; reversing them would leave the driver removed.
                    VVC.RemoveDriver("MultiPipe");
                    VVC.AddDriver("MultiPipe");
                }
                catch (Exception vvcException)
                {
                    Log.Error = vvcException.Message;
                }
            }

        }
        /// <summary>
        /// Gets or sets the recycle bin is enabled.
        /// </summary>
        public bool RecycleBinEnabled
        {
            get
            {
                return this.recycleBinEnabled;
            }

            set
            {
                this.recycleBinEnabled = value;
                if (!this.recycleBinEnabled)
                {
                    // Disabling empties the bin at once, disposing nothing newly recycled since
                    // DeAllocateTexture disposes while disabled.
                    lock (this.recycleBin)
                    {
                        this.recycleBin.CleanUp();
                    }
                }
            }
        }

        /// <summary>
        /// Temporarily disable the recycling process.
        /// Because the caller of PurgeAllResources() may rely on the gpu-memory to be released afterwards.
        /// </summary>
        /// <remarks>
        /// We trust that the GC has made the texture-objects unreachable (at least one second ago) when PurgeAllResources is called.
        /// We trust clients that any allocation of textures happens sequentially after that user-action.
        /// </remarks>
        private void PostponeRecycling()
        {
            if (this.RecycleBinEnabled)
            {
                // Only the first call schedules a re-enable; calls while already disabled do not
                // extend the delay.
                this.RecycleBinEnabled = false;

                // schedule re-enable the recycle bin.
                ThreadPool.QueueUserWorkItem(this.EnableRecycleBinLater);
            }
        }

        /// <summary>
        /// Queued by <see cref="PostponeRecycling"/> to re-enable the recycle-bin postponed.
        /// </summary>
        /// <param name="state"></param>
        private void EnableRecycleBinLater(object state)
        {
            // Blocks a thread-pool thread for the full delay before recycling resumes.
            Thread.Sleep(RecycleBinPostpone);

            this.RecycleBinEnabled = true;
        }

        #region Statistics property

        /// <inheritdoc />
        public bool Enabled
        {
            get
            {
                return this.enabled == 0;
            }

            set
            {
                if (value)
                {
                    // Enabling only undoes one earlier disable; enable twice without a disable
                    // leaves the count below zero and Enabled false.
                    Interlocked.Decrement(ref this.enabled);
                }
                else
                {
                    Interlocked.Increment(ref this.enabled);
                }

                if (!value)
                {
                    // Each disable purges everything, even when already disabled.
                    this.PurgeAllResources();
                }
            }
        }

        #endregion

        /// <inheritdoc />
        public bool AddNodeToGroup(Guid nodeID, string groupName)
        {
            bool success;

            lock (this)
            {
                // A node belongs to at most one group; re-adding fails until RemoveNodeFromGroup
                // is called.
                if (this.nodeGroup.ContainsKey(nodeID))
                {
                    success = false;
                }
                else if (groupName == null)
                {
                    success = false;
                }
                else
                {
                    this.nodeGroup.Add(nodeID, groupName);
                    success = true;
                }
            }

            return success;
        }

        /// <inheritdoc />
        public bool RemoveNodeFromGroup(Guid nodeID)
        {
            bool success;

            lock (this)
            {
                if (!this.nodeGroup.ContainsKey(nodeID))
                {
                    success = false;
                }
                else
                {
                    this.nodeGroup.Remove(nodeID);
                    success = true;
                }
            }

            return success;
        }

        /// <inheritdoc />
        public bool IsCacheEnabled
        {
            get
            {
                return this.cacheEnabled;
            }

            set
            {
                this.cacheEnabled = value;

                if (!this.cacheEnabled)
                {
                    // Flushed textures go through DeAllocateTexture, so they are recycled or
                    // disposed rather than kept.
                    this.FlushAllCache();
                }
            }
        }

        /// <inheritdoc />
        public void SetDevice(int adapterId, Device device)
        {
            Device oldDevice;
            lock (this)
            {
                if (0 <= adapterId && adapterId < this.devices.Length)
                {
                    // remove old device if present
                    if (this.devices[adapterId] != null)
                    {
                        oldDevice = this.devices[adapterId];
                        this.devices[adapterId] = null;
                        // and remove if its the last reference
                        if (!ContainsDevice(this.devices, oldDevice))
                        {
                            // Purged before unhooking the events so cached and recycled textures
                            // for this device are released first.
                            this.PurgeAllResources();
                            oldDevice.DeviceLost -= this.OnReleaseResources;
                            oldDevice.Disposing -= this.OnReleaseResources;

                            try
                            {
                                // some guys are not recycled so at least kill them properly
                                VertexDeclaration decl = oldDevice.VertexDeclaration;
                                if (decl != null && !decl.Disposed) { decl.Dispose(); }

                                try
                                {
                                    Surface zBuffer = oldDevice.DepthStencilSurface;
                                    if (zBuffer != null && !zBuffer.Disposed)
                                    {
                                        zBuffer.Dispose();
                                        oldDevice.DepthStencilSurface = null;
                                    }
                                }
                                catch
                                {
                                    // Zbuffer disposal can fail occasionally so ignore it
                                }

                                Texture texture = oldDevice.GetTexture(0);
                                if (texture != null && !texture.Disposed)
                                {
                                    texture.Dispose();
                                    oldDevice.SetTexture(0, null);
                                }

                                VertexShader vertexShader = oldDevice.VertexShader;
                                if (vertexShader != null && !vertexShader.Disposed)
                                {
                                    vertexShader.Dispose();
                                    oldDevice.VertexShader = null;
                                }

                                // The render target can be a Texture, a normal RenderTarget, or a Zbuffer
                                Surface renderTarget = oldDevice.GetRenderTarget(0);
                                if (renderTarget != null && !renderTarget.Disposed)
                                {
                                    renderTarget.Dispose();
                                }

                                oldDevice.EvictManagedResources();
                            }
                            catch (Exception exc)
                            {
                                Log.Error = exc;
                            }

                            oldDevice.Dispose();
                        }
                    }

                    // connect new devices
                    if (device != null)
                    {
                        if (!ContainsDevice(this.devices, device))
                        {
                            // Subscribes once per distinct device so a shared device does not
                            // trigger PurgeAllResources twice per event.
                            device.DeviceLost += this.OnReleaseResources;
                            device.Disposing += this.OnReleaseResources;
                        }
                        this.devices[adapterId] = device;
                    }
                }
                else
                {
                    Log.Error = string.Format("AdapterId:{0} out of range", adapterId);
                    if (device != null)
                    {
                        // A device passed with an invalid adapter id is disposed here, so the
                        // caller must not use it afterwards.
                        device.Dispose();
                    }
                }
                // Forces collection so released Direct3D wrappers are finalized before the state
                // is logged.
                GC.Collect();
                Log.Info = this.ToString();
            }
        }

        /// <summary>
        /// Count the number of live devices in this manager
        /// </summary>
        private int NrOfLiveDevices
        {
            get
            {
                IList<Device> aliveDevices = new List<Device>();
                for (int i = 0; i < this.devices.Length; i++)
                {
                    Device dev = this.devices[i];
                    if (dev != null)
                    {
                        if (!ContainsDevice(aliveDevices, dev))
                        {
                            aliveDevices.Add(dev);
                        }
                    }
                }
                return aliveDevices.Count;
            }
        }

        private static bool ContainsDevice(IEnumerable<Device> list, Device device)
        {
            foreach (Device candidate in list)
            {
                if (Utilities.DevicesAreEqual(candidate, device))
                {
                    return true;
                }
            }
            return false;
        }

        /// <inheritdoc />
        public Device GetDevice(int adapterId)
        {
            if (adapterId < 0 || this.devices.Length <= adapterId)
            {
                Log.Info = "No Device for adapter: " + adapterId;
                return null;
            }

            return this.devices[adapterId];
        }

        /// <inheritdoc />
        public int GetAdapterId(Guid nodeId)
        {
            string groupName;

            lock (this)
            {
                if (!this.nodeGroup.TryGetValue(nodeId, out groupName))
                {
                    groupName = SpecialGroup;
                }
            }

            // Unmapped nodes use SpecialGroup's adapter.
            return this.physicalDeviceMapping.GetAdapterInfo(groupName).adapter;
        }

        /// <inheritdoc />
        public Texture AllocateTexture(Guid nodeID, Usage usage, Pool memoryPool, Format format, int width, int height)
        {
            lock (this)
            {
                // Returns null while disabled; callers must handle a null texture.
                if (!this.Enabled)
                {
                    return null;
                }

                Device dev = this.GetDevice(this.GetAdapterId(nodeID));
                if (dev == null)
                {
                    return null;
                }

                Texture texture;
                try
                {
                    texture = this.AllocateTexture(dev, usage, memoryPool, format, width, height);
                }
                catch (InvalidCallException exc)
                {
                    Log.Error = exc;
                    texture = null;
                }

                if (TracingEnabled)
                {
                    if (texture != null)
                    {
                        // With tracing on, a texture handed out twice is logged as an error but
                        // still returned.
                        if (this.outstanding.Contains(texture))
                        {
                            Log.Error = "Delivering used texture";
                        }
                        else
                        {
                            this.outstanding.Add(texture);
                        }
                    }

                    Log.Info = "outstanding:" + this.outstanding.Count;
                }

                return texture;
            }
        }

        /// <inheritdoc />
        public void DeAllocateTexture(Texture texture)
        {
            lock (this)
            {
                if (TracingEnabled)
                {
                    if (!this.outstanding.Contains(texture))
                    {
                        Log.Error = "Deallocating unknown texture";
                    }
                    else
                    {
                        this.outstanding.Remove(texture);
                    }

                    Log.Info = "outstanding:" + this.outstanding.Count;
                }

                // Tracing runs first, so a null texture is still logged as unknown.
                if (ReferenceEquals(texture, null))
                {
                    return;
                }

                // Already-disposed textures are skipped without adjusting the counters.
                if (texture.Disposed)
                {
                    return;
                }

                // Counters are reduced even when the texture is then disposed, since it leaves
                // this manager either way.
                this.allocatedSize -= Utilities.GetSizeInBytes(texture);
                this.allocatedTextures--;

                if (!this.Enabled)
                {
                    DisposeTexture(texture);
                    return;
                }

                // A texture handed back while still cached is dropped from the cache so its key no
                // longer resolves.
                object key = this.FindKeyFor(texture);

                // remove from cache
                if (key != null)
                {
                    lock (this.cache)
                    {
                        this.cache.Remove(key);
                        this.keyList.Remove(key);
                    }
                }

                // recycle it
                if (this.RecycleBinEnabled)
                {
                    lock (this.recycleBin)
                    {
                        this.recycleBin.Recycle(texture);
                    }
                }
                else
                {
                    DisposeTexture(texture);
                }
            }
        }

        /// <inheritdoc />
        public object Put(Texture texture)
        {
            if (!this.Enabled)
            {
                // don't cache. Dispose or recycle instead.
                this.DeAllocateTexture(texture);
                return null;
            }

            if (ReferenceEquals(texture, null))
            {
                return null;
            }

            if (!this.IsCacheEnabled)
            {
                this.DeAllocateTexture(texture);
                return null;
            }

            // Evicts before inserting, so the cache may exceed MaximumCacheSize by the size of
            // this texture until the next Put.
            this.Purge();

            object key;
            lock (this.cache)
            {
                if (this.cache.ContainsValue(texture))
                {
                    Log.Error = "Already in cache: " + Utils.Id(texture);
                    // should not get to here, since the client should not try
                    // PutTextureInCache on the same texture twice, so if it does, WE remove it from cache.
                    key = this.FindKeyFor(texture);
                    if (key != null)
                    {
                        this.Remove(key);
                    }
                }

                // Always a new key, so a texture put twice keeps only the latest key valid.
                key = new Key(texture);
                this.keyList.Add(key);
                this.cache.Add(key, texture);
            }

            return key;
        }

        /// <inheritdoc />
        public Texture Get(object key)
        {
            lock (this.cache)
            {
                // Returns null while caching is disabled even for a valid key.
                if (!this.IsCacheEnabled || key == null)
                {
                    return null;
                }
                else if (this.cache.ContainsKey(key))
                {
                    return this.cache[key];
                }
                else
                {
                    Log.Error = "Cache lost or key doesn't exist: " + key;
                    return null;
                }
            }
        }

        /// <inheritdoc />
        public Texture Remove(object key)
        {
            if (key == null)
            {
                return null;
            }

            lock (this.cache)
            {
                if (!this.cache.ContainsKey(key))
                {
                    return null;
                }

                Texture texture = this.cache[key];
                // A null entry is left in the cache and returned as null.
                if (texture != null)
                {
                    this.cache.Remove(key);
                    this.keyList.Remove(key);
                }

                return texture;
            }
        }

        private void OnReleaseResources(object sender, EventArgs args)
        {
            this.PurgeAllResources();
        }

        private void Purge()
        {
            long cacheSize = this.CacheSize;
            // Each over-limit call raises purgeCount by one per evicted texture; each call within
            // the limit lowers it by one, and random eviction stops only when it returns to zero.
            if (cacheSize > this.MaximumCacheSize)
            {
                while (cacheSize > this.MaximumCacheSize)
                {
                    this.purgeCount++;
                    if (this.purgeCount > STRATEGY_THRESHOLD)
                    {
                        this.purgeCount = STRATEGY_THRESHOLD;
                        this.randomPurgeStrategy = true;
                    }

                    Texture texture;
                    lock (this.cache)
                    {
                        // Index 0 is the oldest key, so eviction is oldest-first until random mode
                        // starts.
                        if (this.keyList.Count == 0)
                        {
                            break;
                        }

                        int purgeIndex = 0;
                        if (this.randomPurgeStrategy)
                        {
                            purgeIndex = Utils.Random.Next(this.cache.Keys.Count);
                        }

                        texture = this.Remove(this.keyList[purgeIndex]);
                        // Uses the size before DeAllocateTexture so the local total drops even if
                        // the texture is recycled.
                        cacheSize -= Utilities.GetSizeInBytes(texture);
                    }

                    if (texture != null)
                    {
                        this.DeAllocateTexture(texture);
                    }
                }
            }
            else if (this.purgeCount > 0)
            {
                this.purgeCount--;
                if (this.randomPurgeStrategy && this.purgeCount == 0)
                {
                    this.randomPurgeStrategy = false;
                }
            }
        }

        private object FindKeyFor(Texture texture)
        {
            lock (this.cache)
            {
                for (int i = 0; i < this.keyList.Count; i++)
                {
                    // Linear scan in insertion order; the first key whose value is this same
                    // instance wins.
                    if (this.cache.ContainsKey(this.keyList[i]) && ReferenceEquals(this.cache[this.keyList[i]], texture))
                    {
                        return this.keyList[i];
                    }
                }
            }

            return null;
        }

        private void FlushAllCache()
        {
            // this is to copy the cached textures from main collection to temporary list to avoid deadlock
            // where dispose texture locks recycle bin and recycle bin lock get texture.
            List<Texture> textures = new List<Texture>();
            lock (this.cache)
            {
                // Keys are copied because Remove changes keyList during the loop.
                object[] keys = new object[this.keyList.Count];
                this.keyList.CopyTo(keys, 0);

                foreach (object key in keys)
                {
                    textures.Add(this.Remove(key));
                }
            }

            // Deallocated outside the cache lock, per the comment above.
            foreach (Texture texture in textures)
            {
                this.DeAllocateTexture(texture);
            }
        }

        private static void DisposeTexture(Texture texture)
        {
            if (texture != null)
            {
                texture.Dispose();
            }
        }

        private Texture AllocateTexture(Device device, Usage usage, Pool memoryPool, Format format, int width, int height)
        {
            Texture texture = null;
            if (this.RecycleBinEnabled)
            {
                lock (this.recycleBin)
                {
                    texture = this.recycleBin.Recover(device, usage, memoryPool, format, width, height);
                }
            }

            // A recovered texture skips creation but is still counted as allocated below.
            if(ReferenceEquals(texture, null))
            {
                try
                {
                    texture = new Texture(device, width, height, 1, usage, format, memoryPool);
                }
                catch(OutOfVideoMemoryException)
                {
                    Log.Info = "Retry creating texture 1";
                    DisposeTexture(texture);

                    this.Purge();
                    // Recycling is paused after the first failure so freed textures are really
                    // disposed and their memory returned.
                    this.PostponeRecycling();

                    try
                    {
                        // Retries use the pool chosen from usage instead of the caller's pool.
                        texture = new Texture(device, width, height, 1, usage, format, Utilities.GetMemoryPool(usage));
                    }
                    catch(OutOfVideoMemoryException)
                    {
                        Log.Info = "Retry creating texture 2";
                        DisposeTexture(texture);

                        this.FlushAllCache();
                        // NOTE: allow the low level Recycle process to finish, because due design mistake the application
                        //       is not able to wait for IDle on pure texture. On most cases the application wont let us Recycle texures at all easily.
                        Thread.Sleep(10);

                        try
                        {
                            texture = new Texture(device, width, height, 1, usage, format, Utilities.GetMemoryPool(usage));
                        }
                        catch(OutOfVideoMemoryException)
                        {
                            // After the third failure the method returns null instead of throwing.
                            DisposeTexture(texture);
                            Log.Error = string.Format("Cannot allocate because of OutOfVideoMemoryException. Allocated:{0} Available:{1}", this.allocatedSize,
                                device.AvailableTextureMemory);
                        }
                    }
                }
            }

            if (texture != null)
            {
                // Counted on every return of a texture, whether new or recovered from the bin.
                this.allocatedSize += Utilities.GetSizeInBytes(texture);
                this.allocatedTextures++;
            }

            return texture;
        }
    }
}
