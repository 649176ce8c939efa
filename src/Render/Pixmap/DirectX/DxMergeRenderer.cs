using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX
{
    /// <summary>
    ///  Renders blending and superimpositions using DirectX
    /// </summary>
    public class DxMergeRenderer : MergeRenderer, IBlit
    {
        private DxDevice DxDevice
        {
            get { return DxDevice.GetDevice(NodeId); }
        }

        /// <summary>
        /// Some renderables have the bulk property to be Swappable. These objects are equivalent to a texture 
        /// that resides in local graphics hardware, so swapping images can be done locally, without getting 
        /// the data to the cpu and moving it back to texture memory on the graphics card.
        /// whether
        ///  this renderer is Blitable (effectively Swappable)
        /// </summary>
        public bool Blitable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid. It's the responsibility of callers 
        /// to check this flag at least once every so often.
        /// </summary>
        public override bool Valid
        {
            // Always false, so this renderer is rendered again on every request.
            get { return false; }
        }

        #region Methods

        /// <summary>
        /// Core renderer: blends the input with the peer with a transparency factor
        /// </summary>
        /// <returns> true when some image was produced </returns>
        protected override bool Render()
        {
            return Render(null);
        }

        /// <summary>
        /// Renders a superimpose or blend
        /// </summary>
        /// <param name="ev">
        /// The ev.
        /// </param>
        /// <returns>
        /// The render.
        /// </returns>
        protected override bool Render(RenderEventArgs ev)
        {
            DxDevice dx = this.DxDevice;
            if (dx == null)
            {
                JLog.Error = "No DxDevice";
                return false;
            }

            if (dx.InvokeRequired)
            {
                bool result = false;
                // The render is marshalled to the device thread and the caller waits for its
                // result.
                dx.Invoke(new MethodInvoker(delegate { result = Render(ev); } ));
                return result;
            }

            bool rendered = false;
            if (this.blendModel != null && !this.blendModel.IsEmpty)
            {
                // When the model asks for the underlying path, the base renderer does the merge
                // instead of the shader.
                if (this.blendModel.Underlying.IsTrue)
                {
                    return base.Render();
                }

                MergeRenderer underlying = this.Peer;
                if (underlying == null)
                {
                    JLog.Error = "underlying renderer lost!!!";
                    return false;
                }

                // The peer's texture is sampled directly, so it has to be accessed before
                // blending.
                if (!underlying.IsAccessed())
                {
                    JLog.Error = "underlying data is not accessed!!!";
                    return false;
                }

                // Recovery. Going off-raster does only cause IDirect3DDevice9::Clear() to return 
                // D3DERR_INVALIDCALL
                dx.AttemptRecovery();

                // Get a handle to the texture we are going to render to
                // Determine whether we are doing transparent blend or superimposition
                // and find the appropriate texture to composite into transparency
                DxTexture underTexture = (DxTexture)underlying.Texture;
                DxTexture superTexture;
                // In a transparent superimposition both shader inputs are the peer's texture;
                // otherwise the second input is this renderer's own input.
                if (this.IsTransparentSuperimposed)
                {
                    superTexture = underTexture;
                }
                else
                {
                    superTexture = (DxTexture)this.In.Texture;
                }

                // Instead of re-querying, check if the given event args contains a handle
                // to the back buffer. If it does not we need the old approach to render correctly and create 
                // a intermediate buffer to render second overlays 
                Surface currentRenderTarget = DxUtils.GetBackBuffer(ev);
                // With no back buffer in the event args, an intermediate output target is created
                // and drawn into instead.
                if (currentRenderTarget == null)
                {
                    // Create an output buffer according to desire of our 
                    if (this.IsTransparentSuperimposed)
                    {
                        // This implementation now is backed up by the DxEffect class:
                        // The DxEffect class checks if the given surface is equal to the current render
                        // target. If it is it fetches it's back buffer and stretches it to the
                        // the texture.
                        CreateOut(underlying.In, Size, true);
                    }
                    else
                    {
                        CreateOut(In, Size, true);
                    }

                    // Get the (shared) representation and surface to the output buffer
                    Texture tex = DxPixMap.GetTexture(this.Out);
                    if (ReferenceEquals(tex, null))
                    {
                        return false;
                    }
                    
                    currentRenderTarget = tex.GetSurfaceLevel(0);
                    if (currentRenderTarget == null)
                    {
                        return false;
                    }
                }

                // These two lines are actually bugfix, too: Effect.Begin(flags)
                // should restore the render state but it doesn't.                             
                dx.BeginScene(currentRenderTarget);
                // The scene is ended and the target surface released even when Blend throws.
                try
                {
                    Blend(underTexture, superTexture, blendModel.ColorKey, blendModel.Alpha);
                }
                finally
                {
                    dx.EndScene();
                    currentRenderTarget.Dispose();
                }

                rendered = true;
            }

            return rendered;
        }

        /// <summary>
        /// Method to create out image as Dx pixmap
        /// </summary>
        /// <param name="template"> Template being used. </param>
        /// <param name="sizeOut"> Size. </param> 
        protected override void CreateOut(IPixMap template, Size sizeOut, bool setComposed)
        {
            // Both the size argument and setComposed are ignored: the output always takes this
            // renderer's Size in X8R8G8B8.
            Out = DxPixMap.CreateRenderTarget(template, Size, Format.X8R8G8B8, NodeId);
        }

        /// <summary>
        /// Dx specific blending
        /// </summary>
        private void Blend(
            DxTexture underTexture,
            DxTexture superTexture,
            Color colorKey,
            float alpha)
        {
            DxEffect effect = DxEffect.CreateEffect(this.DxDevice, this, "DxBlend.fx");
            effect.Effect.SetValue("underTexture", underTexture.Texture);
            effect.Effect.SetValue("superTexture", superTexture.Texture);
            effect.Effect.SetValue(
                "size",
                new[]
                {
                    (float)Size.Width,
                    (float)Size.Height
                });

            // An empty colour key selects the plain blend technique, with the unused key channels
            // set to zero.
            if (colorKey.IsEmpty)
            {
                effect.Effect.SetValue("alphaAndColorkey", new[] { alpha, 0f, 0f, 0f });
                effect.Execute("blend", Size.Width, Size.Height);
            }
            else
            {
                // Key channels are scaled from 0-255 into 0-1 to match shader colours, so a key R
                // of 255 becomes 1.0 and 51 becomes 0.2.
                effect.Effect.SetValue(
                    "alphaAndColorkey",
                    new[]
                    {
                        alpha,
                        colorKey.R / 255.0f,
                        colorKey.G / 255.0f,
                        colorKey.B / 255.0f
                    });

                effect.Execute("blendWithColorkey", Size.Width, Size.Height);
            }
        }

        #endregion
    }
}
