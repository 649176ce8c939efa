namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// ContrastPixel is a class that defines the basic an icon pixel implment.
    /// </summary>
    public class ContrastPixel : AbstractPixel
    {
        /// <summary>
        /// The class adds no members to AbstractPixel.
        /// </summary>
        public ContrastPixel()
        {

        }

    }
}
