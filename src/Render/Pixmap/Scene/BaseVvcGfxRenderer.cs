/*
 * Base for renderers that draw a scene model through the VVC calls. SetParameter takes in the
 * scene model, a displacement matrix and the application context. Render compares the model
 * against the time stamp recorded in ComposeDone and re-encodes only when the model changed since
 * then. A changed model is turned into volume resources and an encoded scene, which the subclass
 * hooks AddDisplayToScene and CallRenderer draw into Out; the encoded scene is destroyed
 * afterwards. Pick encodes its own short-lived scene to map a 2D image point to a 3D coordinate.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
	using System;
	using System.Drawing;
	using System.Collections.Generic;
	
	using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
	using Zentevik.EvvaVex.Public.Viewing.Foundation.Types.Geometric;

	using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
	using Zentevik.EvvaVex.Private.Interfaces.Applications.Framework;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
	using Zentevik.EvvaVex.Public.Interfaces.Viewing.Volume;

	
	public abstract class BaseVvcGfxRenderer: SourceRenderer
	{
		#region Class and Constructor

		/// <summary>
		/// Default opacity threshold.
		/// </summary>
		private const double opacityThreshold = 0.9;

		private ISceneModel		sceneModel;
		/// <summary>
		/// Stamp returned by the last sceneModel.Consolidate in ComposeDone. IsConsolidated
		/// compares against it to decide whether the scene must be rendered again.
		/// </summary>
		private TimeStamp		sceneState;
		private Size 			size;
		private TransformationMatrix3d displacementMatrix;

		private ISceneEncoder		sceneEncoder;
		private IApplicationContext applicationContext;
		
		public BaseVvcGfxRenderer()	: this (false)	{}
		public BaseVvcGfxRenderer (bool enableCache)	: base (enableCache) {}
		
		protected abstract void CallRenderer (VvcId sceneId, List<IVvcObject> renderables);
		protected abstract void ClearOutput();
		protected abstract void DisposeOutput();
		protected abstract void AddDisplayToScene (VvcId sceneId);
		
		#endregion End of Class and Constructor


		#region Properties

		public override ImageType ImageTypeOut
		{
			get	{ return ImageType.IntARGB; }
		}

		public override Size Size
		{
			get { return size; }

			set
			{
				// Output is disposed only when the size actually changes, so setting the same size
				// keeps the rendered image.
				if (size != value)
				{
					size = value;

					DisposeOutput();
				}
			}
		}

		protected IApplicationContext ApplicationContext
		{
			get { return this.applicationContext; }
		}

		protected ISceneModel Scene
		{
			get
			{
				return sceneModel; 
			}

			set
			{
				sceneModel = value;
				
				// A model that changed since sceneState invalidates the output. Clearing the model
				// invalidates only when the renderer is not transparent.
				if (sceneModel != null)
				{
					if (!sceneModel.IsConsolidated (sceneState))
					{
						Valid = false;
					}
				}
				else if (!IsTransparent)
				{
					Valid = false;
				}	
			}
		}

		protected ISceneEncoder SceneEncoder
		{
			get
			{
				// Created once through the broker on first use. If no broker exists, the failure
				// is logged and the field stays null, so the next access tries again.
				if (null == sceneEncoder)
				{
					IBroker broker = BaseWrapper.Broker;
					if (null != broker)
					{
						sceneEncoder = (ISceneEncoder) broker.CreateInstance("SceneEncoder");
					}
					else
					{
						JLog.Error = "Broker not found. SceneEncoder creation failed.";
					}
				}
				return sceneEncoder;
			}
		}
		#endregion End of Properties
		
		
		#region Public Methods
		
		public override bool SetParameter (object param)
		{
			if (param is ISceneModel)
			{
				ISceneModel scene = (ISceneModel) param;
				this.Scene = scene; // may cause invalidation
				return true;
			}
			else if (param is Matrix3D)
			{
				// The parameter is cast through the WPF Matrix3D type to reach
				// TransformationMatrix3d.
				displacementMatrix = (TransformationMatrix3d)(System.Windows.Media.Media3D.Matrix3D)(Matrix3D)param;
				return true;
			}
			else if (param is IGetApplicationContext)
			{
				// There is no return here, so the application context parameter is also passed on
				// to the base class.
				this.applicationContext = ((IGetApplicationContext)param).ApplicationContext;
			}

			
			return base.SetParameter (param);
		}
		
		#endregion End of Public Methods

		#region Protected Methods

		/// <summary>
		/// Get the Render() method to call the renderer (z-buffer, d-buffer, graphic).
		/// </summary>
		/// <returns>result of method call</returns>
		protected override bool Render()
		{
			// Stays Nil until EncodeScene returns, so the catch block can call Destroy whichever
			// step failed.
			VvcId			sceneId	= VvcId.Nil;

            if (sceneModel != null)
			{
				try
                {
				    bool renderSceneModel = !sceneModel.IsConsolidated (sceneState); 

				    if	(renderSceneModel)
				    {
                        List<IVolumeResource>		volumeResources = null;
                        SceneEncoder.GetSceneResources(
                            sceneModel.DataObject, 
                            true, 
                            ApplicationContext.VolumeContext.VolumeResourceManager, 
                            ref volumeResources);

                        List<IVvcObject> renderables = new List<IVvcObject>();

                        sceneId = SceneEncoder.EncodeScene(sceneModel.DataObject, displacementMatrix, true, volumeResources);
					
                        // A Nil scene id means there is nothing to draw. The output is cleared,
                        // and ComposeDone records the stamp so the unchanged model is not encoded
                        // again on the next call.
                        if (sceneId != VvcId.Nil)
                        {
				            // usually a z-buffer is created but for EPI a d-buffer is needed 
				            // and the system does not know what the pixmap is used for:
				            CreateOut (In, Size, true); // may trigger new rendering for out
                            GetVvcObjects(renderables, volumeResources);
					        StartRenderer	(sceneId, renderables, "");
					        // The encoded scene lives only for this render and is destroyed right
					        // after the renderer call.
					        VVC.Destroy	(sceneId);
	                        ((IConsolidate) Out).DeConsolidate();  
					        return true;
                        }
                        else
                        {
                            // Create a blank image
                            ClearOutput();
                            ComposeDone();
                            return true;
                        }
				    }

				    ((IConsolidate) Out).DeConsolidate();  // to get width and height until out is rendered
				    return true;
                }
                catch (Exception e)
                {
                    // Errors are logged and not rethrown; the output is cleared and the method
                    // still returns true.
                    JLog.Error = e;
                    ClearOutput();
					VVC.Destroy	(sceneId);
                }
			}

			return true;
		}

		public override void Compose()
		{
			CreateOut (In, Size, true);
			base.Compose();
		}

		protected override void ComposeDone()
		{
			if (sceneModel != null) 
			{
				// Recording the stamp here is what lets the next Render skip re-encoding an
				// unchanged model.
				sceneState = sceneModel.Consolidate();
			}

			base.ComposeDone();
		}

		private void StartRenderer (VvcId sceneId, List<IVvcObject> renderables, string options)
		{
			AddDisplayToScene (sceneId);
			CallRenderer (sceneId, renderables);
		}
		
		/// <summary>
		/// Picks the 3D image coordinate associated to the given image point.
		/// </summary>
		/// <param name="imagePoint">The 2D image point.</param>
		/// <returns>The 3D image coordinate associated to the given image point.</returns>
		public virtual Point3F Pick(PointF imagePoint)
		{
			List<IVolumeResource>		volumeResources = null;
			SceneEncoder.GetSceneResources(sceneModel.DataObject		, 
				true						, 
				ApplicationContext.VolumeContext.VolumeResourceManager, 
				ref volumeResources);

			VvcId sceneId = SceneEncoder.EncodeScene(sceneModel.DataObject, displacementMatrix, true, volumeResources);

			AddDisplayToScene(sceneId);
			try 
			{
				VvcId	imageId;
				VVC.Point p;
				// The scene is encoded just for this call and picked with opacityThreshold 0.9.
				// The result stays Point3F.Undefined unless the status is OK, and the finally
				// block destroys the scene in every case.
				VVC.ReturnStatus returnStatus = VVC.Pick(sceneId, imagePoint.X, imagePoint.Y, opacityThreshold, out imageId, out p);
				Point3F result = Point3F.Undefined;
				
				if (returnStatus == VVC.ReturnStatus.OK)
				{
					result.X = (float) p.X;
					result.Y = (float) p.Y;
					result.Z = (float) p.Z;
				}
				return result;
			}
			catch(Exception value)
			{
				JLog.Error = value;
				return Point3F.Undefined;
			}
			finally
			{
				VVC.Destroy (sceneId);
			}
		}

		protected void GetVvcObjects ( List<IVvcObject> result, List<IVolumeResource> resources) 
		{
			if (resources != null)
			{			
				foreach (IVolumeResource resource in resources)
				{	
					IVvcObject vvcObject = null;
					// Only the first attached resource is examined. If it is not an IVvcObject, or
					// there is none, that volume resource adds nothing to the list.
					foreach (object o in resource.AttachedResources)
					{
						vvcObject = o as IVvcObject;
						break;
					}
					if (vvcObject != null)
					{
						result.Add (vvcObject);
					}
				}
			}
		}
		#endregion End of Protected Methods
	}
}
