using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
	/// <summary>
	/// This class shows how to use VVC with your own pixel source
	/// </summary>
	/// <remarks>
	/// The data used as input to the renderer must be VVC volume structs
	/// and the output pixels must be VVC image structs.
	/// </remarks>
	public class VvcGfxRenderer : BaseVvcGfxRenderer
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public VvcGfxRenderer() 
			: this(false)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="enableCache">enable or disable the render cache</param>
		public VvcGfxRenderer(bool enableCache)
			: base (enableCache)
		{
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
					if (renderer != null)
					{
						renderer.Dispose();
						renderer = null;
					}
					// The output holds a pinned handle, so it is released here during disposal.
					if(Out != null) DisposeOutput();
				}
			}
			catch (Exception exception)
			{
				JLog.Error = exception;
			}
			base.Dispose(disposing);
		}		

        /// <summary>
        /// Dispose the Out pixmap
        /// </summary>
		protected override void DisposeOutput()
		{
			if (Out != null)
			{
				// The pinned handle must be freed before Out is dropped, or the pixel array stays
				// pinned.
				if (pixmapOutHandle.IsAllocated)
				{
					pixmapOutHandle.Free();
				}
				Out.DeAccess();
				Out = null;
			}
		}

        /// <summary>
        /// Fill the output of the renderer with black..
        /// </summary>
		protected override void ClearOutput()
		{
            PixelFiller.Fill(0x0, Out.Pixels, Out.Size, new Rectangle(new Point(0, 0), Out.Size));
            Out.DeConsolidate();
		}

        /// <summary>
        /// Create the display and add to the scene in VVC
        /// </summary>
        /// <param name="sceneId"></param>
		protected override void AddDisplayToScene(VvcId sceneId)
		{
			// The output must exist and be pinned before its address is handed to the shared
			// display.
			CreateOut(null, Size, true);

			IntPtr ptr = pixmapOutHandle.AddrOfPinnedObject();

			VvcId displayId = VvcId.Nil;
			VVC.CreateDisplayShared(out displayId,
				VVC.ValueType.Colour,
				Size.Width, Size.Width, Size.Height, ptr, 8, 7);
        
			VVC.SetSceneDisplay(sceneId,displayId);
			VVC.Destroy(displayId);
		}
        /// <summary>
        /// Create the output pixmap and pin its pixels
        /// </summary>
		protected override void CreateOut(IPixMap template, Size dummy, bool setComposed)
		{
			int bitsStored = 32;
			int bitsAllocated = 32;
			int sampleCount = 4;
			if (Out == null)
			{
				Out = new VolatilePixMap(Size.Width, Size.Height, bitsAllocated, bitsStored,	sampleCount, SampleMode.Packed, 1.0f, 1.0f, null);
				Out.Access();
                // The pixel array is pinned because the native display writes to it directly by
                // address.
                pixmapOutHandle = GCHandle.Alloc(Out.Pixels, GCHandleType.Pinned);
			}
			if (setComposed && Out is ICompose && !(Out as ICompose).IsComposed())
			{
				(Out as ICompose).Compose();
			}
		}
		/// <summary>
		/// Rendering
		/// </summary>
		protected override void CallRenderer(VvcId sceneId, List<IVvcObject> renderables)
		{
			if( renderer == null )
			{
              renderer = new VVCRenderer();
			}
			renderer.Render(sceneId, renderables);
   			// Blocks until the render completes, so Out is fully written when this returns.
   			renderer.Wait();
		}

		private VVCRenderer renderer = null;	

        private GCHandle pixmapOutHandle;
	}
}
