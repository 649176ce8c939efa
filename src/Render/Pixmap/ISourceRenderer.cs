namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    /// <summary>
    /// Marks the first renderer of a pipeline, the one that takes a plain pixmap as In.
    /// </summary>
    public interface ISourceRenderer : IRenderer
    {
    }
}
