using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using System.Collections;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Constants = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.ImageType;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
    /// <summary>
    /// This class shares a render result with all shared renderers (compatible scene and volume) in the current process.
    /// </summary>
	public sealed class SharedSceneRenderer : SceneRenderer 
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SharedSceneRenderer() : this(false)
		{
		}

		/// <summary>
		/// Creator with enableCache
		/// </summary>
		public SharedSceneRenderer(bool enableCache) : base(enableCache)
		{
			sharedRenderers.Add(this);
		}

		/// <summary>
		/// Dispose the renderer and remove him from the sharedRenderers list
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				RemoveFromSharedList(this);
				GC.SuppressFinalize(this);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Update due shared renderer is compatible with current renderer
		/// </summary>
		protected override void OnRenderingCompleted(object sender, RendererEventArgs args)
		{
			if (!args.Canceled)
			{
				// Iterates in reverse; other renderers showing the same scene state, pixmap state
				// and size are invalidated so they copy this new result.
				for (int i=sharedRenderers.Count-1; i>=0; i--)
				{
					SharedSceneRenderer renderer = (SharedSceneRenderer)sharedRenderers[i];
					if(!ReferenceEquals(this, renderer) && renderer.IsComposed()
						&& IsCompatible(renderer.SceneState, renderer.PixMapState, renderer.Size))
					{
						// Only composed renderers are invalidated and asked to update.
						renderer.Valid = false;
						renderer.RequestUpdate();
					}
				}
			}

			base.OnRenderingCompleted(sender, args);
		}

		/// <summary>
		/// Render
		/// </summary>
		protected override bool Render()
		{
			bool sharedScene = false;

			for (int i=0; i<sharedRenderers.Count; i++)
			{
				SharedSceneRenderer renderer = (SharedSceneRenderer)sharedRenderers[i];
				// A compatible renderer's pixels are copied instead of rendering again; the first
				// match wins.
				if (!ReferenceEquals(this, renderer) && renderer.IsCompatible(Scene.Consolidate(), (In as IConsolidate).Consolidate(), SizeOut))
				{
					Array.Copy(renderer.Out.Pixels, Out.Pixels, renderer.Out.Pixels.Length);
					Out.CellWidth = renderer.CellWidth;
					Out.CellSizeRatio = renderer.CellSizeRatio;
					ImageTypeOut = renderer.ImageTypeOut;
					sharedScene = true;
					break;
				}
			}
			if(sharedScene) return true;

			return base.Render();
		}

		/// <summary>
		/// Check if there exists an identical scene renderer.
		/// </summary>
		private bool IsCompatible(TimeStamp sceneStamp, TimeStamp volumeStamp, Size size)
		{
			TimeStamp sceneState = SceneState;
			// Undefined stamps never match, so a renderer that has not rendered yet is never
			// shared from.
			if(sceneState.Defined)
			{
				TimeStamp pixMapState = PixMapState;
				if(pixMapState.Defined && sceneStamp.Defined && volumeStamp.Defined)
				{
					TimeStamp timestamp = SceneState;
					if(timestamp.Equals(sceneStamp)) 
					{
						if(PixMapState.Equals(volumeStamp))
						{
							return Size == size;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// All shared renderers in the current process
		/// </summary>
		static private ArrayList sharedRenderers = new ArrayList();

		/// <summary>
		/// Private methods
		/// </summary>
		private void RemoveFromSharedList(SharedSceneRenderer renderer)
		{
			// Reverse iteration lets RemoveAt run safely and removes every duplicate entry.
			for (int i=sharedRenderers.Count-1; i>=0; i--)
			{
				if (ReferenceEquals(renderer, sharedRenderers[i]))
				{
					sharedRenderers.RemoveAt(i);
				}
			}
		}
	}
}
