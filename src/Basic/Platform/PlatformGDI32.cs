/*
 * Declares GDI and user32 functions for device contexts, bitmaps, blits and path drawing, with
 * helpers that derive screen pixels per inch and the combined desktop rectangle. In GDI a memory
 * DC from CreateCompatibleDC can only be drawn into after SelectObject places a bitmap from
 * CreateCompatibleBitmap in it. Handles that GDI creates are freed with DeleteObject or DeleteDC.
 */
#region Using Directives


using System;
using System.Runtime.InteropServices;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using System.Windows.Forms;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

#endregion
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform
{
    public class PlatformGDI32
    {
        /// <summary>
        /// Explicit offsets 0, 4, 8 and 12 reproduce the Win32 RECT layout, so GetClipBox can fill
        /// it by reference.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct WIN32Rect
        {
            [FieldOffset(0)]
            public Int32 left;

            [FieldOffset(4)]
            public Int32 top;

            [FieldOffset(8)]
            public Int32 right;

            [FieldOffset(12)]
            public Int32 bottom;

        }

        // Fields
        public const int SRCCOPY = 0xcc0020;
        /// <summary>
        /// SRCPAINT ORs source pixels into the destination, while SRCCOPY overwrites it.
        /// </summary>
        public const int SRCPAINT = 0xee0086;
        /// <summary>
        /// GetDeviceCaps indices: HORZSIZE and VERTSIZE give physical size in millimetres, HORZRES
        /// and VERTRES give size in pixels.
        /// </summary>
        public const short HORZSIZE = 4;
        public const short VERTSIZE = 6;
        public const short HORZRES = 8;
        public const short VERTRES = 10;

        // Methods
        [DllImport("gdi32.dll")]
        public static extern IntPtr DeleteDC(
            [In]
            IntPtr hDc);
        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(
            [In]
            IntPtr hwnd);

        [DllImport("gdi32.dll")]
        public static extern IntPtr DeleteObject(
            [In]
            IntPtr hDc);
        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(
            [In]
            IntPtr hdcDest,
            [In]
            int xDest,
            [In]
            int yDest,
            [In]
            int wDest,
            [In]
            int hDest,
            [In]
            IntPtr hdcSource,
            [In]
            int xSrc,
            [In]
            int ySrc,
            [In]
            int RasterOp);
        /// <summary>
        /// The raster operation is a uint here but an int in BitBlt, so the int constants above
        /// need a cast for this call.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool StretchBlt(
            [In]
            IntPtr hdcDst,
            [In]
            int xDst,
            [In]
            int yDst,
            [In]
            int cx,
            [In]
            int cy,
            [In]
            IntPtr hdcSrc,
            [In]
            int xSrc,
            [In]
            int ySrc,
            [In]
            int cxSrc,
            [In]
            int cySrc,
            [In]
            uint ulRop);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleBitmap(
            [In]
            IntPtr hdc,
            [In]
            Int32 nWidth,
            [In]
            Int32 nHeight);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(
            [In]
            IntPtr hdc);
        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(
            [In]
            IntPtr hdc,
            [In]
            IntPtr bmp);
        /// <summary>
        /// GDI writes the bounds of the current clip into r; a zero return means the call failed.
        /// </summary>
        [DllImport("gdi32")]
        public static extern int GetClipBox(
            [In]
            IntPtr hDC,
            [In]
            ref WIN32Rect r);
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateDC(
            [In]
            string strDriver,
            [In]
            string strDevice,
            [In]
            string strOutput,
            [In]
            IntPtr pData);
        [DllImport("gdi32.dll")]
        public static extern int GetPixel(IntPtr hdc,
                                          int x,
                                          int y);
        [DllImport("gdi32.dll")]
        public static extern short GetDeviceCaps(IntPtr hdc, int funct);
        [DllImport("Gdi32.dll")]
        public static extern bool BeginPath(IntPtr hdc);
        [DllImport("Gdi32.dll")]
        public static extern bool FillPath(IntPtr hdc);
        [DllImport("Gdi32.dll")]
        public static extern bool EndPath(IntPtr hdc);

        /// <summary>
        /// Matches the Win32 POINT layout so an array of these can be passed straight to PolyDraw.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct Win32Point
        {
            [FieldOffset(0)]
            public Int32 X;
            [FieldOffset(4)]
            public Int32 Y;
        }

        /// <summary>
        /// CloseFigure is ORed with LineTo or BezierTo to close the figure after that point; each
        /// Bezier segment takes three consecutive BezierTo points.
        /// </summary>
        public enum PointTypes : byte
        {
            CloseFigure = 1,
            LineTo = 2,
            BezierTo = 4,
            MoveTo = 6
        }

        /// <summary>
        /// points and pathTypes must each hold count entries. Called between BeginPath and EndPath,
        /// the segments build a path that FillPath then fills with the current brush and fill mode.
        /// </summary>
        [DllImport("Gdi32.dll")]
        public static extern bool PolyDraw(IntPtr hdc, Win32Point[] points, byte[] pathTypes, int count);

        public enum PolyFillMode
        {
            /// <summary>
            /// Error is the value SetPolyFillMode returns when it fails.
            /// </summary>
            Error = 0,
            Alternate = 1,
            Winding = 2
        }

        [DllImport("Gdi32.dll")]
        public static extern PolyFillMode SetPolyFillMode(IntPtr hdc, PolyFillMode fillMode);

        /// <summary>
        /// The color is a COLORREF with red in the low byte, then green, then blue.
        /// </summary>
        [DllImport("Gdi32.dll")]
        public static extern IntPtr CreateSolidBrush(uint color);

        /// <summary>
        /// Divides the width in pixels by the width in inches. With MM_PER_INCH at 25.4, a
        /// 1920-pixel, 508 mm screen gives 1920 / 20 = 96. A HORZSIZE of zero makes this float
        /// division return infinity, not throw.
        /// </summary>
        public static float DpiX(IntPtr hdc)
        {
            float refHorzSizeMM = 0;
            float horzSizeMM = 0;
            float factorX = 0;

            refHorzSizeMM = Convert.ToSingle(GetDeviceCaps(hdc, HORZRES));
            horzSizeMM = Convert.ToSingle(GetDeviceCaps(hdc, HORZSIZE)) / Values.MM_PER_INCH;
            factorX = refHorzSizeMM / horzSizeMM;
            return factorX;
        }

        /// <summary>
        /// Uses the vertical indices in the same way: 1080 pixels over 285.75 mm (11.25 inches)
        /// gives 96.
        /// </summary>
        public static float DpiY(IntPtr hdc)
        {
            float refVertSizeMM = 0;
            float vertSizeMM = 0;
            float factorY = 0;

            refVertSizeMM = Convert.ToSingle(GetDeviceCaps(hdc, VERTRES));
            vertSizeMM = Convert.ToSingle(GetDeviceCaps(hdc, VERTSIZE)) / Values.MM_PER_INCH;
            factorY = refVertSizeMM / vertSizeMM;
            return factorY;
        }

        /// <summary>
        /// Starting from Rectangle.Empty means the union always includes the origin. Screens at
        /// (-1920,0,1920,1080) and (0,0,2560,1440) give (-1920,0,4480,1440).
        /// </summary>
        public static Rectangle DesktopSize
        {
            get
            {
                Rectangle screenSize = Rectangle.Empty;

                Screen[] screens = Screen.AllScreens;
                foreach (Screen screen in screens)
                {
                    screenSize = Rectangle.Union(screenSize, screen.Bounds);
                }
                return screenSize;
            }
        }


    }
}
