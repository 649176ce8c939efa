using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
    public static class BitmapUtils
    {
        /// <summary>
        /// Premultiplied 32-bit ARGB is used here when the caller passes PixelFormat.Undefined.
        /// </summary>
        public const PixelFormat PreferredFormat = PixelFormat.Format32bppPArgb;

        /// <summary>
        /// Creates a bitmap from the given pixmap. 
        /// </summary>
        /// <param name="pixmap"></param>
        /// <returns></returns>
        public static Bitmap CreateBitmap(IPixMap pixmap, PixelFormat format)
        {
            Bitmap newBitmap;
            if (pixmap != null)
            {
                Size size = pixmap.Size;

                // Only 32bpp PArgb and 32bpp Rgb are accepted, because the copy always writes 4
                // bytes per pixel.
                if (format == PixelFormat.Undefined)
                {
                    format = PixelFormat.Format32bppPArgb;
                }
                else if (!format.Equals(PixelFormat.Format32bppPArgb) && !format.Equals(PixelFormat.Format32bppRgb))
                {
                    throw new ArgumentException("Unsupported format:" + format);
                }

                newBitmap = new Bitmap(size.Width, size.Height, format);
                CopyPixMapDataToBitMap(pixmap, newBitmap);
                // The cell sizes in millimetres are stored as DPI, so the physical size is kept in
                // the bitmap.
                newBitmap.SetResolution(Resolution.PixelSizeInMillimetersToDpi(pixmap.CellWidth), Resolution.PixelSizeInMillimetersToDpi(pixmap.CellHeight));
            }
            else
            {
                throw new ArgumentNullException("pixmap");
            }
            return newBitmap;
        }

        /// <summary>
        /// Resolution is turned back into a cell width in millimetres and a height/width ratio. For
        /// 96 by 192 DPI the ratio is 2.
        /// </summary>
        public static IPixMap CreateRGBPixMap(Bitmap bitmap)
        {
            int n = bitmap.Width * bitmap.Height;

            uint[] pixels = (uint[])ArrayFactory.Create(typeof(uint), n);
            CopyFromBitmap(pixels, bitmap);
            return new PixMap(bitmap.Width, bitmap.Height, 24, 32, 3,
                                              SampleMode.Packed,
                                              Resolution.PixelsToMillimeters(1, bitmap.HorizontalResolution),
                                              bitmap.VerticalResolution / bitmap.HorizontalResolution, pixels);
        }

        /// <summary>
        /// Creates a red, white and blue test pattern bitmap. 
        /// </summary>
        /// <param name="size"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static Bitmap CreateBitmapTestPattern(Size size, PixelFormat format)
        {
            Bitmap bmp = new Bitmap(size.Width, size.Height, format);

            Graphics graphics = Graphics.FromImage(bmp);
            // R G B 
            graphics.FillRectangle(DrawUtil.CreateBrush(Color.Red), 0, 0, size.Width / 3, size.Height);
            // Each band is width/3 wide, rounded down. When the width is not a multiple of 3, the
            // rightmost pixels are left unpainted.
            graphics.FillRectangle(DrawUtil.CreateBrush(Color.White), size.Width / 3, 0, size.Width / 3, size.Height);
            graphics.FillRectangle(DrawUtil.CreateBrush(Color.Blue), 2 * size.Width / 3, 0, size.Width / 3, size.Height);
            graphics.Dispose();

            return bmp;
        }

        public static void CopyPixMapDataToBitMap(IPixMap pixmap, System.Drawing.Bitmap bitmap)
        {
            // Only packed uint[] pixel arrays can be copied. Any other element type throws
            // InvalidCastException.
            Array pixs = pixmap.Pixels;

            if (pixs.GetType() == typeof(uint[]))
            {
                uint[] p = pixs as uint[];
                CopyToBitmap(p, bitmap);
                return;
            }
            throw new InvalidCastException("Pixmap not supported.");
        }

        #region Pixels from/to Bitmap

        /// <summary>
        /// Copies a uint array to a bitmap (bitmap must be same size or bigger than pixels array).
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="bitmap"></param>
        private unsafe static void CopyToBitmap(uint[] pixels, Bitmap bitmap)
        {
            // Lock the bitmap's bits.  
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // The copy is a single block, so it assumes the bitmap stride equals width*4 with no
            // row padding. The array must not be larger than the locked area.
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);

            int bufferLength = pixels.Length;

            fixed (uint* pixelPtr = pixels)
            {
                ArrayFactory.Copy(new IntPtr(pixelPtr), bmpData.Scan0, bufferLength * sizeof(uint));
            }
            // Unlock the bits.
            bitmap.UnlockBits(bmpData);
        }

        /// <summary>
        /// Copies a byte array to a bitmap (bitmap must be same size or bigger than pixels array).
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="bitmap"></param>
        private unsafe static void CopyToBitmap(byte[] pixels, Bitmap bitmap)
        {
            // Lock the bitmap's bits.  
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);

            int bufferLength = pixels.Length;

            fixed (byte* pixelPtr = pixels)
            {
                ArrayFactory.Copy(new IntPtr(pixelPtr), bmpData.Scan0, bufferLength);
            }

            // Unlock the bits.
            bitmap.UnlockBits(bmpData);
        }

        /// <summary>
        /// Copy a bitmap's RGBA values into a uint.
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="bitmap"></param>
        private unsafe static void CopyFromBitmap(uint[] pixels, Bitmap bitmap)
        {
            // Lock the bitmap's bits.   
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // System memory is used to avoid having a texture too small
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);

            // The number of bytes copied comes from the array length, so the array must not be
            // larger than the bitmap's locked pixel data.
            int bufferLength = pixels.Length;

            fixed (uint* pixelPtr = pixels)
            {
                // Copy memory to intArray - the CopyMemory method does not copy from another place in managed to managed properly
                ArrayFactory.Copy(bmpData.Scan0, (IntPtr)pixelPtr, bufferLength * sizeof(uint));
            }

            // Unlock the bits.
            bitmap.UnlockBits(bmpData);
        }

        /// <summary>
        /// Copy a bitmap's RGBA values into a uint.
        /// </summary>
        /// <param name="pixels"></param>
        /// <param name="bitmap"></param>
        private unsafe static void CopyFromBitmap(byte[] pixels, Bitmap bitmap)
        {
            // Lock the bitmap's bits.   
            Rectangle rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // System memory is used to avoid having a texture too small
            BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);

            int bufferLength = pixels.Length;

            fixed (byte* pixelPtr = pixels)
            {
                // Copy memory to intArray - the CopyMemory method does not copy from another place in managed to managed properly
                ArrayFactory.Copy(bmpData.Scan0, (IntPtr)pixelPtr, bufferLength);
            }

            // Unlock the bits.
            bitmap.UnlockBits(bmpData);
        }

        #endregion // End from/to bitmap

        /// <summary>
        /// Creates the bitmap. The supplied pixels are owned and locked by the bitmap.
        /// Remember to release/de-access to avoid leaks.
        /// </summary>
        /// <param name="bgraData">The BGRA values.</param>
        /// <param name="size">The size.</param>
        /// <param name="premultiplied"></param>
        /// <returns></returns>
        public unsafe static Bitmap CreateBitmap(byte[] bgraData, Size size, bool premultiplied)
        {
            // 2498570 = Unused Alpha channel, 0x00rrggbb
            Bitmap newBitmap = new Bitmap(size.Width, size.Height, premultiplied ? PixelFormat.Format32bppPArgb : PixelFormat.Format32bppRgb);
            // The bytes are copied into the bitmap's own memory, so the array can be released
            // after this call.
            CopyToBitmap(bgraData, newBitmap);
            return newBitmap;
        }

        /// <summary>
        /// If bgraData goes out of scope the bitmap might turn black. The supplied data is the caller's responsibility.
        /// Do not create a graphics resource. DrawImage is expected to be used.
        /// </summary>
        /// <param name="bgraData">The BGRA values.</param>
        /// <param name="size">The size.</param>
        /// <param name="premultiplied"></param>
        /// <returns></returns>
        public unsafe static Bitmap CreateBitmap(IntPtr bgraData, Size size, bool premultiplied)
        {
            // This bitmap wraps the caller's memory without copying it. That memory must stay
            // pinned and alive for as long as the bitmap exists, with a stride of width*4.
            Bitmap newBitmap = new Bitmap(size.Width, size.Height, size.Width * 4,
                                            // 2498570 = Unused Alpha channel, 0x00rrggbb
                                          premultiplied ? PixelFormat.Format32bppPArgb : PixelFormat.Format32bppRgb, // 32bpp premult. or
                                          bgraData);
            return newBitmap;
        }

        // Render methods
        #region Image copy functions

        /// <summary>
        /// Copy the values of premultiplied ARGB in a bitmap to a uint pixel array, the array needs to match or exceed bitmap size.
        /// </summary>
        /// <param name="bitmap">A bitmap.</param>
        /// <returns></returns>
        public static uint[] GetARGBPixels(Bitmap bitmap)
        {
            int n = bitmap.Width * bitmap.Height;

            uint[] pixels = (uint[])ArrayFactory.Create(typeof(uint), n);
            CopyFromBitmap(pixels, bitmap);
            return pixels;
        }

        /// <summary>
        /// Copy the values of premultiplied RGBA in a bitmap to a byte pixel array, the array needs to match or exceed bitmap size.
        /// </summary>
        /// <param name="bitmap">A bitmap.</param>
        /// <returns></returns>
        public static byte[] GetBGRAPixels(Bitmap bitmap)
        {
            int n = bitmap.Width * bitmap.Height;

            // Four bytes are used per pixel, in BGRA order as stored in memory.
            byte[] pixels = (byte[])ArrayFactory.Create(typeof(byte), n * 4);
            CopyFromBitmap(pixels, bitmap);
            return pixels;
        }

        public static byte[] BytesFromImage(Image image)
        {
            using (MemoryStream m = new MemoryStream())
            {
                // BMP is saved without loss and needs no codec options.
                image.Save(m, ImageFormat.Bmp);
                m.Seek(0, SeekOrigin.Begin);
                // The stream is read back from the start into an array sized to its full length.
                byte[] data = (byte[])ArrayFactory.Create(typeof(byte), m.Length);
                m.Read(data, 0, (int)m.Length);
                return data;
            }
        }

        /// <summary>
        /// The opposite of BytesFromImage, converting from data to image.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns></returns>
        public static Image ImageFromBytes(byte[] bytes)
        {
            // A null or empty array returns null and no exception is thrown.
            if (Utils.IsNullOrEmpty(bytes))
            {
                return null;
            }
            // GDI+ may read from the stream again after the image is created, so the stream is
            // left open for the lifetime of the image.
            MemoryStream memStream = new MemoryStream(bytes);
            return Image.FromStream(memStream);
        }

        #endregion //Image copy functions
    }
}
