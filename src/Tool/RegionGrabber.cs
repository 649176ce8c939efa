/*
 * Renders a control and its printable descendants into an IPixMap. Grab first fills a pixel buffer
 * with the background colour, laid out for the requested image type. Over a zeroed uint array it
 * lays a 32-bit premultiplied-ARGB bitmap that collects coverage. Each visible IPrint control is
 * then drawn, clipped and translated into that bitmap. In ShortGray mode, pixmap-capable controls
 * are drawn straight into the pixmap instead. PixelMerger.Stencil merges the result, and a
 * vertical scan is then rotated by 90 degrees. Dispose drops the control, and it also disposes the
 * control when this grabber owns it and the control has a handle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Constants = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Utils = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
    /// <summary>
    /// A convenience functions for grabbing bitmaps from WinForm controls
    /// 
    /// </summary>
    public class RegionGrabber : System.IDisposable
    {
        Control control;
        /// <summary>
        /// When true, Dispose disposes the control, and only if it has a handle.
        /// </summary>
        readonly bool isControlOwner;
        /// <summary>
        /// Disposal counter: only the call that raises it to 1 does the work.
        /// </summary>
        int disposed;

        /// <summary>
        ///     Creates a new RegionGrabber.
        ///     WARNING: This control CAN NOT be currently visible on a parent container!
        /// </summary>
        /// <param name="aControl">control to be grabbed</param>
        public RegionGrabber(Control aControl)
            : this(aControl, false)
        {
        }

        /// <summary>
        ///     Creates a new RegionGrabber.
        /// </summary>
        /// <param name="aControl">A control to be grabbed.</param>
        /// <param name="ownsControl">When true, control will be disposed by RegionGrabber.Dispose()</param>
        /// <note>
        /// WARNING: This control CAN NOT be currently visible on a parent container!
        /// </note>
        public RegionGrabber(Control aControl, bool ownsControl)
        {
            control = aControl;
            isControlOwner = ownsControl;
            // A null control throws ArgumentException, so every Grab can use control without
            // checking it.
            if (control == null)
            {
                throw new ArgumentException("control == null");
            }
        }

        public Control Control
        {
            get { return control; }
        }

        public IPixMap Grab(Constants.ImageType imageType, int depth, float dpiX, float dpiY, Color backColor)
        {
            // The default clip is the control's full Size, starting at its top-left corner.
            return Grab(imageType, depth, new Rectangle(Point.Empty, control.Size), dpiX, dpiY, backColor, false);
        }

        public IPixMap Grab(Constants.ImageType imageType, int depth, Rectangle clip, float dpiX, float dpiY, Color backColor)
        {
            return Grab(imageType, depth, clip, dpiX, dpiY, backColor, false);
        }

        public unsafe IPixMap Grab(Constants.ImageType imageType, int depth, Rectangle clip, float dpiX, float dpiY, Color backColor, bool verticalScan)
        {
            // Makes sure the control has a handle before its parts are asked to print.
            if (!control.Created)
            {
                control.CreateControl();
            }

            // One element per pixel, or three for the Byte3 layouts. A zero width or height makes
            // the Bitmap constructor below throw ArgumentException.
            int size = clip.Width * clip.Height;
            Pixel pixel = new Pixel(backColor);

            int bitsPerElement;
            int samplesPerPixel;
            Constants.SampleMode sampleMode;
            Array pixels;
            
            uint val;

            // The buffer starts out filled with the background colour in the layout of the image
            // type. The gray types use pixel.GetGray(depth), and IntRGB uses the packed
            // pixel.Value.
            switch (imageType)
            {
                case Constants.ImageType.ByteGray:
                    bitsPerElement = 8;
                    samplesPerPixel = 1;
                    sampleMode = Constants.SampleMode.Packed;
                    pixels = ArrayFactory.Create(typeof(byte), size);
                    val = pixel.GetGray(depth);
                    ArrayFactory.Fill((byte[])pixels, (byte)val);
                    break;
                case Constants.ImageType.ShortGray:
                    bitsPerElement = 16;
                    samplesPerPixel = 1;
                    sampleMode = Constants.SampleMode.Packed;
                    pixels = ArrayFactory.Create(typeof(System.UInt16), size);
                    val = pixel.GetGray(depth);
                    ArrayFactory.Fill((System.UInt16[])pixels, (System.UInt16)val);
                    break;
                case Constants.ImageType.IntRGB:
                    bitsPerElement = 32;
                    samplesPerPixel = 3;
                    sampleMode = Constants.SampleMode.Packed;
                    pixels = ArrayFactory.Create(typeof(uint), size);
                    val = pixel.Value;
                    ArrayFactory.Fill((uint[])pixels, val);
                    break;
                // For example, a 2 x 1 clip (size 2) gives R R G G B B.
                case Constants.ImageType.Byte3RGBBi:
                    bitsPerElement = 8;
                    samplesPerPixel = 3;
                    sampleMode = Constants.SampleMode.BandInterleaved;
                    pixels = ArrayFactory.Create(typeof(byte), size * 3);
                    // Whole planes: R, then G, then B.
                    for (int i = 0; i < size * 3; ++i)
                    {
                        ((byte[])pixels)[i] = i < size ? backColor.R : i < 2 * size ? backColor.G : backColor.B;
                    }
                    break;
                // The same 2 x 1 clip gives R G B R G B.
                case Constants.ImageType.Byte3RGBPi:
                    bitsPerElement = 8;
                    samplesPerPixel = 3;
                    sampleMode = Constants.SampleMode.PixelInterleaved;
                    pixels = ArrayFactory.Create(typeof(byte), size * 3);
                    for (int i = 0; i < size * 3; ++i)
                    {
                        ((byte[])pixels)[i] = i % 3 == 0 ? backColor.R : i % 3 == 1 ? backColor.G : backColor.B;
                    }
                    break;
                // Image types other than these five are not handled.
                default:
                    throw new System.NotImplementedException();
            }

            // The cell size is the millimetres of one pixel at dpiX, and the ratio is dpiX / dpiY.
            // For example, 96 by 72 dpi gives about 1.333.
            IPixMap dest = new PixMap(clip.Width, clip.Height, depth, bitsPerElement, samplesPerPixel, sampleMode, Resolution.PixelsToMillimeters(1, dpiX), dpiX / dpiY, pixels);


            // One uint per pixel, all zero, so pixels that no component draws stay fully
            // transparent in the coverage band.
            uint[] alpha = (uint[]) ArrayFactory.Create(typeof(uint), size);
            ArrayFactory.Fill(alpha, 0x00000000);

            // The array is pinned because the Bitmap below draws straight into its memory. The
            // stride is width * 4, one uint per row pixel.
            fixed (uint* alphaPtr = alpha)
            {
                // now define the alpha band
                Bitmap bm = new Bitmap(
                    clip.Width, 
                    clip.Height, 
                    clip.Width * 4, 
                    System.Drawing.Imaging.PixelFormat.Format32bppPArgb, 
                    (System.IntPtr)alphaPtr
                );

                // Gives the components the requested dpi when they draw into the bitmap.
                bm.SetResolution(dpiX, dpiY);

                // this allows us to draw into the DIB's alphaband
                Graphics graph = Graphics.FromImage(bm);

                // Components are drawn in list order, so later ones paint over earlier ones where
                // they overlap.
                IList<IPrint> printableComponents = GetPrintableAreas();

                if (printableComponents != null)
                {
                    foreach (IPrint printableComponent in printableComponents)
                    {
                        // The clip is moved into the component's coordinates and cut to its client
                        // area, then moved back and shifted to bitmap space. For example, clip
                        // (10,10,100,100) and a 200x50 component at (50,30) give r = (0,0,60,50)
                        // and r2 = (40,20,60,50).
                        Rectangle r = FormUtil.PointToClient(clip, control, (Control)printableComponent);

                        Rectangle rc = ((Control)printableComponent).ClientRectangle;
                        ClipUtil.ClipRectangleToRectangle(ref r, rc);
                        Rectangle r2 = FormUtil.PointToClient(r, (Control)printableComponent, control);

                        // shift to clip space
                        r2.X -= clip.X;
                        r2.Y -= clip.Y;

                        // Drawing outside the component's visible share of the clip is discarded.
                        graph.SetClip(r2);

                        // move targeted coords
                        Rectangle r4 = FormUtil.PointToClient(rc, (Control)printableComponent, control);
                        // r4's location is the component's client origin in bitmap coordinates. In
                        // the example above that is (40,20), so the component can draw in its own
                        // coordinates.
                        r4.X -= clip.X;
                        r4.Y -= clip.Y;
                        graph.TranslateTransform(r4.X, r4.Y);

                        // this Windows 32bit color backbuffer image may not be the primary surface's format
                        System.Windows.Forms.PaintEventArgs e = new System.Windows.Forms.PaintEventArgs(graph, r);
                        // A component entirely outside the clip ends up with an empty r and draws
                        // nothing. Its translation is still undone below.
                        if (r.Width > 0 && r.Height > 0)
                        {
                            // if remote control print ShortGray pixels
                            if (imageType == Constants.ImageType.ShortGray && printableComponent is IPrintPixMap)
                            {
                                // Only the exact ImageArea type skips the log. Subclasses and
                                // other IPrintPixMap types log the error and are printed into dest
                                // all the same.
                                if (printableComponent.GetType() == typeof(Zentevik.EvvaVex.Private.Viewing.Display.View.ImageArea))
                                {
                                    ((IPrintPixMap)printableComponent).Print(dest, imageType, r, r2.Location, backColor);
                                }
                                else
                                {
                                    Basic.Log.JLog.Error = "16 bit blending not supported yet";
                                    ((IPrintPixMap)printableComponent).Print(dest, imageType, r, r2.Location, backColor);
                                }
                            }
                            else
                            {
                                // Every other component draws into the coverage bitmap with
                                // software rendering, and receives r in its own coordinates.
                                Basic.RenderEventArgs re = new Basic.RenderEventArgs(e.Graphics, e.ClipRectangle, Constants.ViewMode.Software);
                                printableComponent.Print(re, backColor);
                            }
                        }

                        // set back targeted coords
                        graph.TranslateTransform(-r4.X, -r4.Y);
                    }
                }

                // merge alpha band with other bands, which need to match "backColor" so when stencil is applied, the pixmap is properly clipped
                PixelMerger.Stencil(imageType, depth, pixels, alpha, imageType == Constants.ImageType.ShortGray);
                // The coverage array is handed back to ArrayFactory once merged.
                ArrayFactory.ReUse(alpha);
            }

            // The grid has width and height swapped, and the cell height and the inverse ratio are
            // carried over. For example, a 100 x 40 grab becomes 40 x 100, and the ratio 1.333
            // becomes 0.75.
            if (verticalScan)
            {
                IPixMap create = new PixMap(clip.Height, clip.Width, depth, bitsPerElement, samplesPerPixel, sampleMode, ((IGrid)dest).CellHeight, 1f / ((IGrid)dest).CellSizeRatio, ArrayFactory.Create(dest.Pixels.GetType().GetElementType(), pixels.Length));
                // The rotation is by 90 degrees without mirroring, and the target starts at the
                // new grid's top-right pixel, (width − 1, 0).
                PixelOrientator.Orient(imageType, new Basic.Orientation(90, false), dest.Pixels, ((IGrid)dest).Size, new Rectangle(Point.Empty, ((IGrid)dest).Size), create.Pixels, ((IGrid)create).Size, new Point(((IGrid)create).Size.Width - 1, 0));
                ((System.IDisposable)dest).Dispose();
                // The unrotated pixmap is disposed and replaced by the rotated copy.
                dest = create;
            }

            return dest;
        }


        /// <summary>
        /// Return all controls in the control hierarchy which implement the IPrint interface
        /// </summary>
        /// <returns></returns>
        private IList<IPrint> GetPrintableAreas()
        {
            // The root control is listed first when it is printable itself, followed by its
            // printable descendants.
            IList all = FormUtil.FindAllChildren(control, typeof(IPrint));
            IList<IPrint> printableChildren = new List<IPrint>();
            if (IsPrintable(control))
            {
                printableChildren.Add(control as IPrint);
            }
            if (all != null)
            {
                foreach (Control c in all)
                {
                    if (IsPrintable(c))
                        printableChildren.Add(c as IPrint);
                }
            }
            return printableChildren;
        }

        private static bool IsPrintable(Control ctrl)
        {
            // A hidden control, or one that contains further IPrint controls, is left out, so with
            // nested IPrint controls only the inner ones are drawn. A PrsViewArea is the exception
            // and is drawn together with its children.
            return ctrl != null && ctrl.Visible && ctrl is IPrint && (!HasPrintableChildren(ctrl) || ctrl is Zentevik.EvvaVex.Private.Viewing.Display.View.PrsViewArea);
        }


        private static bool HasPrintableChildren(Control ctrl)
        {
            IList children = FormUtil.FindAllChildren(ctrl, typeof(IPrint));
            // Both a null list and an empty list count as having no printable children.
            return !Utils.IsNullOrEmpty(children);
        }

        #region IDispose

        public void Dispose()
        {
            Dispose(true);
        }

        protected bool IsDisposed
        {
            get { return disposed > 0; }
        }

        private void Dispose(bool disposing)
        {
            Basic.Log.JLog.Finalize = (disposing ? "Dispose " : "Finalize ") + Utils.Id(this);

            // Interlocked.Increment lets only one caller do the work, even when Dispose and the
            // finalizer run at the same time.
            if (Interlocked.Increment(ref disposed) == 1)
            {
                // dispose of control

                if (control != null)
                {
                    // A control without a handle is not disposed even when owned, nor is one from
                    // the finalizer; in every case the reference is dropped.
                    if (disposing && isControlOwner && control.IsHandleCreated)
                    {
                        try
                        {
                            // Invoke waits, so the control is disposed on its own UI thread before
                            // this method goes on.
                            if (control.InvokeRequired)
                            {
                                control.Invoke(new MethodInvoker(control.Dispose));
                            }
                            else
                            {
                                control.Dispose();
                            }
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                        catch (NullReferenceException ex)
                        {
                            // An ObjectDisposedException is ignored because the control is already
                            // gone. A NullReferenceException is only logged, and disposal carries
                            // on.
                            Basic.Log.JLog.Info = ex;
                        }
                    }
                    control = null;
                }

                if (disposing)
                {
                    // After an explicit Dispose the finalizer has nothing left to do.
                    System.GC.SuppressFinalize(this);
                }
            }
        }

        ~RegionGrabber()
        {
            Dispose(false);
        }

        #endregion
    }
}
