/*
 * Gives an ImageModel that needs no source: the constructor fills the pixmap with a fixed 3 by 3
 * image built from nine literal bytes and types it ByteGray.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using System;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
    using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
    using System.Windows;

    ///<summary> Null image : Model </summary>
    ///<since> 1.0.0. </since>
    public class NullImageModel : ImageModel 
    {
        /// <summary>Constructor</summary>
        /// <since>1.0.9.1</since>
        public NullImageModel()
        {
            Array rawData = new byte[] { 255, 0, 255, 0, 255, 0, 255, 0, 255 } as Array;

            // The nine bytes cover 3 by 3 pixels at one byte each.
            pixmap = new PixMap(3, 3, 8, 8, 1, SampleMode.Packed, 1f, 1f, rawData);
            imageType = ImageType.ByteGray;
        }
    }
}
