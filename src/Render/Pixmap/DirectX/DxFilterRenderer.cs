/*
 * Runs a spatial enhancement filter on the graphics card, reading the input pixmap's texture and
 * writing a render-target pixmap. Render checks shader support, size, model and textures, moves
 * itself onto the device's thread if needed, then makes a fresh output target. It makes one or two
 * passes through FilterIt, depending on whether the model has a non-empty predecessor. FilterIt
 * loads the compiled effect, sets its parameters from the model and draws into the target
 * texture's top surface level.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX
{
    /// <summary>
    /// Applies image filters using direct X.
    /// </summary>
    public class DxFilterRenderer : FilterRenderer
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether this renderer can render
        /// </summary>
        public static bool CanRender
        {
            // Rendering is allowed only with pixel shader major version 3 or higher; Render
            // returns false otherwise.
            get { return DeviceConfig.PixelShaderVersion.Major >= 3; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid. It's the responsibility of callers 
        /// to check this flag at least once every so often.
        /// </summary>
        public override bool Valid
        {
            // Always false, so callers checking this flag always see this renderer as needing
            // another render.
            get { return false; }
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        public override Size Size
        {
            // The output size always equals the input size; filtering never scales.
            get { return In.Size; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Renders an image
        /// </summary>
        /// <returns>True when the image was rendered.</returns>
        protected override bool Render()
        {
            if (!CanRender)
            {
                return false;
            }

            Size sizeOut = this.Size;
            if (sizeOut.Width == 0 || Size.Height == 0)
            {
                return false;
            }

            if (filterModel == null || filterModel.IsEmpty)
            {
                return false;
            }

            // Only spatial enhancement models are supported; any other non-empty model type throws
            // instead of returning false.
            ISpatialEnhancementModel model = filterModel as ISpatialEnhancementModel;
            if (model == null)
            {
                throw new NotImplementedException("Cannot (yet) handle:" + filterModel.GetType().Name);
            }

            DxTexture inTexture = In.Texture as DxTexture;
            if (inTexture == null)
            {
                return false;
            }

            DxDevice dx = inTexture.DxDevice;
            if (dx == null)
            {
                JLog.Error = "No DxDevice";
                return false;
            }

            // When called off the device's thread, Render runs again on that thread through Invoke
            // and its result is carried back through the captured local.
            if (dx.InvokeRequired)
            {
                bool result = false;
                dx.Invoke(new MethodInvoker(delegate { result = Render(); } ));
                return result;
            }

            // Recovery runs before the output target is created, so the new texture belongs to the
            // device in its current state.
            dx.AttemptRecovery();
            // Each call assigns a new render target to Out, sized like the input.
            CreateOut(In, Size, true);
            Texture inDxTexture = DxPixMap.GetTexture(In);
            if (inDxTexture == null)
            {
                return false;
            }

            Texture outDxTexture = DxPixMap.GetTexture(Out);
            if (outDxTexture == null)
            {
                return false;
            }

            // Apply the predecesor model.
            ISpatialEnhancementModel predecessorModel = model.Predecessor as ISpatialEnhancementModel;
            // An empty predecessor counts as absent, so a single pass is used.
            if (predecessorModel != null && predecessorModel.IsEmpty)
            {
                predecessorModel = null;
            }

            // Two passes: the predecessor filters the input into a temporary target of the same
            // format and size, then the main model filters that into the output.
            if (predecessorModel != null)
            {
                // tmp <- (postprocessor(filter)) <- preprocessor(input)
                // done:
                //      result <- filter(tmp)
                IPixMap tmp = CreateOutPixMap(Out, Size);
                try
                {
                    tmp.Access();
                    Texture tmpDxTexture = DxPixMap.GetTexture(tmp);
                    if (tmpDxTexture == null)
                    {
                        return false;
                    }

                    FilterIt(inDxTexture, tmpDxTexture, predecessorModel, dx);
                    FilterIt(tmpDxTexture, outDxTexture, model, dx);
                }
                finally
                {
                    // The temporary target is released even if a pass throws or its texture is
                    // missing.
                    tmp.DeAccess();
                    tmp.Dispose();
                }
            }
            else
            {
                FilterIt(inDxTexture, outDxTexture, model, dx);
            }

            return true;
        }

        private void FilterIt(
            Texture input,
            Texture output,
            ISpatialEnhancementModel filter,
            DxDevice dx)
        {
            DxEffect effect = DxEffect.CreateEffect(dx, this, "DxFilter.fxo");
            effect.Effect.SetValue("srcTexture", input);
            // The shader gets gain, convolution factor and offset packed in that order, for
            // example { 2, 0.5, 10 }.
            effect.Effect.SetValue(
                "gainFactorOffset",
                new float[]
                {
                    filter.Gain,
                    filter.ConvolutionFactor,
                    filter.Offset
                });

            // The kernel is passed as height then width, so a 5-wide, 3-high kernel becomes { 3, 5
            // }.
            effect.Effect.SetValue("kernelSize", new int[] { filter.KernelSize.Height, filter.KernelSize.Width } );
            effect.Effect.SetValue(
                "size",
                new float[]
                {
                    Size.Width,
                    Size.Height
                });

            // Drawing goes to mip level 0 of the output texture; this surface is disposed once the
            // scene ends.
            Surface render = output.GetSurfaceLevel(0);
            dx.BeginScene(render);
            try
            {
                // Only Harmonize selects the harmonization technique; every other filter type uses
                // edge enhancement.
                if (filter.FilterType == FilterType.Harmonize)
                {
                    effect.Execute("harmonization", Size.Width, Size.Height);
                }
                else
                {
                    effect.Execute("edgeEnhancement", Size.Width, Size.Height);
                }
            }
            finally
            {
                // Always end the scene for our app to render correctly 
                dx.EndScene();
                render.Dispose();
            }
        }

        /// <summary>
        /// Creates the output image.
        /// </summary>
        /// <param name="template"> The template image. </param>
        /// <param name="sizeOut"> The size. </param>
        /// <param name="setComposed">
        /// true: call Consolidate on the out image if it doesn't exists.
        /// </param>
        protected override void CreateOut(IPixMap template, Size sizeOut, bool setComposed)
        {
            Out = CreateOutPixMap(template, sizeOut);
        }

        private IPixMap CreateOutPixMap(IPixMap template, Size sizeOut)
        {
            Format format;
            // Both gray types map to G16R16, so 8-bit and 16-bit gray input share one output
            // format.
            if (ImageTypeIn == ImageType.ByteGray || ImageTypeIn == ImageType.ShortGray)
            {
                format = Format.G16R16;
            }
            else if (ImageTypeIn == ImageType.IntRGB || ImageTypeIn == ImageType.Byte3RGBPi)
            {
                format = Format.X8R8G8B8;
            }
            else if (ImageTypeIn == ImageType.RGB565)
            {
                format = Format.R5G6B5;
            }
            else
            {
                // Input types outside the listed gray and RGB types have no output format and
                // throw.
                throw new NotImplementedException();
            }

            // Creates the target on this renderer's node so it matches the device used for
            // drawing.
            return DxPixMap.CreateRenderTarget(template, sizeOut, format, NodeId);
        }

        #endregion
    }
}
