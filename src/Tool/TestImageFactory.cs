/*
 * Builds synthetic test images as ImageModel instances for exercising the display code.
 * Create(string) matches an ID exactly against the constants and constructs one nested model
 * class. Any unmatched ID becomes a 512x512 image that renders the ID as text. Each nested model
 * fills the inherited pixmap and imageType in its constructor, mostly from PatternFactory data or
 * CreateGrayPixMap. The detailed Create overloads instead produce a plain ImageModel through Init
 * for a chosen pattern, pixel type and size. RGBTestImagePI draws palette indices into an
 * interleaved RGB byte buffer; its subclasses override ComputePixels to draw more or to repack
 * that buffer into another layout.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pattern;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Size = System.Drawing.Size;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
    /// <summary>
    /// Has a protected constructor, so it is used only through its static members and nested types,
    /// or by a subclass.
    /// </summary>
    public class TestImageFactory
    {
        #region ID
        /// <summary>
        /// Each ID's value is the same as its constant name. Create(string) compares IDs with
        /// Equals, so matching is exact and case-sensitive. MARITA has no branch in Create(string),
        /// so it ends up as a text image of the word itself.
        /// </summary>
        public const string GRAY8_1X1 = "GRAY8_1X1";
        public const string GRAY8_3X3 = "GRAY8_3X3";
        public const string GRAY8_8X8 = "GRAY8_8X8";
        public const string GRAY7_8X8 = "GRAY7_8X8";
        public const string GRAY8_5X7 = "GRAY8_5X7";
        public const string GRAY8_5X14_ASP2 = "GRAY8_5X14_ASP2";
        public const string GRAY12_8X8 = "GRAY12_8X8";
        public const string GRAY12_5X7 = "GRAY12_5X7";
        public const string GRAY8_256X256 = "GRAY8_256X256";
        public const string GRAY8_512X512 = "GRAY8_512X512";
        public const string GRAY12_256X256 = "GRAY12_256X256";
        public const string GRAY12_512X512 = "GRAY12_512X512";
        public const string GRAY16_10X7_ASP05 = "GRAY16_10X7_ASP05";
        public const string RGB24_7X9 = "RGB24_7X9";
        public const string RGB_PI_TEST_IMAGE = "RGB_PI_TEST_IMAGE";
        public const string RGB_BI_TEST_IMAGE = "RGB_BI_TEST_IMAGE";
        public const string INT_RGB_TEST_IMAGE = "INT_RGB_TEST_IMAGE";
        public const string RGB565_TEST_IMAGE = "RGB565_TEST_IMAGE";
        public const string WEDGE = "WEDGE";
        public const string BLACK_HOLE = "BLACK_HOLE";
        public const string WHITE_HOLE = "WHITE_HOLE";
        public const string SMPTE = "SMPTE";
        public const string SMPTE_GRAY = "SMPTE_GRAY";
        public const string GRAY_SCALE = "GRAY_SCALE";
        public const string MARITA = "MARITA";
        public const string ANY = "ANY";
        public const string CALIBRATE = "CALIBRATE";
        public const string PET = "PET";
        #endregion

        #region Ctor
        /// <summary>
        /// Protected so the factory itself is never instantiated directly; all factory methods are
        /// static.
        /// </summary>
        protected TestImageFactory()
        {
        }
        #endregion

        #region Create with Predefined IDs
        /// <summary>
        /// Returns a new model on every call, and no instance is cached. A null id throws
        /// NullReferenceException, because Equals is called on the id. The branch order does not
        /// matter because every comparison is an exact match. The four RGB test images are always
        /// 640x512 here.
        /// </summary>
        public static ImageModel Create(string id)
        {
            ImageModel imageModel;
            if (id.Equals(GRAY8_1X1))
            {
                imageModel = new Gray8_1x1();
            }
            else if (id.Equals(GRAY8_3X3))
            {
                imageModel = new Gray8_3x3();
            }
            else if (id.Equals(GRAY8_8X8))
            {
                imageModel = new Gray8_8x8();
            }
            else if (id.Equals(GRAY7_8X8))
            {
                imageModel = new Gray7_8x8();
            }
            else if (id.Equals(GRAY8_5X7))
            {
                imageModel = new Gray8_5x7();
            }
            else if (id.Equals(GRAY8_5X14_ASP2))
            {
                // The GRAY8_5X14_ASP2 ID selects the 5x14 byte model, which sets a cell size ratio
                // of 0.5.
                imageModel = new Gray8_5x14Asp05();
            }
            else if (id.Equals(GRAY12_8X8))
            {
                imageModel = new Gray12_8x8();
            }
            else if (id.Equals(GRAY12_5X7))
            {
                imageModel = new Gray12_5x7();
            }
            else if (id.Equals(GRAY8_256X256))
            {
                imageModel = new Gray8_256x256();
            }
            else if (id.Equals(GRAY8_512X512))
            {
                imageModel = new Gray8_512x512();
            }
            else if (id.Equals(GRAY12_256X256))
            {
                imageModel = new Gray12_256x256();
            }
            else if (id.Equals(GRAY12_512X512))
            {
                imageModel = new Gray12_512x512();
            }
            else if (id.Equals(GRAY16_10X7_ASP05))
            {
                imageModel = new Gray16_10x7Asp05();
            }
            else if (id.Equals(RGB24_7X9))
            {
                imageModel = new RGB24_7x9();
            }
            else if (id.Equals(WEDGE))
            {
                imageModel = new Wedge();
            }
            else if (id.Equals(BLACK_HOLE))
            {
                imageModel = new BlackHole();
            }
            else if (id.Equals(WHITE_HOLE))
            {
                imageModel = new WhiteHole();
            }
            else if (id.Equals(SMPTE_GRAY))
            {
                imageModel = new SMPTEGrayScale();
            }
            else if (id.Equals(SMPTE))
            {
                imageModel = new SMPTENorm();
            }
            else if (id.Equals(GRAY_SCALE))
            {
                imageModel = new GrayScale();
            }
            else if (id.Equals(CALIBRATE))
            {
                imageModel = new CalibrateImage();
            }
            else if (id.Equals(RGB_PI_TEST_IMAGE))
            {
                // Size is passed as width 640 and height 512. The base constructor draws the image
                // immediately through ComputePixels.
                imageModel = new RGBTestImagePI1(640, 512);
            }
            else if (id.Equals(RGB_BI_TEST_IMAGE))
            {
                imageModel = new RGBTestImageBI1(640, 512);
            }
            else if (id.Equals(INT_RGB_TEST_IMAGE))
            {
                imageModel = new RGBTestImageIntRGB(640, 512);
            }
            else if (id.Equals(RGB565_TEST_IMAGE))
            {
                imageModel = new RGB565TestImage(640, 512);
            }
            else if (id.Equals(PET))
            {
                imageModel = new PetImage();
            }
            else if (id.Equals(ANY))
            {
                imageModel = new AnyImage();
            }
            else
            {
                // Fallback for any unknown ID: the ID string itself is drawn as text by
                // PatternFactory.CreateText.
                imageModel = new TextImage(id);
            }
            return imageModel;
        }

        #region AnyImage
        /// <summary>
        /// A 5x5 8-bit gray image in which each row repeats the sequence 0, 64, 128, 192, 255
        /// shifted one place left of the row above. This produces diagonal bands.
        /// </summary>
        private class AnyImage : ImageModel
        {
            /// <summary>
            /// An expression-bodied property, so each read allocates a fresh array. The constructor
            /// reads it once.
            /// </summary>
            public byte[] Pix => new byte[]
                {
                    0,  64, 128, 192, 255, 
                   64, 128, 192, 255,   0, 
                  128, 192, 255,   0,  64, 
                  192, 255,   0,  64, 128, 
                  255,   0,  64, 128, 192
                };

            public AnyImage()
            {
                // The arguments are, in order: width 5, height 5, bits stored 8, bits allocated 8,
                // one sample, packed, cell width 1, cell size ratio 1, and the data. The same
                // order can be seen in PetImage, where each argument is read from the matching
                // IImageModel property.
                pixmap = new PixMap(5, 5, 8, 8, 1, SampleMode.Packed, 1f, 1f, Pix);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray8_1x1
        /// <summary>
        /// The smallest case: one pixel at mid gray, 128.
        /// </summary>
        private class Gray8_1x1 : ImageModel
        {
            public byte[] Pix => new byte[] {128};

            public Gray8_1x1()
            {
                pixmap = new PixMap(1, 1, 8, 8, 1, SampleMode.Packed, 1f, 1f, Pix);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray8_3x3
        /// <summary>
        /// A 3x3 image that cycles 0, 128, 255 along each row, with each row shifted left by one.
        /// Every value therefore appears once per row and once per column.
        /// </summary>
        private class Gray8_3x3 : ImageModel
        {
            public byte[] Pix => new byte[]
                {
                    0, 128, 255,
                    128, 255, 0, 
                    255, 0, 128, 
                };

            public Gray8_3x3()
            {
                pixmap = new PixMap(3, 3, 8, 8, 1, SampleMode.Packed, 1f, 1f, Pix);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray8_8x8
        private class Gray8_8x8 : ImageModel
        {
            public Gray8_8x8()
            {
                // Delegates to CreateGrayPixMap. With 8 stored bits it yields a byte array whose
                // maximum value is 255.
                pixmap = CreateGrayPixMap(8, 8, 8);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray7_8x8
        private class Gray7_8x8 : ImageModel
        {
            public Gray7_8x8()
            {
                // Seven stored bits inside an 8-bit allocation, so the pattern's maximum value is
                // (1 << 7) - 1 = 127. The image type stays ByteGray.
                pixmap = CreateGrayPixMap(8, 8, 7);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray8_5x7
        private class Gray8_5x7 : ImageModel
        {
            public Gray8_5x7()
            {
                // Width 5 and height 7 are not equal, which exercises non-square layouts with a
                // plain 8-bit gray pattern.
                pixmap = CreateGrayPixMap(5, 7, 8);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray12_8x8
        private class Gray12_8x8 : ImageModel
        {
            public Gray12_8x8()
            {
                // Twelve stored bits take the ushort branch of CreateGrayPixMap: 16 bits allocated
                // and a maximum of 4095. This is why the type is ShortGray and not ByteGray.
                pixmap = CreateGrayPixMap(8, 8, 12);
                imageType = ImageType.ShortGray;
            }
        }
        #endregion

        #region Gray12_5x7
        private class Gray12_5x7 : ImageModel
        {
            public Gray12_5x7()
            {
                pixmap = CreateGrayPixMap(5, 7, 12);
                imageType = ImageType.ShortGray;
            }
        }
        #endregion

        #region Gray12_256x256
        private class Gray12_256x256 : ImageModel
        {
            public Gray12_256x256()
            {
                pixmap = CreateGrayPixMap(256, 256, 12);
                imageType = ImageType.ShortGray;
            }
        }
        #endregion

        #region Gray8_256x256
        private class Gray8_256x256 : ImageModel
        {
            public Gray8_256x256()
            {
                pixmap = CreateGrayPixMap(256, 256, 8);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray12_512x512
        private class Gray12_512x512 : ImageModel
        {
            public Gray12_512x512()
            {
                pixmap = CreateGrayPixMap(512, 512, 12);
                imageType = ImageType.ShortGray;
            }
        }
        #endregion

        #region Gray8_512x512
        private class Gray8_512x512 : ImageModel
        {
            public Gray8_512x512()
            {
                pixmap = CreateGrayPixMap(512, 512, 8);
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray8_5x14Asp05
        /// <summary>
        /// Holds 70 byte values, which is 5 x 14 pixels. The image is then marked with a cell size
        /// ratio of 0.5.
        /// </summary>
        private class Gray8_5x14Asp05 : ImageModel
        {
            public byte[] Pix =>
                new byte[]
                {
                    0, 48, 96, 144, 192, 4, 52, 100, 148, 196,
                    48, 96, 144, 192, 240, 52, 100, 148, 196, 244,
                    96, 144, 192, 240, 32, 100, 148, 196, 244, 36,
                    144, 192, 240, 32, 80, 148, 196, 244, 36, 84,
                    192, 240, 32, 80, 128, 196, 244, 36, 84, 132,
                    240, 32, 80, 128, 176, 244, 36, 84, 132, 180,
                    32, 80, 128, 176, 224, 36, 84, 132, 180, 228
                };

            public Gray8_5x14Asp05()
            {
                // The pixmap is built with ratio 1, and then its CellSizeRatio is set through the
                // IGrid interface. The setter is reached through the cast, not through the PixMap
                // constructor argument.
                pixmap = new PixMap(5, 14, 8, 8, 1, SampleMode.Packed, 1f, 1f, Pix);
                ((IGrid)pixmap).CellSizeRatio = 0.5f;
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region Gray16_10x7Asp05
        /// <summary>
        /// Holds 70 ushort values, which is 10 x 7 pixels using the full 16-bit range. The cell
        /// size ratio is set to 2.
        /// </summary>
        private class Gray16_10x7Asp05 : ImageModel
        {
            public ushort[] Pix =>
                new ushort[]
                {
                            0,  1024,  12288,  13312,  24576,  25600,  36864,  37888,  49152,  50176,
                        12288,  13312,  24576,  25600,  36864,  37888,  49152,  50176,  61440,  62464,
                        24576,  25600,  36864,  37888,  49152,  50176,  61440,  62464,   8192,   9216,
                        36864,  37888,  49152,  50176,  61440,  62464,   8192,   9216,  20480,  21504,
                        49152,  50176,  61440,  62464,   8192,   9216,  20480,  21504,  32768,  33792,
                        61440,  62464,   8192,   9216,  20480,  21504,  32768,  33792,  45056,  46080,
                         8192,   9216,  20480,  21504,  32768,  33792,  45056,  46080,  57344,  58368
                };

            public Gray16_10x7Asp05()
            {
                // Both bits stored and bits allocated are 16, so every value up to 65535 is valid,
                // including the 62464 entries.
                pixmap = new PixMap(10, 7, 16, 16, 1, SampleMode.Packed, 1f, 1f, Pix);
                ((IGrid)pixmap).CellSizeRatio = 2f;
                imageType = ImageType.ShortGray;
            }
        }
        #endregion

        #region RGB24_7x9
        /// <summary>
        /// A 7x9 colour image stored pixel-interleaved: each pixel is three consecutive bytes,
        /// giving 7 * 9 * 3 = 189 bytes in total.
        /// </summary>
        private class RGB24_7x9 : ImageModel
        {
            public byte[] Pix =>
                new byte[]
                {
                    0, 255,   0, 0, 0, 255, 255, 0, 0, 0, 255, 0, 255,   0,   0, 0,   0, 255, 0, 255,   0,   0, 0, 255,
                    0,   0,   0, 0, 255,   0,   0, 0, 255, 0, 255, 0,   0,   0, 0, 0,   0, 255, 255,   0,   0, 0, 255, 0,
                    0,   0, 255, 255, 255, 255,   0, 0, 255, 0, 255, 0, 255,   0, 0, 0, 255,   0,   0,   0, 255, 255, 0, 0,
                    0, 255,   0, 255,   0,   0, 0, 0, 255,   0, 255,   0, 0, 0, 255, 255, 255, 255,   0, 255,   0, 0, 0, 255,
                    0, 255,   0, 255, 255, 255,   0, 0, 255,   0, 255,   0, 0, 0, 255, 255,   0,   0, 0, 255,   0, 255, 0, 0,
                    0,   0, 255,   0, 255,   0, 255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255,   0, 0, 255,   0, 255,   0, 255,   0,   0,   0, 0, 255,
                    0,   0,   0, 0, 255,   0,   0, 0, 255,   0, 255,   0, 0, 0, 0,   0,   0, 255,   0, 255,   0,   0, 0, 255,
                    255,   0,   0, 0, 255,   0, 255, 0,   0,   0,   0, 255, 0, 255,   0
                };

            public RGB24_7x9()
            {
                // Three samples per pixel in PixelInterleaved mode, so pixel (x, y) starts at byte
                // (y * 7 + x) * 3.
                pixmap = new PixMap(7, 9, 8, 8, 3, SampleMode.PixelInterleaved, 1f, 1f, Pix);
                imageType = ImageType.Byte3RGBPi;
            }
        }
        #endregion

        #region Wedge
        /// <summary>
        /// The 256x256 models below each take a byte[] pattern from PatternFactory with a maximum
        /// value of 255. They differ only in which generator they call.
        /// </summary>
        private class Wedge : ImageModel
        {
            public Wedge()
            {
                pixmap = new PixMap(256, 256, 8, 8, 1, SampleMode.Packed, 1f, 1f, 
                    PatternFactory.CreateWedge(typeof(byte[]), 256, 256, 255));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region BlackHole
        private class BlackHole : ImageModel
        {
            public BlackHole()
            {
                pixmap = new PixMap(256, 256, 8, 8, 1, SampleMode.Packed, 1f, 1f, 
                    PatternFactory.CreateBlackHole(typeof(byte[]), 256, 256, 255));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region WhiteHole
        private class WhiteHole : ImageModel
        {
            public WhiteHole()
            {
                pixmap = new PixMap(256, 256, 8, 8, 1, SampleMode.Packed, 1f, 1f, 
                    PatternFactory.CreateWhiteHole(typeof(byte[]), 256, 256, 255));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region SMPTEGrayScale
        private class SMPTEGrayScale : ImageModel
        {
            public SMPTEGrayScale()
            {
                pixmap = new PixMap(256, 256, 8, 8, 1, SampleMode.Packed, 1f, 1f, 
                    PatternFactory.CreateSMPTEGrayScale(typeof(byte[]), 256, 256, 255));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region SMPTENorm
        private class SMPTENorm : ImageModel
        {
            public SMPTENorm()
            {
                // The one fixed-size pattern that is much larger: 1024x1024 bytes, so it needs
                // about 1 MB for the pixel array.
                pixmap = new PixMap(1024, 1024, 8, 8, 1, SampleMode.Packed, 1f, 1f, 
                    PatternFactory.CreateSMPTE(typeof(byte[]), 1024, 1024, 255));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region CalibrateImage
        private class CalibrateImage : ImageModel
        {
            public CalibrateImage()
            {
                pixmap = new PixMap(256, 256, 8, 8, 1, SampleMode.Packed, 1f, 1f, 
                    PatternFactory.CreateCalibrate(typeof(byte[]), 256, 256, 255));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region GrayScale
        private class GrayScale : ImageModel
        {
            public GrayScale()
            {
                pixmap = new PixMap(256, 256, 8, 8, 1, SampleMode.Packed, 1f, 1f, 
                    PatternFactory.CreateGrayScale(typeof(byte[]), 256, 256, 255));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #region PetImage
        /// <summary>
        /// Obtains its pixels from the detailed Create overload with maxValue 8. That gives an 8x8
        /// ushort wedge whose values run up to 8, held in 12 stored and 16 allocated bits.
        /// </summary>
        private class PetImage : ImageModel
        {
            public PetImage()
            {
                // The size is 8x8, so the ratio computed by the detailed Create is 8 / 8 = 1, and
                // that ratio comes back out through CellSizeRatio.
                IImageModel imageModel = Create(WEDGE, ImageType.ShortGray, 12, 16, new Size(8,8), 8);
                // Every property of the temporary model, including GrabPixels, is read here,
                // before the model is disposed on the next lines.
                pixmap = new PixMap(
                    imageModel.Size.Width,
                    imageModel.Size.Height,
                    imageModel.BitsStored,
                    imageModel.BitsAllocated,
                    imageModel.NrOfSamples,
                    imageModel.SampleMode,
                    imageModel.CellWidth,
                    imageModel.CellSizeRatio,
                    imageModel.GrabPixels);
                imageType = imageModel.ImageType;
                // The temporary model is disposed only after its values have been copied into this
                // model's own pixmap and imageType.
                imageModel.Dispose();
            }
        }
        #endregion

        #region TextImage
        private class TextImage : ImageModel
        {
            public TextImage(string text)
            {
                // The text canvas is fixed at 512x512 bytes with a maximum value of 255,
                // regardless of how long the text is.
                pixmap = new PixMap(512, 512, 8, 8, 1, SampleMode.Packed, 1f, 1f, PatternFactory.CreateText(typeof(byte[]), 512, 512, 255, text));
                imageType = ImageType.ByteGray;
            }
        }
        #endregion

        #endregion

        #region CreateGray
        /// <summary>
        /// Picks the element type from bitsStored. Up to 8 bits uses byte[] with 8 bits allocated.
        /// From 9 to 16 bits uses ushort[] with 16 bits allocated. Anything larger throws
        /// NotImplementedException. The pattern maximum is (1u &lt;&lt; bitsStored) - 1; for
        /// example, 12 bits gives 4095.
        /// </summary>
        public static IPixMap CreateGrayPixMap(int sizeX, int sizeY, int bitsStored)
        {
            if (bitsStored <= 8)
            {
                Array pixels =
                    PatternFactory.CreateGrayPattern(typeof (byte[]), sizeX, sizeY, (1u << bitsStored) - 1, 8, 8);
                return new PixMap(sizeX, sizeY, bitsStored, 8, 1,
                    SampleMode.Packed, 1f, 1f, pixels);
            }
            // Reached only when bitsStored is above 8, because the byte branch returns first.
            if (bitsStored <= 16)
            {
                Array pixels =
                    PatternFactory.CreateGrayPattern(typeof (ushort[]), sizeX, sizeY, (1u << bitsStored) - 1, 8, 8);
                return new PixMap(sizeX, sizeY, bitsStored, 16, 1,
                    SampleMode.Packed, 1f, 1f, pixels);
            }
            throw new NotImplementedException("bitsStored: " + bitsStored);
        }
        #endregion

        #region Create with Details
        public static IImageModel Create(string id, ImageType imageType,
            int bitsStored, int bitsAllocated, Size size)
        {
            // The default maximum value is the largest number bitsStored can hold. For example,
            // bitsStored 10 gives 1023.
            return Create(id, imageType, bitsStored, bitsAllocated, size, ((uint)1 << bitsStored) - 1);
        }

        /// <summary>
        /// Supports only ByteGray, ShortGray, Byte3RGBPi and Byte3RGBBi. Any other ImageType throws
        /// NotImplementedException before any pixmap is built. The caller must pick bitsStored and
        /// bitsAllocated to fit the chosen element type, because they are passed through unchanged.
        /// </summary>
        public static IImageModel Create(string id, ImageType imageType,
            int bitsStored, int bitsAllocated, Size size, uint maxValue)
        {
            // The width-to-height ratio becomes the CellSizeRatio argument of the PixMap. For
            // example, a size of 640x512 gives 1.25.
            float ratio = (float)size.Width/(float)size.Height;
            int nrOfSamples;
            SampleMode sampleMode;
            Array pixels;
            switch (imageType)
            {
                case ImageType.ByteGray:
                    pixels = CreatePattern(id, typeof (byte[]), size.Width, size.Height, 1, maxValue);
                    nrOfSamples = 1;
                    sampleMode = SampleMode.Packed;
                    break;
                case ImageType.ShortGray:
                    pixels = CreatePattern(id, typeof (ushort[]), size.Width, size.Height, 1, maxValue);
                    nrOfSamples = 1;
                    sampleMode = SampleMode.Packed;
                    break;
                case ImageType.Byte3RGBPi:
                    // A factor of 3 asks the pattern generator for height * 3 rows, so the
                    // returned array holds width * height * 3 samples, enough for three colour
                    // samples per pixel.
                    pixels = CreatePattern(id, typeof (byte[]), size.Width, size.Height, 3, maxValue);
                    nrOfSamples = 3;
                    sampleMode = SampleMode.PixelInterleaved;
                    break;
                case ImageType.Byte3RGBBi:
                    // Generates the same data as the pixel-interleaved case. Only the SampleMode
                    // tells the PixMap that the samples are laid out band by band.
                    pixels = CreatePattern(id, typeof (byte[]), size.Width, size.Height, 3, maxValue);
                    nrOfSamples = 3;
                    sampleMode = SampleMode.BandInterleaved;
                    break;
                default:
                    throw new NotImplementedException();
            }
            IPixMap pixmap = new PixMap(size.Width, size.Height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, 1f, ratio, pixels);
            // Unlike the nested models, this path uses a plain ImageModel and hands it the pixmap
            // and type through Init.
            IImageModel imageModel = new ImageModel();
            imageModel.Init(pixmap, imageType);
            return imageModel;
        }

        /// <summary>
        /// Only CALIBRATE, SMPTE, WEDGE and BLACK_HOLE get their own generator here. Every other
        /// ID, including WHITE_HOLE and GRAY_SCALE, falls to the noise pattern.
        /// </summary>
        private static Array CreatePattern(string id, Type type, int sizeX, int sizeY, int factor, uint maxValue)
        {
            switch (id)
            {
                case CALIBRATE:
                    return PatternFactory.CreateCalibrate(type, sizeX, sizeY*factor, maxValue);
                case SMPTE:
                    return PatternFactory.CreateSMPTE(type, sizeX, sizeY*factor, maxValue);
                case WEDGE:
                    return PatternFactory.CreateWedge(type, sizeX, sizeY*factor, maxValue);
                case BLACK_HOLE:
                    return PatternFactory.CreateBlackHole(type, sizeX, sizeY*factor, maxValue);
                default:
                    return PatternFactory.CreateNoise(type, sizeX, sizeY*factor, maxValue);
            }
        }
        #endregion

        #region RGBTestImagePI
        /// <summary>
        /// Draws into an 8-bit, 3-sample, pixel-interleaved buffer. Every drawing call passes a
        /// palette index from 0 to 255, and PutPixel looks that index up in the red, green and blue
        /// tables. The constructor calls the virtual ComputePixels, so a subclass override runs
        /// during base construction. It runs after pixels, pixmap and imageType are set, and before
        /// the subclass constructor body.
        /// </summary>
        public class RGBTestImagePI : ImageModel
        {
            /// <summary>
            /// The source buffer used by ComputePixels is only one column wide; that column is then
            /// stamped across many x positions.
            /// </summary>
            protected internal const int BUFFER_X_SIZE = 1;
            /// <summary>
            /// These are palette indices, not colours. WHITE = 0 maps to (255, 255, 255) and BLACK
            /// = 1 maps to (0, 0, 0). GRAY = 96 falls in the gray ramp at (96 - 16) * 255 / 240 =
            /// 85.
            /// </summary>
            protected internal const int GRAY = 96;
            protected internal const int BLACK = 1;
            protected internal const int WHITE = 0;
            protected internal int imageSizeX;
            protected internal int imageSizeY;
            protected internal byte[] pixels;
            /// <summary>
            /// Each palette table has 256 entries, one per possible index. An index of 256 or more
            /// passed to PutPixel would throw IndexOutOfRangeException.
            /// </summary>
            protected internal byte[] red = new byte[16 * 16];
            protected internal byte[] green = new byte[16 * 16];
            protected internal byte[] blue = new byte[16 * 16];

            public RGBTestImagePI(int sizeX, int sizeY)
            {
                this.imageSizeX = sizeX;
                this.imageSizeY = sizeY;
                // The buffer holds imageSizeY * imageSizeX * 3 bytes. For the 640x512 images that
                // is 983040 bytes.
                this.pixels = (byte[])ArrayFactory.Create(typeof(byte), this.imageSizeY * this.imageSizeX * 3);
                pixmap = new PixMap(imageSizeX, imageSizeY, 8, 8, 3, SampleMode.PixelInterleaved, 1f, 1f, pixels);
                imageType = ImageType.Byte3RGBPi;
                // Must come after pixels, pixmap and imageType are assigned, because the overrides
                // both draw into pixels and replace pixmap and imageType.
                ComputePixels();
            }

            /// <summary>
            /// Fills the palette, then paints two halves of the image. The right half is a 256-step
            /// vertical ramp through every palette index. The left half shows 16 horizontal bands,
            /// one for each of the fixed colours 0 to 15.
            /// </summary>
            protected internal virtual void ComputePixels()
            {
                byte[][] data = new byte[imageSizeY][];
                int j;
                for (j = 0; j < imageSizeY; j++)
                {
                    data[j] = (byte[])ArrayFactory.Create(typeof(byte), BUFFER_X_SIZE);
                }
                int k;
                // Indices 0 to 15 are fixed colours. Indices 16 to 255 form a gray ramp.
                for (k = 0; k < 256; k++)
                {
                    if (k < 16)
                    {
                        switch (k)
                        {
                            case 0:
                                red[k] = 255;
                                green[k] = 255;
                                blue[k] = 255;
                                break;

                            case 1:
                                red[k] = 0;
                                green[k] = 0;
                                blue[k] = 0;
                                break;

                            case 2:
                                red[k] = 255;
                                green[k] = 255;
                                blue[k] = 194;
                                break;

                            case 3:
                                red[k] = 0;
                                green[k] = 255;
                                blue[k] = 204;
                                break;

                            case 4:
                                red[k] = 206;
                                green[k] = 192;
                                blue[k] = 44;
                                break;

                            case 5:
                                red[k] = 127;
                                green[k] = 127;
                                blue[k] = 0;
                                break;

                            case 6:
                                red[k] = 127;
                                green[k] = 0;
                                blue[k] = 127;
                                break;

                            case 7:
                                red[k] = 0;
                                green[k] = 127;
                                blue[k] = 127;
                                break;

                            case 8:
                                red[k] = 171;
                                green[k] = 160;
                                blue[k] = 255;
                                break;

                            case 9:
                                red[k] = 161;
                                green[k] = 214;
                                blue[k] = 214;
                                break;

                            case 10:
                                red[k] = 255;
                                green[k] = 255;
                                blue[k] = 0;
                                break;

                            case 11:
                                red[k] = 255;
                                green[k] = 0;
                                blue[k] = 255;
                                break;

                            case 12:
                                red[k] = 0;
                                green[k] = 255;
                                blue[k] = 255;
                                break;

                            case 13:
                                red[k] = 255;
                                green[k] = 0;
                                blue[k] = 0;
                                break;

                            case 14:
                                red[k] = 0;
                                green[k] = 255;
                                blue[k] = 0;
                                break;

                            case 15:
                                red[k] = 0;
                                green[k] = 0;
                                blue[k] = 255;
                                break;
                        }
                    }
                    else
                    {
                        // Spreads 240 entries over 0 to 255. k = 16 gives 0, and k = 255 gives 239
                        // * 255 / 240 = 253.94, which rounds to 254.
                        red[k] = green[k] = blue[k] = (byte)Math.Round((k - 16) * 255.0 / 240.0);
                        ;
                    }
                }
                // With 512 rows the step is 2, so rows 510 and 511 both map to index 255. The
                // topmost rows pass through the 16 fixed colours before the gray ramp begins.
                var stepSize = imageSizeY / 256f;
                for (var row = 0; row < imageSizeY; row++)
                {
                    for (var col = 0; col < BUFFER_X_SIZE; col++)
                    {
                        data[row][col] = (byte) ( row / stepSize );
                    }
                }
                // Covers the columns from width / 2 up to, but not including, width / 2 * 2. For
                // an odd width such as 641, column 640 is not written by this pass.
                var left = imageSizeX / 2;
                var right = left + imageSizeX / 2;
                for (var i = left; i < right; i++)
                {
                    PutImage(data, 0, 0, BUFFER_X_SIZE, imageSizeY, i, 0);
                }

                // Reuses the same column buffer with 16 steps. With 512 rows each fixed-colour
                // band is 32 rows tall, and row values stay in the range 0 to 15.
                stepSize = imageSizeY / 16f;
                for (var row = 0; row < imageSizeY; row++)
                {
                    for (var col = 0; col < BUFFER_X_SIZE; col++)
                    {
                        data[row][col] = (byte)(row / stepSize);
                    }
                }
                left = 0;
                right = left + imageSizeX / 2;
                for (var i = left; i < right; i++)
                {
                    PutImage(data, 0, 0, BUFFER_X_SIZE, imageSizeY, i, 0);
                }
            }

            /// <summary>
            /// Copies a sizeX-by-sizeY block of palette indices from srcData, starting at (srcX,
            /// srcY), to the image at (dstX, dstY). The source block must lie inside srcData,
            /// because the source is not range-checked.
            /// </summary>
            protected internal virtual void PutImage(byte[][] srcData, int srcX, int srcY, int sizeX, int sizeY, int dstX, int dstY)
            {
                for (int i = srcY, y = dstY; y < (dstY + sizeY); i++, y++)
                {
                    for (int j = srcX, x = dstX; x < (dstX + sizeX); j++, x++)
                    {
                        uint pixelValue = srcData[i][j];
                        PutPixel(pixelValue, x, y);
                    }
                }
            }

            /// <summary>
            /// Writes the three palette components for index val at pixel (x, y), at byte offset (y
            /// * width + x) * 3. Only that flat offset is range-checked, so writes whose offset
            /// falls outside the buffer are silently dropped.
            /// </summary>
            protected internal virtual void PutPixel(uint val, int x, int y)
            {
                int index = y * imageSizeX * 3 + x * 3;
                if (index >= 0 && index < pixels.Length)
                {
                    pixels[index] = red[val];
                    pixels[index + 1] = green[val];
                    pixels[index + 2] = blue[val];
                }
            }

            /// <summary>
            /// Draws a grid with a spacing of imageSizeY / 16; for 512 rows that is 32. If the
            /// height is not a multiple of that spacing, the spacing becomes imageSizeX / 16
            /// instead. It then adds a border and an inscribed ellipse. Heights under 16 give a
            /// spacing of 0, and the guard skips everything, which also avoids the modulo by zero.
            /// </summary>
            protected internal virtual void DrawCrossHatch(uint value1, uint value2)
            {
                int width = imageSizeY / 16;
                if (width > 0)
                {
                    if (imageSizeY % width != 0)
                    {
                        width = imageSizeX / 16;
                    }
                    // Centres the grid. Half the leftover space after whole cells becomes the
                    // first line's offset. With a width of 640 and spacing 32 the leftover is 0,
                    // so lines start at x = 0.
                    int offset = (imageSizeX % width) / 2;
                    for (int x = offset; x < imageSizeX; x += width)
                    {
                        DrawLine(value1, value2, x, 0, x, imageSizeY - 1);
                    }
                    offset = (imageSizeY % width) / 2;
                    for (int y = offset; y < imageSizeY; y += width)
                    {
                        DrawLine(value1, value2, 0, y, imageSizeX - 1, y);
                    }
                    DrawRect(value1, value2, 0, 0, imageSizeX - 1, imageSizeY - 1);
                    PutCircle(value1, value2);
                }
            }

            /// <summary>
            /// Draws size / 2 nested square outlines, each one pixel inside the last, coloured by
            /// fixed palette indices i % 16. With size 40 that is 20 rings using indices 0 to 15
            /// and then 0 to 3.
            /// </summary>
            protected internal virtual void DrawColorPattern(int x, int y, int size)
            {
                for (int i = 0; i < size / 2; i++)
                {
                    uint index = (uint)(i % 16);
                    DrawRect(index, index, x + i, y + i, x + size - 1 - i, y + size - 1 - i);
                }
            }

            /// <summary>
            /// Places the same pattern centred at one-eighth and seven-eighths along each axis, and
            /// at the image centre. With 640x512 and size 40, the first square starts at (60, 44).
            /// </summary>
            protected internal virtual void DrawColorPatterns(int size)
            {
                int x = imageSizeX / 8 - size / 2;
                int y = imageSizeY / 8 - size / 2;
                DrawColorPattern(x, y, size);
                x = imageSizeX * 7 / 8 - size / 2;
                y = imageSizeY / 8 - size / 2;
                DrawColorPattern(x, y, size);
                x = imageSizeX * 7 / 8 - size / 2;
                y = imageSizeY * 7 / 8 - size / 2;
                DrawColorPattern(x, y, size);
                x = imageSizeX / 8 - size / 2;
                y = imageSizeY * 7 / 8 - size / 2;
                DrawColorPattern(x, y, size);
                x = imageSizeX / 2 - size / 2;
                y = imageSizeY / 2 - size / 2;
                DrawColorPattern(x, y, size);
            }

            /// <summary>
            /// Fills a sizeX-by-sizeY block with value1, then draws value2 lines into its four
            /// quadrants. Top-left gets vertical lines every 2 px, top-right horizontal lines every
            /// 2 px, bottom-left horizontal lines every 3 px, and bottom-right vertical lines every
            /// 3 px.
            /// </summary>
            protected internal virtual void DrawGrayPattern(uint value1, uint value2, int x, int y, int sizeX, int sizeY)
            {
                int i;
                for (i = 0; i < sizeY; i++)
                {
                    // Passes value1 twice, so the alternating colour in DrawLine gives a solid
                    // line. Stacking one line per row fills the block.
                    DrawLine(value1, value1, x, y + i, x + sizeX - 1, y + i);
                }
                int x1 = x;
                int y1 = y;
                for (i = 0; i < sizeX / 2; i += 2)
                {
                    DrawLine(value2, value2, x1 + i, y1, x1 + i, y1 + sizeY / 2 - 1);
                }
                x1 = x + sizeX / 2;
                y1 = y;
                for (i = 0; i < sizeY / 2; i += 2)
                {
                    DrawLine(value2, value2, x1, y1 + i, x1 + sizeX / 2 - 1, y1 + i);
                }
                x1 = x;
                y1 = y + sizeY / 2;
                for (i = 0; i < sizeY / 2; i += 3)
                {
                    DrawLine(value2, value2, x1, y1 + i, x1 + sizeX / 2 - 1, y1 + i);
                }
                x1 = x + sizeX / 2;
                y1 = y + sizeY / 2;
                for (i = 0; i < sizeX / 2; i += 3)
                {
                    DrawLine(value2, value2, x1 + i, y1, x1 + i, y1 + sizeY / 2 - 1);
                }
            }

            /// <summary>
            /// Uses the same five centres as DrawColorPatterns, always with a WHITE fill and BLACK
            /// lines.
            /// </summary>
            protected internal virtual void DrawGrayPatterns(int sizeX, int sizeY)
            {
                int x = imageSizeX / 8 - sizeX / 2;
                int y = imageSizeY / 8 - sizeY / 2;
                DrawGrayPattern(WHITE, BLACK, x, y, sizeX, sizeY);
                x = imageSizeX * 7 / 8 - sizeX / 2;
                y = imageSizeY / 8 - sizeY / 2;
                DrawGrayPattern(WHITE, BLACK, x, y, sizeX, sizeY);
                x = imageSizeX * 7 / 8 - sizeX / 2;
                y = imageSizeY * 7 / 8 - sizeY / 2;
                DrawGrayPattern(WHITE, BLACK, x, y, sizeX, sizeY);
                x = imageSizeX / 8 - sizeX / 2;
                y = imageSizeY * 7 / 8 - sizeY / 2;
                DrawGrayPattern(WHITE, BLACK, x, y, sizeX, sizeY);
                x = imageSizeX / 2 - sizeX / 2;
                y = imageSizeY / 2 - sizeY / 2;
                DrawGrayPattern(WHITE, BLACK, x, y, sizeX, sizeY);
            }

            /// <summary>
            /// Midpoint circle drawing with radius (min(width, height) - 4) / 2, centred at ((width
            /// - 1) / 2, (height - 1) / 2). For 640x512 that gives radius 254 and centre (319,
            /// 255). Each step mirrors one point into all eight octants. The colour alternates per
            /// step, not per plotted point.
            /// </summary>
            protected internal virtual void PutCircleOld(uint value1, uint value2)
            {
                uint color = value1;
                int objR = (Math.Min(imageSizeX, imageSizeY) - 4) / 2;
                int dx = 0;
                int dy = objR;
                int p = 3 - 2 * objR;
                int xi = (imageSizeX - 1) / 2;
                int yi = (imageSizeY - 1) / 2;
                for (; dx <= dy; dx++)
                {
                    color = color == value1 ? value2 : value1;
                    PutPixel(color, (xi + dx), (yi + dy));
                    PutPixel(color, (xi - dx), (yi + dy));
                    PutPixel(color, (xi + dx), (yi - dy));
                    PutPixel(color, (xi - dx), (yi - dy));
                    PutPixel(color, (xi + dy), (yi + dx));
                    PutPixel(color, (xi - dy), (yi + dx));
                    PutPixel(color, (xi + dy), (yi - dx));
                    PutPixel(color, (xi - dy), (yi - dx));
                    // p is the midpoint decision value. While it is negative the next point keeps
                    // the same dy. Otherwise dy moves one step inward and p gets the larger
                    // correction.
                    if ((p < 0))
                    {
                        p = p + 4 * dx + 6;
                    }
                    else
                    {
                        p = p + 4 * (dx - dy) + 10;
                        dy--;
                    }
                }
            }

            /// <summary>
            /// Builds an ellipse from the midpoints of the left, right, top and bottom edges. The
            /// coordinates use pixel centres, hence the -0.5 offsets. It samples 2 * (height +
            /// width) points, which is 2304 for 640x512, rounds each to the nearest pixel, and
            /// alternates value1 and value2.
            /// </summary>
            protected internal virtual void PutCircle(uint value1, uint value2)
            {
                var start = new PointF(0, imageSizeY/2f - 0.5f);
                var end = new PointF(imageSizeX - 1, imageSizeY/2f - 0.5f);
                var center = new PointF(imageSizeX / 2f - 0.5f, 0);
                var skew = new PointF(imageSizeX / 2f - 0.5f, imageSizeY - 1);

                var nrOfPoints = (2*(imageSizeY + imageSizeX));
                PointF[] pf = GraphicSampler.SampleEllipse(start, end, center, skew, nrOfPoints);
                var color = value1;
                // Reads exactly nrOfPoints entries from the sampled array, so the loop assumes
                // that many points come back.
                for (var i = 0; i < nrOfPoints; i++)
                {
                    color = color == value1 ? value2 : value1;
                    var x = (int)Math.Round(pf[i].X);
                    var y = (int)Math.Round(pf[i].Y);
                    PutPixel(color, x, y);
                }
            }

            /// <summary>
            /// Draws every pixel from (x1, y1) to (x2, y2), both ends included. The colour toggles
            /// before each pixel, so the first pixel gets value2. Equal values give a solid line.
            /// </summary>
            protected internal virtual void DrawLine(uint value1, uint value2, int x1, int y1, int x2, int y2)
            {
                /*
                 * Bresenham's line algorithm.
                 */
                var color = value1;
                int dx = x2 - x1;
                // Deltas are doubled so the half-step in the initial decision value stays an
                // integer. The larger of ax and ay picks the axis that advances on every pixel.
                int ax = Math.Abs(dx) << 1;
                int sx = (dx < 0) ? -1 : 1;
                int dy = y2 - y1;
                int ay = Math.Abs(dy) << 1;
                int sy = (dy < 0) ? -1 : 1;


                int x = x1;
                int y = y1;
                int d;
                // Example: from (0, 0) to (4, 2), ax is 8 and ay is 4, so x leads and d starts at
                // 0. The pixels drawn are (0, 0), (1, 1), (2, 1), (3, 2) and (4, 2).
                if (ax > ay)
                {
                    d = ay - (ax >> 1);
                    while (true)
                    {
                        color = color == value1 ? value2 : value1;
                        PutPixel(color, x, y);
                        // The loop stops only on reaching the end coordinate along the leading
                        // axis. A line from a point to itself draws one pixel and exits.
                        if (x == x2)
                        {
                            break;
                        }
                        if (d >= 0)
                        {
                            y += sy;
                            d -= ax;
                        }
                        x += sx;
                        d += ay;
                    }
                }
                else
                {
                    d = ax - (ay >> 1);
                    while (true)
                    {
                        color = color == value1 ? value2 : value1;
                        PutPixel(color, x, y);
                        if (y == y2)
                        {
                            break;
                        }
                        if (d >= 0)
                        {
                            x += sx;
                            d -= ay;
                        }
                        y += sy;
                        d += ax;
                    }
                }
            }

            /// <summary>
            /// Draws four edges from corner to corner, so each corner pixel is written twice. The
            /// alternation restarts on each edge, so a corner takes the colour of the edge drawn
            /// last through it.
            /// </summary>
            protected internal virtual void DrawRect(uint value1, uint value2, int x1, int y1, int x2, int y2)
            {
                DrawLine(value1, value2, x1, y1, x2, y1);
                DrawLine(value1, value2, x2, y1, x2, y2);
                DrawLine(value1, value2, x1, y2, x2, y2);
                DrawLine(value1, value2, x1, y1, x1, y2);
            }
        }
        #endregion

        #region RGBTestImagePI1
        /// <summary>
        /// Adds nothing to the base drawing; it is the plain ramp-and-bands image that
        /// Create(string) returns for RGB_PI_TEST_IMAGE.
        /// </summary>
        public class RGBTestImagePI1 : RGBTestImagePI
        {
            public RGBTestImagePI1(int sizeX, int sizeY)
            : base(sizeX, sizeY)
            {
            }
        }
        #endregion

        #region RGBTestImagePI2
        public class RGBTestImagePI2 : RGBTestImagePI
        {
            public RGBTestImagePI2(int sizeX, int sizeY)
            : base(sizeX, sizeY)
            {
            }

            /// <summary>
            /// Draws over the base ramp and bands in a fixed order: grid and ellipse, both
            /// diagonals, gray blocks, then colour squares. Later steps overwrite earlier ones, so
            /// each colour square sits on top of the gray block that shares its centre.
            /// </summary>
            protected internal override void ComputePixels()
            {
                base.ComputePixels();
                DrawCrossHatch(BLACK, WHITE);
                DrawLine(BLACK, WHITE, 0, 0, imageSizeX - 1, imageSizeY - 1);
                DrawLine(BLACK, WHITE, 0, imageSizeY - 1, imageSizeX - 1, 0);
                // For 640x512 the gray blocks are 106x85 and the colour squares are 40 px wide.
                DrawGrayPatterns(imageSizeX / 6, imageSizeY / 6);
                DrawColorPatterns(imageSizeX / 16);
            }
        }
        #endregion

        #region RGBTestImageBI1
        public class RGBTestImageBI1 : RGBTestImagePI1
        {
            public RGBTestImageBI1(int sizeX, int sizeY)
            : base(sizeX, sizeY)
            {
            }

            /// <summary>
            /// Draws through the base classes first, then wraps a band-interleaved conversion of
            /// the finished buffer in a new pixmap. The assignments here replace the pixmap and
            /// imageType set in the base constructor, because that constructor sets them before it
            /// calls ComputePixels.
            /// </summary>
            protected internal override void ComputePixels()
            {
                base.ComputePixels();
                imageType = ImageType.Byte3RGBBi;
                pixmap = new PixMap(imageSizeX, imageSizeY, 8, 8, 3, SampleMode.BandInterleaved, 1f, 1f, PixelUtils.ConvertPixelToBandInterleaved(pixels));
            }
        }
        #endregion

        #region RGBTestImageBI2
        public class RGBTestImageBI2 : RGBTestImagePI2
        {
            public RGBTestImageBI2(int sizeX, int sizeY)
            : base(sizeX, sizeY)
            {
            }

            /// <summary>
            /// Same repacking as RGBTestImageBI1, but it starts from the RGBTestImagePI2 drawing,
            /// with its grid, diagonals and patterns.
            /// </summary>
            protected internal override void ComputePixels()
            {
                base.ComputePixels();
                imageType = ImageType.Byte3RGBBi;
                pixmap = new PixMap(imageSizeX, imageSizeY, 8, 8, 3, SampleMode.BandInterleaved, 1f, 1f, PixelUtils.ConvertPixelToBandInterleaved(pixels));
            }
        }
        #endregion

        #region RGBTestImageIntRGB
        public class RGBTestImageIntRGB : RGBTestImagePI
        {
            public RGBTestImageIntRGB(int sizeX, int sizeY) : base(sizeX, sizeY)
            {
            }

            /// <summary>
            /// Packs the interleaved buffer into one uint per pixel, described as 24 stored bits in
            /// 32 allocated with three samples. Size is read before pixmap is replaced, while the
            /// model still holds the base pixel-interleaved pixmap.
            /// </summary>
            protected internal override void ComputePixels()
            {
                base.ComputePixels();
                uint[] tmp = PixelUtils.ConvertPixelInterleavedToPacked(pixels);
                pixmap = new PixMap(Size.Width, Size.Height, 24, 32, 3, SampleMode.Packed, 1f, 1f, tmp);
                imageType = ImageType.IntRGB;
            }
        }
        #endregion

        #region RGB565TestImage
        public class RGB565TestImage : RGBTestImagePI
        {
            public RGB565TestImage(int sizeX, int sizeY)
            : base(sizeX, sizeY)
            {
            }

            /// <summary>
            /// Converts in two stages: interleaved bytes to packed uints, then to 16-bit RGB565
            /// values. Once converted, the intermediate uint array goes back to ArrayFactory
            /// through ReUse, so tmp1 must not be touched after that call.
            /// </summary>
            protected internal override void ComputePixels()
            {
                base.ComputePixels();
                var tmp1 = PixelUtils.ConvertPixelInterleavedToPacked(pixels);
                var tmp2 = PixelUtils.ConvertIntRGBToRGB565(tmp1);
                ArrayFactory.ReUse(tmp1);
                pixmap = new PixMap(Size.Width, Size.Height, 16, 16, 3, SampleMode.Packed, 1f, 1f, tmp2);
                imageType = ImageType.RGB565;
            }
        }
        #endregion

        #region RGBSpectrumPI1
        /// <summary>
        /// Colours a white-hole gray pattern through the spectrum colour scale and stores the
        /// result as pixel-interleaved RGB. Create(string) has no ID for this class, so it is
        /// constructed directly with a size.
        /// </summary>
        public class RGBSpectrumPI1 : ImageModel
        {
            public RGBSpectrumPI1(int sizeX, int sizeY)
            {
                var gray = (byte[])PatternFactory.CreateWhiteHole(typeof(byte[]), sizeX, sizeY, 255);
                var data = new byte[sizeY * sizeX * 3];
                ColorScale scale = MIPColors.SPECTRUM_SCALE;
                int j = 0, k = 0;
                // Each gray sample produces three bytes. k advances by three per pixel and fills
                // data, which is sized sizeX * sizeY * 3.
                for (; j < gray.Length; j++)
                {
                    // Dividing by 256 maps the byte range 0 to 255 onto 0 to 0.996, so the scale
                    // index stays below 1.0.
                    Color c = scale[gray[j] / 256.0f];
                    data[k++] = c.R;
                    data[k++] = c.G;
                    data[k++] = c.B;
                }
                pixmap = new PixMap(sizeX, sizeY, 8, 8, 3, SampleMode.PixelInterleaved, 1f, 1f, data);
                imageType = ImageType.Byte3RGBPi;
            }
        }
        #endregion

        #region RGBSpectrumPI2
        /// <summary>
        /// Same colouring as RGBSpectrumPI1, but the source is the black-hole pattern and the
        /// output array comes from ArrayFactory.
        /// </summary>
        public class RGBSpectrumPI2 : ImageModel
        {
            public RGBSpectrumPI2(int sizeX, int sizeY)
            {
                var gray = (byte[])PatternFactory.CreateBlackHole(typeof(byte[]), sizeX, sizeY, 255); ;
                var data = (byte[])ArrayFactory.Create(typeof(byte), sizeY * sizeX * 3);
                var scale = MIPColors.SPECTRUM_SCALE;
                int j = 0, k = 0;
                for (; j < gray.Length; j++)
                {
                    Color c = scale[gray[j] / 256.0f];
                    data[k++] = c.R;
                    data[k++] = c.G;
                    data[k++] = c.B;
                }
                pixmap = new PixMap(sizeX, sizeY, 8, 8, 3, SampleMode.PixelInterleaved, 1f, 1f, data);
                imageType = ImageType.Byte3RGBPi;
            }
        }
        #endregion
    }
}
