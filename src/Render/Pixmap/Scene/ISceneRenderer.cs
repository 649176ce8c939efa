/*
 * Declares an internal render-mode enum and a renderer event-handler delegate.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
    internal enum RenderMode
    {
        Quality,
        Timed,
        Adaptive
    }
    public delegate void RendererEventHandler(object sender, RendererEventArgs args);
}
