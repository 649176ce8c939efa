using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    /// <summary>
    /// Paints Images of Form <see cref="System.Drawing.Image"></see>, <see cref="Interfaces.IPixMap"></see> or <see cref="Array[]"></see>.
    /// </summary>
    public sealed class ImagePainter : IDisposable
    {
        /// <summary>
        /// Static, so these counters and the gray palette are shared by every painter.
        /// </summary>
        private static int blitTime = 0;
        private static int blitCount = 0;
        private static bool useIndexedGrayBitmap = false;
        private static ColorPalette grayPalette = null;

        /// <summary>
        /// The 32bpp format of bitmaps built from a pixmap; the pixmap constructor only accepts
        /// Format32bppPArgb or Format32bppRgb.
        /// </summary>
        private readonly PixelFormat format = PixelFormat.Format32bppPArgb;
        private Interfaces.IPixMap pixmap;
        private Image image;
        /// <summary>
        /// When set, unscaled painting composes the pixmap and then returns without drawing.
        /// </summary>
        private readonly bool intermediate;

        public static int BlitTime
        {
            get
            {
                return ImagePainter.blitTime;
            }
            set
            {
                ImagePainter.blitTime = value;
            }
        }

        public static int BlitCount
        {
            get
            {
                return ImagePainter.blitCount;
            }
            set
            {
                ImagePainter.blitCount = value;
            }
        }

        public static bool UseIndexedGrayBitmap
        {
            get
            {
                return ImagePainter.useIndexedGrayBitmap;
            }
            set
            {
                ImagePainter.useIndexedGrayBitmap = value;
            }
        }

        /// <summary>
        /// Gets the width of the image.
        /// </summary>
        public int Width
        {
            // Reads the pixmap when there is no image, so a painter after Dispose fails here.
            get
            {
                if (this.image == null)
                {
                    return this.pixmap.Size.Width;
                }
                return this.image.Width;
            }
        }

        /// <summary>
        /// Gets the height of the image.
        /// </summary>
        public int Height
        {
            get
            {
                if (this.image == null)
                {
                    return this.pixmap.Size.Height;
                }
                return this.image.Height;
            }
        }

        public Interfaces.IPixMap Pixmap
        {
            get
            {
                return pixmap;
            }
        }

        private static uint[] ConvertGrayToRGB(byte[] grayPixels)
        {
            int count = grayPixels.Length;
            // The pooled array comes back to the pool through ArrayFactory.ReUse in the caller,
            // after the pixels have been copied.
            var result = (uint[])ArrayFactory.Create(typeof(uint), count);

            PixelLookUp.LookUp8ToXRGB(grayPixels, result, PixelUtils.Gray8ToRGBLookup);

            //don't ReUse result. This done by caller

            return result;
        }

        /// <summary>
        /// Uses this.pixmap for size and clip even when called with another pixmap's pixels, so the
        /// two must have the same size.
        /// </summary>
        private uint[] ConvertGrayToRGB(ushort[] grayPixels, int bitsStored)
        {
            int count = grayPixels.Length;
            var result = (uint[])ArrayFactory.Create(typeof(uint), count);

            //we just treat all source images to be gray-images.
            PixelLookUp.LookUp(Constants.ImageType.ShortGray, grayPixels, //source
                               this.pixmap.Size, bitsStored, //source-size
                               new Rectangle(Point.Empty, this.pixmap.Size), // clip
                               Constants.ImageType.IntRGB, result, //target
                               this.pixmap.Size, Point.Empty, //target location
                               PixelUtils.Gray12ToRGBLookup);
            //don't ReUse result. This done by caller

            return result;
        }

        /// <summary>
        /// Gets the image. 
        /// </summary>
        /// <remarks>
        /// 1. May be <see langword="null"/> if Gfx.
        /// <para>2. This operation may be expensive (O(n) !) for pixmaps.</para> 
        /// </remarks>
        public unsafe Image Image
        {
            get
            {
                // An image given to the constructor is returned as is; a pixmap builds a new
                // bitmap on every call.
                if (this.image != null)
                {
                    return this.image;
                }
                var result = new Bitmap(Width, Height, format);

                // Access and DeAccess bracket every read of the pixels, including compose.
                this.pixmap.Access();
                try
                {
                    if (this.pixmap is Interfaces.ICompose && !((Interfaces.ICompose) this.pixmap).IsComposed())
                    {
                        ((Interfaces.ICompose) this.pixmap).Compose();
                    }

                    Array pixels = this.pixmap.Pixels;
                    uint[] composedColors = null;

                    if (pixels.GetType() == typeof(byte[]))
                    {
                        var grayPixels = (byte[])pixels;
                        composedColors = ConvertGrayToRGB(grayPixels);
                    }
                    else
                    {
                        if (pixels.GetType() == typeof(ushort[]))
                        {
                            var grayPixels = (ushort[])pixels;
                            composedColors = ConvertGrayToRGB(grayPixels, this.pixmap.BitsStored);
                        }
                    }

                    // Pixel arrays other than byte[] or ushort[] must already be uint[] XRGB
                    // values, or this cast throws.
                    uint[] colors = composedColors ?? (uint[])pixels;

                    var bounds = new Rectangle(0, 0, Width, Height);
                    BitmapData lockData = result.LockBits(bounds, ImageLockMode.ReadWrite, format);

                    //write image-data
                    var scan0 = (uint*)(void*)lockData.Scan0;
                    int count = colors.Length;

                    fixed (uint* src = colors)
                    {
                        uint* _src = src;
                        // Copies one uint per pixel without a per-row stride, which expects a
                        // stride of Width * 4 with no padding.
                        for (int i = 0; i < count; i++) //source is not 32 bit-boundary-aligned
                        {
                            *scan0++ = *_src++;
                        }
                    }

                    result.UnlockBits(lockData);                   
                    // The bitmap's DPI is derived from the pixmap's cell size in millimetres.
                    result.SetResolution(Resolution.PixelSizeInMillimetersToDpi(this.pixmap.CellWidth),
                        Resolution.PixelSizeInMillimetersToDpi(this.pixmap.CellHeight));

                    if (composedColors != null)
                    {
                        ArrayFactory.ReUse(composedColors);
                    }
                }
                finally
                {
                    this.pixmap.DeAccess();
                }

                return result;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagePainter" /> class.
        /// </summary>
        /// <param name="anImage">A image.</param>
        public ImagePainter(Image anImage)
        {
            this.image = anImage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImagePainter" /> class.
        /// </summary>
        /// <param name="aFormat">A format.</param>
        /// <param name="thePixmap">The Pixmap, may not be <c>null</c>.</param>
        /// <exception cref="ArgumentException">If <c>format</c> is neither <c>Format32bppPArgb</c> nor <c>Format32bppRgb</c>.</exception>
        public ImagePainter(PixelFormat aFormat, Interfaces.IPixMap thePixmap, bool isIntermediate)
        {
            // Any other format fails here, before any field is set.
            if (!aFormat.Equals(PixelFormat.Format32bppPArgb) && !aFormat.Equals(PixelFormat.Format32bppRgb))
            {
                throw new ArgumentException("Unsupported format:" + aFormat);
            }
            this.format = aFormat;
            this.pixmap = thePixmap;
            this.intermediate = isIntermediate;
        }

        /// <summary>
        /// Paints the unscaled image.
        /// </summary>
        /// <param name="ev">The render event arguments.</param>
        public void PaintUnscaled(RenderEventArgs ev)
        {
            if (this.image != null)
            {
                PaintUnscaled(ev.Graphics);
                return;
            }
            //IPixMap
            this.pixmap.Access();
            try
            {               
                var stopWatch = new StopWatch();

                var blitable = this.pixmap as Interfaces.IBlit;
                if (blitable != null && blitable.Blitable)
                {
                    // Blit-capable pixmaps compose straight onto the event's target; the rest go
                    // through a temporary bitmap.
                    blitable.Compose(ev);
                }
                else
                {
                    PaintUnscaled(ev.Graphics);
                }

                BlitCount++;
                // Stores only the latest elapsed value, not a sum; BlitCount counts calls.
                BlitTime = stopWatch.Elapsed;
            }
            finally
            {
                this.pixmap.DeAccess();
            }
        }

        private void PaintUnscaled(Graphics g)
        {
            if (this.image != null)
            {
                g.DrawImage(this.image, new Rectangle(Point.Empty, this.image.Size),
                    0, 0, this.image.Size.Width, this.image.Size.Height,  GraphicsUnit.Pixel, null);
            }
            else
            {
                PaintPixmapUnscaled(this.pixmap, g);
            }
        }

        private unsafe void PaintPixmapUnscaled(Interfaces.IPixMap pixm, Graphics g)
        {
            // An empty pixmap is skipped before Access, because a bitmap of zero size cannot be
            // built.
            if (pixm.Size.Width <= 0 || pixm.Size.Height <= 0)
            {
                return;
            }
            pixm.Access();
            try
            {
                if (pixm is Interfaces.ICompose && !((Interfaces.ICompose) pixm).IsComposed())
                {
                    ((Interfaces.ICompose) pixm).Compose();
                }

                if (intermediate)
                {
                    return;
                }
                Array pixels = pixm.Pixels;

                uint[] composedColors = null;
                if (pixels.GetType() == typeof(byte[]))
                {
                    var grayPixels = (byte[]) pixels;
                    if (useIndexedGrayBitmap && pixm.Size.Width % 4 == 0) //faster, but starts to flicker if moving both windows like hell
                    {
                        //class member is ok, because this would be the standard for all viewports                       
                        if (grayPalette == null)
                        {
                            //this is definitey not cool, but the fast way to create a palette
                            var paletteBitmap = new Bitmap(2, 2, PixelFormat.Format8bppIndexed);
                            grayPalette = paletteBitmap.Palette;
                            for (int i = 0; i < 256; i++)
                            {
                                grayPalette.Entries[i] = Color.FromArgb(i, i, i);
                            }
                        }


                        fixed (byte* psrc = grayPixels)
                        {
                            //nonclipped bitmaps are fast
                            var bmp = new Bitmap(pixm.Size.Width, pixm.Size.Height,
                                pixm.Size.Width, PixelFormat.Format8bppIndexed, (IntPtr) psrc);
                            bmp.Palette = grayPalette;
                            bmp.SetResolution(g.DpiX, g.DpiY);
                            g.DrawImageUnscaled(bmp, 0, 0); //fastest. No chance to set composition mode
                            bmp.Dispose();
                        }
                        return;
                    }

                    //GDI does not seem to blt 8 bit with /w palette correctly => we have to convert the pixels to 24bppRgb
                    //conversion is faster than indexed, but allocates more memory
                    composedColors = ConvertGrayToRGB(grayPixels);
                }
                else if (pixels.GetType() == typeof(ushort[]))
                {
                    var grayPixels = (ushort[]) pixels;
                    composedColors = ConvertGrayToRGB(grayPixels, pixm.BitsStored);
                }

                uint[] colors = composedColors ?? (uint[]) pixels;
                DrawImageUnscaled(g, colors);

                if (composedColors != null)
                {
                    ArrayFactory.ReUse(composedColors);
                }
            }
            finally
            {
                pixm.DeAccess();
            }
        }

        private Bitmap CreateXRGBBitmap(IntPtr xrgbPixels)
        {
            // Wraps the caller's memory with a stride of Width * 4; the pixels must stay pinned
            // for the life of the bitmap.
            var result = new Bitmap(Width, Height,
                Width*4,
                PixelFormat.Format32bppPArgb, xrgbPixels);
            return result;
        }

        private unsafe void DrawImageUnscaled(Graphics g, uint[] pixels)
        {
            fixed (uint* psrc = pixels)
            {
                //no clipping
                Bitmap bmp = CreateXRGBBitmap((IntPtr)psrc);
                //nonclipped bitmaps are fast, but we can set resolution only at creation => do it here
                bmp.SetResolution(g.DpiX, g.DpiY);
                g.DrawImageUnscaled(bmp, 0, 0); //fastest
                bmp.Dispose();
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="ImagePainter" />.
        /// </summary>
        public void Dispose()
        {
            // Only drops the references; the image is not disposed here.
            this.image = null;
            this.pixmap = null;
        }
    }
}
