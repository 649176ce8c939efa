namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
    using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;
    using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;
    using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
    using Orientation = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Orientation;

    /// <summary>
    /// Applies image orienteations using direct X.
    /// </summary>
    public class DxOrientationRenderer : OrientationRenderer
    {
        #region Properties

        /// <summary>
        /// Gets a value indicating whether this renderer can render. In fact we need
        /// the the pixel shader to be at least version 2, but for this particular filter
        /// the shader version is not actually used.
        /// </summary>
        public static bool CanRender
        {
            // Pixel shader model 2 or higher is required before this renderer will draw.
            get { return DeviceConfig.PixelShaderVersion.Major >= 2; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid. It's the responsibility of callers 
        /// to check this flag at least once every so often.
        /// </summary>
        public override bool Valid
        {
            // Always false, so the output is produced again on every request.
            get { return false; }
        }

        #endregion

        #region Constructors and Destructor

        /// <summary>
        /// Creates an instance of an renderer.
        /// </summary>
        public DxOrientationRenderer() : this(false)
        {
        }

        /// <summary>
        /// Creates an instance of an renderer.
        /// </summary>
        /// <param name="enableCache">
        /// If true, the output of this renderer is not invalidated when its inputs change.
        /// </param>
        public DxOrientationRenderer(bool enableCache) : base(enableCache)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Renders an image
        /// </summary>
        /// <returns>True when the image was rendered.</returns>
        protected override bool Render()
        {
            // Can rely on appliedMatrix only to determine orientation
            Orientation orientation = new Orientation();
            orientation.InitializeFrom(this.AppliedMatrix);
            // An unrotated, unflipped orientation produces no output and returns false, so the
            // input is used as it is.
            if (orientation.Rotated || orientation.Flipped)
            {
                DxTexture inTexture = this.In.Texture as DxTexture;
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

                // Device work runs on the device thread, so Render is re-entered there and its
                // result passed back.
                if (dx.InvokeRequired)
                {
                    bool result = false;
                    dx.Invoke(new MethodInvoker(delegate { result = Render(); }));
                    return result;
                }

                Size sizeOut = ResultSize;
                // A result size that is zero or negative in either direction gives nothing to
                // draw.
                if (sizeOut.Width <= 0 || sizeOut.Height <= 0)
                {
                    return false;
                }

                // Recovery. Going off-raster does only cause IDirect3DDevice9::Clear() to return 
                // D3DERR_INVALIDCALL
                dx.AttemptRecovery();

                // Determine the window in raster coordinates of the output
                this.ComputeWindowOut();

                // We should apply some "uv-shifting" when we are 
                // to create an orientated result
                this.CreateOut(this.In, sizeOut, true);

                return this.Orientate(orientation, dx);
            }

            return false;
        }

        /// <summary>
        /// Orientates the specified orientation.
        /// </summary>
        /// <param name="orientation">
        /// The orientation.
        /// </param>
        /// <param name="dx">
        /// The dx.
        /// </param>
        /// <returns>
        /// As defined and specified in the method.
        /// </returns>
        private bool Orientate(Orientation orientation, DxDevice dx)
        {
            // Determine the window in raster coordinates of the input
            Size sizeIn = this.In.Size;
            RectangleF windowIn = this.WindowIn;

            // If we are to rotate the texture then we need to shift the corners a bit
            Rectangle rectangle = AbstractRenderer.RoundToDiscreteRectangle(windowIn, sizeIn);

            // Get handles to input and output texture
            DxTexture texIn = (DxTexture)this.In.Texture;
            // Point sampling copies each texel unchanged, so rotating and flipping adds no
            // interpolation blur.
            dx.Device.SamplerState[0].MagFilter = TextureFilter.Point;
            DxTexture tex = Out.Texture as DxTexture;
            if (tex == null)
            {
                return false;
            }

            Texture texture = tex.Texture;
            if (ReferenceEquals(texture, null))
            {
                return false;
            }

            Surface render = texture.GetSurfaceLevel(0);
            if (render == null)
            {
                return false;
            }

            // Note that rendering to this image will "unlock" it in reconstruction
            dx.Device.RenderState.AlphaBlendEnable = false;
            dx.BeginScene(render);
            try
            {
                // Instead of shifting at all we simply shift the destination so that when we render them marginal artifacts disappear
                Surface oldDepthBuffer = null;
                // The depth stencil surface is detached for the draw and put back afterwards, but
                // only when the device config creates one.
                if (DeviceConfig.CreateDepthStencilSurface)
                {
                    oldDepthBuffer = dx.Device.DepthStencilSurface;
                    dx.Device.DepthStencilSurface = null;
                }

                // The quad is moved by half a texel, so in Direct3D 9 texel centres fall on pixel
                // centres and no edge artifacts appear.
                RectangleF position = new RectangleF(
                    -0.5F,
                    -0.5F,
                    tex.Width,
                    tex.Height);

                // UVs are the source rectangle as fractions of the input texture; a rectangle from
                // x 64 to 192 in a 256-wide texture gives u from 0.25 to 0.75.
                PointF[] uvs = ComputeUVCorners(rectangle, texIn.Size, orientation);

                TexturePainter painter = new TexturePainter(texIn);
                painter.RenderOnTarget(position, uvs[0], uvs[1], uvs[2], uvs[3]);
                // The saved depth buffer is put back only when the draw returns normally; if
                // painting throws it stays detached.
                if (oldDepthBuffer != null)
                {
                    dx.Device.DepthStencilSurface = oldDepthBuffer;
                }
            }
            finally
            {
                // Always end the scene for our app to render correctly 
                dx.EndScene();
                render.Dispose();
            }

            // Out of raster is no good!
            if (orientation.Tilted)
            {
                this.Out.CellWidth = this.In.CellHeight;
                this.Out.CellSizeRatio = 1.0F / this.In.CellSizeRatio;
            }

            return true;
        }

        /// <summary>
        ///  Compute uv corners.
        /// </summary>
        /// <param name="srcRect">
        /// The source rect.
        /// </param>
        /// <param name="srcSize">
        /// The source size.
        /// </param>
        /// <param name="orientation">
        /// The orientation.
        /// </param>
        /// <returns>
        /// the four PointFs that describe the warping on the source image.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// </exception>
        private static PointF[] ComputeUVCorners(
            Rectangle srcRect,
            Size srcSize,
            Orientation orientation)
        {
            PointF[] points;

            // Compute surface coordinates
            PointF topLeft = new PointF(
                (float)srcRect.X / srcSize.Width,
                (float)srcRect.Y / srcSize.Height);
            PointF topRight = new PointF(
                (float)srcRect.Right / srcSize.Width,
                (float)srcRect.Y / srcSize.Height);
            PointF bottomRight = new PointF(
                (float)srcRect.Right / srcSize.Width,
                (float)srcRect.Bottom / srcSize.Height);
            PointF bottomLeft = new PointF(
                (float)srcRect.Left / srcSize.Width,
                (float)srcRect.Bottom / srcSize.Height);

            // Each of the eight orientation values lists the same four source corners in a
            // different order, one entry per output corner; any other value throws.
            switch (orientation.Value)
            {
                case 0:
                    points = new[] { topLeft, topRight, bottomRight, bottomLeft };
                    break;

                case 1:
                    points = new[] { bottomLeft, topLeft, topRight, bottomRight };
                    break;

                case 2:
                    points = new[] { bottomRight, bottomLeft, topLeft, topRight };
                    break;

                case 3:
                    points = new[] { topRight, bottomRight, bottomLeft, topLeft };
                    break;

                case 4:
                    points = new[] { topLeft, bottomLeft, bottomRight, topRight };
                    break;

                case 5:
                    points = new[] { topRight, topLeft, bottomLeft, bottomRight };
                    break;

                case 6:
                    points = new[] { bottomRight, topRight, topLeft, bottomLeft};
                    break;

                case 7:
                    points = new[] { bottomLeft, bottomRight, topRight, topLeft };
                    break;

                default:
                    throw new ArgumentException("invalid orientation:" + orientation);
            }

            return points;
        }

        /// <summary>
        /// Creates the output buffer of an appropriate type.
        /// </summary>
        /// <param name="template"> Template being copied. </param>
        /// <param name="sizeOut"> Size of the new pixmap. </param>
        /// <param name="setComposed"> True to set the composed flag on the pix map in case it is created. </param>
        protected override void CreateOut(IPixMap template, Size sizeOut, bool setComposed)
        {
            Format format;
           
            // The format follows the input image type: grey becomes G16R16, RGB becomes X8R8G8B8,
            // RGB565 stays as it is, and anything else throws.
            if (this.ImageTypeIn == ImageType.ByteGray || this.ImageTypeIn == ImageType.ShortGray)
            {
                format = Format.G16R16;
            }
            else if (this.ImageTypeIn == ImageType.IntRGB || this.ImageTypeIn == ImageType.Byte3RGBPi)
            {
                format = Format.X8R8G8B8;
            }
            else if (this.ImageTypeIn == ImageType.RGB565)
            {
                format = Format.R5G6B5;
            }
            else
            {
                throw new NotImplementedException("ImageTypeIn:" + ImageTypeIn);
            }

            // The target takes ResultSize rather than sizeOut, so for a tilted orientation it can
            // differ from the input's shape.
            Out = DxPixMap.CreateRenderTarget(template, ResultSize, format, NodeId);
            
        }

        #endregion
    }
}
