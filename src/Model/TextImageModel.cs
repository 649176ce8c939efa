/*
 * Renders a text file through TextImageGenerator into a bitmap of the requested size, grabs its
 * pixels as 32-bit premultiplied ARGB and wraps them in a PixMap that reports IntRGB.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using Basic.Constants;
    using Basic;
    using Grab;
    using Pixmap;

    /// <summary>Instantiates an image model from a text file. </summary>
    public class TextImageModel : ImageModel
    {
        ///<inherit />
        public override ImageType ImageType
        {
            get
            {
                // Returns IntRGB whatever the imageType field holds.
                return ImageType.IntRGB;
            }
        }

        /// <summary>Constructor</summary>
        /// <since>1.0.9.1</since>
        public TextImageModel(int width, int height, object source)
        {
            string sourceFile = null;
            // A source that is neither a string nor a Uri leaves sourceFile null, which is passed
            // on to the generator as is.
            if (source is string)
            {
                sourceFile = (string)source;
            }
            else if (source is Uri)
            {
                // LocalPath removes URI escaping, so a path with spaces arrives here as written.
                sourceFile = ((Uri)source).LocalPath;
            }

            Bitmap bitmap = new TextImageGenerator(sourceFile, new Size(width, height)).Bitmap;
            BitmapGrabber grabber = new BitmapGrabber(bitmap, PixelFormat.Format32bppPArgb);
            // Uses the bitmap's own width and height, not the constructor arguments.
            pixmap = new PixMap(bitmap.Width, bitmap.Height, 24, 32, 3, SampleMode.Packed, 1f, 1f, grabber.Pixels);
            imageType = ImageType.IntRGB;
        }
    }
}
