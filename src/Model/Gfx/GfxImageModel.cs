using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using System.Drawing;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// implementation of an in-memory stored image
    /// </summary>
    public class GfxImageModel : GfxRectangleModel
    {
        private byte[] imageData;
        private Size imageSize;

        ///<summary>
        /// the actual image data(BGRA format)
        ///</summary>
        public byte[] ImageData
        {
            get { return imageData; }
        }
        ///<summary>
        /// the size of the image
        ///</summary>
        public Size ImageSize
        {
            get { return imageSize; }
        }
        ///<summary>
        /// indicates if the image is preserving its aspect ratio
        ///</summary>
        public bool PreserveAspectRatio
        {
            get; set;
        }
        ///<summary>
        /// indicates if the image is to be interpolated when displayed
        ///</summary>
        public bool Interpolated
        {
            get; set;
        }

        /// <summary>
        /// default image constructor
        /// </summary>
        public GfxImageModel()
        {

        }
        /// <summary>
        /// constructs an image from a particular bounding box
        /// </summary>
        /// <param name="topLeft"></param>
        /// <param name="bottumRight"></param>
        public GfxImageModel(PointF topLeft, PointF bottumRight)
            : base(topLeft, bottumRight)
        {

        }
        /// <summary>
        /// sets the actual image pixel data(BGRA format) 
        /// </summary>
        /// <param name="bgraData"></param>
        /// <param name="size"></param>
        public void SetImage(byte[] bgraData, Size size)
        {
            bool changed = false;

            // Setting the same array again does nothing. A different array causes the old one to
            // be handed back to ArrayFactory, so the caller must not keep using the old buffer.
            if (!ReferenceEquals(imageData, bgraData))
            {
                if (imageData != null)
                {
                    ArrayFactory.ReUse(ImageData);
                }
                imageData = bgraData;
                changed = true;
            }
            if (imageSize != size)
            {
                imageSize = size;
                changed = true;
            }
            if (changed)
            {
                NotifyChange();
            }
        }

        /// <summary>
        /// recycles the image (image data is not used after that)
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // The pixel buffer goes back to the pool, and clearing the field stops it from being
            // returned twice.
            if (imageData != null)
            {
                ArrayFactory.ReUse(ImageData);
                imageData = null;
            }
            base.Dispose(disposing);
        }
    }
}
