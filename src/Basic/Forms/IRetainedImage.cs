using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
	/// <summary>
	/// An Image that can be redrawn
	/// </summary>
	public interface IRetainedImage : IDisposable
	{
		/// <summary>
		/// Width and Height are in pixels of the retained image, which PaintUnscaled draws at a
		/// scale of one.
		/// </summary>
		int		Width				{get;}
		int		Height				{get;}
		object	ImageResource		{get;}
		bool	IsAlive				{get;}

		/// <summary>
		///	paint to image
		///	</summary>
		void	Flush				();

		/// <summary>
		/// Draws the retained image at its own pixel size, with no scaling, into the render target
		/// carried by the event.
		/// </summary>
		void	PaintUnscaled	(RenderEventArgs ev);
	}
}
