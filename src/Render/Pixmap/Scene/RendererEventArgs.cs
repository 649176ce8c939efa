/*
 * Carries whether a rendering run was canceled; the value is fixed at construction and read-only
 * afterwards.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
	/// <summary>
	/// Summary description for RendererEventArgs.
	/// </summary>
	public class RendererEventArgs
	{
		private bool canceled;
		
		public RendererEventArgs(bool canceled)
		{
			this.canceled = canceled;
		}

		public bool Canceled
		{
			get { return canceled; }
		}
	}
}
