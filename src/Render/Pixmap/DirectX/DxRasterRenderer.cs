/*
 * Draws a raster input pixmap onto a Direct3D surface. That surface is the back buffer from the
 * render event, or, when there is none, the first level of a render target created as Out. Render
 * hops to the device thread if needed, draws through a pixel-shader effect when the device reports
 * shader version 2 or higher, and otherwise paints the input texture directly. It then fills the
 * output area outside the visible image window with BackColor. The shader path reads a lookup
 * texture kept in the lut field, which CreateLut rebuilds on demand and ReleaseLookupTable
 * disposes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using Microsoft.Win32;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.DirectX
{
    /// <summary>
    ///     <para>Purpose/Content
    ///         Raster data rendering
    ///     </para>
    /// </summary>
    public class DxRasterRenderer : RasterRenderer, IBlit
    {
        /// <summary>
        /// Lookup texture built by CreateLut and bound by RenderWithShader; it is kept across
        /// renders until it is lost, the models are no longer consolidated, or NodeId changes.
        /// </summary>
        private DxTexture lut;

        #region Properties
        /// <inheritdoc/>
        public static bool CanRender
        {
            get
            {
                // Decides between RenderWithShader and RenderWithoutShader in Render; only the
                // major pixel shader version is checked.
                return DeviceConfig.PixelShaderVersion.Major >= 2;
            }
        }

        private DxDevice DxDevice
        {
            get
            {
                // Looked up again on every access from NodeId; the result can be null, which
                // Render handles by logging and returning false.
                return DxDevice.GetDevice(NodeId);
            }
        }
        #endregion Properties

        #region RasterRenderer Members
        /// <inheritdoc/>
        public override ImageType ImageTypeOut
        {
            get
            {
                return ImageType.IntARGB;
            }
        }

        /// <summary>
        /// Final size ratio of images.
        /// </summary>
        public override float CellSizeRatio
        {
            get
            {
                // Adjusts the input cell ratio by the applied scaling, e.g. ratio 1.0 with ScaleX
                // 2 and ScaleY 1 gives 2.0.
                return ((IGrid)In).CellSizeRatio * AppliedMatrix.ScaleX / AppliedMatrix.ScaleY;
            }
        }

        /// <inheritdoc/>
        public override bool Valid
        {
            get
            {
                return false;
            }
        }

        /// <inheritdoc/>
        public override Size Size
        {
            get
            {
                RectangleF roi = ROI;
                // Rounds the ROI to whole pixels, e.g. 100.4 by 50.6 becomes 100 by 51.
                return new Size((int)Math.Round(roi.Width), (int)Math.Round(ROI.Height));
            }
        }
        #endregion RasterRenderer Members

        #region IBlit Members
        public bool Blitable
        {
            get
            {
                return true;
            }
        }
        #endregion IBlit Members

        /// <summary>
        /// Fills lut with LutFunction sampled over 0..1, either as raw floats or, for gray images
        /// with a color scale, as ARGB colors picked from that scale.
        /// </summary>
        private void CreateLut(DxDevice dx)
        {
            // The existing table is reused only while all four conditions hold; any other case
            // rebuilds it.
            if ((lut != null) && (!lut.TextureLost) && (ModelsAreConsolidated) && (lut.NodeId == NodeId))
            {
                return;
            }
            // One texel per stored value, e.g. 12 stored bits gives 4096 entries.
            int width = 1 << In.BitsStored;
            int height = 1;
            Format format;
            if ((ImageTypeIn == ImageType.ByteGray) || (ImageTypeIn == ImageType.ShortGray))
            {
                // R32F holds the raw function values; X8R8G8B8 holds colors when a non-empty color
                // scale is set.
                format = ((ColorScale == null) || (ColorScale.IsEmpty)) ? Format.R32F : Format.X8R8G8B8;
                // Folds the table into more rows when it is wider than the device allows, keeping
                // width times height constant, e.g. 4096 with a 2048 limit becomes 2048 by 2; a
                // height above 1 makes RenderWithShader choose a 2D-LUT technique.
                while (width > dx.Caps.MaxTextureWidth)
                {
                    width /= 2;
                    height *= 2;
                }
            }
            else if ((ImageTypeIn == ImageType.IntRGB) || (ImageTypeIn == ImageType.RGB565) || (ImageTypeIn == ImageType.Byte3RGBPi))
            {
                format = Format.R32F;
                // Color images always get a 256-entry float table, whatever BitsStored is.
                width = 256;
            }
            else
            {
                throw new NotImplementedException("ImageTypeIn:" + ImageTypeIn);
            }

            // The previous texture is disposed before the field is replaced.
            if (lut != null)
            {
                lut.Dispose();
            }
            lut = new DxTexture(NodeId, DxTexture.PreferredUsage, DxTexture.PreferredPool, format, width, height);

            #region Create LookupTable
            SampledFunction func = LutFunction;
            int count = width * height;
            float[] temp = (float[])ArrayFactory.Create(typeof(float), count);

            //Sampling
            func.Resample(temp, count, 0, 1, 0, 1.0F / (count - 1), 1, PointF.Empty);
            if ((ImageTypeIn == ImageType.ByteGray) || (ImageTypeIn == ImageType.ShortGray))
            {
                int pitch;
                GraphicsStream gs = lut.Open(out pitch);
                // The locked pitch is in bytes; dividing by 4 turns it into a count of 4-byte
                // float or uint elements per row.
                pitch /= 4;
                if ((ColorScale == null) || (ColorScale.IsEmpty))
                {
                    unsafe
                    {
                        float* dest = (float*)gs.InternalDataPointer;
                        fixed (float* src = temp)
                        {
                            for (int line = 0; line < height; line++)
                            {
                                // ReSharper disable PossibleNullReferenceException
                                float* srct = src + line * width;
                                float* destt = dest + line * pitch;
                                // Copied row by row because a texture row may be longer than
                                // width*4 bytes.
                                ArrayFactory.Copy(new IntPtr(srct), new IntPtr(destt), width * 4);
                                // ReSharper restore PossibleNullReferenceException
                            }
                        }
                    }
                }
                else
                {
                    unsafe
                    {
                        uint* dest = (uint*)gs.InternalDataPointer;
                        uint[] temp2 = ColorScale.ToArgb(count);

                        for (int line = 0; line < height; line++)
                        {
                            for (int col = 0; col < width; col++)
                            {
                                // Scales a 0..1 function value to a color index, e.g. with count
                                // 256 a value of 0.5 gives 127.5, truncated to 127.
                                dest[line * pitch + col] = temp2[(int)(temp[line * width + col] * (count - 1))];
                            }
                        }
                        ArrayFactory.ReUse(temp2);
                    }
                }
                // The texture is closed before its stream is disposed.
                lut.Close();
                gs.Dispose();
            }
            else if ((ImageTypeIn == ImageType.IntRGB) || (ImageTypeIn == ImageType.RGB565) || (ImageTypeIn == ImageType.Byte3RGBPi))
            {
                int pitch;
                GraphicsStream gs = lut.Open(out pitch);
                pitch /= 4;
                unsafe
                {
                    float* dest = (float*)gs.InternalDataPointer;
                    fixed (float* src = temp)
                    {
                        for (int line = 0; line < height; line++)
                        {
                            // ReSharper disable PossibleNullReferenceException
                            float* srct = src + line * width;
                            float* destt = dest + line * pitch;
                            ArrayFactory.Copy(new IntPtr(srct), new IntPtr(destt), width * 4);
                            // ReSharper restore PossibleNullReferenceException
                        }
                    }
                }
                lut.Close();
                gs.Dispose();
            }
            else
            {
                throw new NotImplementedException("ImageTypeIn:" + ImageTypeIn);
            }
            // The sample buffer goes back to ArrayFactory on both the gray and the color path.
            ArrayFactory.ReUse(temp);
            #endregion
        }

        /// <inheritdoc/>
        protected override bool Render()
        {
            return Render(null);
        }

        /// <inheritdoc/>
        protected override bool Render(RenderEventArgs ev)
        {
            DxDevice dx = DxDevice;
            if (dx == null)
            {
                JLog.Error = "No DxDevice";
                return false;
            }
            // When called off the device thread, the same call is run synchronously through Invoke
            // and its result is returned.
            if (dx.InvokeRequired)
            {
                bool result = false;
                dx.Invoke((System.Windows.Forms.MethodInvoker)delegate
                {
                    result = Render(ev);
                });
                return result;
            }

            //Try fix for potential 2D driver crash reporting -----------------
            dx.AttemptRecovery();

            //------------------------------------
            //Use background surface as a template
            //------------------------------------
            Surface displaySurface = DxUtils.GetBackBuffer(ev);
            if (displaySurface == null)
            {
                // Without a back buffer (as when called through Render() with no event), drawing
                // goes into Out, created at Size; any missing piece in the chain below ends the
                // render with false.
                CreateOut(In, Size, true);
                //------------------------------------
                //Check availability
                //------------------------------------
                if (Out == null)
                {
                    return false;
                }
                if (!(Out.Texture is DxTexture))
                {
                    return false;
                }
                Texture t = ((DxTexture)Out.Texture).Texture;
                if (ReferenceEquals(t, null))
                {
                    return false;
                }
                // Level 0 of the output texture becomes the surface that is drawn on.
                displaySurface = t.GetSurfaceLevel(0);
                if (displaySurface == null)
                {
                    return false;
                }
            }

            bool ret;
            if (CanRender)
            {
                ret = RenderWithShader(dx, displaySurface);
            }
            else
            {
                ret = RenderWithoutShader(dx, displaySurface);
            }
            // Fills the full output rectangle minus the visible image window; the window origin is
            // rounded by adding 0.5 while width and height are truncated.
            if (!BackColor.IsEmpty)
            {
                RectangleF window = WindowIn;
                window.Intersect(ImageDataRect);
                Rectangle rInt = new Rectangle((int)(window.X + 0.5F), (int)(window.Y + 0.5F), (int)window.Width, (int)window.Height);
                RectangleList rl = new RectangleList();
                rl.AddRectWithoutOverlap(new Rectangle(Point.Empty, Size));
                rl.ExcludeRect(rInt);
                foreach (Rectangle rDest in rl)
                {
                    try
                    {
                        // A failed fill is logged and the remaining rectangles are still filled.
                        dx.Device.ColorFill(displaySurface, rDest, BackColor);
                    }
                    catch (Exception ex)
                    {
                        JLog.Error = ex;
                    }
                }
            }
            // The surface is disposed on both paths; the fills do not change the returned result.
            displaySurface.Dispose();
            return ret;
        }

        /// <inheritdoc/>
        protected override void CreateOut(IPixMap template, Size sizeOut, bool setComposed)
        {
            // The render target takes its size from the Size property and uses X8R8G8B8 on this
            // node.
            Out = DxPixMap.CreateRenderTarget(
                template,
                Size,
                Format.X8R8G8B8,
                NodeId);
        }

        private bool RenderWithoutShader(DxDevice dx, Surface renderTarget)
        {
            // Paints the input texture with blending off and no lookup table; EndScene runs in
            // finally so the scene is closed even if painting throws.
            DxTexture tex = (DxTexture)In.Texture;

            dx.Device.RenderState.AlphaBlendEnable = false;
            dx.BeginScene(renderTarget);
            try
            {
                new TexturePainter(tex).RenderOnTarget();
            }
            finally
            {
                dx.EndScene();
            }
            return true;
        }

        private bool RenderWithShader(DxDevice dx, Surface renderTarget)
        {
            DxTexture tex = (DxTexture)In.Texture;

            DxEffect effect = DxEffect.CreateEffect(dx, this, "DxRaster.fx");

            effect.Effect.SetValue("srcTexture", tex.Texture);
            effect.Effect.SetValue("size", new float[] { ((IGrid)In).Size.Width, ((IGrid)In).Size.Height });

            // Rescales stored values to the allocated range, e.g. 16 allocated and 12 stored bits
            // give 65535/4095, about 16.004.
            float multiplier = (float)((1 << In.BitsAllocated) - 1) / (float)((1 << In.BitsStored) - 1);
            effect.Effect.SetValue("multiplier", multiplier);
            // Must run before lut is read on the next lines, since it may create or replace the
            // texture.
            CreateLut(dx);
            effect.Effect.SetValue("lutTexture", lut.Texture);
            effect.Effect.SetValue("lutSize", new int[] { lut.Width, lut.Height });

            dx.Device.RenderState.AlphaBlendEnable = false;
            dx.BeginScene(renderTarget);
            try
            {
                // The technique depends on image type, on whether a color scale is set, and on
                // whether the table was folded into several rows.
                if ((ImageTypeIn == ImageType.ByteGray) || (ImageTypeIn == ImageType.ShortGray))
                {
                    if ((ColorScale == null) || (ColorScale.IsEmpty))
                    {
                        if (lut.Height == 1)
                        {
                            effect.Execute("output", ((IGrid)In).Size.Width, ((IGrid)In).Size.Height);
                        }
                        else
                        {
                            effect.Execute("output2DLut", ((IGrid)In).Size.Width, ((IGrid)In).Size.Height);
                        }
                    }
                    else
                    {
                        if (lut.Height == 1)
                        {
                            effect.Execute("outputColormap", ((IGrid)In).Size.Width, ((IGrid)In).Size.Height);
                        }
                        else
                        {
                            effect.Execute("outputColormap2DLut", ((IGrid)In).Size.Width, ((IGrid)In).Size.Height);
                        }
                    }
                }
                else if ((ImageTypeIn == ImageType.IntRGB) || (ImageTypeIn == ImageType.RGB565) || (ImageTypeIn == ImageType.Byte3RGBPi))
                {
                    // For color images the lookup table is applied only when AlwaysApplyOnRGB is
                    // set.
                    if (AlwaysApplyOnRGB)
                    {
                        effect.Execute("outputColorImageWithLut", ((IGrid)In).Size.Width, ((IGrid)In).Size.Height);
                    }
                    else
                    {
                        effect.Execute("outputColorImage", ((IGrid)In).Size.Width, ((IGrid)In).Size.Height);
                    }
                }
                else
                {
                    throw new NotImplementedException("ImageTypeIn:" + ImageTypeIn);
                }
            }
            finally
            {
                dx.EndScene();
            }
            return true;
        }

        protected override void ReleaseLookupTable()
        {
            // Disposing and clearing the field makes the next CreateLut build a new table before
            // the base release runs.
            if (lut != null)
            {
                lut.Dispose();
                lut = null;
            }
            base.ReleaseLookupTable();
        }
    }
}
