#region Using Directives

#endregion

using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX
{
    /// <summary>
    /// A pixmap that keeps a pixel array and can drop from render-target mode to a dynamic texture.
    /// Reset switches it back to render-target mode.
    /// </summary>
    public class HybridPixMap : DxPixMap
    {
        #region Members

        /// <summary>
        /// Restore texture settings and create a new texture on next access.
        /// </summary>
        bool wasRenderTarget;

        #endregion

        protected override bool SupportsPixels
        {
            get
            {
                return true;
            }
        }

        public HybridPixMap(int width, int height, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode,
                            float aCellWidth, float aCellSizeRatio,
                            Format aFormat, bool isRenderTarget, Guid aNodeId)
            : base(width, height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aCellWidth, aCellSizeRatio,
                   aFormat, isRenderTarget, aNodeId)
        {
        }


        /// <summary>
        /// Once the last reference is released, a dynamic texture is thrown away and render-target
        /// mode comes back for the next creation.
        /// </summary>
        public override void DeAccess()
        {
            base.DeAccess();

            if (!this.IsAccessed())
            {
                //Discard our render target texture
                this.Reset();
            }
        }

        /// <summary>
        /// Does nothing if the pixmap is not accessed. Otherwise it first restores render-target
        /// mode, so Clear then acts on a newly created render target.
        /// </summary>
        public void Clear()
        {
            if (IsAccessed())
            {
                this.Reset();

                (this.Texture as DxTexture).Clear();
            }
        }

        /// <summary>
        /// Acts only after SwitchToDynamic has run. The dynamic texture is disposed, and an L8 or
        /// L16 format is mapped back to G16R16.
        /// </summary>
        void Reset()
        {
            // At some point we want to release the texture.
            // Keeping it in a locked state would be expensive.

            if (!this.IsRenderTarget && this.wasRenderTarget)
            {
                DxTexture tmp = this.GrabTexture as DxTexture;
                if (tmp != null)
                {
                    tmp.Dispose();
                }
                this.wasRenderTarget = false;
                this.IsRenderTarget = true;
                // Reverses the G16R16 to L8/L16 mapping done in SwitchToDynamic.
                if (Format == Format.L8 || Format == Format.L16)
                {
                    Format = Format.G16R16;
                }
            }
        }

        /// <summary>
        /// The current render target is disposed. The next read of Texture creates a dynamic
        /// texture, with G16R16 narrowed to L8 or L16 depending on BitsAllocated.
        /// </summary>
        public void SwitchToDynamic()
        {
            // Create a dynamic texture.
            // We must assure that none of the current buffer framexs are sent to the GPU untill we're past populating it.
            // Otherwiswe we risk valid content being overwritten during a live update. 
            // As the rendering is all managed quite tightly this should not be possible.

            if (this.IsRenderTarget)
            {
                DxTexture tmp = this.GrabTexture as DxTexture;
                if (tmp != null)
                {
                    tmp.Dispose();
                }

                this.IsRenderTarget = false;
                if (Format == Format.G16R16)
                {
                    if (this.BitsAllocated == 8)
                    {
                        Format = Format.L8;
                    }
                    else
                    {
                        Format = Format.L16;
                    }
                }


                this.wasRenderTarget = true;
            }
        }
    }
}
