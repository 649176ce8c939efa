namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
	using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
	using Zentevik.EvvaVex.Public.Viewing.Foundation.Types.Geometric;

	using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
	using Zentevik.EvvaVex.Private.Interfaces.Applications.Framework;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Public.Interfaces.Viewing.Volume;

	/// <summary>
	/// Renders the scene of the render hints with the volume renderer into a pinned output pixmap
	/// shaped like the scene result grid (In). A scene is rendered again only when it, or In,
	/// changed; progressive renders finish on the render thread and then ask for an update.
	/// </summary>
	public abstract class SceneRenderer : SourceRenderer
	{
		#region Class and Constructor

		/// <summary>
		/// Samples below this opacity are passed through when picking.
		/// </summary>
		private const double opacityThreshold = 0.9;

		private ISceneModel sceneModel;
		private TimeStamp sceneState = TimeStamp.Undefined;
		private double sceneFrameRate = 5.0;
		private Size sizeOut;
		private TransformationMatrix3d displacementMatrix;
		private ISceneEncoder sceneEncoder;
		private IApplicationContext applicationContext;
		private GCHandle pixelsHandle;

		/// <summary>
		/// The output pixmap made by CreateOutPixmap; the display writes into its pinned pixels.
		/// </summary>
		protected IPixMap pixmapOut;

		/// <summary>
		/// Volume renderer working on its own thread.
		/// </summary>
		internal VVCRenderer renderer;

		protected SceneRenderer(bool enableCache) : base(enableCache)
		{
			renderer = new VVCRenderer();
			renderer.RenderingCompleted += OnRenderingCompleted;
		}

		#endregion Class and Constructor

		#region Properties

		protected ISceneModel Scene
		{
			get { return sceneModel; }
			set
			{
				sceneModel = value;
				// A scene changed since the last render invalidates.
				if (sceneModel == null || !sceneModel.IsConsolidated(sceneState))
				{
					Valid = false;
				}
			}
		}

		/// <summary>
		/// State of the scene at the last compose.
		/// </summary>
		protected TimeStamp SceneState
		{
			get { return sceneState; }
		}

		/// <summary>
		/// Frames per second wanted while interacting.
		/// </summary>
		protected double SceneFrameRate
		{
			get { return sceneFrameRate; }
		}

		protected bool IsLowQuality
		{
			get { return Quality == Quality.Low; }
		}

		/// <summary>
		/// Size of the rendered output: the size of In unless a subclass renders smaller.
		/// </summary>
		protected Size SizeOut
		{
			get { return sizeOut; }
			set { sizeOut = value; }
		}

		protected IApplicationContext ApplicationContext
		{
			get { return applicationContext; }
		}

		private ISceneEncoder SceneEncoder
		{
			get
			{
				if (sceneEncoder == null)
				{
					IBroker broker = BaseWrapper.Broker;
					if (broker != null)
					{
						sceneEncoder = (ISceneEncoder)broker.CreateInstance("SceneEncoder");
					}
					else
					{
						JLog.Error = "Broker not found. SceneEncoder creation failed.";
					}
				}
				return sceneEncoder;
			}
		}

		#endregion Properties

		#region Public Methods

		public override bool SetParameter(object param)
		{
			if (param is ISceneModel)
			{
				Scene = (ISceneModel)param;
				return true;
			}
			else if (param is SceneFrameRate)
			{
				sceneFrameRate = ((SceneFrameRate)param).Value;
				return true;
			}
			else if (param is Matrix3D)
			{
				displacementMatrix = (TransformationMatrix3d)(System.Windows.Media.Media3D.Matrix3D)(Matrix3D)param;
				return true;
			}
			else if (param is IGetApplicationContext)
			{
				applicationContext = ((IGetApplicationContext)param).ApplicationContext;
			}
			return base.SetParameter(param);
		}

		public override void Compose()
		{
			// The output exists before Render, so a subclass can fill it from elsewhere.
			if (In != null)
			{
				CreateOut(In, SizeOut, true);
			}
			base.Compose();
		}

		/// <summary>
		/// Picks the 3D coordinate shown at the given image point, or Point3F.Undefined.
		/// </summary>
		public virtual Point3F Pick(PointF imagePoint)
		{
			if (sceneModel == null)
			{
				return Point3F.Undefined;
			}
			VvcId sceneId = EncodeScene(null);
			try
			{
				AddDisplayToScene(sceneId);
				VvcId imageId;
				VVC.Point p;
				Point3F result = Point3F.Undefined;
				if (VVC.Pick(sceneId, imagePoint.X, imagePoint.Y, opacityThreshold, out imageId, out p) == VVC.ReturnStatus.OK)
				{
					result = new Point3F((float)p.X, (float)p.Y, (float)p.Z);
				}
				return result;
			}
			catch (Exception e)
			{
				JLog.Error = e;
				return Point3F.Undefined;
			}
			finally
			{
				VVC.Destroy(sceneId);
			}
		}

		#endregion Public Methods

		#region Protected Methods

		protected override Matrix2D ExtractAppliedMatrix(Matrix2D matrix)
		{
			// A new render starts at the full size of In.
			if (!Valid && In != null)
			{
				sizeOut = In.Size;
			}
			return base.ExtractAppliedMatrix(matrix);
		}

		/// <summary>
		/// Starts a render when the scene or In changed since the last compose.
		/// </summary>
		protected override bool Render()
		{
			if (sceneModel == null)
			{
				return false;
			}
			if (sceneModel.IsConsolidated(sceneState) && In.IsConsolidated(PixMapState))
			{
				return true;
			}
			VvcId sceneId = VvcId.Nil;
			try
			{
				List<IVvcObject> renderables = new List<IVvcObject>();
				sceneId = EncodeScene(renderables);
				if (sceneId == VvcId.Nil)
				{
					ClearOutput();
				}
				else
				{
					StartRenderer(sceneId, renderables, "");
					((IConsolidate)Out).DeConsolidate();
				}
			}
			catch (Exception e)
			{
				JLog.Error = e;
				ClearOutput();
			}
			finally
			{
				if (sceneId != VvcId.Nil)
				{
					VVC.Destroy(sceneId);
				}
			}
			return true;
		}

		protected override void ComposeDone()
		{
			if (sceneModel != null)
			{
				sceneState = sceneModel.Consolidate();
			}
			base.ComposeDone();
		}

		/// <summary>
		/// Creates a new output when size or layout of the template changed, and pins its pixels.
		/// </summary>
		protected override void CreateOut(IPixMap template, Size aSize, bool setComposed)
		{
			if (template == null)
			{
				throw new InvalidOperationException("template == null");
			}
			if (!ReferenceEquals(Out, pixmapOut) || !PixMapFactory.IsCompatible(pixmapOut, aSize, template.BitsStored, template.BitsAllocated, template.NrOfSamples, SampleMode.Packed))
			{
				FreePixels();
				pixmapOut = CreateOutPixmap(aSize.Width, aSize.Height, template.BitsStored, template.BitsAllocated,
					template.NrOfSamples, template.CellWidth, template.CellSizeRatio);
				Out = pixmapOut;
				pixelsHandle = GCHandle.Alloc(pixmapOut.Pixels, GCHandleType.Pinned);
			}
			else
			{
				pixmapOut.CellWidth = template.CellWidth;
				pixmapOut.CellSizeRatio = template.CellSizeRatio;
			}
			if (setComposed && Out is ICompose && !((ICompose)Out).IsComposed())
			{
				((ICompose)Out).Compose();
			}
		}

		protected virtual IPixMap CreateOutPixmap(int width, int height, int bitsStored, int bitsAllocated,
			int nrOfSamples, float aCellWidth, float aCellSizeRatio)
		{
			VolatilePixMap pixmap = new VolatilePixMap(width, height, bitsStored, bitsAllocated, nrOfSamples,
				SampleMode.Packed, aCellWidth, aCellSizeRatio, null);
			pixmap.CacheEnabled = CacheEnabled;
			return pixmap;
		}

		/// <summary>
		/// Puts the display on the scene and renders: a blocking fast pass in low quality, a
		/// blocking full pass for the perfect policy, otherwise a progressive pass.
		/// </summary>
		protected virtual void StartRenderer(VvcId sceneId, List<IVvcObject> renderables, string options)
		{
			AddDisplayToScene(sceneId);
			renderer.Options = options;
			if (IsLowQuality)
			{
				StartRendererBlockingLowQuality(sceneId, renderables);
			}
			else if (Scene.RenderPolicy == RenderPolicy.Perfect)
			{
				StartRendererBlockingHighQuality(sceneId, renderables);
			}
			else
			{
				StartRendererProgressive(sceneId, renderables);
			}
		}

		protected void StartRendererBlockingLowQuality(VvcId sceneId, List<IVvcObject> renderables)
		{
			renderer.RenderMode = RenderMode.Timed;
			renderer.TimeLimit = 1.0 / SceneFrameRate;
			renderer.Render(sceneId, renderables);
			renderer.Wait();
		}

		protected void StartRendererBlockingHighQuality(VvcId sceneId, List<IVvcObject> renderables)
		{
			renderer.RenderMode = RenderMode.Quality;
			renderer.Render(sceneId, renderables);
			renderer.Wait();
		}

		protected void StartRendererProgressive(VvcId sceneId, List<IVvcObject> renderables)
		{
			renderer.RenderMode = RenderMode.Adaptive;
			renderer.TimeLimit = 1.0 / SceneFrameRate;
			renderer.Render(sceneId, renderables);
		}

		/// <summary>
		/// Makes the pinned output pixels the display of the scene.
		/// </summary>
		protected void AddDisplayToScene(VvcId sceneId)
		{
			CreateOut(In, SizeOut, true);
			ImageType imageType = ImageTypeOut;
			bool colour = imageType != ImageType.ByteGray && imageType != ImageType.ShortGray;
			IntPtr pixels = pixelsHandle.AddrOfPinnedObject();
			VvcId displayId = VvcId.Nil;
			if (imageType == ImageType.ByteGray)
			{
				VVC.CreateDisplayShared(out displayId, VVC.ValueType.UnsignedInt8, SizeOut.Width, SizeOut.Width, SizeOut.Height, pixels, 8, 7);
			}
			else if (imageType == ImageType.ShortGray)
			{
				VVC.CreateDisplayShared(out displayId, VVC.ValueType.UnsignedInt16, SizeOut.Width, SizeOut.Width, SizeOut.Height, pixels, In.BitsStored, In.BitsStored - 1);
			}
			else
			{
				VVC.CreateDisplayShared(out displayId, VVC.ValueType.Colour, SizeOut.Width, SizeOut.Width, SizeOut.Height, pixels, 8, 7);
			}
			SetDisplayBackground(Scene, null, colour, pixmapOut.BitsStored, displayId);
			VVC.SetSceneDisplay(sceneId, displayId);
			VVC.Destroy(displayId);
		}

		/// <summary>
		/// Gives the display the background of the scene: its colour (channels scaled to 0..1) on
		/// colour displays, else its value as a fraction of the stored range. The volume offers no
		/// value range here, so it is not consulted.
		/// </summary>
		protected void SetDisplayBackground(ISceneModel scene, IVolume volume, bool colour, int bitsStored, VvcId displayId)
		{
			if (colour)
			{
				Color c = scene.DisplayBackgroundColor;
				VVC.SetDisplayBackgroundColourRgb(displayId, c.R / 255.0, c.G / 255.0, c.B / 255.0);
			}
			else
			{
				VVC.SetDisplayBackground(displayId, scene.DisplayBackgroundValue * ((1 << bitsStored) - 1));
			}
		}

		/// <summary>
		/// Fills the output with black.
		/// </summary>
		protected virtual void ClearOutput()
		{
			if (Out != null)
			{
				PixelFiller.Fill(0x0, Out.Pixels, Out.Size, new Rectangle(Point.Empty, Out.Size));
				((IConsolidate)Out).DeConsolidate();
			}
		}

		/// <summary>
		/// Runs on the render thread when a pass finished: the new pixels are announced and an
		/// update is requested.
		/// </summary>
		protected virtual void OnRenderingCompleted(object sender, RendererEventArgs args)
		{
			if (!args.Canceled && Out != null)
			{
				((IConsolidate)Out).DeConsolidate();
				RequestUpdate();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && renderer != null)
			{
				renderer.RenderingCompleted -= OnRenderingCompleted;
				renderer.Dispose();
				renderer = null;
			}
			FreePixels();
			base.Dispose(disposing);
		}

		#endregion Protected Methods

		#region Private Methods

		/// <summary>
		/// Encodes the scene; renderables (if given) receives the renderer objects of its volumes.
		/// </summary>
		private VvcId EncodeScene(List<IVvcObject> renderables)
		{
			List<IVolumeResource> volumeResources = null;
			SceneEncoder.GetSceneResources(sceneModel.DataObject, true,
				ApplicationContext.VolumeContext.VolumeResourceManager, ref volumeResources);
			VvcId sceneId = SceneEncoder.EncodeScene(sceneModel.DataObject, displacementMatrix, true, volumeResources);
			if (renderables != null && volumeResources != null)
			{
				foreach (IVolumeResource resource in volumeResources)
				{
					// Only the first attached resource is considered.
					foreach (object o in resource.AttachedResources)
					{
						if (o is IVvcObject)
						{
							renderables.Add((IVvcObject)o);
						}
						break;
					}
				}
			}
			return sceneId;
		}

		private void FreePixels()
		{
			if (pixelsHandle.IsAllocated)
			{
				pixelsHandle.Free();
			}
		}

		#endregion Private Methods
	}
}
