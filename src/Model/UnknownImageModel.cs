using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    /// <summary>
    /// This object is used when no other image model is possible.
    /// It is a special image model for unknown objects.
    /// It contains images that can be visualised for those objects.
    /// </summary>
    /// <remarks>
    /// This class is only needed for WPF debugging purpouses.
    /// </remarks>
    public class UnknownImageModel : ImageModel
    {
        /// <summary>
        /// Default ctor.
        /// </summary>
        public UnknownImageModel()
        {
            Array grayValueData = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 
                                    0x00, 0x80, 0x80, 0x80, 0x00,
                                    0x80, 0x00, 0x00, 0x00, 0x80,
                                    0x80, 0x00, 0x00, 0x00, 0x80,
                                    0x00, 0x00, 0x00, 0x80, 0x00,
                                    0x00, 0x00, 0x80, 0x00, 0x00,
                                    0x00, 0x00, 0x80, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x80, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00 };

            // A 5 by 10 one-sample grey pixmap with 1.0 cell width and ratio; the 50-byte table
            // must match width times height.
            pixmap = new PixMap(
                                 5,
                                 10,
                                 8,
                                 8,
                                 1,
                                 SampleMode.Packed,
                                 1.0f,
                                 1.0f,
                                 grayValueData);
            imageType = ImageType.ByteGray;

        }
    }
}
