/*
 * Wraps one Direct3D texture of fixed size, format, usage and pool for a node. The underlying
 * texture is created lazily through GpuResourceManager when the Texture property is first read,
 * and released back through the same manager. Callers bracket use with Access and DeAccess; when
 * the access count drops to zero the texture is parked in the manager's cache if caching is on, or
 * released otherwise, and a Dispose requested while accessed is deferred until then. Pixels move
 * in through CopyPixels and out through GetPixels, which lock level 0 with Open and unlock it with
 * Close, while render targets go through a system-memory staging DxTexture and device copies. GDI+
 * drawing pairs LockGraphics with UnlockGraphics, and the device's ReleaseResources event drops
 * non-managed textures and disposes this object once the device itself is disposed.
 */
using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX;

using Format = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Format;
using Surface = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Surface;
using Texture = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Texture;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using System.Runtime.InteropServices;
using System.IO;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using System.Diagnostics;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using System.Threading;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX
{
    /// <summary>
    /// Access, DeAccess, the Texture property, Open, Close, Clear and the pixel copies take
    /// lock(this), so outside code that locks on a DxTexture shares the same monitor as these
    /// methods.
    /// </summary>
    public class DxTexture : IAccess, ICompose, IGrid, IDisposable
    {
        /// <summary>
        /// When true, CopyPixels and GetPixels also take the static copyLock, so only one such copy
        /// runs at a time across all instances; when false, each copy takes only the per-instance
        /// locks used inside it.
        /// </summary>
        public static bool LockedCopy { get; set; }

        /// <summary>
        /// Static defaults shared by every instance through PreferredUsage and PreferredPool; the
        /// constructor takes usage and pool from its own arguments instead.
        /// </summary>
        static Usage preferredUsage = Usage.Dynamic;
        public static Usage PreferredUsage
        {
            get { return DxTexture.preferredUsage; }
            set { DxTexture.preferredUsage = value; }
        }

        static Pool preferredPool = Pool.Default;
        public static Pool PreferredPool
        {
            get { return DxTexture.preferredPool; }
            set { DxTexture.preferredPool = value; }
        }

        /// <summary>
        /// When set, Access records a StackTrace on every call, so a dispose or finalize of a
        /// still-accessed texture can log where it was last accessed.
        /// </summary>
        static bool tracingEnabled = false;
        public static bool TracingEnabled
        {
            get { return DxTexture.tracingEnabled; }
            set { DxTexture.tracingEnabled = value; }
        }
        #region state variables

        /// <summary>
        /// Resolved from nodeId in the constructor. It is cleared on explicit Dispose or when the
        /// device reports itself disposed; while it is null the Device property returns null and no
        /// texture can be allocated.
        /// </summary>
        DxDevice dxDevice;
        readonly Guid nodeId;
        /// <summary>
        /// The live Direct3D texture; null before first use, after release, and while the texture
        /// sits in the GpuResourceManager cache under cacheKey.
        /// </summary>
        Texture texture = null;
        /// <summary>
        /// True between a successful Open and the following Close. CopyPixels and GetPixels test it
        /// to detect a failed lock, and the Texture setter unlocks before releasing a texture that
        /// is still locked.
        /// </summary>
        bool locked = false;
        readonly int width = 0;
        readonly int height = 0;
        readonly Format format = Format.L8;
        readonly Pool memoryPool = Pool.Default;
        readonly Usage usage = Usage.None;
        /// <summary>
        /// Set when a live texture is released by assigning null, so the next lazy allocation in
        /// the Texture getter logs that it replaced a lost texture.
        /// </summary>
        bool textureLost = false;
        /// <summary>
        /// Set when Dispose is called while accessCount is above zero; the DeAccess that brings the
        /// count to zero then completes the dispose.
        /// </summary>
        bool delayedDispose = false;
        bool disposed = false;
        /// <summary>
        /// Number of Access calls not yet matched by DeAccess; DeAccess throws rather than letting
        /// it go below zero.
        /// </summary>
        int accessCount = 0;
        /// <summary>
        /// Raised by Compose and cleared when the texture is released by assigning null; IsComposed
        /// reports it only while a texture exists.
        /// </summary>
        bool composed = false;
        bool cacheEnabled = false;
        /// <summary>
        /// Non-null only while the texture is held in GpuResourceManager's cache after Put;
        /// RecoverCachedTexture uses it to take the texture back and then clears it.
        /// </summary>
        object cacheKey = null;
        /// <summary>
        /// Stack of the most recent Access, recorded only while tracing is enabled and cleared when
        /// the last access is released.
        /// </summary>
        StackTrace accessTrace = null;
        #endregion

        #region Cache related

        /// <summary>
        /// Changing the flag while a texture is cached brackets the change in Access and DeAccess:
        /// Access pulls the cached texture back, and the matching DeAccess then re-caches it (flag
        /// now true) or releases it (flag now false), provided no other access is outstanding. With
        /// nothing cached, only the flag changes, and it takes effect at the next DeAccess that
        /// brings the count to zero.
        /// </summary>
        public virtual bool CacheEnabled
        {
            get { return this.cacheEnabled; }
            set
            {
                if (this.cacheEnabled != value)
                {
                    if (this.cacheKey != null)
                    {
                        Access();
                        this.cacheEnabled = value;
                        DeAccess();
                    }
                    else
                    {
                        this.cacheEnabled = value;
                    }
                }
            }
        }

        #endregion

        #region Access

        /// <summary>
        /// Recovery from the cache happens only on the first access, when the count goes from zero
        /// to one; nested accesses only raise the count. Accessing a disposed texture is logged but
        /// still goes ahead.
        /// </summary>
        public virtual void Access()
        {
            lock (this)
            {
                if (IsDisposed)
                {
                    JLog.Error = "Accessing disposed texture";
                }

                // Recovering before the count rises means that, once IsAccessed is true, any
                // cached texture is back in the texture field.
                if (!IsAccessed())
                {
                    RecoverCachedTexture();
                }

                this.accessCount++;

                if (DxTexture.tracingEnabled)
                {
                    this.accessTrace = new StackTrace();
                }
            }
        }

        /// <summary>
        /// When the last access is released, exactly one of three things happens, checked in this
        /// order: a deferred Dispose runs; with caching on, the texture goes to
        /// GpuResourceManager.Put and the returned key is kept for later recovery; or the texture
        /// is released through the Texture setter. Calling it with a count of zero throws instead
        /// of going negative.
        /// </summary>
        public virtual void DeAccess()
        {
            lock (this)
            {
                if (accessCount > 0)
                {
                    if (--accessCount == 0)
                    {
                        if (this.delayedDispose)
                        {
                            Dispose(true);
                        }
                        else if (this.cacheEnabled)
                        {
                            if (this.texture != null)
                            {
                                // The manager now holds the texture, so the field is cleared; the
                                // Texture getter and Access bring it back through
                                // RecoverCachedTexture.
                                this.cacheKey = GpuResourceManager.GetInstance().Put(this.texture);
                                this.texture = null;
                            }
                        }
                        else
                        {
                            // Assigning null deallocates through the setter, which also marks
                            // textureLost and clears composed.
                            this.Texture = null;
                        }

                        this.accessTrace = null;
                    }
                }
                else
                {
                    throw new InvalidOperationException("Deaccessing unaccessed texture.");
                }
            }
        }

        /// <summary>
        /// Takes the instance lock, unlike AccessCount, which reads the counter without it.
        /// </summary>
        public virtual bool IsAccessed()
        {
            lock (this)
            {
                return (this.accessCount > 0);
            }
        }

        public int AccessCount
        {
            get { return this.accessCount; }
        }


        /// <summary>
        /// Every caller holds lock(this). Remove hands the texture back out of the manager's cache
        /// so this instance owns it again, and clearing cacheKey keeps a later call from asking the
        /// manager for the same key a second time.
        /// </summary>
        void RecoverCachedTexture()
        {
            if (this.cacheKey != null)
            {
                this.texture = GpuResourceManager.GetInstance().Remove(this.cacheKey);
                this.cacheKey = null;
            }
        }

        #endregion

        #region Compose

        /// <summary>
        /// Only raises the flag; IsComposed also needs a live texture, so the flag has meaning only
        /// while a texture exists.
        /// </summary>
        public virtual void Compose()
        {
            this.composed = true;
        }

        /// <summary>
        /// Releases the texture through the setter, which clears composed when there was a texture
        /// to release.
        /// </summary>
        public virtual void DeCompose()
        {
            this.Texture = null;
        }

        /// <summary>
        /// Must be called between Access and DeAccess or it throws. It is true only after Compose
        /// and only while the texture has not been released since, because a null assignment resets
        /// composed.
        /// </summary>
        public virtual bool IsComposed()
        {
            if (AccessCount == 0)
            {
                throw new InvalidOperationException("IsComposed() sent to unaccessed texture");
            }

            return (this.composed && (this.texture != null));
        }

        #endregion

        #region CanCreate

        /// <summary>
        /// Asks Direct3D whether the adapter that created the device supports a texture of this
        /// usage and format against the current display-mode format, then rejects sizes over the
        /// device's maximum texture width or height. A failing format check is logged and counts as
        /// unsupported instead of propagating. Example: with MaxTextureWidth 4096, a 5000x100
        /// request returns false even when the format check passed. A null device returns false
        /// without any check.
        /// </summary>
        public static bool CanCreate(DxDevice dxDevice, Usage usage, Format format, int width, int height)
        {
            if (dxDevice == null)
            {
                return false;
            }
            else
            {
                bool devOk;
                DeviceCreationParameters creationParameters = dxDevice.Device.CreationParameters;
                DisplayMode mode = dxDevice.Device.DisplayMode;

                try
                {
                    devOk = Manager.CheckDeviceFormat(
                        creationParameters.AdapterOrdinal,
                        creationParameters.DeviceType,
                        mode.Format,
                        usage,
                        ResourceType.Textures,
                        format);
                }
                catch (Exception e)
                {
                    JLog.Error = e;
                    JLog.Error = "Manager.CheckDeviceFormat() failed:"
                        + (new Msg(creationParameters.AdapterOrdinal, creationParameters.DeviceType, mode.Format, usage, ResourceType.Textures, format));
                    devOk = false;
                }

                // The size test runs even after a successful format check, and either limit alone
                // is enough to refuse.
                if (((width > dxDevice.Caps.MaxTextureWidth) || (height > dxDevice.Caps.MaxTextureHeight)))
                {
                    devOk = false;
                }

                return devOk;
            }
        }

        #endregion

        #region Init/Finalize

        /// <summary>
        /// No Direct3D texture is created here; allocation waits until the Texture property is
        /// first read. The device is looked up from the node id, and if one exists this instance
        /// subscribes to its ReleaseResources event, which explicit Dispose later removes.
        /// </summary>
        public DxTexture(Guid aNodeId, 
            Usage aUsage, Pool aMemoryPool, Format aFormat, int aWidth, int aHeight
            )
        {
            this.nodeId = aNodeId;

            this.usage = aUsage;
            this.memoryPool = aMemoryPool;
            this.format = aFormat;
            this.width = aWidth;
            this.height = aHeight;

            this.dxDevice = DxDevice.GetDevice(nodeId);
            if (dxDevice != null)
            {
                dxDevice.ReleaseResources += OnReleaseResources;
            }
        }

        /// <summary>
        /// Estimated from the format alone: L8 counts one byte per pixel, L16 two, and every other
        /// format four. Example: a 512x256 L16 texture gives 512*256*2 = 262144 bytes. Row padding
        /// from the lock pitch is not included.
        /// </summary>
        public int SizeInBytes
        {
            get
            {
                if (this.format == Format.L8)
                {
                    return this.width * this.height;
                }

                else if (this.format == Format.L16)
                {
                    return this.width * this.height * 2;
                }

                else
                {
                    return this.width * this.height * 4;
                }
            }
        }


        #endregion

        #region Texture Properties

        public DxDevice DxDevice
        {
            get { return this.dxDevice; }
        }

        public Guid NodeId
        {
            get { return this.nodeId; }
        }

        public Usage Usage
        {
            get { return this.usage; }
        }

        public Pool MemoryPool
        {
            get { return this.memoryPool; }
        }

        /// <summary>
        /// Null whenever dxDevice is null, which is how the Texture getter avoids allocating
        /// without a device.
        /// </summary>
        Device Device
        {
            get { return (this.dxDevice != null) ? this.dxDevice.Device : null; }
        }

        #endregion

        #region IGrid

        public int Width
        {
            get { return this.width; }
        }

        public int Height
        {
            get { return this.height; }
        }

        /// <summary>
        /// Size, width and height are fixed at construction; the setter exists only to satisfy the
        /// interface and always throws.
        /// </summary>
        public Size Size
        {
            get
            {
                return new Size(this.width, this.height);
            }
            set
            {
                throw new InvalidOperationException("Cannot modify the size");
            }
        }

        /// <summary>
        /// Grid cell measures are constants here: width and height report 0 and the ratio 1, and
        /// the setters that exist all throw.
        /// </summary>
        public virtual float CellWidth
        {
            get { return 0.0F; }
            set
            {
                throw new InvalidOperationException("Cannot modify the CellWidth");
            }
        }

        public virtual float CellHeight
        {
            get { return 0.0F; }
        }

        public virtual float CellSizeRatio
        {
            get { return 1.0F; }
            set
            {
                throw new InvalidOperationException("Cannot modify the CellSizeRatio");
            }
        }
        #endregion
        #region Texture

        public Format Format
        {
            get { return this.format; }
        }

        /// <summary>
        /// Lazy allocation: a cached texture is recovered first, and only if none exists and a
        /// device is present does GpuResourceManager allocate one with this instance's node, usage,
        /// pool, format and size. A zero or negative size logs and returns null without trying. An
        /// allocation exception is logged and then handled like a null result.
        /// </summary>
        public Texture Texture
        {
            get
            {
                lock (this)
                {
                    RecoverCachedTexture();
                    if ((ReferenceEquals(this.texture, null)) && (Device != null))
                    {
                        try
                        {
                            if (width > 0 && height > 0)
                            {
                                this.texture = GpuResourceManager.GetInstance().AllocateTexture(
                                    this.nodeId, this.usage, this.memoryPool, this.format, this.width, this.height);
                            }
                            else
                            {
                                JLog.Error = "Cannot not create empty texture.";
                                return null;
                            }
                        }

                        catch (Exception e)
                        {
                            JLog.Error = e;
                        }

                        if (ReferenceEquals(this.texture, null))
                        {
                            // Throttles the failure message: it is logged only when more than one
                            // second has passed since the previous failure of any instance, and
                            // the timestamp is refreshed on every failure. Failures arriving less
                            // than a second apart therefore keep the message suppressed.
                            if (DateTime.Now.Subtract(DxTexture.oldLogTime).TotalSeconds > 1.0)
                            {
                                JLog.Error = "Could not create texture:\n" + ToString();
                            }
                            DxTexture.oldLogTime = DateTime.Now;
                            return null;
                        }

                        else if (this.textureLost)
                        {
                            JLog.Info = "textureLost. AccessCount=" + AccessCount;
                            this.textureLost = false;
                        }
                    }

                    return this.texture;
                }
            }

            // Replacing or clearing a live texture first unlocks it if Open left it locked, then
            // returns it through GpuResourceManager.DeAllocateTexture. Only a null assignment
            // marks the texture lost and resets composed; assigning another texture leaves both
            // flags alone. Releasing while accessed is logged but not prevented.
            set
            {
                lock (this)
                {
                    // Recovering first means a texture parked in the cache is the one deallocated,
                    // instead of staying under cacheKey after the field is replaced.
                    RecoverCachedTexture();
                    if (this.texture != null)
                    {
                        if (this.locked)
                        {
                            JLog.Error = "Dispose locked texture";

                            try
                            {
                                Close();
                            }
                            catch (Exception e)
                            {
                                JLog.Error = e;
                            }
                        }

                        GpuResourceManager.GetInstance().DeAllocateTexture(this.texture);

                        if (value == null)
                        {
                            if (IsAccessed())
                            {
                                JLog.Error = "Texture set to null while accessCount=" + AccessCount;
                            }
                            this.textureLost = true;

                            this.composed = false;
                        }
                    }

                    this.texture = value;
                }
            }
        }
        #endregion

        #region Draw Text
        /// <summary>
        /// Draws red text at (10,10) with a font one tenth of the texture height; textures narrower
        /// or shorter than 128 pixels are left untouched. A DxFont is created and disposed on every
        /// call.
        /// </summary>
        private void DrawText(Texture aTexture, string text)
        {
            if (width < 128 || height < 128)
                return;
            
            System.Drawing.Font font = FontFactory.CreatePixel(FontFactory.PreferredFontName, Height / 10, FontFactory.PreferredFontStyle);

            DxFont textDrawer = new DxFont(this.DxDevice, font);

            textDrawer.DrawText(
                10,
                10,
                Color.Red,
                text,
                aTexture
                );
            textDrawer.Dispose();
        }

        #endregion


        #region Lock/Unlock

        /// <summary>
        /// Discards the previous contents only for Dynamic textures, the only usage for which
        /// Direct3D accepts the Discard lock flag.
        /// </summary>
        public GraphicsStream Open(out int pitch)
        {
            return Open(this.usage == Usage.Dynamic, out pitch);
        }

        /// <summary>
        /// Locks mip level 0 of the whole texture and returns a stream over it, with pitch set to
        /// the row stride in bytes. On failure any lock obtained is released, null is returned and
        /// locked stays false, which is what callers test; pitch stays -1 if no texture could be
        /// had. Every non-null result must be matched by one Close.
        /// </summary>
        public unsafe GraphicsStream Open(bool discard, out int pitch)
        {
            lock (this)
            {
                LockFlags flags = 0;

                if (discard) flags |= LockFlags.Discard;

                GraphicsStream graphicsStream = null;
                pitch = -1;

                // Reading the property allocates the texture here if it did not exist yet.
                if (Texture != null)
                {
                    graphicsStream = Texture.LockRectangle(0, flags, out pitch);
                }

                if ((graphicsStream == null) || (graphicsStream.InternalDataPointer == null))
                {
                    JLog.Error = "LockRectangle failed";
                    JLog.Info = ToString();

                    if (graphicsStream != null)
                    {
                        // A stream without a data pointer still holds the lock, so it is released
                        // before returning null.
                        Texture.UnlockRectangle(0);
                    }

                    return null;                    

                }
                else
                {
                    this.locked = true;

                    return graphicsStream;
                }
            }
        }

        /// <summary>
        /// Unlocks level 0 and clears locked whether or not the unlock succeeded; an unlock error
        /// is logged together with the texture instead of being thrown. Closing a disposed texture
        /// is logged but still attempted.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                if (this.disposed)
                {
                    JLog.Error = "Texture is already disposed";
                }

                try
                {
                    Texture.UnlockRectangle(0);
                }

                catch (Exception e)
                {
                    JLog.Error = e;
                    JLog.Info = Texture;
                }

                this.locked = false;
            }
        }

        #endregion

        #region Clear a texture/surface

        /// <summary>
        /// Uses the device's background colour; without a device nothing happens.
        /// </summary>
        public void Clear()
        {
            if (dxDevice != null)
                Clear(dxDevice.BackgroundColor);
        }

        public void Clear(Color color)
        {
            Clear(this.Texture, color);
        }

        /// <summary>
        /// Render targets are filled on the device with ColorFill over the whole of level 0. The
        /// four listed formats are instead locked as an int array and every element set to the
        /// colour's ARGB value, so R32F and G16R16 receive the raw ARGB bits rather than a
        /// converted value. Any other format only logs.
        /// </summary>
        void Clear(Texture aTexture, Color color)
        {
            lock (this)
            {
                if (Usage == Usage.RenderTarget)
                {
                    Surface surface = aTexture.GetSurfaceLevel(0);

                    Rectangle rect = new Rectangle(0, 0, surface.Description.Width, surface.Description.Height);

                    this.Device.ColorFill(surface, rect, color);

                    surface.Dispose();
                }

                else if ((this.format == Format.A8R8G8B8) || (this.format == Format.X8R8G8B8) || (this.format == Format.R32F) || (this.format == Format.G16R16))
                {
                    SurfaceDescription desc = aTexture.GetLevelDescription(0);
                    int width = desc.Width;
                    int height = desc.Height;
                    int pitch;

                    // Locks level 0 with no flags and receives it as an array of width*height
                    // ints, which ArrayFactory.Fill then overwrites entirely.
                    int[] data = (int[])aTexture.LockRectangle(typeof(int), 0, 0, out pitch, width * height);

                    int argbColor = color.ToArgb();

                    ArrayFactory.Fill(data, argbColor);

                    aTexture.UnlockRectangle(0);
                }

                else
                {
                    JLog.Error = "Not Implemented, clear " + this.format;
                }
            }
        }

        #endregion
        /// <summary>
        /// True from a null release until the next successful allocation; callers can use it to
        /// tell that the contents must be uploaded again.
        /// </summary>
        public bool TextureLost
        {
            get { return this.textureLost; }
        }

        #region CopyPixels

        /// <summary>
        /// Whole-image upload: the buffer must hold width*height pixels in packed rows of the given
        /// image type.
        /// </summary>
        public void CopyPixels(Array pixels, ImageType imageType)
        {
            CopyPixels(pixels, imageType, false);
        }

        /// <summary>
        /// Pins a byte, ushort or uint array for the duration of the copy and forwards its address;
        /// any other array type is ignored without copying or logging.
        /// </summary>
        public unsafe void CopyPixels(Array pixels, ImageType imageType, bool testMode)
        {
            if (pixels is byte[])
            {
                fixed (byte* pData = (byte[])pixels)
                {
                    CopyPixels(new IntPtr(pData), imageType, testMode);
                }
            }
            else if (pixels is ushort[])
            {
                fixed (ushort* pData = (ushort[])pixels)
                {
                    CopyPixels(new IntPtr(pData), imageType, testMode);
                }
            }
            else if (pixels is uint[])
            {
                fixed (uint* pData = (uint[])pixels)
                {
                    CopyPixels(new IntPtr(pData), imageType, testMode);
                }
            }
        }

        public void CopyPixels(IntPtr pixels, ImageType imageType)
        {
            CopyPixels(pixels, imageType, false);
        }

        /// <summary>
        /// testMode skips the render-target staging and writes through a direct lock even for
        /// render targets.
        /// </summary>
        public void CopyPixels(IntPtr pixels, ImageType imageType, bool testMode)
        {
            if (DxTexture.LockedCopy)
            {
                lock (DxTexture.copyLock)
                {
                    CopyPixelsLocal(pixels, imageType, testMode);
                }
            }

            else
            {
                CopyPixelsLocal(pixels, imageType, testMode);
            }
        }

        /// <summary>
        /// Static and shared by all instances; taken only when LockedCopy is true.
        /// </summary>
        private static readonly object copyLock = new object();

        /// <summary>
        /// Render targets are not locked directly. Their pixels are first written into a temporary
        /// system-memory Dynamic texture whose format follows the image type (ByteGray to L8,
        /// ShortGray to L16, RGB565 to R5G6B5, anything else to A8R8G8B8), then copied across with
        /// CopyTo. The staging path runs without lock(this).
        /// </summary>
        private unsafe void CopyPixelsLocal(IntPtr pixels, ImageType imageType, bool testMode)
        {
            if (!testMode && (Usage == Usage.RenderTarget))
            {
                Format format;

                // Create surface texture so that CopyTo can do format conversion and scaling ...

                if (imageType == ImageType.ByteGray)
                {
                    format = Format.L8;
                }
                else if (imageType == ImageType.ShortGray)
                {
                    format = Format.L16;
                }
                else if (imageType == ImageType.RGB565)
                {
                    format = Format.R5G6B5;
                }
                else
                {
                    format = Format.A8R8G8B8;
                }

                // CopyTo from a system-memory Dynamic texture into this render target takes its
                // FromSurface branch, which does the format conversion. The temporary texture is
                // disposed right after.
                DxTexture dxTexture = new DxTexture(this.NodeId, Usage.Dynamic, Pool.SystemMemory, format, this.Width, this.Height);

                dxTexture.CopyPixels(pixels, imageType);
                dxTexture.CopyTo(this);
                dxTexture.Dispose();

                return;
            }

            lock (this)
            {
                int pitch;
                // Open discards earlier contents when this texture is Dynamic, so every pixel must
                // be rewritten below.
                GraphicsStream graphicsStream = Open(out pitch);

                // A failed Open leaves locked false; the method then returns without copying and
                // without calling Close.
                if (!this.locked)
                {
                    JLog.Error = "Copying pixels to an unlocked texture";

                    return;
                }

                try
                {
                    // Each pixel size has three strategies: one block copy when the lock pitch
                    // equals the packed row size, IppWrapper's strided copy when it is enabled, or
                    // a per-row copy. Example: a 100-pixel-wide L8 texture locked with pitch 128
                    // has source rows 100 bytes apart but destination rows 128 apart, so the block
                    // copy is skipped.
                    if (imageType == ImageType.ByteGray)
                    {
                        int rowWidth = this.width;

                        if (pitch == rowWidth)
                        {
                            // Because pitch equals the packed row size here, pitch * height is
                            // exactly the source size in bytes.
                            ArrayFactory.Copy(
                                pixels,
                                new IntPtr(graphicsStream.InternalDataPointer), pitch * height);
                        }

                        else if (IppWrapper.Enabled)
                        {
                            IppWrapper.Copy8To8(
                                (byte*)pixels, width,
                                new Rectangle(Point.Empty, this.Size),
                                (byte*)graphicsStream.InternalDataPointer, pitch, Point.Empty);
                        }

                        else
                        {
                            byte* pDst = (byte*)graphicsStream.InternalDataPointer;
                            byte* pSrc = (byte*)pixels;

                            // Source rows are width bytes apart and destination rows pitch bytes
                            // apart; rowWidth bytes are copied per row, so the padding at the end
                            // of each destination row is left as it was.
                            for (int row = 0; row < this.height; row += 1)
                            {
                                byte* pRowSrc = pSrc + row * width;
                                byte* pRowDst = pDst + row * pitch;

                                ArrayFactory.Copy(
                                    new IntPtr(pRowSrc),
                                    new IntPtr(pRowDst),
                                    rowWidth);
                            }
                        }
                    }
                    else if ((imageType == ImageType.ShortGray) || (imageType == ImageType.RGB565))
                    {
                        // Two bytes per pixel, so a packed row is width*2 bytes.
                        int rowWidth = this.width * 2;

                        if (pitch == rowWidth)
                        {
                            ArrayFactory.Copy(
                                pixels,
                                new IntPtr(graphicsStream.InternalDataPointer), pitch * height);
                        }

                        else if (IppWrapper.Enabled)
                        {
                            IppWrapper.Copy16To16(
                            (ushort*)pixels, width * 2,
                            new Rectangle(Point.Empty, this.Size),
                            (ushort*)graphicsStream.InternalDataPointer, pitch, Point.Empty);
                        }

                        else
                        {
                            // Pitch becomes a count of ushorts so the pointer arithmetic below
                            // steps whole rows; rowWidth stays in bytes, matching the byte count
                            // passed to ArrayFactory.Copy in the block copy above.
                            pitch = pitch / 2;

                            ushort* pDst = (ushort*)graphicsStream.InternalDataPointer;
                            ushort* pSrc = (ushort*)pixels;

                            for (int row = 0; row < this.height; row += 1)
                            {
                                ushort* pRowSrc = pSrc + row * this.width;
                                ushort* pRowDst = pDst + row * pitch;

                                ArrayFactory.Copy(
                                    new IntPtr(pRowSrc),
                                    new IntPtr(pRowDst),
                                    rowWidth);
                            }
                        }
                    }
                    else if ((imageType == ImageType.IntRGB) || (imageType == ImageType.IntARGB))
                    {
                        // Four bytes per pixel, so a packed row is width*4 bytes.
                        int rowWidth = this.width * 4;

                        if (pitch == rowWidth)
                        {
                            ArrayFactory.Copy(
                                pixels,
                                new IntPtr(graphicsStream.InternalDataPointer), pitch * height);
                        }

                        else if (IppWrapper.Enabled)
                        {
                            IppWrapper.Copy32To32(
                                (uint*)pixels, width * 4,
                                new Rectangle(Point.Empty, this.Size),
                                (uint*)graphicsStream.InternalDataPointer, pitch, Point.Empty);
                        }

                        else
                        {
                            // Pitch becomes a count of uints for the row arithmetic, while
                            // rowWidth stays in bytes for ArrayFactory.Copy.
                            pitch = pitch / 4;

                            uint* pDst = (uint*)graphicsStream.InternalDataPointer;
                            uint* pSrc = (uint*)pixels;

                            for (int row = 0; row < this.height; row += 1)
                            {
                                uint* pRowSrc = pSrc + row * this.width;
                                uint* pRowDst = pDst + row * pitch;

                                ArrayFactory.Copy(
                                    new IntPtr(pRowSrc),
                                    new IntPtr(pRowDst),
                                    rowWidth);
                            }
                        }
                    }

                    else if (imageType == ImageType.Byte3RGBPi)
                    {
                        // IntRBG surface format

                        uint* pDst32 = (uint*)graphicsStream.InternalDataPointer;

                        // Copy 3 byte to 4 byte ...

                        int dstPitch = pitch / 4;

                        // Source rows are packed at width*3 bytes. Each destination uint is built
                        // as first byte << 16, second << 8, third, leaving the top byte zero;
                        // example: bytes 0x12, 0x34, 0x56 give 0x00123456.
                        byte* pSrc = (byte*)pixels;

                        // This format always uses the per-row loop; there is no block-copy or
                        // IppWrapper shortcut.
                        for (int row = 0; row < this.height; row += 1)
                        {
                            byte* pSrcPix = pSrc + row * this.width * 3;
                            uint* pDstPix = pDst32 + row * dstPitch;
                            uint* pDstEnd = pDstPix + this.width;

                            while (pDstPix < pDstEnd)
                            {
                                *pDstPix++ = ((uint)(*pSrcPix++)) << 16 | ((uint)(*pSrcPix++)) << 8 | ((uint)(*pSrcPix++));
                            }
                        }
                    }
                    else if (imageType == ImageType.Float16BGRA)
                    {
                        // Unit pitch is double

                        pitch = pitch / 8;

                        // Each pixel is 8 bytes, moved as one double purely as a copying unit;
                        // source rows are width doubles apart and width*8 bytes are copied per
                        // row.
                        double* pDst = (double*)graphicsStream.InternalDataPointer;
                        double* pSrc = (double*)pixels;

                        for (int row = 0; row < this.height; row += 1)
                        {
                            double* pRowSrc = pSrc + row * this.width;
                            double* pRowDst = pDst + row * pitch;

                            ArrayFactory.Copy(
                                new IntPtr(pRowSrc),
                                new IntPtr(pRowDst),
                                width * 8);
                        }
                    }
                    else
                    {
                        // The finally block still unlocks and disposes the stream when this
                        // throws.
                        throw new NotImplementedException("imageType:" + imageType);
                    }
                }
                finally
                {
                    Close();  // Use Close() to generate proper error logging on failure ...

                    // The stream is disposed only after the unlock.
                    graphicsStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Copies srcRect out of a buffer whose rows are srcPitch bytes apart into this texture,
        /// with the rectangle's top-left at dstPosition. Unlike the whole-image overload it never
        /// takes copyLock and has no testMode, so render targets are always staged. The caller must
        /// keep srcRect inside the buffer and the rectangle at dstPosition inside the texture.
        /// </summary>
        public unsafe void CopyPixels(
            IntPtr pixels, ImageType imageType, int srcPitch,
            Rectangle srcRect, Point dstPosition)
        {
            if (Usage == Usage.RenderTarget)
            {
                Format format;

                // Create surface texture so that CopyTo can do format conversion and scaling ...

                if (imageType == ImageType.ByteGray)
                {
                    format = Format.L8;
                }
                else if (imageType == ImageType.ShortGray)
                {
                    format = Format.L16;
                }
                else if (imageType == ImageType.RGB565)
                {
                    format = Format.R5G6B5;
                }
                else
                {
                    format = Format.A8R8G8B8;
                }

                // The staging texture has the full texture size. The pixels are staged at
                // dstPosition, and the device copy reads them from there, so they land at
                // dstPosition in both steps.
                DxTexture dxTexture = new DxTexture(NodeId, Usage.Dynamic, Pool.SystemMemory, format, this.Width, this.Height);

                dxTexture.CopyPixels(pixels, imageType, srcPitch, srcRect, dstPosition);

                // The staged rectangle is copied onto level 0 of this render target; Color.Empty
                // makes CopyTo skip its background fill, so the rest of the target is kept.
                Surface dst = Texture.GetSurfaceLevel(0);

                dxTexture.CopyTo(
                    dst,
                    new Rectangle(dstPosition, srcRect.Size), dstPosition,
                    Color.Empty
                    );

                dst.Dispose();
                dxTexture.Dispose();

                return;
            }

            lock (this)
            {
                int pitch;
                GraphicsStream graphicsStream = Open(out pitch);

                if (!this.locked)
                {
                    JLog.Error = "Copying pixels to an unlocked texture";

                    return;
                }

                if (imageType == ImageType.ByteGray)
                {
                    byte* pDst = (byte*)graphicsStream.InternalDataPointer;
                    byte* pSrc = (byte*)pixels;

                    // Start offsets are in bytes here. Example: srcRect at (4,2) with srcPitch 640
                    // starts 2*640+4 = 1284 bytes into the source.
                    byte* pSrcRow = pSrc + srcRect.Y * srcPitch + srcRect.X;
                    byte* pDstRow = pDst + dstPosition.Y * pitch + dstPosition.X;

                    for (int row = 0; row < srcRect.Height; row += 1)
                    {
                        ArrayFactory.Copy(
                            new IntPtr(pSrcRow),
                            new IntPtr(pDstRow),
                            srcRect.Width);

                        // Both pointers advance by their own strides, so source and destination
                        // may have different row lengths.
                        pSrcRow += srcPitch;
                        pDstRow += pitch;
                    }
                }

                else if ((imageType == ImageType.ShortGray) || (imageType == ImageType.RGB565))
                {
                    // Unit pitch is short

                    pitch = pitch / 2;
                    // Both pitches become ushort counts so that X and the per-row step count
                    // pixels; srcPitch must therefore be a whole number of pixels.
                    srcPitch = srcPitch / 2;

                    ushort* pDst = (ushort*)graphicsStream.InternalDataPointer;
                    ushort* pSrc = (ushort*)pixels;

                    ushort* pSrcRow = pSrc + srcRect.Y * srcPitch + srcRect.X;
                    ushort* pDstRow = pDst + dstPosition.Y * pitch + dstPosition.X;

                    for (int row = 0; row < srcRect.Height; row += 1)
                    {
                        ArrayFactory.Copy(
                            new IntPtr(pSrcRow),
                            new IntPtr(pDstRow),
                            srcRect.Width * 2);

                        pSrcRow += srcPitch;
                        pDstRow += pitch;
                    }
                }

                else if ((imageType == ImageType.IntRGB) || (imageType == ImageType.IntARGB))
                {
                    // Unit pitch is int

                    pitch = pitch / 4;
                    // Both pitches become uint counts, so srcPitch must be a multiple of four
                    // bytes.
                    srcPitch = srcPitch / 4;

                    uint* pDst = (uint*)graphicsStream.InternalDataPointer;
                    uint* pSrc = (uint*)pixels;

                    uint* pSrcRow = pSrc + srcRect.Y * srcPitch + srcRect.X;
                    uint* pDstRow = pDst + dstPosition.Y * pitch + dstPosition.X;

                    for (int row = 0; row < srcRect.Height; row += 1)
                    {
                        ArrayFactory.Copy(
                            new IntPtr(pSrcRow),
                            new IntPtr(pDstRow),
                            srcRect.Width * 4);

                        pSrcRow += srcPitch;
                        pDstRow += pitch;
                    }
                }

                else
                {
                    throw new NotImplementedException("imageType:" + imageType);
                }

                // On the success path the lock is released here and the stream then disposed.
                Close();  // Use Close() to generate proper error logging on failure ...

                graphicsStream.Dispose();
            }
        }

        #endregion

        #region locking graphics

        /// <summary>
        /// Returns a GDI+ Graphics for drawing on the texture until UnlockGraphics is called. Only
        /// A8R8G8B8 and X8R8G8B8 textures that are not render targets are accepted, and a second
        /// lock without an unlock throws. X8R8G8B8 uses the surface's own GetGraphics; A8R8G8B8
        /// locks level 0 and wraps a premultiplied-ARGB Bitmap either directly over the locked
        /// memory (directGpu) or over a pinned managed copy that UnlockGraphics writes back.
        /// </summary>
        public Graphics LockGraphics(bool initialPaint, bool directGpu)
        {
            if (this.graphics != null)
            {
                throw new InvalidCallException("Graphics already locked");
            }

            if ((Format != Format.A8R8G8B8) && (Format != Format.X8R8G8B8))
            {
                throw new InvalidCallException("Unsupported Format: " + Format);
            }

            if (this.usage == Usage.RenderTarget)
            {
                throw new InvalidCallException("need another mechanism for RenderTarget.");
            }
            else if (Format == Format.X8R8G8B8)
            {
                this.dxSurface = Texture.GetSurfaceLevel(0);

                this.graphics = dxSurface.GetGraphics();

            }
            else
            {
                int pitch;

                // initialPaint on a Dynamic texture discards the old contents, since the caller
                // will paint everything.
                this.graphicsStream = Open(initialPaint && this.usage == Usage.Dynamic, out pitch);

                // The buffer covers pitch bytes per row so the Bitmap's stride can equal the lock
                // pitch. Example: 300 rows at pitch 1280 need 384000 bytes.
                int size = this.Height * pitch;

                IntPtr bitmapSourceAdress = IntPtr.Zero;

                if (!directGpu)
                {
                    this.bitmapData = (byte[])ArrayFactory.Create(typeof(byte), size);

                    // Pinned so its address stays fixed for the Bitmap's lifetime; UnlockGraphics
                    // frees the handle.
                    this.bitmapHandle = GCHandle.Alloc(this.bitmapData, GCHandleType.Pinned);

                    bitmapSourceAdress = this.bitmapHandle.AddrOfPinnedObject();
                }

                else
                    if (this.graphicsStream != null)
                {
                    bitmapSourceAdress = this.graphicsStream.InternalData;
                }

                this.bitmap = new Bitmap(this.Width, this.Height, pitch, System.Drawing.Imaging.PixelFormat.Format32bppPArgb, bitmapSourceAdress);

                this.graphics = Graphics.FromImage(this.bitmap);

                // Without initialPaint the current texels are copied into the managed buffer so
                // drawing starts from the existing image; in directGpu mode the Bitmap already
                // sees them.
                if (!initialPaint)
                {
                    if ((this.graphicsStream != null) && (this.bitmapData != null))
                    {
                        ArrayFactory.Copy(this.graphicsStream.InternalData, bitmapSourceAdress, bitmapData.Length);
                    }
                }

            }

            return this.graphics;
        }

        /// <summary>
        /// Undoes LockGraphics along the matching branch. The surface path releases the GDI+
        /// context and the surface. The lock path copies the managed buffer back into the locked
        /// memory, frees the pinned handle, returns the buffer to ArrayFactory, then disposes the
        /// Bitmap, unlocks and disposes the stream. The Graphics object is disposed last on both
        /// paths.
        /// </summary>
        public void UnlockGraphics()
        {
            if (this.graphics == null)
            {
                throw new InvalidCallException("Graphics not locked");
            }

            if (this.dxSurface != null)
            {
                try
                {
                    this.dxSurface.ReleaseGraphics();
                    this.dxSurface.Dispose();
                }

                catch (Exception e)
                {
                    JLog.Error = e;
                }

                finally
                {
                    // Cleared even when release fails, so the next LockGraphics does not see a
                    // stale surface.
                    this.dxSurface = null;
                }

            }
            else
            {
                if (this.bitmapData != null)
                {
                    try
                    {
                        IntPtr bitmapSourceAdress = this.bitmapHandle.AddrOfPinnedObject();

                        // The write-back must happen while level 0 is still locked, which is why
                        // Close comes only after this block.
                        ArrayFactory.Copy(bitmapSourceAdress, this.graphicsStream.InternalData, bitmapData.Length);
                        this.bitmapHandle.Free();
                        ArrayFactory.ReUse(bitmapData);
                    }
                    catch (Exception e)
                    {
                        JLog.Error = e;
                    }
                    finally
                    {
                        // Cleared even when the write-back fails; the directGpu path never set it,
                        // so only the managed-copy path enters this block.
                        this.bitmapData = null;
                    }
                }

                // Disposed before Close, because in directGpu mode the Bitmap wraps the locked
                // memory itself.
                this.bitmap.Dispose();
                this.bitmap = null;

                Close();  // emits error message on failure

                this.graphicsStream.Dispose();
                this.graphicsStream = null;
            }

            this.graphics.Dispose();
            this.graphics = null;
        }

        #endregion


        #region Conversions

        /// <summary>
        /// Builds a new texture of newFormat with this texture's usage, pool and size and converts
        /// level 0 into it with SurfaceLoader.FromSurface. When the format is unchanged it returns
        /// Copy(), which keeps this texture's own node id. DXT formats need both sides to be
        /// multiples of four; example: 130x64 throws for Dxt1 but passes for L8. The caller owns
        /// the result.
        /// </summary>
        public DxTexture ConvertTo(Format newFormat, Guid nodeID)
        {
            SurfaceDescription surfaceDescription = Texture.GetLevelDescription(0);
            Format format = Format;

            if (newFormat == format)
            {
                return Copy();
            }
            else if ((surfaceDescription.Width % 4 != 0 || surfaceDescription.Height % 4 != 0))
            {
                switch (newFormat)
                {
                    case Format.Dxt1:
                    case Format.Dxt2:
                    case Format.Dxt3:
                    case Format.Dxt4:
                    case Format.Dxt5:
                        throw new Exception("Can't change texture format to " + newFormat + " because the size (" + surfaceDescription.Width + "x" + surfaceDescription.Height + ") is not devideable through 4!");
                    default:
                        break;
                }
            }


            // With autoMipMaps false, mipMaps is always the source's LevelCount; the power-of-two
            // branch is reached only if this flag is set to true.
            bool autoMipMaps = false;
            int mipMaps
                = (autoMipMaps && (((BaseTexture)Texture).LevelCount <= 1))
                ? System.Math.Max(GetLowestPowerOf2Count(surfaceDescription.Width), GetLowestPowerOf2Count(surfaceDescription.Height))
                : ((BaseTexture)Texture).LevelCount;

            DxTexture dstTexture = new DxTexture(nodeID, this.usage, this.memoryPool, newFormat, this.Width, this.Height);

            Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Surface dstSurface = dstTexture.Texture.GetSurfaceLevel(0);
            Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Surface srcSurface = Texture.GetSurfaceLevel(0);

            Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.SurfaceLoader.FromSurface(
                    dstSurface,
                    srcSurface,
                    Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Filter.None,
                    0);

            dstSurface.Dispose();
            srcSurface.Dispose();

            // When there is more than one level, the lower levels of the new texture are
            // regenerated from level 0 with point filtering.
            if (mipMaps > 1)
            {
                Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.TextureLoader.FilterTexture(dstTexture.Texture, 0, Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Filter.Point);
            }

            return dstTexture;
        }

        /// <summary>
        /// Counts the doublings of 1 needed to reach at least checkValue, subtracts one when
        /// checkValue is not itself a power of two, and never returns less than 1. Examples: 256
        /// gives 8, 300 gives 9-1 = 8, and 1 gives 0, which is raised to 1.
        /// </summary>
        static int GetLowestPowerOf2Count(int checkValue)
        {
            int i = 1;
            int count = 0;

            while (i < checkValue)
            {
                i <<= 1;
                count++;
            }

            if ((i > 1) && (i != checkValue))
            {
                count--;
            }

            return (count > 0) ? count : 1;
        }

        #endregion

        #region Copy

        /// <summary>
        /// Each Copy overload creates a texture of the same size and format, differing only in
        /// whether node id, usage and pool come from the arguments or from this texture, and fills
        /// it through CopyTo. The caller owns and must dispose the result.
        /// </summary>
        public DxTexture Copy()
        {
            DxTexture copy = new DxTexture(this.nodeId, this.usage, this.memoryPool, this.format, this.Width, this.Height);

            CopyTo(copy);

            return copy;
        }

        public DxTexture Copy(Guid aNodeId)
        {
            DxTexture copy = new DxTexture(aNodeId, this.usage, this.memoryPool, this.format, this.Width, this.Height);

            CopyTo(copy);

            return copy;
        }

        public DxTexture Copy(Usage dstUsage, Guid aNodeId)
        {
            DxTexture copy = new DxTexture(aNodeId, dstUsage, this.memoryPool, this.format, this.Width, this.Height);

            CopyTo(copy);

            return copy;
        }

        public DxTexture Copy(Usage dstUsage, Pool dstPool, Guid aNodeId)
        {
            DxTexture copy = new DxTexture(aNodeId, dstUsage, dstPool, this.format, this.Width, this.Height);

            CopyTo(copy);

            return copy;
        }

        /// <summary>
        /// Copies level 0 into dst, choosing by source usage and destination pool. A render target
        /// into a Default-pool Dynamic texture goes through a temporary system-memory texture in
        /// two steps, a render target into system memory uses Device.GetRenderTargetData, and
        /// everything else uses SurfaceLoader.FromSurface without filtering. Copying into itself
        /// throws; missing textures or surfaces are logged and the copy is skipped.
        /// </summary>
        public void CopyTo(DxTexture dst)
        {
            if (dst == null)
            {
                throw new ArgumentException("dst texture == null");
            }

            if (object.ReferenceEquals(this, dst))
            {
                throw new InvalidOperationException("inplace copy");
            }

            // Reading both properties allocates either texture here if it does not exist yet.
            Texture srcTexture = this.Texture;
            Texture dstTexture = dst.Texture;


            if ((srcTexture == null) || (dstTexture == null))
            {
                JLog.Error = "Copy texture failed. Source or destination texture missing.";
                return;
            }

            Surface srcSurface = srcTexture.GetSurfaceLevel(0);
            Surface dstSurface = dstTexture.GetSurfaceLevel(0);

            if ((srcSurface == null) || (dstSurface == null))
            {
                JLog.Error = "Copy texture failed. Source or destination undefined.";
                return;
            }

            if ((this.usage == Usage.RenderTarget)
                && (dst.MemoryPool == Pool.Default)
                && (dst.Usage == Usage.Dynamic))
            {
                // Can work on to create a corresponding sysmem dynamic target to RenderTarget only, otherwise
                // GetRenderTargetData will fail

                DxTexture midway
                    = new DxTexture(
                    dst.NodeId,
                    dst.Usage,
                    Pool.SystemMemory,
                    dst.Format,
                    dst.Width, dst.Height);

                // This first step takes the GetRenderTargetData branch because midway lives in
                // system memory; the second step then takes the FromSurface branch.
                this.CopyTo(midway);

                midway.CopyTo(dst);

                midway.Dispose();
            }
            else if ((this.usage == Usage.RenderTarget) && (dst.MemoryPool == Pool.SystemMemory))
            {
                Device.GetRenderTargetData(srcSurface, dstSurface);
            }
            else
            {
                Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.SurfaceLoader.FromSurface(
                    dstSurface,
                    srcSurface,
                    Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Filter.None,
                    0);
            }

            // The level surfaces obtained above are released on every path that reaches this
            // point, including the staged one.
            srcSurface.Dispose();
            dstSurface.Dispose();
        }

        /// <summary>
        /// Copies srcRect of level 0 onto dst at dstPosition with the same size, so no scaling
        /// takes place. A non-empty background first fills the whole destination, which must be a
        /// render target or the call throws; Color.Empty skips the fill. dst stays owned by the
        /// caller.
        /// </summary>
        public void CopyTo(Surface dst, Rectangle srcRect, Point dstPosition, Color background)
        {
            Surface srcSurface = Texture.GetSurfaceLevel(0);

            if ((srcSurface == null) || (dst == null))
            {
                JLog.Error = "Copy texture failed. Source or destination undefined.";
                return;
            }

            if (!background.IsEmpty)
            {
                SurfaceDescription dstDescription = dst.Description;

                if (dstDescription.Usage != Usage.RenderTarget)
                {
                    throw new InvalidOperationException("destination must be RenderTarget");
                }

                Rectangle dstRect = new Rectangle(0, 0, dst.Description.Width, dst.Description.Height);

                this.Device.ColorFill(dst, dstRect, background);
            }

            Rectangle dstRectangle = new Rectangle(dstPosition, srcRect.Size);

            Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.SurfaceLoader.FromSurface(
                dst,
                dstRectangle,
                srcSurface,
                srcRect,
                Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Filter.None,
                0);

            srcSurface.Dispose();
        }

        /// <summary>
        /// Copies the given back-buffer surface into level 0 of this texture: the local named
        /// srcSurface is this texture's surface and is passed as the destination of FromSurface.
        /// The back buffer stays owned by the caller and is not disposed here.
        /// </summary>
        public void CopyFromBackBuffer(Surface backbuffer)
        {
            Texture srcTexture;

            Surface srcSurface, dstSurface = backbuffer;

            srcTexture = this.Texture;
            srcSurface = srcTexture.GetSurfaceLevel(0);

            if ((srcSurface == null) || (dstSurface == null))
            {
                JLog.Error = "Copy texture failed. Source or destination undefined.";
                return;
            }

            Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.SurfaceLoader.FromSurface(
                                srcSurface,
                                dstSurface,
                                Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Filter.None,
                                0);
            srcSurface.Dispose();
        }

        /// <summary>
        /// Copies level 0 of this texture onto the given back-buffer surface with no filter; only
        /// the texture's own surface is disposed, and the back buffer stays with the caller.
        /// </summary>
        public void CopyToBackBuffer(Surface backbuffer)
        {
            Texture srcTexture;

            Surface srcSurface, dstSurface = backbuffer;

            srcTexture = this.Texture;
            srcSurface = srcTexture.GetSurfaceLevel(0);

            if ((srcSurface == null) || (dstSurface == null))
            {
                JLog.Error = "Copy texture failed. Source or destination undefined.";
                return;
            }

            Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.SurfaceLoader.FromSurface(
                                dstSurface,
                                srcSurface,
                                Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Filter.None,
                                0);
            srcSurface.Dispose();
        }

        #endregion

        #region Get Pixels

        /// <summary>
        /// Returns a new array from ArrayFactory holding width*height pixels, three bytes each for
        /// Byte3RGBPi, in packed rows; it is serialized on copyLock when LockedCopy is set.
        /// </summary>
        public Array GetPixels(ImageType imageType)
        {
            if (DxTexture.LockedCopy)
            {
                lock (DxTexture.copyLock)
                {
                    return GetPixelsLocal(imageType);
                }
            }

            else
            {
                return GetPixelsLocal(imageType);
            }
        }

        /// <summary>
        /// A zero or negative size returns null. Any pool other than SystemMemory is read by
        /// copying into a temporary system-memory Dynamic texture of the same format and calling
        /// GetPixels on that, so the work is done by the locking path below.
        /// </summary>
        private unsafe Array GetPixelsLocal(ImageType imageType)
        {
            if ((this.width <= 0) || (this.height <= 0))
            {
                return null;
            }

            // Create image type ...
            Array result;

            lock (this)
            {
                if (this.MemoryPool != Pool.SystemMemory)
                {
                    DxTexture dxTexture = new DxTexture(this.NodeId, Usage.Dynamic, Pool.SystemMemory, this.Format, this.Width, this.Height);

                    CopyTo(dxTexture);

                    result = dxTexture.GetPixels(imageType);

                    dxTexture.Dispose();

                    return result;
                }

                // The result type follows the requested image type, independent of the texture
                // format; the format branch below picks the conversion for that pair.
                if (imageType == ImageType.ByteGray)
                {
                    result = ArrayFactory.Create(typeof(byte), width * height);
                }
                else if ((imageType == ImageType.ShortGray) || (imageType == ImageType.RGB565))
                {
                    result = ArrayFactory.Create(typeof(ushort), width * height);
                }
                else if ((imageType == ImageType.IntRGB) || (imageType == ImageType.IntARGB))
                {
                    result = ArrayFactory.Create(typeof(uint), width * height);
                }
                else if (imageType == ImageType.Byte3RGBPi)
                {
                    result = ArrayFactory.Create(typeof(byte), width * height * 3);
                }
                else
                {
                    throw new Exception("Unsupported image type ("+imageType+").");
                }

                int pitch;
                // Opened without Discard so the existing contents are kept for reading.
                GraphicsStream graphicsStream = Open(false, out pitch);

                // A failed lock returns null without calling Close; the array allocated above is
                // not returned.
                if (!this.locked)
                {
                    JLog.Error = "Copying pixels from an unlocked texture";

                    return null;
                }

                if ((Format == Format.A8R8G8B8) || (Format == Format.X8R8G8B8))
                {
                    // Unit pitch is int

                    pitch = pitch / 4;

                    if (imageType == ImageType.Byte3RGBPi)
                    {
                        uint* pSrcStart = (uint*)graphicsStream.InternalDataPointer;

                        fixed (byte* pDstStart = (byte[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width * 3;

                                for (int col = 0; col < width; col++)
                                {
                                    uint* pSrc = pSrcStart + srcIndex + col;

                                    uint val = *pSrc;

                                    byte* pDst = pDstStart + dstIndex + col * 3;

                                    // Writes bits 16-23, 8-15 and 0-7 in that order and drops the
                                    // top byte. Example: 0xFF123456 becomes 0x12, 0x34, 0x56.
                                    pDst[0] = (byte)((val >> 16) & 255);
                                    pDst[1] = (byte)((val >> 8) & 255);
                                    pDst[2] = (byte)((val >> 0) & 255);
                                }
                            }
                        }
                    }
                    else if ((imageType == ImageType.IntRGB) || (imageType == ImageType.IntARGB))
                    {
                        uint* pSrc = (uint*)graphicsStream.InternalDataPointer;

                        fixed (uint* pDst = (uint[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                uint* pSrcRow = pSrc + srcIndex;
                                uint* pDstRow = pDst + dstIndex;

                                // IntRGB and IntARGB receive the 32-bit values unchanged, top byte
                                // included.
                                for (int col = 0; col < width; col++)
                                {
                                    *pDstRow++ = *pSrcRow++;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Impossible.");
                    }
                }

                else if (Format == Format.R32F)
                {
                    // Unit pitch is float

                    pitch = pitch / 4;

                    if (imageType == ImageType.ByteGray)
                    {
                        float* pSrc = (float*)graphicsStream.InternalDataPointer;

                        fixed (byte* pDst = (byte[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                float* pSrcRow = pSrc + srcIndex;
                                byte* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    // Floats are scaled by 255 and truncated, mapping 0 to 1 onto
                                    // 0 to 255; example: 0.5 gives 127.5, stored as 127.
                                    float val = *pSrcRow;

                                    pSrcRow++;

                                    *pDstRow++ = (byte)(val * 255);
                                }
                            }
                        }
                    }
                    else if (imageType == ImageType.ShortGray)
                    {
                        float* pSrc = (float*)graphicsStream.InternalDataPointer;

                        fixed (ushort* pDst = (ushort[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                float* pSrcRow = pSrc + srcIndex;
                                ushort* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    // Same mapping with 65535; example: 0.5 gives 32767.
                                    float val = *pSrcRow;

                                    pSrcRow++;

                                    *pDstRow++ = (ushort)(val * 65535);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Impossible.");
                    }
                }

                else if (Format == Format.G16R16)
                {
                    // Unit pitch is int

                    pitch = pitch / 4;

                    if (imageType == ImageType.ByteGray)
                    {
                        uint* pSrc = (uint*)graphicsStream.InternalDataPointer;

                        fixed (byte* pDst = (byte[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                uint* pSrcRow = pSrc + srcIndex;
                                byte* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    // Only the low 16 bits of each texel are used, and ByteGray
                                    // keeps their top 8. Example: 0x0000ABCD gives 0xAB.
                                    uint val = (*pSrcRow & 0xffff) >> 8;

                                    pSrcRow++;

                                    *pDstRow++ = (byte)val;
                                }
                            }
                        }
                    }
                    else if (imageType == ImageType.ShortGray)
                    {
                        uint* pSrc = (uint*)graphicsStream.InternalDataPointer;

                        fixed (ushort* pDst = (ushort[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                uint* pSrcRow = pSrc + srcIndex;
                                ushort* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    *pDstRow++ = (ushort)(*pSrcRow++ & 0xffff);
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Impossible.");
                    }

                }
                else if (Format == Format.R5G6B5)
                {
                    // Unit pitch is short

                    pitch = pitch / 2;

                    // RGB565 output copies the 16-bit values as they are; IntRGB and IntARGB look
                    // each value up in PixelUtils.RGB565Palette, indexed by the full 16 bits, so
                    // any value from 0 to 65535 can be an index.
                    if (imageType == ImageType.RGB565)
                    {
                        ushort* pSrc = (ushort*)graphicsStream.InternalDataPointer;

                        fixed (ushort* pDst = (ushort[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                ushort* pSrcRow = pSrc + srcIndex;
                                ushort* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    *pDstRow++ = (ushort)(*pSrcRow++ & 0xffff);
                                }
                            }
                        }
                    }
                    else if ((imageType == ImageType.IntRGB) || (imageType == ImageType.IntARGB))
                    {
                        uint[] palette = PixelUtils.RGB565Palette;

                        ushort* pSrc = (ushort*)graphicsStream.InternalDataPointer;

                        fixed (uint* pDst = (uint[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                ushort* pSrcRow = pSrc + srcIndex;
                                uint* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    *pDstRow++ = palette[(ushort)(*pSrcRow++ & 0xffff)];
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Impossible.");
                    }
                }

                else if (Format == Format.L16)
                {
                    // Unit pitch is short

                    pitch = pitch / 2;

                    // ByteGray keeps the top 8 bits of each 16-bit value, e.g. 0xABCD gives 0xAB;
                    // ShortGray copies the values unchanged.
                    if (imageType == ImageType.ByteGray)
                    {
                        ushort* pSrc = (ushort*)graphicsStream.InternalDataPointer;

                        fixed (byte* pDst = (byte[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                ushort* pSrcRow = pSrc + srcIndex;
                                byte* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    uint val = ((uint)(*pSrcRow & 0xffff)) >> 8;

                                    pSrcRow++;

                                    *pDstRow++ = (byte)val;
                                }
                            }
                        }
                    }
                    else if (imageType == ImageType.ShortGray)
                    {
                        ushort* pSrc = (ushort*)graphicsStream.InternalDataPointer;

                        fixed (ushort* pDst = (ushort[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                ushort* pSrcRow = pSrc + srcIndex;
                                ushort* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    *pDstRow++ = (ushort)(*pSrcRow++ & 0xffff);
                                }
                            }
                        }
                    }
                }

                else if (Format == Format.L8)
                {
                    // unit pitch is byte

                    if (imageType == ImageType.ByteGray)
                    {
                        byte* pSrc = (byte*)graphicsStream.InternalDataPointer;

                        fixed (byte* pDst = (byte[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                byte* pSrcRow = pSrc + srcIndex;
                                byte* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    *pDstRow++ = *pSrcRow++;
                                }
                            }
                        }
                    }
                    else if (imageType == ImageType.ShortGray)
                    {
                        // Each byte is shifted into the high half, e.g. 0xAB gives 0xAB00, so 255
                        // maps to 65280 rather than 65535.
                        byte* pSrc = (byte*)graphicsStream.InternalDataPointer;

                        fixed (ushort* pDst = (ushort[])result)
                        {
                            for (int row = 0; row < height; row++)
                            {
                                int srcIndex = row * pitch;
                                int dstIndex = row * width;

                                byte* pSrcRow = pSrc + srcIndex;
                                ushort* pDstRow = pDst + dstIndex;

                                for (int col = 0; col < width; col++)
                                {
                                    uint val = (((uint)(*pSrcRow & 0xff)) << 8);
                                    pSrcRow++;

                                    *pDstRow++ = (ushort)val;
                                }
                            }
                        }
                    }
                    else
                    {
                        throw new Exception("Impossible.");
                    }

                }

                else
                {
                    throw new Exception(String.Format("texure format {0} not supported.", Format));
                }

                Close();  // emits error message on failure

                // Disposed only after the unlock above.
                graphicsStream.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Builds a new 32bpp RGB Bitmap from an IntRGB read of the texture, copying width*height*4
        /// bytes to Scan0 in one block; this matches because a 32-bit GDI+ bitmap has a stride of
        /// width*4. The pixel array goes back to ArrayFactory and the caller owns the Bitmap.
        /// </summary>
        public unsafe Bitmap Bitmap
        {
            get
            {
                uint[] pixels = GetPixels(ImageType.IntRGB) as uint[];

                Bitmap bitmap = new Bitmap(this.Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                Rectangle rect = new Rectangle(0, 0, this.Width, this.Height);

                System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);

                fixed(uint *ptr = pixels)
                {
                    ArrayFactory.Copy((IntPtr)ptr, bitmapData.Scan0, pixels.Length * 4);
                }

                bitmap.UnlockBits(bitmapData);

                ArrayFactory.ReUse(pixels);

                return bitmap;
            }
        }

        #endregion

        #region Dispose

        public bool IsDisposed
        {
            get { return this.disposed; }
        }

        /// <summary>
        /// If the texture is still accessed this only sets delayedDispose, and the last DeAccess
        /// finishes the work.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// disposing is true for Dispose and false for the finalizer. A finalizer that finds the
        /// texture accessed logs it, with the access trace when tracing, and releases the texture
        /// anyway. Only the explicit path unsubscribes from the device and suppresses finalization;
        /// both paths release the texture and set disposed, so later calls return at once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposed)
                {
                    return;
                }

                if (IsAccessed())
                {
                    if (disposing)
                    {
                        this.delayedDispose = true;
                        return;
                    }

                    string msg = "Finalizing accessed texture:\n" + ToString();

                    if (DxTexture.tracingEnabled)
                    {
                        msg += (("\nACCESS TRACE:\n" + this.accessTrace) ?? "");
                    }

                    JLog.Error = msg;
                    this.Texture = null;
                }

                if (disposing)
                {
                    if (this.dxDevice != null)
                    {
                        dxDevice.ReleaseResources -= OnReleaseResources;
                        this.dxDevice = null;
                    }

                    // Finalization is suppressed only after a real dispose, never on the deferred
                    // return above.
                    GC.SuppressFinalize(this);

                }
                else
                {
                    string msg = "Unexpected dispose via finalizer.";

                    if (DxTexture.tracingEnabled)
                    {
                        msg += (("\nACCESS TRACE:\n" + this.accessTrace) ?? "");
                    }

                    JLog.Error = msg;
                }

                // Releases through the Texture setter, which hands a live or cached texture back
                // to GpuResourceManager.
                ReleaseResources();

                disposed = true;
            }
        }

        #endregion

        #region DxWrappers

        /// <summary>
        /// Handler for the device's ReleaseResources event. Managed-pool textures are kept, since
        /// Direct3D restores that pool itself; the others are released and are allocated again on
        /// the next Texture read. If the device is disposed, the handler unsubscribes, drops the
        /// device and disposes this object, which is deferred while it is still accessed.
        /// </summary>
        private void OnReleaseResources(object sender, EventArgs args)
        {
            if (this.MemoryPool != Pool.Managed)
            {
                ReleaseResources();
            }

            if ((dxDevice != null) && dxDevice.IsDisposed)
            {
                dxDevice.ReleaseResources -= OnReleaseResources;
                dxDevice = null;

                Dispose();
            }
        }

        /// <summary>
        /// Shared by Dispose and the device event; it goes through the setter so locking,
        /// deallocation and the lost flag are handled in one place.
        /// </summary>
        private void ReleaseResources()
        {
            this.Texture = null;
        }

        #endregion

        #region To string

        /// <summary>
        /// Multi-line dump of the fields used by the error and info logs above; it reads them
        /// without taking the lock.
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.AppendFormat("texture = {0}\n", (texture != null) ? texture.ToString() : "null");
            sb.AppendFormat("width = {0}\n", width);
            sb.AppendFormat("height = {0}\n", height);
            sb.AppendFormat("format = {0}\n", format);
            sb.AppendFormat("memoryPool = {0}\n", memoryPool);
            sb.AppendFormat("usage = {0}\n", usage);
            sb.AppendFormat("nodeId = {0}\n", nodeId);
            sb.AppendFormat("locked = {0}\n", locked);
            sb.AppendFormat("accessCount = {0}\n", accessCount);
            sb.AppendFormat("cacheEnabled = {0}\n", cacheEnabled);
            sb.AppendFormat("delayedDispose = {0}\n", this.delayedDispose);

            return sb.ToString();
        }

        #endregion

        #region Finalize

        /// <summary>
        /// Runs only if explicit Dispose never completed, since that path suppresses finalization;
        /// exceptions are logged so none escape the finalizer thread.
        /// </summary>
        ~DxTexture()
        {
            try
            {
                Dispose(false);
            }
            catch (Exception exc)
            {
                JLog.Error = exc;
            }
        }

        #endregion

        #region

        /// <summary>
        /// Fields used only between LockGraphics and UnlockGraphics: graphicsStream holds the lock
        /// on level 0 in the A8R8G8B8 path, bitmapHandle and bitmapData the pinned managed copy,
        /// and dxSurface the surface in the X8R8G8B8 path.
        /// </summary>
        private GraphicsStream graphicsStream;
        private GCHandle bitmapHandle;

        /// <summary>
        /// Non-null exactly while a LockGraphics is outstanding; both methods test it to refuse a
        /// double lock or an unlock without a lock.
        /// </summary>
        private Graphics graphics;
        private Bitmap bitmap;
        private byte[] bitmapData;

        private Surface dxSurface;

        /// <summary>
        /// Time of the last allocation failure in the Texture getter, shared across instances for
        /// the one-second log throttle.
        /// </summary>
        static DateTime oldLogTime = DateTime.MinValue;

    #endregion
    }
}
