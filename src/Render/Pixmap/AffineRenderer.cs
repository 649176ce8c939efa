namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    // ==========================================================================================================
    // ==========================================================================================================
    /// <summary>
    /// AffineRendering performs flipping, rotation and scale operations on the *current output.
    /// </summary>
    public sealed class AffineRenderer : RenderPipe
    {
        // ==========================================================================================================
        // ==========================================================================================================
        public AffineRenderer()
            : this(false)
        {

        }
        // ==========================================================================================================
        // ==========================================================================================================
        public AffineRenderer(bool enableCache)
            : base(new OrientationRenderer(enableCache) + new SizeRenderer(enableCache))
        {

        }
    }
}
