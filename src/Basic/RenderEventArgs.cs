/*
 * Carries what a render pass needs: a Graphics, a clip rectangle, a view mode and, for Direct3D, a
 * swap chain. Each constructor fixes the mode, and only the clip rectangle can change afterward.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using SwapChain = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D.SwapChain;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	public class RenderEventArgs : EventArgs
	{
		// This member is readonly because the Constants.ViewMode associated with
		// a SwapChain cannot be changed.
		private readonly ViewMode viewMode;
		private readonly SwapChain swapChain;
		private readonly Graphics graphics;
		
		public ViewMode ViewMode {
			get {
				return viewMode;
			}
		}
		
		public Rectangle ClipRectangle {
			get;
			set;
		}
		
		public Graphics Graphics {
			get {
				return graphics;
			}
		}
		
		public SwapChain SwapChain {
			get {
				return swapChain;
			}
		}
		
		/// <summary>
		/// No swap chain is supplied here, so a mode whose IsDirect3D is true throws
		/// ArgumentException after the graphics and clip have been stored.
		/// </summary>
		public RenderEventArgs(Graphics g, Rectangle clip, ViewMode mode)
		: base()
		{
			graphics = g;
			ClipRectangle = clip;
			if (mode.IsDirect3D)
				throw new ArgumentException("mode cannot be DirectX");
			viewMode = mode;
		}
		
		/// <summary>
		/// The only constructor that sets the Direct3D mode; it does so whatever swap chain is
		/// passed.
		/// </summary>
		public RenderEventArgs(SwapChain aSwapChain, Graphics g, Rectangle clip)
		: base()
		{
			swapChain = aSwapChain;
			graphics = g;
			ClipRectangle = clip;
			viewMode = ViewMode.Direct3D;
		}
		
		public RenderEventArgs(PaintEventArgs ev)
		: base()
		{
			graphics = ev.Graphics;
			ClipRectangle = ev.ClipRectangle;
			viewMode = ViewMode.Software;
		}
		
		/// <summary>
		/// Copies all four values; the copy and the source share the same Graphics object.
		/// </summary>
		public RenderEventArgs(RenderEventArgs ev)
		: base()
		{
			graphics = ev.Graphics;
			swapChain = ev.SwapChain;
			ClipRectangle = ev.ClipRectangle;
			viewMode = ev.ViewMode;
		}
		
		/// <summary>
		/// Goes through the Graphics, clip and mode constructor, so a Direct3D mode throws here as
		/// well.
		/// </summary>
		public RenderEventArgs(PaintEventArgs ev, ViewMode mode)
				: this(ev.Graphics, ev.ClipRectangle, mode)
		{
		}
	}
}
