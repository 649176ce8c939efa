/*
 * Wraps a Direct3D texture as a pixmap. The texture is either handed in at construction, in which
 * case it is treated as shared and never disposed here, or created lazily on the first read of
 * Texture, in which case it is owned, disposed in Dispose and copied in DeepClone. Access and
 * DeAccess forward each reference to the texture as well as to the base count, so both counts move
 * together. GrabTexture detaches the texture and returns its references, handing it to the caller.
 * Pixel array access stays disabled unless a subclass turns SupportsPixels on.
 */
#region Using Directives

#endregion

using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX
{
    public class DxPixMap : PixMap
    {
        #region Members

        /// <summary>
        /// Number of bits in a byte.
        /// </summary>
        public const int BitsPerByte = 8;

        /// <summary>
        /// Direct3D 9 texture.
        /// </summary>
        DxTexture texture;

        /// <summary>
        /// Texture format.
        /// </summary>
        Format format;

        /// <summary>
        /// Render target texture.
        /// </summary>
        bool renderTarget;

        /// <summary>
        /// Device node the texture lives on: copied from a supplied texture, or passed to
        /// DxDevice.GetDevice and to the DxTexture constructor when the texture is created here.
        /// </summary>
        readonly Guid nodeId = Guid.Empty;

        /// <summary>
        /// Indicates whether the underlying texture is shared by multiple pixmaps, i.e. whether it is owned by the creating entity.
        /// </summary>
        bool sharedTexture;

        #endregion

        #region Properties

        /// <summary>
        /// Texture format.
        /// </summary>
        /// <value>The Direct3D format for the texture.</value>
        protected Format Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
            }
        }

        /// <summary>
        /// Render target texture.
        /// </summary>
        /// <value>if set to <c>true</c> the texture is render target.</value>
        protected bool IsRenderTarget
        {
            get
            {
                return renderTarget;
            }
            set
            {
                renderTarget = value;
            }
        }

        /// <summary>
        /// Flag indicating whether the object support the Pixels property
        /// </summary>
        protected virtual bool SupportsPixels
        {
            get
            {
                // With false, the Pixels getter returns null and the setter ignores what it is
                // given.
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Builds a render-target pixmap of the given size, copying the template's sample layout
        /// and cell geometry, and returns null for a null template. For A8R8G8B8 or X8R8G8B8 the
        /// sample layout is forced to the render target's. For example, a 12-bit single-sample
        /// template becomes 24 bits stored, 32 allocated and 3 packed samples. The constructor
        /// throws if the device cannot create such a texture.
        /// </summary>
        public static IPixMap CreateRenderTarget(IPixMap template, System.Drawing.Size size, Format format, Guid nodeId)
        {
            if (template == null)
            {
                return null;
            }

            int bitsStored = template.BitsStored;
            int bitsAllocated = template.BitsAllocated;
            int nrOfSamples = template.NrOfSamples;
            SampleMode sampleMode = template.SampleMode;

            if (format == Format.A8R8G8B8 || format == Format.X8R8G8B8)
            {
                // override the sample properties to match the render target
                bitsStored = 24;
                bitsAllocated = 32;
                nrOfSamples = 3;
                sampleMode = SampleMode.Packed;
            }
            return new DxPixMap(size.Width, size.Height, bitsStored, bitsAllocated, nrOfSamples, sampleMode,
                                template.CellWidth, template.CellSizeRatio, format, true, nodeId);
        }

        /// <summary>
        /// The supplied texture is marked shared, so Dispose leaves it alone. Its format, node and
        /// usage decide this pixmap's format, node and render-target flag. The base constructor
        /// runs before the null check, so a null texture still fails with ArgumentException.
        /// </summary>
        public DxPixMap(int width, int height, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode,
                        float aCellWidth, float aCellSizeRatio,
            DxTexture aTexture)
            : base(width, height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aCellWidth, aCellSizeRatio, null)
        {
            this.texture = aTexture;
            if (this.texture == null)
            {
                throw new ArgumentException("texture == null");
            }

            this.sharedTexture = true;
            this.format = this.texture.Format;
            this.nodeId = this.texture.NodeId;
            this.renderTarget = this.texture.Usage == Usage.RenderTarget;
        }

        /// <summary>
        /// Only checks that the device for the node can create a texture with this usage, format
        /// and size. Nothing is allocated until Texture is first read, and unsupported parameters
        /// throw ArgumentException.
        /// </summary>
        public DxPixMap(int width, int height, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode,
                        float aCellWidth, float aCellSizeRatio,
            Format aFormat, bool isRenderTarget, Guid aNodeId)
            : base(width, height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aCellWidth, aCellSizeRatio, null)
        {
            this.format = aFormat;
            this.renderTarget = isRenderTarget;
            this.nodeId = aNodeId;

            // Uses the fields just assigned, with the same usage choice as the Texture getter, so
            // the check matches what is later created.
            bool canCreate = DxTexture.CanCreate(DxDevice.GetDevice(nodeId),
                                                 renderTarget
                                                     ? Usage.RenderTarget
                                                     : DxTexture.PreferredUsage,
                                                 format, width, height);
            if (!canCreate)
            {
                throw new ArgumentException("Texture creation parameters not supported");
            }
        }

        #region Texture management

        public override Object Texture
        {
            get
            {
                if (texture != null)
                {
                    return texture;
                }

                // Double-checked creation under lock(this) keeps two threads from each allocating
                // a texture. Render targets go in the Default pool; other textures use the
                // preferred usage and pool.
                lock (this)
                {
                    if (texture == null)
                    {
                        texture = new DxTexture(nodeId,
                                                renderTarget
                                                    ? Usage.RenderTarget
                                                    : DxTexture.PreferredUsage,
                                                renderTarget
                                                    ? Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Pool.Default
                                                    : DxTexture.PreferredPool,
                                                format, this.Size.Width, this.Size.Height);

                        // Replays references the pixmap already holds. For example, if AccessCount
                        // is 2 after GrabTexture detached the previous texture, the new texture
                        // gets 2 Access calls so its count matches.
                        for (int i = 0; i < AccessCount; i++)
                        {
                            texture.Access();
                        }

                        // Marks the texture as owned, so Dispose disposes it and DeepClone copies
                        // it.
                        this.sharedTexture = false;
                    }
                }
                return texture;
            }
        }

        public bool TextureLost
        {
            get
            {
                // Reports false while no texture exists yet, and does not create one.
                return texture != null && texture.TextureLost;
            }
        }

        /// <summary>
        /// Detaches the texture and releases every reference this pixmap held on it, so the caller
        /// owns it at its own count. Returns null when there is no texture. The next read of
        /// Texture creates a fresh one.
        /// </summary>
        public override Object GrabTexture
        {
            get
            {
                lock (this)
                {
                    DxTexture tmp = this.texture;
                    this.texture = null;

                    if (tmp != null)
                    {
                        for (int i = 0; i < AccessCount; i++)
                        {
                            tmp.DeAccess();
                        }
                    }

                    return tmp;
                }
            }
        }
        #endregion Texture management

        #region Pixel access
        public override Array Pixels
        {
            get
            {
                // Pixel storage is only reached through the base class when a subclass supports
                // it.
                if (!SupportsPixels)
                {
                    return null;
                }
                return base.Pixels;
            }
            set
            {
                if (SupportsPixels)
                {
                    base.Pixels = value;
                }
            }
        }
        #endregion

        #region IXReferenceable Members

        // Called by various tools to take reference to the texture 
        public override void Access()
        {
            // Reading Texture creates the texture if needed, so it gains its reference before the
            // base count rises. The lock keeps both counts in step.
            lock (this)
            {
                (this.Texture as DxTexture).Access();
                base.Access();
            }
        }

        // Called by various tools to take reference to the texture 
        public override void DeAccess()
        {
            // The texture reference is dropped before the base count, and once the last reference
            // is gone any allocated pixel buffer is freed.
            lock (this)
            {
                (this.Texture as DxTexture).DeAccess();

                base.DeAccess();

                if (this.HasPixels() && !this.IsAccessed())
                {
                    // While allowed by the Interface specification, having  
                    // allocated pixels in combination with a render target is not
                    // desirable (and wastes a lot of memory)
                    this.DeAllocatePixels();
                }
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Only an owned texture is disposed. Reaching here with disposing false means the
            // finalizer ran, which is logged with the node.
            if (!this.sharedTexture && this.texture != null)
            {
                if (!disposing)
                {
                    JLog.Info = "Unexpected dispose via finalizer. NodeId:" + this.nodeId;
                }
                this.texture.Dispose();
                this.texture = null;
            }

            base.Dispose(disposing);
        }

        public override object DeepClone()
        {
            // Assumes base.DeepClone returns a DxPixMap. Only an owned texture gets a copy for the
            // clone.
            DxPixMap clone = base.DeepClone() as DxPixMap;

            // If we own our texture, a replacement one has been created for the clone pixmap.
            if (!this.sharedTexture && this.texture != null)
            {
                clone.texture = this.texture.Copy();
            }

            return clone;
        }

        #region Static Methods

        public static Texture GetTexture(IPixMap pixmap)
        {
            // Reading Texture may create the texture. Returns null when the pixmap's texture is
            // not a DxTexture.
            DxTexture tex = pixmap.Texture as DxTexture;
            if (tex == null)
            {
                return null;
            }
            return tex.Texture;
        }

        #endregion // Static methods
    }
}
