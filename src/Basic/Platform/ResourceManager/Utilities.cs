using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager
{
    /// <summary>
    /// This class just holds additional method for Unmanaged Direct3D.
    /// </summary>
    [ControlledByTqt("This private class/interface will become public. Breaking changes need review by TQT.")]
    class Utilities
    {
        /// <summary>
        /// Computes the number of bytes integered in the texture.
        /// It depends on texture format type. It is not consciously architectured to support new formats.
        /// </summary>
        /// <param name="texture">The texture, which size should be computed</param>
        /// <returns>Number of bytes occupied in memory</returns>
        internal static int GetSizeInBytes(Texture texture)
        {
            // Null or already-disposed textures count as zero bytes.
            if (ReferenceEquals(texture, null) || texture.Disposed)
            {
                return 0;
            }

            SurfaceDescription texDescription = texture.GetLevelDescription(0);
            // Sizes use only the top mip level: 1 byte per pixel for L8, 2 for L16, and 4 for
            // every other format; e.g. 512x512 L16 gives 524288 bytes.
            if (texDescription.Format == Format.L8)
            {
                return texDescription.Width * texDescription.Height;
            }
            
            if (texDescription.Format == Format.L16)
            {
                return texDescription.Width * texDescription.Height * 2;
            }
            
            return texDescription.Width * texDescription.Height * 4;
        }

        /// <summary>
        /// Retrieves a Pool from a Usage.
        /// Pool.Default if usage=Usage.Dynamic or Usage.RenderTarget,
        /// Pool.Managed if usage=Usage.None,
        /// otherwise Pool.SystemMemory.
        /// </summary>
        /// <param name="usage">The Usage that will be used</param>
        /// <returns>The corresponding Pool</returns>
        internal static Pool GetMemoryPool(Usage usage)
        {
            Pool pool = Pool.SystemMemory;

            // Dynamic and render-target textures must live in the default pool; Usage.None goes to
            // the managed pool.
            if (usage == Usage.Dynamic || usage == Usage.RenderTarget)
            {
                pool = Pool.Default;
            }
            else if (usage == Usage.None)
            {
                pool = Pool.Managed;
            }

            return pool;
        }

        /// <summary>
        /// Determines whether two devices are the same or use the same adapter.
        /// </summary>
        /// <param name="device1">The first device</param>
        /// <param name="device2">The second device</param>
        /// <returns>True if both devices refer to the same adapter</returns>
        internal static bool DevicesAreEqual(Device device1, Device device2)
        {
            // Covers both devices being null, which counts as equal.
            if (ReferenceEquals(device1, device2))
            {
                return true;
            }

            if (device1 == null || device2 == null)
            {
                return false;
            }

            DeviceCreationParameters creationParameters = device1.CreationParameters;
            // Devices are treated as equal when created on the same adapter ordinal, even if they
            // are different device objects.
            return creationParameters.AdapterOrdinal == device2.CreationParameters.AdapterOrdinal;
        }

        /// <summary>
        /// Determines whether a texture with the given description on the given device
        /// can be reused for the wanted device, usage, pool, format and size.
        /// </summary>
        internal static bool IsCompatible(Device device, SurfaceDescription description,
                                          Device wantedDevice, Usage usage, Pool pool, Format format, int width, int height)
        {
            // Requires an exact match on size, usage, pool and format, plus the same adapter; e.g.
            // a 512x512 texture is never reused for a 512x511 request.
            return description.Width == width
                && description.Height == height
                && description.Usage == usage
                && description.Pool == pool
                && description.Format == format
                && DevicesAreEqual(device, wantedDevice);
        }
    }
}
