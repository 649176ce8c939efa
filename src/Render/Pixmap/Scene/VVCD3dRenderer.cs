/*
 * Runs one Direct3D render of a VVC scene per call and blocks until it finishes.
 * VVCD3dRenderer.Render builds a fresh VVCD3dRenderRequest and copies the scene id, quality flag
 * and options onto it. It then starts the render and waits for it, and disposes the request at the
 * end. If either the start or the wait fails, the scene's display is filled with its background
 * instead. The request holds a VVC reference on the scene id from the Scene setter until its own
 * Dispose releases it.
 */
using System;
using System.Diagnostics;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
	class  VVCD3dRenderer : IDisposable
	{
		~VVCD3dRenderer()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool disposing)
		{
			if (request != null)
			{
				request.Dispose();
			}
		}

		/// <summary>
		/// Non-null only while Render is running, so Dispose here only acts when Render did not
		/// reach its end.
		/// </summary>
		private VVCD3dRenderRequest request;

		private string options = "";

		/// <summary>
		/// Keeps the time of the last render whose wait succeeded; a failed render leaves it
		/// unchanged.
		/// </summary>
		private double renderTime = 0;

		private bool isLowQuality = false;

		public bool IsLowQuality
		{
			get
			{
				return isLowQuality;
			}
			set
			{
				isLowQuality = value;
			}
		}

		public string Options
		{
			get { return options; }
			set { options = value; }
		}

		public double RenderTime
		{
			get { return renderTime; }
		}

        /// <summary>
        /// Render the scene with the direct3d driver and wait for completion.
        /// </summary>
        /// <param name="sceneId"></param>
        /// <param name="renderables"></param>
		public void Render(VvcId sceneId, List<IVvcObject> renderables)
		{
			// A new request per call means each render takes and releases its own reference on the
			// scene.
			request = new VVCD3dRenderRequest();

			request.Scene = sceneId;
			request.IsLowQuality = IsLowQuality;
			request.Options = options;

            VVC.ReturnStatus status = request.RenderStart(renderables);

			if (status == VVC.ReturnStatus.OK)
			{
                status = request.RenderWait();
				if (status != VVC.ReturnStatus.OK)
				{
					JLog.Info = String.Format("RenderWait Direct3D failed ({0})", status);
					// The display is filled with its background value so a failed render does not
					// leave a partial result.
					request.ClearDisplay();
				}				
				else
				{
					renderTime = request.RenderTime;
				}
			}
			else
			{
				JLog.Info = String.Format("RenderStart Direct3D failed ({0})", status);
				request.ClearDisplay();
			}

			// Disposing the request dereferences the scene id, and nulling the field keeps Dispose
			// from releasing it twice.
			request.Dispose();
			request = null;
		}
	}
	/// <summary>
	/// Summary description for VVCD3dRenderRequest.
	/// </summary>
	class VVCD3dRenderRequest : IDisposable
	{
		/// <summary>
		/// Nil means no reference is held; Dispose and the Scene setter only dereference a non-Nil
		/// id.
		/// </summary>
		VvcId sceneId = VvcId.Nil;

		private RenderMode renderMode;

		private string options;

        /// <remarks>This can be defined after rendering is completed</remarks>
		private double renderTime;

		private bool isLowQuality;

		public bool IsLowQuality
		{
			set
			{
				isLowQuality = value;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}
		protected void Dispose(bool disposing)
		{
			if (sceneId != VvcId.Nil)
			{
				VVC.Dereference(sceneId);
				sceneId = VvcId.Nil;
			}
		}

		/// <summary>
		/// Colour displays are filled with their RGB background colour; every other value type gets
		/// the single background value.
		/// </summary>
		internal void ClearDisplay()
		{
			VvcId displayId;
			VVC.GetSceneDisplay(sceneId, out displayId);

			VVC.ValueType displayValueType;
			VVC.GetDisplayValueType(displayId, out displayValueType);

			if (displayValueType == VVC.ValueType.Colour) 
			{
				double red, green, blue;
				VVC.GetDisplayBackgroundColourRgb(displayId, out red, out green, out blue);
				VVC.DisplayFillColourRgb(displayId, red, green, blue);
			}
			else
			{
				double bkgr;
				VVC.GetDisplayBackground(displayId, out bkgr);
				VVC.DisplayFill(displayId, bkgr);
			}
		}

        /// <param name="renderables"></param>
		public VVC.ReturnStatus RenderStart(List<IVvcObject> renderables)
		{
		    VVC.ReturnStatus status;

			// Renderables stay locked only while the start call runs; the catch below ensures they
			// are unlocked even if VVC.RenderStart throws.
			foreach (IVvcObject renderable in renderables)
			{
				renderable.LockForReading();
			}

			try
			{
				// VVC receives a high-quality flag, so the stored low-quality flag is inverted
				// here.
				status = VVC.RenderStart(sceneId, !isLowQuality, options);
			}
			catch (Exception x)
			{
				JLog.Error = "Exception in RenderStart: " + x.Message + x.StackTrace;
				status = VVC.ReturnStatus.Failed;
			}
			
			foreach (IVvcObject renderable in renderables)
			{
				renderable.UnlockForReading();
			}
			return status;
		}

		public VVC.ReturnStatus RenderWait()
		{
		    VVC.ReturnStatus status;
			try
			{
				double timeHalfFrame;
			    // renderTime is filled only through this out parameter; the half-frame time is
			    // discarded.
			    status = VVC.RenderWait(sceneId, out renderTime, 0.0, out timeHalfFrame);
		    }
		    catch (Exception x)
		    {
		        JLog.Error = "Exception in RenderWait: " + x.Message + x.StackTrace;
		        status = VVC.ReturnStatus.Failed;
            }
			return status;
		}

		public VvcId Scene
		{
			get {	return sceneId; }
			set
			{
				// Releases the previous scene's reference before taking one on the new id, so the
				// request holds at most one reference.
				if (sceneId != VvcId.Nil)
				{
					VVC.Dereference(sceneId);
				}
				sceneId = value;
				VVC.Reference(sceneId);
			}
		}

		public RenderMode RenderMode
		{
			get { return renderMode; }
			set { renderMode = value; }
		}

		public double RenderTime
		{
			get	{ return renderTime; }
		}

		public string Options
		{
			get {	return options;}
			set {options = value;}
		}
	}
}
