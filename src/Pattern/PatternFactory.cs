/*
 * Generates synthetic grey-level test images as flat row-major pixel arrays, with pixel (x, y) at
 * index y * width + x. The caller picks the element type by passing the array type
 * (typeof(byte[]), typeof(ushort[]) or typeof(uint[])), and each public method either computes
 * every pixel from a formula, copies rows from a generator object, or starts from a flat fill and
 * then overlays shapes. The private drawing helpers take the row width as scan and derive the
 * height as the array length divided by scan. Every shape ends in DrawPixel, which writes by
 * runtime array type and drops offsets outside the array. Composite patterns paint the base image
 * first, then the cross-hatch, then the circle, so each later layer overwrites the earlier ones.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Pattern;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Grab;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pattern
{
    /// <summary>
    /// Factory to  create test patterns.
    /// </summary>
    public sealed class PatternFactory
    {
        private PatternFactory() // prevent instantiation
        {
        }

        // ---------------------------------------------

        /// <summary>
        /// Create wedged image.
        /// </summary>        
        public static Array CreateWedge(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);

            // The type test is on the array type, not the element type, so callers must pass
            // typeof(byte[]) rather than typeof(byte); each branch repeats the same arithmetic and
            // differs only in the cast.
            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        double pixel;
                        // Folds x about the middle column so the profile rises from both edges
                        // toward the centre; with width 10, columns 0..4 give 0..4 and columns
                        // 5..9 give 4..0.
                        if (x < (width >> 1))
                        {
                            pixel = x;
                        }
                        else
                        {
                            pixel = width - 1 - x;
                        }

                        // The folded column plus the row index is scaled by width - 2, then
                        // doubled and taken modulo maxValue + 1, so the ramp wraps back to zero
                        // instead of saturating. With width 10 and maxValue 255, x = 4, y = 0
                        // gives 4/8 = 0.5 and 2 * 0.5 * 255 = 255. x = 4, y = 1 gives 5/8 = 0.625
                        // and 318.75 % 256 = 62.75, which truncates to 62. Math.Max keeps the
                        // divisor at least 1 for widths of 1 or 2.
                        pixel = (pixel + y) / Math.Max(width - 2, 1);
                        ((byte[]) ret)[(y * width) + x] = (byte) (2 * pixel * maxValue % (maxValue + 1));
                    }
                }
            }
            else if (c == typeof(ushort[]))
            {
                // Same fold, scale and wrap as the byte branch, stored as ushort.
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        double pixel;
                        if (x < (width >> 1))
                        {
                            pixel = x;
                        }
                        else
                        {
                            pixel = width - 1 - x;
                        }

                        pixel = (pixel + y) / Math.Max(width - 2, 1);
                        ((ushort[]) ret)[(y * width) + x] = (ushort) (2*pixel*maxValue % (maxValue + 1));
                    }
                }
            }
            else if (c == typeof(uint[]))
            {
                // Same fold, scale and wrap as the byte branch, stored as uint.
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        double pixel;
                        if (x < (width >> 1))
                        {
                            pixel = x;
                        }
                        else
                        {
                            pixel = width - 1 - x;
                        }

                        pixel = (pixel + y) / Math.Max(width-2, 1);
                        ((uint[]) ret)[(y * width) + x] = (uint) (2*pixel*maxValue % (maxValue + 1));
                    }
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // -----------------------------------------------

        /// <summary>
        /// Create SMPTE image. Normally used for planar sets.
        /// </summary>        
        public static Array CreateSMPTE(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);

            // One generator serves every branch and is asked for rows in order, one per image row;
            // each row value is a uint that is masked down to the target element width.
            var generator = new SMPTEPatternGenerator(width, height, maxValue, true);
            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                for (var y = 0; y < height; y++)
                {
                    // Only the first width entries of the returned row are read, so the generator
                    // must return at least width values.
                    var row = generator.GetRow(y);
                    for (var x = 0; x < width; x++)
                    {
                        ((byte[]) ret)[(y * width) + x] = (byte) (row[x] & 0xff);
                    }

                    // The row is handed back to ArrayFactory once copied and is not touched after
                    // this point, so no reference to it may be kept.
                    ArrayFactory.ReUse(row);
                }
            }
            else if (c == typeof(ushort[]))
            {
                // Same row copy as the byte branch, keeping the low 16 bits of each value.
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                for (var y = 0; y < height; y++)
                {
                    var row = generator.GetRow(y);
                    for (var x = 0; x < width; x++)
                    {
                        ((ushort[]) ret)[(y * width) + x] = (ushort) (row[x] & 0xffff);
                    }

                    ArrayFactory.ReUse(row);
                }
            }
            else if (c == typeof(uint[]))
            {
                // The uint branch copies row values unmasked.
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                for (var y = 0; y < height; y++)
                {
                    var row = generator.GetRow(y);
                    for (var x = 0; x < width; x++)
                    {
                        ((uint[]) ret)[(y * width) + x] =  row[x];
                    }

                    ArrayFactory.ReUse(row);
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------

        /// <summary>
        /// Create Calibrate image
        /// </summary>        
        public static Array CreateCalibrate(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);
            // Same row-copy scheme as CreateSMPTE with a different generator; each row is masked
            // to the element width and then handed back to ArrayFactory.
            var generator = new CalibrationPatternGenerator(width, height, maxValue);
            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                for (var y = 0; y < height; y++)
                {
                    // The row is copied into the flat image at offset y * width before being
                    // handed back below.
                    var row = generator.GetRow(y);
                    for (var x = 0; x < width; x++)
                    {
                        ((byte[]) ret)[(y * width) + x] = (byte) (row[x] & 0xff);
                    }

                    ArrayFactory.ReUse(row);
                }
            }
            else if (c == typeof(ushort[]))
            {
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                for (var y = 0; y < height; y++)
                {
                    var row = generator.GetRow(y);
                    for (var x = 0; x < width; x++)
                    {
                        ((ushort[]) ret)[(y * width) + x] = (ushort) (row[x] & 0xffff);
                    }

                    ArrayFactory.ReUse(row);
                }
            }
            else if (c == typeof(uint[]))
            {
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                for (var y = 0; y < height; y++)
                {
                    var row = generator.GetRow(y);
                    for (var x = 0; x < width; x++)
                    {
                        ((uint[]) ret)[(y*width) + x] = row[x];
                    }

                    ArrayFactory.ReUse(row);
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------

        /// <summary>
        /// Create GrayScale image from left to right
        /// </summary>        
        public static Array CreateGrayScale(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);

            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        // A left-to-right ramp from 0 in column 0 to maxValue in the last column,
                        // the same on every row. uint times int promotes to long here, so the
                        // product cannot overflow. With width 256 and maxValue 255, x = 128 gives
                        // 32640 / 255 = 128 after integer division. A width of 1 divides by 1 and
                        // yields a single column of 0.
                        byte val = (byte) ((maxValue * x) / Math.Max(width - 1, 1));
                        ((byte[]) ret)[(y * width) + x] = val;
                    }
                }
            }
            else if (c == typeof(ushort[]))
            {
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        // Same ramp as the byte branch, truncated by integer division before the
                        // cast.
                        var val = (ushort) ((maxValue * x) / Math.Max(width - 1, 1));
                        ((ushort[]) ret)[(y * width) + x] = val;
                    }
                }
            }
            else if (c == typeof(uint[]))
            {
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        // Same ramp as the byte branch, stored as uint.
                        uint val = (uint) ((maxValue * x) / Math.Max(width - 1, 1));
                        ((uint[]) ret)[(y * width) + x] = val;
                    }
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------

        /// <summary>
        /// Create a random noised image
        /// </summary>        
        public static Array CreateNoise(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);

            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                // The first pass fills every pixel with a value scaled from
                // Utils.Random.NextDouble() by maxValue and truncated by the cast.
                for (var i = 0; i < numPixels; i++)
                {
                    ((byte[]) ret)[i] = (byte) (Utils.Random.NextDouble()*maxValue);
                }

                for (var y = 0; y < height; y++)
                {
                    // The second pass zeroes two diagonals, giving an X across the noise. dx steps
                    // from 0 toward width as y goes down, and its mirror width - 1 - dx steps
                    // back. With width 100 and height 50, row 25 gets dx = 50, so columns 50 and
                    // 49 are set to 0.
                    var dx = (width*y)/height;
                    ((byte[]) ret)[(y * width) + dx] = 0;
                    ((byte[]) ret)[(y * width) + (width - 1 - dx)] = 0;
                }
            }
            else if (c == typeof(ushort[]))
            {
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                // Same noise and zero diagonals as the byte branch, stored as ushort.
                for (var i = 0; i < numPixels; i++)
                {
                    ((ushort[]) ret)[i] = (ushort) (Utils.Random.NextDouble()*maxValue);
                }

                for (var y = 0; y < height; y++)
                {
                    var dx = (width*y)/height;
                    ((ushort[]) ret)[(y * width) + dx] = 0;
                    ((ushort[]) ret)[(y * width) + (width - 1 - dx)] = 0;
                }
            }
            else if (c == typeof(uint[]))
            {
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                // Same noise and zero diagonals as the byte branch, stored as uint.
                for (var i = 0; i < numPixels; i++)
                {
                    ((uint[]) ret)[i] = (uint) (Utils.Random.NextDouble()*maxValue);
                }

                for (var y = 0; y < height; y++)
                {
                    var dx = (width*y)/height;
                    ((uint[]) ret)[(y * width) + dx] = 0;
                    ((uint[]) ret)[(y * width) + (width - 1 - dx)] = 0;
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------

        /// <summary>
        /// Create a monochrome image
        /// </summary>
        ///        
        public static Array CreateMonochrome(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);
            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                // maxValue is masked to the element width before filling, so 0x1FF fills a byte
                // image with 0xFF. The shape-drawing patterns call this with 0 or maxValue / 2 to
                // get their background.
                ArrayFactory.Fill((byte[]) ret, (byte)(maxValue & 0xff));
            }
            else if (c == typeof(ushort[]))
            {
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                ArrayFactory.Fill((ushort[]) ret, (ushort)(maxValue & 0xffff));
            }
            else if (c == typeof(uint[]))
            {
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                ArrayFactory.Fill((uint[]) ret, maxValue);
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------
        private static float GetFactor(int x, int y, int width, int height)
        {
            // Normalises x and y to 0..1 using width - 1 and height - 1, so the first and last
            // pixel map exactly to 0 and 1.
            var dx = (float)x / (width - 1);
            var dy = (float)y / (height - 1);
            // ox and oy are 0 on the centre column and centre row and 1 at the edges.
            var ox = (float)Math.Abs(1.0 - (2.0 * dx));
            var oy = (float)Math.Abs(1.0 - (2.0 * dy));
            // Taking the minimum gives 0 along the whole centre cross and reaches 1 only where
            // both distances are 1, at the corners. The result is passed through Utils.Bound with
            // limits 0 and 1.
            var t = Utils.Bound(0, Math.Min(ox, oy), 1);
            return t;
        }

        // ------------------------------
        private static float GetCircleFactor(int x, int y, int width, int height)
        {
            // Maps each axis to -1..1 about the image centre, so the square root below is the
            // distance from the centre in units of the half-width and half-height.
            var dx = ((float)x / (width - 1) - 0.5f) * 2;
            var dy = ((float)y / (height - 1) - 0.5f) * 2;
            // The distance is 0 at the centre and 1 on the inscribed ellipse; corners reach about
            // 1.41 before Utils.Bound is applied with limits 0 and 1.
            var t = dx * dx + dy * dy;
            t = Utils.Bound(0, (float)Math.Sqrt(t), 1);
            return t;
        }

        // ------------------------------

        /// <summary>
        /// Create a black hole image
        /// </summary>        
        public static Array CreateBlackHole(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);

            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        // Each pixel is maxValue scaled by GetFactor and rounded: dark along the
                        // centre row and centre column, brightening toward the corners. With a 5x5
                        // image and maxValue 100, (2, y) gives 0, (4, 1) gives min(1, 0.5) * 100 =
                        // 50, and (4, 4) gives 100.
                        var val = (byte)Math.Round(maxValue * GetFactor(x, y, width, height));
                        ((byte[])ret)[(y * width) + x] = val;
                    }
                }
            }
            else if (c == typeof(ushort[]))
            {
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var val = (ushort)Math.Round(maxValue * GetFactor(x, y, width, height));
                        ((ushort[])ret)[(y * width) + x] = val;
                    }
                }
            }
            else if (c == typeof(uint[]))
            {
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var val = (uint)Math.Round(maxValue * GetFactor(x, y, width, height));
                        ((uint[])ret)[(y * width) + x] = val;
                    }
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------

        /// <summary>
        /// Create a white hole image
        /// </summary>        
        public static Array CreateWhiteHole(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);

            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        // Inverts the circle factor so the centre is maxValue and the value falls
                        // to 0 at the inscribed ellipse. With a 5x5 image and maxValue 100, (2, 2)
                        // gives 100, (3, 2) gives 100 - 50 = 50, and (4, 2) gives 0.
                        var val = (byte)Math.Round(maxValue -(maxValue * GetCircleFactor(x, y, width, height)));
                        ((byte[])ret)[(y*width)+x] = val;
                    }
                }
            }
            else if (c == typeof(ushort[]))
            {
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var val = (ushort)Math.Round(maxValue -(maxValue*GetCircleFactor(x, y, width, height)));
                        ((ushort[])ret)[(y * width) + x] = val;
                    }
                }
            }
            else if (c == typeof(uint[]))
            {
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var val = (uint)Math.Round(maxValue - (maxValue * GetCircleFactor(x, y, width, height)));
                        ((uint[])ret)[(y * width) + x] = val;
                    }
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------

        /// <summary>
        /// Create a raster image.
        /// I.e. a raster on a 0 image with maxvalue colour
        /// </summary>        
        public static Array CreateRaster(Type c, int width, int height, uint maxValue)
        {
            // A zero background with the cross-hatch grid and border in maxValue.
            Array pix = CreateMonochrome(c, width, height, 0);
            DrawCrossHatch(maxValue, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create a circle image.
        /// I.e. a circle on a 0 image with maxvalue colour
        /// </summary>        
        public static Array CreateCircle(Type c, int width, int height, uint maxValue)
        {
            // A zero background with one ellipse touching all four image edges in maxValue.
            Array pix = CreateMonochrome(c, width, height, 0);
            DrawCircle(maxValue, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create a chess board with specific size
        /// </summary>        
        public static Array CreateChess(Type c, int width, int height, uint minValue, uint maxValue, int boxSize)
        {
            // The zero fill here is replaced by DrawChess, which refills the whole image with
            // minValue before drawing the maxValue boxes.
            Array pix = CreateMonochrome(c, width, height, 0);
            DrawChess(minValue, maxValue, width, pix, boxSize);
            return pix;
        }

        // ------------------------------
        private static void DrawChess(uint minValue, uint maxValue, int scan, Array pix, int boxSize)
        {
            // scan is the image width, so the height is recovered from the array length; the array
            // must hold whole rows.
            var height = pix.Length/scan;

            // Arrays of any other type are not filled here, and DrawPixel ignores them as well.
            if (pix.GetType() == typeof(byte[]))
            {
                ArrayFactory.Fill((byte[]) pix, (byte)(minValue & 0xff));
            }
            else if (pix.GetType() == typeof(ushort[]))
            {
                ArrayFactory.Fill((ushort[]) pix, (ushort)(minValue & 0xffff));
            }
            else if (pix.GetType() == typeof(uint[]))
            {
                ArrayFactory.Fill((uint[]) pix, minValue);
            }

            // Alternate box rows start at x = 0 and x = boxSize, which staggers the boxes into a
            // chequerboard.
            var doOffset = false;
            // boxSize must be positive, or the loop never advances. Boxes at the right edge are
            // clipped to the last column, and boxes at the bottom edge are clipped by DrawPixel's
            // bounds check.
            for (var y = 0; y < height; y += boxSize)
            {
                // With scan 20 and boxSize 8, the first box row paints columns 0..7 and 16..19,
                // the last box clipped to column 19. The next box row starts at 8, paints 8..15
                // and stops because 24 is past the width.
                var offset = doOffset ? boxSize : 0;
                doOffset = !doOffset;
                // The step is two box widths, leaving a minValue gap of one box between painted
                // boxes.
                for (var x = offset; x < scan; x += boxSize*2)
                {
                    DrawFilledRect(maxValue, x, y, Math.Min(x + boxSize - 1, scan - 1), y + boxSize - 1, scan, pix);
                }
            }
        }

        // ------------------------------

        /// <summary>
        /// Create test pattern 1 image.
        /// </summary>        
        public static Array CreatePattern1(Type c, int width, int height, uint maxValue)
        {
            // The cross-hatch is drawn before the circle, so the circle overwrites grid pixels
            // where they cross.
            Array pix = CreateMonochrome(c, width, height, 0);
            DrawCrossHatch(maxValue, width, pix);
            DrawCircle(maxValue, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create test pattern 2 image.
        /// </summary>        
        public static Array CreatePattern2(Type c, int width, int height, uint maxValue)
        {
            Array pix = CreateMonochrome(c, width, height, 0);
            // Patches are a quarter of the image in each direction; DrawGrayPatterns places five
            // of them on the zero background.
            DrawGrayPatterns(maxValue, width/4, height/4, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create test pattern 3 image.
        /// </summary>        
        public static Array CreatePattern3(Type c, int width, int height, uint maxValue)
        {
            // Builds on CreatePattern2, so the grey patches lie underneath the grid and circle.
            Array pix = CreatePattern2(c, width, height, maxValue);
            DrawCrossHatch(maxValue, width, pix);
            DrawCircle(maxValue, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create test pattern 4 image.
        /// </summary>        
        public static Array CreatePattern4(Type c, int width, int height, uint maxValue)
        {
            // The calibration image from CreateCalibrate is the base here, with the grid and
            // circle drawn over it.
            Array pix = CreateCalibrate(c, width, height, maxValue);
            DrawCrossHatch(maxValue, width, pix);
            DrawCircle(maxValue, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create test pattern 5 image.
        /// </summary>        
        public static Array CreatePattern5(Type c, int width, int height, uint maxValue)
        {
            // The background is maxValue / 2 by integer division, so 255 gives 127, with the grid
            // and circle in full maxValue.
            Array pix = CreateMonochrome(c, width, height, maxValue/2);
            DrawCrossHatch(maxValue, width, pix);
            DrawCircle(maxValue, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create test pattern 6 image.
        /// </summary>        
        public static Array CreatePattern6(Type c, int width, int height, uint maxValue)
        {
            // The wrapping wedge from CreateWedge is the base, with the grid and circle drawn over
            // it.
            Array pix = CreateWedge(c, width, height, maxValue);
            DrawCrossHatch(maxValue, width, pix);
            DrawCircle(maxValue, width, pix);
            return pix;
        }

        // ------------------------------

        /// <summary>
        /// Create SMPTE grayscale image.
        /// </summary>        
        public static Array CreateSMPTEGrayScale(Type c, int width, int height, uint maxValue)
        {
            Array ret;
            int numPixels = (width * height);
            // center is half the larger dimension and scales the radial ramp, so a pixel that far
            // from the middle reaches maxValue. centerWidth and centerHeight use size - 1 so the
            // middle falls on a pixel centre for odd sizes and between two pixels for even ones.
            var center = Math.Max(width, height)/2.0f;
            var centerWidth = (width - 1)/2.0f; // for even neq odd
            var centerHeight = (height - 1)/2.0f; // for even neq odd
            if (c == typeof(byte[]))
            {
                ret = ArrayFactory.Create(typeof(byte), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var dx = x - centerWidth;
                        var dy = y - centerHeight;
                        var d = (float) Math.Sqrt(dx*dx + dy*dy);
                        // Distance from the middle is scaled to maxValue and rounded. With an
                        // 11x11 image and maxValue 100, center is 5.5 and pixel (5, 0) has d = 5,
                        // giving round(90.9) = 91.
                        var v = (uint) Math.Round(maxValue*d/center);
                        var pix = (byte) Utils.Bound(0f, v, maxValue);
                        // fnw is the top wedge between the lines x = y and x + y = width, and see
                        // is the bottom wedge. These two wedges keep the outward-rising ramp; the
                        // left and right wedges and the dividing lines get maxValue - pix. In the
                        // 11x11 case, (5, 0) keeps 91 and (0, 5) gets 9. The lines are in pixel
                        // units, so on non-square images they do not meet the corners.
                        var fnw = ((y < x) && ((x + y) < width));
                        var see = ((y > x) && ((x + y) > width));
                        ((byte[]) ret)[(y * width) + x] = ((fnw || see) ? pix : (byte) (maxValue - pix));
                    }
                }
            }
            else if (c == typeof(ushort[]))
            {
                ret = ArrayFactory.Create(typeof(ushort), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var dx = x - centerWidth;
                        var dy = y - centerHeight;
                        var d = (float) Math.Sqrt(dx*dx + dy*dy);
                        // Same radial ramp and wedge split as the byte branch, stored as ushort.
                        var v = (uint) Math.Round(maxValue*d/center);
                        var pix = (ushort) Utils.Bound(0f, v, maxValue);
                        var fnw = ((y < x) && ((x + y) < width));
                        var see = ((y > x) && ((x + y) > width));
                        ((ushort[]) ret)[(y * width) + x] = ((fnw || see) ? pix : (ushort)(maxValue - pix));
                    }
                }
            }
            else if (c == typeof(uint[]))
            {
                ret = ArrayFactory.Create(typeof(uint), numPixels);
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        var dx = x - centerWidth;
                        var dy = y - centerHeight;
                        var d = (float) Math.Sqrt(dx*dx + dy*dy);
                        // Same radial ramp and wedge split as the byte branch; here maxValue - pix
                        // is computed directly in uint.
                        var v = (uint) Math.Round(maxValue*d/center);
                        var pix = (uint) Utils.Bound(0f, v, maxValue);
                        var fnw = ((y < x) && ((x + y) < width));
                        var see = ((y > x) && ((x + y) > width));
                        ((uint[]) ret)[(y * width) + x] = ((fnw || see) ? pix : (maxValue - pix));
                    }
                }
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------  

        /// <summary>
        /// Create image of text.
        /// </summary>        
        public static Array CreateText(Type c, int width, int height, uint maxValue, string text)
        {
            Array ret;

            // Counts the significant bits of maxValue by shifting it right until it is zero, so
            // 255 gives 8, 4095 gives 12 and 0 gives 0. The parameter itself is consumed and is 0
            // after the loop.
            int shift = 0;
            while (maxValue > 0)
            {
                maxValue >>= 1;
                shift++;
            }
            //get the bit max

            if (c == typeof(byte[]))
            {
                // The text is rendered into a Bitmap of the requested size, then converted to grey
                // by BitmapGrabber with the bit count from above.
                Bitmap bitmap = new TextImageGenerator(text, new Size(width, height)).Bitmap;
                ret = new BitmapGrabber(bitmap, PixelFormat.Format8bppIndexed).GetPixelsByteGray(shift);
            }
            else if (c == typeof(ushort[]))
            {
                Bitmap bitmap = new TextImageGenerator(text, new Size(width, height)).Bitmap;
                // The 16-bit branch uses a 16-bit greyscale format and the short grey conversion
                // with the same bit count.
                ret = new BitmapGrabber(bitmap, PixelFormat.Format16bppGrayScale).GetPixelsShortGray(shift);
            }
            else if (c == typeof(uint[]))
            {
                Bitmap bitmap = new TextImageGenerator(text, new Size(width, height)).Bitmap;
                // The uint branch reads the grabber's Pixels for a 32-bit premultiplied ARGB
                // format and does not pass the bit count.
                ret = new BitmapGrabber(bitmap, PixelFormat.Format32bppPArgb).Pixels;
            }
            else
            {
                throw new ArgumentException("illegal class:" + c.FullName);
            }

            return ret;
        }

        // ------------------------------
        private static uint[][] GetPattern(int patternRepeatX, int patternRepeatY, uint maxValue)
        {
            // Builds a patternRepeatY by patternRepeatX tile of values, stored as jagged rows.
            var pattern = new uint[patternRepeatY][];
            for (var y = 0; y < patternRepeatY; y++)
            {
                pattern[y] = new uint[patternRepeatX];
            }

            var fy = 0.0f;
            // The steps tx and ty divide 0..1 into repeat - 1 intervals, so one row or column
            // sweeps from 0 to 1 inclusive.
            var tx = 1.0f/(patternRepeatX - 1);
            var ty = 1.0f/(patternRepeatY - 1);
            for (var y = 0; y < patternRepeatY; y++)
            {
                // Each row starts where fy left off, and fx climbs by tx and resets to 0 once
                // Compare.Floats reports it above 1.0. The result is a diagonal ramp that wraps.
                // With a 3x3 tile and maxValue 100, the rows come out 0 50 100, then 50 100 0,
                // then 100 0 50.
                var fx = fy;
                for (var x = 0; x < patternRepeatX; x++)
                {
                    pattern[y][x] = (uint) Math.Round(fx*maxValue);
                    fx += tx;
                    if (Compare.Floats(fx, 1.0f) > 0)
                    {
                        fx = 0.0f;
                    }
                }

                // fy advances once per row and wraps in the same way as fx.
                fy += ty;
                if (Compare.Floats(fy, 1.0f) > 0)
                {
                    fy = 0.0f;
                }
            }

            return pattern;
        }

        // ------------------------------

        /// <summary>
        /// Create size60 pattern.
        /// </summary>        
        public static Array CreateGrayPattern(Type c, int width, int height, uint maxValue, int patternRepeatX,
                                              int patternRepeatY)
        {
            // The tile is computed once and repeated across the image by taking each coordinate
            // modulo the repeat counts; both counts must be non-zero, or the modulo throws.
            var pattern = GetPattern(patternRepeatX, patternRepeatY, maxValue);
            if (c == typeof(byte[]))
            {
                var data = new byte[height*width];
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        // Tile values are uint and are narrowed by a plain cast, with no mask as
                        // in the other methods.
                        data[(y*width) + x] = (byte) pattern[y%patternRepeatY][x%patternRepeatX];
                    }
                }

                return data;
            }
            if (c == typeof(ushort[]))
            {
                var data = new ushort[height*width];
                for (var y = 0; y < height; y++)
                {
                    for (var x = 0; x < width; x++)
                    {
                        data[(y*width) + x] = (ushort) pattern[y%patternRepeatY][x%patternRepeatX];
                    }
                }

                return data;
            }
            // Unlike the other generators, this one has no uint[] branch, so a uint request
            // reaches this throw.
            throw new ArgumentException("illegal class:" + c.FullName);
        }

        // ------------------------------

        // DON'T USE THIS METHOD !!! USE A FAST OFFSET METHOD INSTEAD
        private static void DrawPixel(uint val, int x, int y, int scan, Array pix)
        {
            // Only the flat offset is range-checked, not x against scan. A negative or oversized x
            // therefore lands on a neighbouring row: with scan 10, (12, 0) writes offset 12, which
            // is (2, 1).
            int offset = (y * scan) + x;
            int length = pix.Length;
            // Offsets before the start or past the end are skipped silently; DrawChess and
            // DrawCircle rely on this to clip shapes at the bottom and top edges.
            if ((offset < 0) || (offset >= length))
            {
                return;
            }

            // The array type is tested on every pixel; an array of any other type is left
            // unchanged.
            if (pix.GetType() == typeof(byte[]))
            {
                ((byte[]) pix)[offset] = (byte) val;
            }
            else if (pix.GetType() == typeof(ushort[]))
            {
                ((ushort[]) pix)[offset] = (ushort) val;
            }
            else if (pix.GetType() == typeof(uint[]))
            {
                ((uint[]) pix)[offset] = val;
            }
        }

        // ------------------------------
        private static void DrawLine(uint val, int x1, int y1, int x2, int y2, int scan, Array pix)
        {
            // calculate distances, drag directions and double scan size
            var dx = x2 - x1;
            // The deltas are doubled so the half-step starting error below stays an integer.
            var ax = Math.Abs(dx) << 1;
            var sx = dx < 0 ? -1 : 1;
            var dy = y2 - y1;
            var ay = Math.Abs(dy) << 1;
            var sy = dy < 0 ? -1 : 1;

            // prepare paint
            var x = x1;
            var y = y1;
            // The longer axis steps by one pixel each iteration and the shorter axis steps when
            // the error term turns non-negative. Equal deltas take the Y branch.
            if (ax > ay)
            {
                // in main X direction
                var d = ay - (ax >> 1);
                // Both endpoints are painted, and the loop ends only when x reaches x2 exactly.
                // Tracing (0,0) to (4,2): ax = 8, ay = 4, d starts at 0, and the painted pixels
                // are (0,0), (1,1), (2,1), (3,2), (4,2).
                while (true)
                {
                    // paint lines in X drag direction
                    DrawPixel(val, x, y, scan, pix);
                    if (x == x2)
                    {
                        return;
                    }

                    // A non-negative error means the true line has moved at least half a pixel in
                    // Y, so y steps and the error is pulled back by ax.
                    if (d >= 0)
                    {
                        // change paint in Y drag direction
                        y += sy;
                        d -= ax;
                    }

                    x += sx;
                    d += ay;
                }
            }
            else
            {
                // in main Y direction
                var d = ax - (ay >> 1);
                // Mirror of the X branch with the axes swapped. A zero-length line paints its
                // single pixel and returns, and (0,0) to (2,2) paints (0,0), (1,1), (2,2).
                while (true)
                {
                    // paint lines in Y drag direction
                    DrawPixel(val, x, y, scan, pix);
                    if (y == y2)
                    {
                        return;
                    }

                    if (d >= 0)
                    {
                        // change paint in X drag direction
                        x += sx;
                        d -= ay;
                    }

                    y += sy;
                    d += ax;
                }
            }
        }
        // ------------------------------

        // Draw evenly distributed lines through picture skipping border if they don't
        // fit neatly on the image.
        private static void DrawCrossHatch(uint val, int scan, Array pix)
        {
            // The grid spacing is a sixteenth of the height; images shorter than 16 rows get
            // neither grid nor border.
            var height = pix.Length/scan;
            var patternRepeat = height/16;
            if (patternRepeat > 0)
            {
                // If the height is not a whole multiple of that spacing, a sixteenth of the width
                // is used instead. With 640x480 the spacing stays 30. With 640x500, 500 % 31 is 4,
                // so the spacing becomes 640 / 16 = 40.
                if ((height % patternRepeat) != 0)
                {
                    patternRepeat = scan/16;
                }

                // Run through all scan lines drawing accross
                var x = ((scan % patternRepeat)/2);
                // The first line is offset by half the leftover, which centres the grid. With
                // 640x480 and spacing 30, vertical lines fall at 5, 35, ..., 635; 480 % 30 is 0,
                // so horizontal lines fall at 0, 30, ..., 450.
                while (x < scan)
                {
                    DrawLine(val, x, 0, x, height - 1, scan, pix);
                    x += patternRepeat;
                }

                var y = ((height % patternRepeat)/2);
                while (y < height)
                {
                    DrawLine(val, 0, y, scan - 1, y, scan, pix);
                    y += patternRepeat;
                }

                // The border is drawn last, so all four edges are painted even when the grid lines
                // do not reach them.
                DrawRect(val, 0, 0, scan - 1, height - 1, scan, pix);
            }
        }
        // ------------------------------
        private static void DrawCircleOld(uint val, int scan, Array pix)
        {
            // not used, it may draw the circle with the edges on the image border
            // which is not what we want
            var height = pix.Length/scan;
            // The radius leaves a margin of about two pixels inside the smaller dimension, about
            // the integer centre of the image.
            var radius = (Math.Min(scan, height) - 4)/2;
            var x = 0;
            var y = radius;
            // Midpoint circle decision term: each step computes one octant point and mirrors it
            // eight ways, stepping y inward whenever d is non-negative.
            var d = 3 - 2*radius;
            var xc = (scan - 1)/2;
            var yc = (height - 1)/2;
            // The loop stops where x passes y, which is where the octant ends.
            while (x <= y)
            {
                DrawPixel(val, xc + x, yc + y, scan, pix);
                DrawPixel(val, xc - x, yc + y, scan, pix);
                DrawPixel(val, xc + x, yc - y, scan, pix);
                DrawPixel(val, xc - x, yc - y, scan, pix);
                DrawPixel(val, xc + y, yc + x, scan, pix);
                DrawPixel(val, xc - y, yc + x, scan, pix);
                DrawPixel(val, xc + y, yc - x, scan, pix);
                DrawPixel(val, xc - y, yc - x, scan, pix);
                if (d < 0)
                {
                    d = d + (4*x) + 6;
                }
                else
                {
                    d = d + (4*(x - y)) + 10;
                    y--;
                }

                x++;
            }
        }
        // ------------------------------ 

        // Draw a nice circle taking into consideration actual pixel extent
        private static void DrawCircle(uint val, int scan, Array pix)
        {
            var height = pix.Length/scan; // Height of image in pixels

            // Arbitrary points along ellipse defining x & y axis
            var leftPointOfEllipse = new PointF(0f, (height/2f) - 0.5f);
            // The four points give an ellipse whose axes span the full width and height, centred
            // at pixel-centre coordinates (scan / 2 - 0.5, height / 2 - 0.5). With 640x480 they
            // are (0, 239.5), (639, 239.5), (319.5, 0) and (319.5, 479).
            var rightPointOfEllipse = new PointF(scan - 1f, (height/2f) - 0.5f);
            var topPointOfEllipse = new PointF((scan/2f) - 0.5f, 0f);
            var bottomPointOfEllipse = new PointF((scan/2f) - 0.5f, height - 1);

            // Sample points of ellipse
            var paintPoints = 2*(height + scan);
            // 2 * (width + height) samples are requested, 2240 for 640x480. That exceeds the
            // ellipse perimeter of roughly 1.57 * (width + height), so evenly spaced samples would
            // leave no gaps. The returned array must hold at least paintPoints entries.
            var circlePoints = GraphicSampler.SampleEllipse(leftPointOfEllipse, rightPointOfEllipse, topPointOfEllipse,
                                                            bottomPointOfEllipse, paintPoints);
            // Math.Round uses round-half-to-even by default, so coordinates ending in .5 go to the
            // even neighbour.
            for (var i = 0; i < paintPoints; i++)
            {
                // Get the  points rounded to the nearest integer
                var x = (int) Math.Round(circlePoints[i].X);
                var y = (int) Math.Round(circlePoints[i].Y);

                // Draw the pixels
                DrawPixel(val, x, y, scan, pix);
            }
        }
        // ------------------------------

        // Draw a rectangle
        private static void DrawRect(uint val, int x1, int y1, int x2, int y2, int scan, Array pix)
        {
            // Coordinates are inclusive, and the four corners are painted twice.
            DrawLine(val, x1, y1, x2, y1, scan, pix);
            DrawLine(val, x2, y1, x2, y2, scan, pix);
            DrawLine(val, x1, y2, x2, y2, scan, pix);
            DrawLine(val, x1, y1, x1, y2, scan, pix);
        }

        // ------------------------------

        // Draw a filled rectangle
        private static void DrawFilledRect(uint val, int x1, int y1, int x2, int y2, int scan, Array pix)
        {
            // Fills by one inclusive horizontal line per row; y1 is a local copy, and nothing is
            // drawn when y1 > y2.
            while (y1 <= y2)
            {
                DrawLine(val, x1, y1, x2, y1, scan, pix);
                y1++;
            }
        }

        // ------------------------------ 

        private static void DrawGrayPatterns(uint maxValue, int sizeX, int sizeY, int scan, Array pix)
        {
            var height = pix.Length/scan;
            var x = scan;
            var y = height;
            // Patch centres sit at the eighth and seven-eighth marks of each axis, giving four
            // corner patches and one central patch. With 640x480 and patches of 160x120, the
            // corners start at (0, 0), (480, 0), (480, 360) and (0, 360).
            x = (scan/8) - (sizeX/2);
            y = (height/8) - (sizeY/2);
            DrawGrayPattern(maxValue, x, y, sizeX, sizeY, scan, pix);
            x = ((scan*7)/8) - (sizeX/2);
            y = (height/8) - (sizeY/2);
            DrawGrayPattern(maxValue, x, y, sizeX, sizeY, scan, pix);
            x = ((scan*7)/8) - (sizeX/2);
            y = ((height*7)/8) - (sizeY/2);
            DrawGrayPattern(maxValue, x, y, sizeX, sizeY, scan, pix);
            x = (scan/8) - (sizeX/2);
            y = ((height*7)/8) - (sizeY/2);
            DrawGrayPattern(maxValue, x, y, sizeX, sizeY, scan, pix);
            // The central patch is drawn last, so it overwrites any overlap with the corner
            // patches.
            x = (scan/2) - (sizeX/2);
            y = (height/2) - (sizeY/2);
            DrawGrayPattern(maxValue, x, y, sizeX, sizeY, scan, pix);
        }

        private static void DrawGrayPattern(uint maxValue, int x, int y, int sizeX, int sizeY, int scan, Array pix)
        {
            int i;
            // The whole patch is first filled with maxValue; the four quadrant passes below then
            // draw darker lines, leaving maxValue in the gaps between them.
            for (i = 0; i < sizeY; i++)
            {
                DrawLine(maxValue, x, y + i, x + sizeX - 1, y + i, scan, pix);
            }

            var dx = x;
            var dy = y;
            // Top-left quadrant: vertical lines on every second column, darkening left to right.
            // With sizeX 160 and maxValue 255, i = 0 gives 255, i = 40 gives 255 - 127 = 128, and
            // i = 78 gives 255 - 248 = 7.
            for (i = 0; i < sizeX/2; i += 2)
            {
                // 2 * i * maxValue is computed in long because int times uint promotes to long, so
                // it cannot overflow before the division.
                var val = (uint) ((2*i*maxValue)/sizeX);
                DrawLine(maxValue - val, (dx) + i, dy, (dx) + i, (dy) + (sizeY/2 - 1), scan, pix);
            }

            dx = x + (sizeX/2);
            dy = y;
            // Top-right quadrant: horizontal lines on every second row, darkening top to bottom,
            // with the ramp scaled over sizeY.
            for (i = 0; i < sizeY/2; i += 2)
            {
                var val = (uint) ((2*i*maxValue)/sizeY);
                DrawLine(maxValue - val, dx, (dy) + i, (dx) + (sizeX/2 - 1), (dy) + i, scan, pix);
            }

            dx = x;
            dy = y + (sizeY/2);
            // Bottom-left quadrant: horizontal lines on every third row, so the gaps are wider
            // than in the top half.
            for (i = 0; i < sizeY/2; i += 3)
            {
                var val = (uint) ((2*i*maxValue)/sizeY);
                DrawLine(maxValue - val, dx, (dy) + i, (dx) + (sizeX/2 - 1), (dy) + i, scan, pix);
            }

            dx = x + (sizeX/2);
            dy = y + (sizeY/2);
            // Bottom-right quadrant: vertical lines on every third column, darkening left to
            // right.
            for (i = 0; i < sizeX/2; i += 3)
            {
                var val = (uint) ((2*i*maxValue)/sizeX);
                DrawLine(maxValue - val, (dx) + i, dy, (dx) + i, (dy) + (sizeY/2 - 1), scan, pix);
            }
        }
    }
}
