namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
	/// BWContrastPixel is a class that defines the basic an icon pixel implment.
	/// </summary>
    public class BWContrastPixel : AbstractPixel
    {
        /// <summary>
        /// The class adds no members to AbstractPixel.
        /// </summary>
        public BWContrastPixel()
		{
			
		}

    }
}
