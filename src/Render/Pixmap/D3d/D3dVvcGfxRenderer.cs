namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.D3d
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Windows.Forms;

    using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
    using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;
    using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene;

    /// <summary>
    /// Renders a display renderable.
    /// This class (only) is a thin wrapper around the one and only VVC, hence it's core
    /// is outside C# land. Again, note that there is just one VVC for all display named
    /// VvcGfxId.Presentation.
    /// </summary>
    public class D3dVvcGfxRenderer : BaseVvcGfxRenderer
    {
        #region Properties

        private VVCD3dRenderer d3dRenderer;

        /// <summary>
        /// Gets a value indicating whether this instance is valid. It's the responsibility of callers
        /// to check this flag at least once every so often.
        /// </summary>
        public override bool Valid
        {
            get
            {
                // Recovery is attempted on every read, so polling Valid is also what brings a lost
                // device back.
                DxDevice.GetDevice(NodeId).AttemptRecovery();
                DxPixMap dxOut = Out as DxPixMap;
                // A lost output texture drops the scene consolidation and the output contents and
                // marks the renderer invalid, so the next render rebuilds them.
                if (dxOut != null && dxOut.TextureLost)
                {
                    Scene.DeConsolidate();
                    ClearOut();
                    Valid = false;
                }

                // The result comes from the base flag, which the block above may just have
                // cleared.
                return base.Valid;
            }
        }

        #endregion Properties

        #region Constructors and Destructor

        /// <summary>
        /// Creates an instance of a renderer.
        /// </summary>
        public D3dVvcGfxRenderer() : this(false)
        {
        }

        /// <summary>
        /// Creates an instance of a renderer.
        /// </summary>
        /// <param name="enableCache">
        /// If true, the output of this renderer is not invalidated when its inputs change.
        /// </param>
        public D3dVvcGfxRenderer(bool enableCache) : base(enableCache)
        {
        }

        /// <summary>
        /// Disposes the specified disposing.
        /// </summary>
        /// <param name="disposing">
        /// if set to <c>true</c> then [disposing].
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Failures while releasing the native renderer or the output are logged rather than
            // thrown, so base.Dispose still runs.
            try
            {
                // Release unmanaged resources here
                if (disposing)
                {
                    // Release managed resources here (if any)
                    if (d3dRenderer != null)
                    {
                        d3dRenderer.Dispose();
                        // Clearing the field keeps a second Dispose from releasing the native
                        // renderer twice.
                        d3dRenderer = null;
                    }
                }

                // Release managed and unmanaged resources here
                DisposeOutput();
            }
            catch (Exception e)
            {
                JLog.Error = e;
            }

            base.Dispose(disposing);
        }

        #endregion Constructors and Destructor

        #region Methods

        /// <summary>
        /// Disposes the output.
        /// </summary>
        protected override void DisposeOutput()
        {
            // The output is released from access before it is disposed, mirroring the Access call
            // in CreateOut.
            if (Out != null)
            {
                Out.DeAccess();
                Out.Dispose();
                Out = null;
            }
        }

        /// <summary>
        /// Clears the output explcitly
        /// </summary>
        protected override void ClearOutput()
        {
            ClearOut();

            // De-consolidate the output texture.
            ((IConsolidate)Out).DeConsolidate();
        }

        /// <summary>
        /// The output texture is cleared only while it is accessed; otherwise there is nothing to
        /// clear.
        /// </summary>
        private void ClearOut()
        {
            // Sanity check: destroying output before accessing is invalid. In fact, but then it exists.
            if (IsAccessed())
            {
                (Out.Texture as DxTexture).Clear();
            }
        }

        /// <summary>
        /// Calls the renderer.
        /// </summary>
        /// <param name="sceneId">The scene id.</param>
        /// <param name="renderables">The renderables.</param>
        protected override void CallRenderer(VvcId sceneId, List<IVvcObject> renderables)
        {
            // The native renderer is created lazily on the first render and reused for every later
            // scene.
            if (d3dRenderer == null)
            {
                d3dRenderer = new VVCD3dRenderer();
            }

            DxDevice dx = DxDevice.GetDevice(NodeId);
            // Native rendering must run on the thread that owns the device, so calls from other
            // threads are marshalled through Invoke and block until done.
            if (dx.InvokeRequired)
            {
                dx.Invoke(new MethodInvoker(delegate { d3dRenderer.Render(sceneId, renderables); }));
            }
            else
            {
                d3dRenderer.Render(sceneId, renderables);
            }
        }

        /// <summary>
        /// Adds the display to scene.
        /// </summary>
        /// <param name="sceneId">
        /// The scene id.
        /// </param>
        protected override unsafe void AddDisplayToScene(VvcId sceneId)
        {
            VvcId displayId = VvcId.Nil;
            // The native display wraps the output texture's COM pointer directly, so rendering
            // writes straight into Out.
            IntPtr texturePtr = new IntPtr((Out.Texture as DxTexture).Texture.UnmanagedComPointer);
            // A display is only created for IntARGB output; for any other type displayId stays Nil
            // and that is what the scene receives.
            if (this.ImageTypeOut == ImageType.IntARGB)
            {
                VVC.CreateDisplayDirect3D(
                    out displayId,
                    VVC.ValueType.Colour,
                    this.Size.Width,
                    this.Size.Width,
                    this.Size.Height,
                    texturePtr,
                    32,
                    31);
            }

            VVC.SetSceneDisplay(sceneId, displayId);
            // The local handle is destroyed right after it is handed to the scene.
            VVC.Destroy(displayId);
        }

        /// <summary>
        /// Creates the output.
        /// </summary>
        /// <param name="template">The template.</param>
        /// <param name="dummy">Ignored.</param>
        /// <param name="setComposed"> true: set the out image consolidated if it doesn't exists. </param>
        protected override void CreateOut(IPixMap template, Size dummy, bool setComposed)
        {
            // One 32-bit A8R8G8B8 pixel per element: 32 / BitsPerByte gives 4 bytes per buffer
            // element.
            int bitsPerPixel = 32;
            int bitsPerChannel = 32;
            int bufferElements = bitsPerPixel / DxPixMap.BitsPerByte;
            // An existing output is reused; a new one is made only when none exists, and the
            // template and size argument are not used.
            if (Out == null)
            {
                try
                {
					Out = new DxPixMap(
						Size.Width,
						Size.Height,
						bitsPerChannel,
						bitsPerPixel,
						bufferElements,
						SampleMode.Packed,
						1.0F,
						1.0F,
						Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Format.A8R8G8B8,

						true,
						this.NodeId);

                    Out.Access();
                }
                catch (ArgumentException e)
                {
                    // An ArgumentException from pixmap creation is logged and leaves Out null.
                    JLog.Error = e;
                }
            }

            // Composing happens only when requested and not already done, so the texture is
            // allocated at most once.
            if (setComposed && Out is ICompose && !((ICompose)Out).IsComposed())
            {
                // Set the texture consolidated if we had to create it
                // Note that the (first) call to Consolidate() will allocate the texture.
                ((ICompose)Out).Compose();
            }
        }

        #endregion Methods
    }
}
