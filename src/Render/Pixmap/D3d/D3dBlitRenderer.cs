/*
 * Draws the input texture through the "outputColorImage" technique of an alpha-blit effect. The
 * target is the back buffer supplied with the render event, or, when there is none, an X8R8G8B8
 * render target created as this renderer's output. Setting Size also sets the input's size, so
 * input and output share one size.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.D3d
{
	using System.Drawing;
	using System.Windows.Forms;
	
	using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
	
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
	using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap.DirectX;


	/// <summary>
	/// Blits the input texture onto the back buffer or onto a render target.
	/// </summary>
	public class D3dBlitRenderer : AbstractRenderer, IBlit
	{
		#region Data
		
		private Size size = new Size();
		#endregion Data

		#region Properties
		public override ImageType ImageTypeOut
		{
			get { return ImageType.IntARGB; }
		}

		public override float CellSizeRatio
		{
			// The applied matrix's X/Y scale ratio skews the input ratio. For example, an input
			// ratio of 1 with ScaleX 2 and ScaleY 1 gives 2.
			get { return In.CellSizeRatio * AppliedMatrix.ScaleX / AppliedMatrix.ScaleY; }
		}

		public bool Blitable
		{
			get { return true; }
		}

		public override bool Valid
		{
			get { return false; }
		}

		public override Size Size
		{
			get { return size; }
			set
			{
				size = value;
				In.Size = size;
			}
		}
		#endregion Properties

		#region Methods
		protected override bool Render()
		{
			return Render (null);
		}
		
		protected override bool Render (RenderEventArgs ev)
		{
			DxDevice dev = DxDevice.GetDevice (this.NodeId);

			// A call from a thread other than the device's re-enters Render on that thread through
			// Invoke and returns that call's result.
			if (dev.InvokeRequired)
			{
				bool ret = false;
				dev.Invoke (new MethodInvoker (delegate {ret = this.Render (ev);} ));
				return ret;
			}

			dev.AttemptRecovery();

			DxTexture texIn = (DxTexture) this.In.Texture;
			DxEffect effect = DxEffect.CreateEffect (dev, this, "D3dAlphaBlit.fxo");
			
			effect.Effect.SetValue ("srcTexture", texIn.Texture);
			effect.Effect.SetValue ("size", new float[] {In.Size.Width,In.Size.Height});
			
			Surface target = DxUtils.GetBackBuffer (ev);
			
			// Without a back buffer from the event, the top mip level of the output render target
			// becomes the target, and it is cleared before drawing.
			if (target == null)
			{
				this.CreateOut (In, In.Size, true);
				DxTexture texOut = (DxTexture) this.Out.Texture;
				target = texOut.Texture.GetSurfaceLevel (0);
				texOut.Clear();
			}

			dev.BeginScene (target);
			
			try
			{
				effect.Execute ("outputColorImage", In.Size.Width, In.Size.Height);
			}
			finally
			{
				// EndScene and disposing the target surface run even if the effect throws, so a
				// failed draw does not leave the scene open.
				dev.EndScene();
				target.Dispose();
			}

			return true;
		}

		protected override void CreateOut (IPixMap template, Size sizeOut, bool setComposed)
		{
			Format format = Format.X8R8G8B8;

			// The render target is sized from this renderer's Size, which the setter also pushed
			// to the input.
			this.Out = DxPixMap.CreateRenderTarget (template, this.Size, format, base.NodeId);
		}
		#endregion  Methods
	}
}
