using System;
using System.Collections.Generic;
using System.Text;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Platform=Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display;
using System.Drawing;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.Volume;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
	/// <summary>
	/// Renders through the Direct3D driver into a hardware texture when the output pixmap is a
	/// HybridPixMap, and otherwise falls back to the base SceneRenderer path (useBaseRenderer).
	/// </summary>
	public class D3dSceneRenderer : SceneRenderer
	{
		VVCD3dRenderer d3dRenderer;

		Matrix2D matrixOut;
		float lowQualityScalingFactor = 1f;
		/// <summary>
		/// Seeds the first low-quality scaling step before any render has been timed; a zero here
		/// would divide by zero in UpdateLowQualityScalingFactor.
		/// </summary>
		float lastRenderTime = 0.1f; // 1/10 second is a placeholder for the first low quality stage
		bool lastRenderingSoftwareHighQuality = false;
		bool outIsReducedSize;
		bool useBaseRenderer = false;
		/// <summary>
		/// Set once a measured render fits the frame-rate budget, so later interactive frames keep
		/// trying full quality until one runs over.
		/// </summary>
		bool switchedToHighQuality; // indicates if we are in the high quality mode

        object copyLock = new object();

		/// <summary>
		/// Indicates whether the graphics hardware supports at least pixel shader version 3.
		/// </summary>
		public static bool CanRender 
		{
			get
			{
				return DeviceConfig.PixelShaderVersion.Major >= 3;
			}
		}
  
    
		/// <summary>
		/// Constructor
		/// </summary>
		public D3dSceneRenderer()
			: this(false)
		{
		}

		/// <summary>
		/// Construst a new SceneRenderer
		/// </summary>
		/// <param name="enableCache">enable or disable the render cache</param>
		public D3dSceneRenderer(bool enableCache)
			: base(enableCache)
		{
			d3dRenderer = new VVCD3dRenderer();
		}
        /// <summary>
        /// Check wether the texture has been lost, if so, do not return a valid state.
        /// </summary>
		public override bool Valid
		{
			get
			{			
				if (!useBaseRenderer)
				{
    				// Recovery is attempted before TextureLost is read, so a device reset is
    				// noticed on this same query and the output is cleared and marked invalid.
    				DxDevice.GetDevice(NodeId).AttemptRecovery();
					if (pixmapOut is HybridPixMap)
					{
						if ((pixmapOut as HybridPixMap).TextureLost)
						{
							// Deconsolidating the scene forces a full re-render, because the lost
							// texture content cannot be restored from the texture itself.
							Scene.DeConsolidate(); // make certain to recalculate the display..
							ClearOut();
							Valid = false;
						}
					}
				}
				return base.Valid;
			}
		}

		/// <summary>
		/// This function extracts the part of the display matrix that is applied by this rendering process. 
		/// this 'applied' part is remembered as a private member, the remaining part of the display matrix is returned to the caller.
		/// This routine takes also care of setting the correct sizes.
		/// </summary>
		/// <param name="matrix">the complete matrix</param>
		/// <returns>The remaining part of the display matrix</returns>
		protected override Matrix2D ExtractAppliedMatrix(Matrix2D matrix)
		{
			Matrix2D remaining = base.ExtractAppliedMatrix(matrix);
			if (!useBaseRenderer)
			{
				if (!Valid)
				{
					matrixOut = new Matrix2D();

					// Runs only when the output is invalid, so the factor changes once per new
					// render and not on every matrix query.
					UpdateLowQualityScalingFactor();

					if (IsLowQuality)
					{					
						// The low quality rendering works by rendering the image scaled down.
						// Low quality is set when the rendering takes too long.
						if (lastRenderingSoftwareHighQuality)
						{
                            // no action needed, output is not reduced in size.
						}
						else
						{
							// When scene or input state changed, the output is reduced; when
							// nothing changed, it stays reduced only if the previous result was
							// already small, so a cached full-size result is not shrunk.
							if (!Scene.IsConsolidated(SceneState) || !(In as IConsolidate).IsConsolidated(PixMapState))
							{
								ReduceOutputSize();
							}
							else if (outIsReducedSize)
							{
								ReduceOutputSize();
							}
						}
					}
				}
				// matrixOut is the identity unless ReduceOutputSize ran, in which case it maps the
				// small render back to full size.
				remaining = matrixOut*remaining; 
			}

			return remaining;
		}

        /// <summary>
        /// Change the lowQualityScaling factor in accordance with the last rendering time and the waitTime that one most further elapsed since the last render start.
        /// </summary>
		void UpdateLowQualityScalingFactor()
		{
            // fPS is multi-threaded, therefore the time a swap takes can be much lower than the time the render was active
            // to prevent this, we can work with a waitTime target. The lowQualityScaling factor is then set in such a way
            // that the target time is reached.
			float targetTime = (float) (1.0 / SceneFrameRate);
			// Example: at 20 fps the target is 0.05 s; a last render of 0.1 s gives change 0.5, so
			// the factor is halved.
			float change = targetTime / lastRenderTime;
			float newFactor = lowQualityScalingFactor * change;
			if (newFactor > 1)
			{
				newFactor = 1;
			}
			Size imageSize = Scene.SceneResultGrid.Size;
			int width = (int) Math.Round(imageSize.Width * newFactor);
			// Rounds the width down to an even number of pixels.
			width /= 2;
			width *= 2;
			// Width is kept between 256 pixels and the full image width, so an image narrower than
			// 256 keeps its own width.
			if (width < 256)
			{
				width = 256;
			}
			if (width > imageSize.Width)
			{
				width = imageSize.Width;
			}
            // The clamps test the old factor, not newFactor; only the else branch applies the new
            // width, so a factor pushed outside 0.25..1 is clamped on this call and moves again on
            // the next.
            if (lowQualityScalingFactor < 0.25f)
            {
                lowQualityScalingFactor = 0.25f;
            }
            else if (lowQualityScalingFactor > 1)
            {
                lowQualityScalingFactor = 1;
            }
            else
            {
                // Example: a 1024-wide image with newFactor 0.4 gives width 410 -> 410, so the
                // factor becomes about 0.400.
                lowQualityScalingFactor = (float)width / imageSize.Width;
            }
		}

        /// <summary>
        /// Reduce the render output sizes by the current lowQualityScalingFactor, and produce a transformation matrix to map the lower-quality, small render to its original size
        /// </summary>
		void ReduceOutputSize()
		{
            // Scales by the factor about pixel centres; the 0.5*(f-1) offset shifts by half a
            // pixel so centres line up. Example: f=0.5 gives an offset of -0.25.
            matrixOut = new Matrix2D(this.lowQualityScalingFactor, 0, 0.5f * (this.lowQualityScalingFactor - 1), 0, this.lowQualityScalingFactor, 0.5f * (this.lowQualityScalingFactor - 1));
			// compute scaled output size
            Size imageSize = Scene.SceneResultGrid.Size;
            // Adding 0.5 before truncating rounds to the nearest pixel. Example: 1000 x 0.4 = 400.
            SizeOut = new Size((int)(0.5 + imageSize.Width * lowQualityScalingFactor), (int)(0.5 + imageSize.Height * lowQualityScalingFactor));
        }

        /// <summary>
        /// Get the output window i.e. the region in the image that was produced to display the current window-level on screen
        /// </summary>
		public override RectangleF WindowOut
		{
			get
			{
				// WindowIn is mapped through matrixOut because the output window of the reduced
				// image differs from the input window.
				return useBaseRenderer ? base.WindowOut : WindowIn*matrixOut; // WindowOut is modified, but WindowIn should be used.
			}
		}		
		
        /// <summary>
        /// Find out wether the display driver in use is a VVC direct3D display driver.
        /// </summary>
		bool IsD3dDriver(VvcId sceneId, string options)
		{
			// Capacity and MaxCapacity are both 255, which caps the driver name that can be
			// returned.
			StringBuilder builder = new StringBuilder( 255, 255);
			VvcId displayId = VvcId.Nil;
			VVC.GetSceneDisplay(sceneId,out displayId);
			if(displayId == VvcId.Nil)
			{
				// A scene without a display gets a Direct3D display first, so the default-driver
				// query has a display to work from.
				AddDisplayDirect3DToScene(sceneId);
			}

			VVC.GetNameOfDefaultDriver(sceneId, options, builder, builder.MaxCapacity);
			// Only these two driver names take the Direct3D path; any other driver renders in
			// software and is copied into the texture.
			return builder.ToString() == "MultiPipe" || builder.ToString() == "Direct3DTest";
		}

		/// <summary>
		/// Free memory used by the renderer
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (d3dRenderer != null)
					{
						d3dRenderer.Dispose();
						d3dRenderer	= null;
					}
				}
			}
			catch (Exception exception)
			{
				// Errors from releasing the Direct3D renderer are logged so that base.Dispose
				// still runs.
				JLog.Error = exception;
			}
			base.Dispose(disposing);
		}	


        /// <summary>
        /// Begin the rendering operations in VVC. First, the desired driver is chosen, then if lowQuality is used, the renderer is started in the current size (rednered result is discarded)
        /// to estimate the cost of high quality rendering. If the cost is examined to be too high, some sample rendering is performed on a downscaled (faster) image. Next the decision is made to
        /// either render in low, or high quality.
        /// </summary>
		protected override void StartRenderer(VvcId sceneId, List<IVvcObject> renderables, string options)
		{
			if (!useBaseRenderer)
			{
				// Reset on every start; only a completed, uncanceled software render sets it
				// again.
				lastRenderingSoftwareHighQuality = false;
				if (IsD3dDriver(sceneId, options))
				{
					StartRendererDx(sceneId, renderables, options);
				}
				else
				{
					AddDisplayToScene(sceneId);

					renderer.Options = options;

					if (IsLowQuality)
					{
						// test high-quality cost:
						StopWatch watch = new StopWatch();
						// The first blocking render uses low quality and is timed to estimate the
						// cost of the frame.
						StartRendererBlockingLowQuality(sceneId, renderables);
						lastRenderTime = watch.Elapsed / 1000f;
		
						outIsReducedSize = true;

						if(!switchedToHighQuality)
						{
							float targetTime = (float) (1.0 / SceneFrameRate);
							// Full quality is attempted only when there is more than four times
							// the low-quality render time left in the budget.
							if (targetTime / lastRenderTime > 4)
							{
								watch = new StopWatch();
								StartRendererBlockingHighQuality(sceneId, renderables);
								lastRenderTime = watch.Elapsed / 1000f;
								targetTime = (float) (1.0 / SceneFrameRate);
								if (lastRenderTime <= targetTime)
								{
									switchedToHighQuality = true;
								}							
								else
								{
									switchedToHighQuality = false;
								}
							}						
						}
						else
						{

							watch = new StopWatch();
							StartRendererBlockingHighQuality(sceneId, renderables);
							lastRenderTime = watch.Elapsed / 1000f;
							float targetTime = (float) (1.0 / SceneFrameRate);
							if (lastRenderTime <= targetTime)
							{
								switchedToHighQuality = true;
							}
							else
							{
								switchedToHighQuality = false;
							}
						}
					}
					else
					{
						if (Scene.RenderPolicy == RenderPolicy.Perfect)
						{
							StartRendererBlockingHighQuality(sceneId, renderables);
						}
						else
						{
							StartRendererProgressive(sceneId, renderables);
						}
						outIsReducedSize = false;
						switchedToHighQuality = false;
					}

					// Software renders into Pixels, so the result must be copied into the texture
					// before it can be displayed.
					CopyPixelsToTexture();
				}
			}
			else
			{
				base.StartRenderer(sceneId, renderables, options);
			}
		}

        /// <summary>
        /// Start renders using the VVC direct3d renderer.
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="renderables"></param>
        /// <param name="options"></param>
		void StartRendererDx(VvcId sceneId, List<IVvcObject> renderables, string options)
		{
			DxDevice device = DxDevice.GetDevice(NodeId);

			// Direct3D calls must run on the device thread; the call is re-entered there and this
			// invocation returns.
			if (device.InvokeRequired)
			{
				device.Invoke(new MethodInvoker(() => {
					StartRendererDx(sceneId, renderables, options);
				}));
				return;
			}

			HybridPixMap texturePixMap = Out as HybridPixMap;
			if (texturePixMap != null)
			{
				texturePixMap.Clear();
			}

			AddDisplayDirect3DToScene(sceneId);

			d3dRenderer.Options = options;

			d3dRenderer.IsLowQuality = IsLowQuality;

			if (IsLowQuality)
			{
				// still in low quality, but do we have time to increase quality?...
				if (!switchedToHighQuality)
				{
					// A factor above 0.99 means the output is near full size, so high quality
					// costs about the same as low quality.
					if (lowQualityScalingFactor > 0.99) // no need to switch to high quality if we're not zoomed in, the render time is the same in low and high quality in this case.
					{												
						{
							float targetTime = (float) (1.0 / SceneFrameRate);
							if (targetTime/lastRenderTime > 4)
							{
								d3dRenderer.IsLowQuality = false;
								switchedToHighQuality = true;								
							}					
						}
					}
				}
				else
				{
					float targetTime = (float) (1.0 / SceneFrameRate);
					// Staying in high quality needs 20% headroom over the target, so a render time
					// close to the budget drops back.
					if (lastRenderTime <= targetTime * 0.8f)
					{
						d3dRenderer.IsLowQuality = false;
					}		
					else
					{
						switchedToHighQuality = false;
					}		
				}
			}
			else
			{
				switchedToHighQuality = false;
			}

			d3dRenderer.Render(sceneId, renderables);

			if (IsLowQuality)
			{
				// Render time is recorded only in low quality, because it drives the scaling
				// factor for interaction.
				lastRenderTime = (float)d3dRenderer.RenderTime;							
			}

			outIsReducedSize = IsLowQuality;
		}

		void CopyPixelsToTexture()
		{
			// Copies only while the pixmap is accessed; copyLock serialises the dynamic-texture
			// switch with the pixel copy.
			if (pixmapOut != null && pixmapOut.IsAccessed())
			{
                lock(copyLock)
                {
                    (pixmapOut as HybridPixMap).SwitchToDynamic();
                
				    (pixmapOut.Texture as DxTexture).CopyPixels(Pixels, ImageTypeOut); 
                }
			}
		}

		protected override void ClearOutput()
		{
			if (!useBaseRenderer)
			{
				ClearOut();
				(Out as IConsolidate).DeConsolidate();			
			}
			else
			{
				base.ClearOutput();
			}
		}
		void ClearOut()
		{
			if (IsAccessed())
			{
				HybridPixMap texturePixMap = Out as HybridPixMap;				
				if (texturePixMap != null)
				{
					texturePixMap.Clear();
				}
                // Zeros the whole CPU pixel buffer as well as the texture, so a later copy cannot
                // show stale pixels.
                PixelFiller.Fill(0x0, Pixels, Size, new Rectangle(new Point(0, 0), Size));
			}
		}

		/// <summary>
		/// This function refreshes the shared texture when rendering completed succesful.
		/// </summary>
		protected override void OnRenderingCompleted(object sender, RendererEventArgs args)
		{
			if (!useBaseRenderer)
			{
				if (!args.Canceled)
				{
					lastRenderingSoftwareHighQuality = true;

					outIsReducedSize = true;
					
					CopyPixelsToTexture();
				}				
			}
			base.OnRenderingCompleted(sender, args);
		}

		/// <summary>
		/// Add a direct3d display to the scene
		/// </summary>
		/// <param name="sceneId">scene ID</param>
		unsafe private void AddDisplayDirect3DToScene(VvcId sceneId)
		{			
			VvcId displayId = VvcId.Nil;
            // The texture's native COM pointer is passed so the driver renders straight into the
            // output texture.
            IntPtr textureUnmanagedComPointer = new IntPtr((Out.Texture as DxTexture).Texture.UnmanagedComPointer);
			
			ImageType imageType = ImageTypeOut;
			
			if (imageType == ImageType.ByteGray)
			{
				// Pitch equals width in elements; the last two arguments are bits stored and the
				// index of the highest bit.
				VVC.CreateDisplayDirect3D(out displayId, VVC.ValueType.UnsignedInt8, SizeOut.Width, SizeOut.Width, SizeOut.Height, textureUnmanagedComPointer, 8, 7 );
			}
			else if (imageType == ImageType.ShortGray)
			{
				// Uses the input's stored bit depth, so the top bit index is BitsStored - 1.
				VVC.CreateDisplayDirect3D(out displayId, VVC.ValueType.UnsignedInt16, SizeOut.Width, SizeOut.Width, SizeOut.Height, textureUnmanagedComPointer, In.BitsStored, In.BitsStored - 1);
			}
			else if (imageType == ImageType.IntRGB)
			{
				VVC.CreateDisplayDirect3D ( out displayId, VVC.ValueType.Colour, SizeOut.Width, SizeOut.Width, SizeOut.Height, textureUnmanagedComPointer, 32, 31);
			}
			else
			{
				JLog.Error = "Unknown Image type encountered";
			}
			
			IVolume MPRVolume = null;
			if (ApplicationContext != null)
			{
				IVolumeResourceManager resourceManager = ApplicationContext.VolumeContext.VolumeResourceManager;
				IVolumeModel volumeModel = In as IVolumeModel;
				MPRVolume = resourceManager.Get(volumeModel.UID) as IVolume;
			}
			SetDisplayBackground(Scene, MPRVolume, imageType == ImageType.IntRGB, pixmapOut.BitsStored, displayId);
			
			VVC.SetSceneDisplay(sceneId,displayId);
			// Destroy follows SetSceneDisplay, so the scene is left holding the display.
			VVC.Destroy(displayId);
		}

		/// <summary>
		/// Creates a HybridPixMap: the image data and the cache are shared memory.
		/// </summary>
		protected override IPixMap CreateOutPixmap(int width, int height, int bitsStored, int bitsAllocated, 
			int nrOfSamples, float aCellWidth, float aCellSizeRatio)
		{
			IPixMap pixmap = null;
			if (CanRender)
			{
				try
				{
					pixmap = new HybridPixMap(width, height,
						bitsStored, bitsAllocated, nrOfSamples,
						SampleMode.Packed, aCellWidth, aCellSizeRatio, RenderTargetFormat, true, NodeId);
					useBaseRenderer = false;
				}
				catch (ArgumentException) // fall-through, when we're rendering many comparison images.
				{					
					pixmap = null;	
				}			
			}
			if (pixmap == null)
			{
				pixmap = base.CreateOutPixmap(width, height, bitsStored, bitsAllocated, 
					nrOfSamples, aCellWidth, aCellSizeRatio);
				useBaseRenderer = true;
			}
			return pixmap;
		}

		Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Format RenderTargetFormat
		{
			get
			{
				Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Format format = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Format.X8R8G8B8; 
				if (ImageTypeOut == ImageType.ByteGray || ImageTypeOut == ImageType.ShortGray)
				{
					// Grey outputs use the single-channel L8 format, and every other type uses
					// X8R8G8B8.
					format = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.Format.L8;
				}
				return format;				
			}
		}
	}	
    /// <summary>
    /// VvcOptionsBuilder class
    /// </summary>
	class VvcOptionsBuilder
	{
		internal void Add(string key, string val)
		{
			// Pairs with a null or empty key or value are dropped. Trailing spaces and '=' are
			// trimmed from the key, so "k= " and "v" become "k=v".
			if (key != null && (string.CompareOrdinal(key, "") != 0) 
				&& val != null && (string.CompareOrdinal(val, "") != 0))
			{
				if (options.Length > 0)
				{
					options.Append(" ");
				}
				options.Append (key.TrimEnd(new char[] { ' ', '=' }));
				options.Append("=");
				options.Append (val.TrimEnd(new char[] { ' ' }));
			}
		}

		internal void Add(string keyAndValue)
		{
            // Entries ending in '=' have no value and are skipped; a trailing ';' is removed.
            // Entries are separated by spaces.
            if (keyAndValue != null && (string.CompareOrdinal(keyAndValue, "") != 0 && !keyAndValue.EndsWith("=")))
			{
				if (options.Length > 0)
				{
					options.Append(" ");
				}
				options.Append(keyAndValue.TrimEnd(new char[] { ';' }));
			}
		}

		public override string  ToString()
		{
		    return options.ToString();
		}
		
		private StringBuilder options = new StringBuilder();
	}
}
