/*
 * Drives a visual stress run of the view area by building noise images with overlay graphics and
 * repainting them in one shared window. Execute runs Test once in Direct3D mode when the display
 * reports support, then in software mode with ipp off and with ipp on. Test runs the gray, RGB and
 * fusion suites twice, first with image sides from 1 to 9 and then from 1022 to 1026. Each suite
 * resizes the window over a grid of client sizes, and for each size walks image sizes from
 * InitColumnsAndRows through NextColumnsAndRows. The form and view area fields are shared state
 * guarded by lock(this), and a ViewArea takes the viewMode in force only when CreateViewForm
 * builds a new one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.DirectX;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pattern;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.View;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Test {
    /// <summary>
    /// Test of display components [model and view]
    /// </summary>
    public class DisplayTest : AbstractTest {
        /// <summary>
        /// Bounds of the window's client width and height. With the step of 207 used by the suites,
        /// the loops visit 99 and 306 only, because 306 + 207 = 513 is past 511, giving four window
        /// sizes per suite.
        /// </summary>
        private const int minDisplayDimension = 99;
        private const int maxDisplayDimension = 511;

        /// <summary>
        /// Both are null between DisposeViewForm and the next CreateViewForm. They are replaced
        /// together, so a new view area always belongs to a new form.
        /// </summary>
        private ViewArea viewArea;
        private Form viewForm;

        /// <summary>
        /// The current image width and height stepped by NextColumnsAndRows. The minimum and
        /// maximum bounds below limit both columns and rows, despite their names.
        /// </summary>
        private int imageColumns;
        private int imageRows;
        private int minimumImageRows;
        private int maximumImageRows;

        /// <summary>
        /// Gets the ViewForm to work in.
        /// </summary>
        public override Form Owner {
            // Uses double-checked creation: only when no owner is set does it lock, build a 99 by
            // 99 view form if none exists, and make that form the owner.
            get {
                if (base.Owner == null) {
                    lock (this) {
                        if (viewForm == null) {
                            CreateViewForm(minDisplayDimension, minDisplayDimension);
                        }
                        Owner = viewForm;
                    }
                }
                return base.Owner;
            }
            set { base.Owner = value; }
        }

        /// <summary>
        /// Read only by CreateViewForm when it creates a ViewArea. Changing it takes effect after
        /// the current form has been disposed.
        /// </summary>
        private ViewMode viewMode = ViewMode.Software;

        /// <summary>
        /// Creates an instance of the display test.
        /// </summary>
        public DisplayTest() : base(null, false) {
        }
        /// <summary>
        /// Runs the display test in all available view modes.
        /// </summary>
        /// <param name="pass">the current pass</param>
        protected override void Execute(int pass) {
            if (Hardware.Display.SupportsDirect3D) {
                Report = "Start Test Direct3D Configurations";
                Report = "End Test Direct3D Configurations";

                Report = "Start Test Direct3D mode with ipp";
                // Direct3D runs with the default adapter configuration. The mode is set before
                // Test so the next new form and view area are built for Direct3D.
                DxDevice.AdapterConfiguration = DeviceConfig.DefaultAdapterConfig;
                viewMode = ViewMode.Direct3D;
                Test();
                Report = "End Test Direct3D mode with ipp";
            }

            Report = "Start Test pure software mode";
            // Clearing the adapter configuration and disabling ipp together gives the
            // software-only run. Both runs below use ViewMode.Software and differ only in the ipp
            // flag.
            DxDevice.AdapterConfiguration = null;
            IppWrapper.Enabled = false;
            viewMode = ViewMode.Software;
            Test();
            Report = "End Test pure software mode";

            Report = "Start Test software mode with ipp";
            // The flag stays enabled after Execute returns, so later passes again start from this
            // state until the next software-only run disables it.
            IppWrapper.Enabled = true;
            viewMode = ViewMode.Software;
            Test();
            Report = "End Test software mode with ipp";
        }

        private void TestD3DConfigurations() {
            int adapterCount = DeviceConfig.AdapterCount;
            AdapterConfig[] config = new AdapterConfig[adapterCount];
            for (int i = 0; i < 10; i++) {
                try {
                    for (int j = 0; j < adapterCount; j++) {
                        config[j] = AdapterConfig.Windowed;
                    }
                    TestD3DConfiguration(config);
                    for (int j = 0; j < adapterCount; j++) {
                        config[j] = AdapterConfig.FullScreen;
                    }
                    TestD3DConfiguration(config);
                    for (int j = 0; j < adapterCount; j++) {
                        config[j] = ((j & 1) == 0) ? AdapterConfig.FullScreen : AdapterConfig.Empty;
                    }
                    TestD3DConfiguration(config);
                    DxDevice.AdapterConfiguration = null;
                } catch {
                    Report = "TestDirect3DConfigurations failed at iteration:" + i;
                    string msg = "";
                    for (int j = 0; j < adapterCount; j++) {
                        msg = msg + "\n" + config[j];
                    }
                    Report = "AdapterConfiguration:" + msg;
                    throw;
                }
            }
        }

        private void TestD3DConfiguration(AdapterConfig[] config) {
            config[0] = AdapterConfig.Empty;
            DxDevice.AdapterConfiguration = config;
            IImageModel img = CreateTestImage(ImageType.ShortGray, 12, 16, new Size(256, 256));
            IPresentationModel pres = CreatePresentation();
            for (int j = 0; j < config.Length; j++) {
                Screen scr = DeviceConfig.AdapterToScreen(j);
                CreateViewForm(scr.Bounds.Width, scr.Bounds.Height);
                viewForm.Location = scr.Bounds.Location;
                viewForm.ShowIcon = false;
                viewForm.Margin = new Padding(0, 0, 0, 0);
                viewForm.MinimizeBox = false;
                viewForm.MaximizeBox = false;
                viewForm.ControlBox = false;
                viewForm.SizeGripStyle = SizeGripStyle.Hide;
                viewForm.FormBorderStyle = FormBorderStyle.None;
                viewArea.Init(img, pres);
                viewArea.Refresh();
                Utils.Sleep(60);
                DisposeViewForm();
            }
            img.Dispose();
        }

        private void Test() {
            // The small range covers tiny and odd rasters, and the second range covers sizes
            // around 1024 on both sides. Each range runs the full set of suites.
            minimumImageRows = 1;
            maximumImageRows = 9;
            TestGray();
            TestRGB();
            TestFusion();
            minimumImageRows = 1022;
            maximumImageRows = 1026;
            TestGray();
            TestRGB();
            TestFusion();
        }

        private void TestGray() {
            // Outer loop sets the client height and inner loop the width. The form is reused and
            // resized between cases, and it is disposed only after the last one.
            for (int i = minDisplayDimension; i <= maxDisplayDimension; i += 207) {
                for (int j = minDisplayDimension; j <= maxDisplayDimension; j += 207) {
                    CreateViewForm(j, i);
                    RunCaseGray();
                }
            }
            DisposeViewForm();
        }

        private void TestRGB() {
            for (int i = minDisplayDimension; i <= maxDisplayDimension; i += 207) {
                for (int j = minDisplayDimension; j <= maxDisplayDimension; j += 207) {
                    CreateViewForm(j, i);
                    // Each format walks its own full sequence of image sizes in the same window
                    // size before the next format starts.
                    RunCaseRGB565();
                    RunCaseIntRGB();
                    RunCaseRGBPi();
                    RunCaseRGBBi();
                }
            }
            DisposeViewForm();
        }

        private void TestFusion() {
            // Fusion is skipped entirely unless Trash.Enabled is set. BlendControl stays disabled
            // for the whole suite and is switched back on only after the form is disposed.
            if (!Trash.Enabled) {
                return;
            }
            BlendControl.Enabled = false;
            for (int i = minDisplayDimension; i <= maxDisplayDimension; i += 207) {
                for (int j = minDisplayDimension; j <= maxDisplayDimension; j += 207) {
                    CreateViewForm(j, i);
                    RunFusionTest();
                }
            }
            DisposeViewForm();
            BlendControl.Enabled = true;
        }

        private void RunCaseGray() {
            // bitsAllocated takes 8 and 16. bitsStored runs from 8 in steps of 2 up to
            // bitsAllocated, so this yields the pairs 8/8, 8/16, 10/16, 12/16, 14/16 and 16/16.
            for (int bitsAllocated = 8; bitsAllocated <= 16; bitsAllocated += 8) {
                for (int bitsStored = 8; bitsStored <= Math.Min(bitsAllocated, 16); bitsStored += 2) {
                    InitColumnsAndRows();
                    do {
                        // A hidden or closed form ends the whole method, not just this size, so
                        // the remaining bit depths are skipped as well.
                        if (!viewForm.Visible) {
                            return;
                        }
                        Size size = new Size(imageColumns, imageRows);
                        // Eight allocated bits select byte samples, and 16 select ushort samples.
                        IImageModel img = CreateTestImage(bitsAllocated > 8 ? ImageType.ShortGray : ImageType.ByteGray,
                                bitsStored, bitsAllocated, size);
                        viewArea.Init(img, CreatePresentation());
                        // Invalidate(true) marks the child view area as well, and Refresh repaints
                        // at once. The presentation sweep then runs on the image just shown.
                        viewForm.Invalidate(true);
                        viewForm.Refresh();
                        RunPresentationTest();
                    } while (NextColumnsAndRows());
                }
            }
        }

        private void RunCaseIntRGB() {
            InitColumnsAndRows();
            do {
                if (!viewForm.Visible) {
                    return;
                }
                Size size = new Size(imageColumns, imageRows);
                // 24 stored bits in a 32-bit word give noise values up to 2^24 - 1 = 16777215.
                IImageModel img = CreateTestImage(ImageType.IntRGB, 24, 32, size);
                viewArea.Init(img, CreatePresentation());
                viewForm.Invalidate(true);
                viewForm.Refresh();
                RunPresentationTest();
            } while (NextColumnsAndRows());
        }

        private void RunCaseRGBPi() {
            InitColumnsAndRows();
            do {
                if (!viewForm.Visible) {
                    return;
                }
                Size size = new Size(imageColumns, imageRows);
                // The pixel-interleaved and band-interleaved cases below differ only in the sample
                // mode CreateTestImage passes to the pixmap.
                IImageModel img = CreateTestImage(ImageType.Byte3RGBPi, 8, 8, size);
                viewArea.Init(img, CreatePresentation());
                viewForm.Invalidate(true);
                viewForm.Refresh();
                RunPresentationTest();
            } while (NextColumnsAndRows());
        }

        private void RunCaseRGBBi() {
            InitColumnsAndRows();
            do {
                if (!viewForm.Visible) {
                    return;
                }
                Size size = new Size(imageColumns, imageRows);
                IImageModel img = CreateTestImage(ImageType.Byte3RGBBi, 8, 8, size);
                viewArea.Init(img, CreatePresentation());
                viewForm.Invalidate(true);
                viewForm.Refresh();
                RunPresentationTest();
            } while (NextColumnsAndRows());
        }

        private void RunCaseRGB565() {
            InitColumnsAndRows();
            do {
                if (!viewForm.Visible) {
                    return;
                }
                Size size = new Size(imageColumns, imageRows);
                // The noise limit for 16 stored bits is 65535, so all 16 bits of each RGB565 word
                // vary.
                IImageModel img = CreateTestImage(ImageType.RGB565, 16, 16, size);
                viewArea.Init(img, CreatePresentation());
                viewForm.Invalidate(true);
                viewForm.Refresh();
                RunPresentationTest();
            } while (NextColumnsAndRows());
        }

        private void RunPresentationTest() {
            // Works on the presentation model the view area currently uses, so the changes below
            // act on the image just loaded.
            IPresentationModel pres = viewArea.GetPresentationModel(null);
            // Zoom runs 0.33, 0.693, 1.455, 3.056 and 6.418. The next value, about 13.48, ends the
            // loop, so each image gets five repaints.
            for (float zoom = 0.33f; zoom < 7; zoom *= 2.1f) {
                ((INotifier)pres).State = NotifierState.Disabled;
                // Notification is switched off around the batch of transformation changes and
                // switched back on afterwards. Refresh then paints the combined result once per
                // step.
                pres.Transformation.ZoomFactor = zoom;
                pres.Transformation.FitSize = new SizeF(zoom, zoom);
                // Cycles the interpolation method. Bi-replicate moves to method 2, bilinear moves
                // to method 3, and any other method moves to 1. The image is also rotated a
                // quarter turn clockwise at every step.
                if (pres.Transformation.InterpolationMethod.IsBiReplicate) {
                    pres.Transformation.InterpolationMethod = new InterpolationMethod(2);
                } else if (pres.Transformation.InterpolationMethod.IsBiLinear) {
                    pres.Transformation.InterpolationMethod = new InterpolationMethod(3);
                } else {
                    pres.Transformation.InterpolationMethod = new InterpolationMethod(1);
                }
                pres.Transformation.RotateClockwise();
                ((INotifier)pres).State = NotifierState.Enabled;
                viewArea.Refresh();
            }
        }

        /// <summary>
        /// Steps through the cycle 0 to 0.7 to 1.0 and back to 0. Any value below 0.6 maps to 0.7,
        /// any value from 0.6 up to but not including 0.9 maps to 1.0, and the rest map to 0.
        /// </summary>
        private static float NextAlpha(float alpha) {
            if (alpha < 0.6f) {
                return 0.7f;
            }
            if (alpha < 0.9f) {
                return 1.0f;
            }
            return 0.0f;
        }

        private void RunFusionTest() {
            Color ck = Color.Empty;
            float alpha = 0;
            // The six bit-depth pairs match RunCaseGray. Starting from alpha 0 and an empty key,
            // the pairs get alpha 0.7, 1.0, 0, 0.7, 1.0, 0, and the color key alternates between
            // blue and empty.
            for (int bitsAllocated = 8; bitsAllocated <= 16; bitsAllocated += 8) {
                for (int bitsStored = 8; bitsStored <= Math.Min(bitsAllocated, 16); bitsStored += 2) {
                    ck = ck.IsEmpty ? Color.Blue : Color.Empty;
                    alpha = NextAlpha(alpha);
                    InitColumnsAndRows();
                    do {
                        if (!viewForm.Visible) {
                            return;
                        }
                        Size size = new Size(imageColumns, imageRows);
                        IImageModel img = CreateTestImage(bitsAllocated > 8 ? ImageType.ShortGray : ImageType.ByteGray,
                                bitsStored, bitsAllocated, size);
                        // The overlay image has the same type, depth and size as the base image,
                        // so the two rasters line up pixel for pixel.
                        IImageModel blendImg = CreateTestImage(bitsAllocated > 8 ? ImageType.ShortGray : ImageType.ByteGray,
                                bitsStored, bitsAllocated, size);
                        IPresentationModel pres = CreatePresentation();
                        BlendModel blending = new BlendModel();
                        // The first presentation is marked as the underlying layer. The second is
                        // the overlay that carries this pass's alpha and color key.
                        blending.Underlying = ThreeState.True;
                        pres.Blending = blending;
                        IPresentationModel blendPres = CreatePresentation();
                        BlendModel blendBlending = new BlendModel();
                        blendBlending.Underlying = ThreeState.False;
                        blendBlending.Alpha = alpha;
                        blendBlending.ColorKey = ck;
                        blendPres.Blending = blendBlending;
                        // The lookup table runs from yellow to blue, with the top tenth of the
                        // scale pinned to blue. Combined with the blue color key, the brightest
                        // overlay pixels are keyed out on alternate passes.
                        ColorScale colorScale = new ColorScale(Color.Yellow, Color.Blue);
                        colorScale[0.9f] = Color.Blue;
                        colorScale[1.0f] = Color.Blue;
                        blendPres.Lut.ColorScale = colorScale;
                        // The three arrays are matched by position: each image goes with its
                        // presentation and label.
                        viewArea.Init(new[] { img, blendImg }, new[] { pres, blendPres }, new[] { "A", "B" });
                        viewForm.Invalidate(true);
                        viewForm.Refresh();
                        Utils.Sleep(30);
                    } while (NextColumnsAndRows());
                }
            }
        }

        private static IImageModel CreateTestImage(ImageType imageType, int bitsStored, int bitsAllocated, Size size) {
            // The aspect ratio is width over height, for example 9 by 2 gives 4.5. It is passed to
            // the pixmap together with a pixel size of 1.
            float aspectRatio = (float)size.Width / (float)size.Height;
            int samplesPerPixel;
            SampleMode sampleMode;
            Array data;
            IPixMap pixmap;
            IImageModel img;
            switch (imageType) {
                case ImageType.ByteGray:
                    // The noise is capped at the largest value the stored bits can hold. For
                    // example, 12 stored bits give (1 << 12) - 1 = 4095.
                    data = PatternFactory.CreateNoise(typeof(byte[]), size.Width, size.Height, (1u << bitsStored) - 1);
                    samplesPerPixel = 1;
                    sampleMode = SampleMode.Packed;
                    break;
                case ImageType.ShortGray:
                    data = PatternFactory.CreateNoise(typeof(ushort[]), size.Width, size.Height, (1u << bitsStored) - 1);
                    samplesPerPixel = 1;
                    sampleMode = SampleMode.Packed;
                    break;
                case ImageType.IntRGB:
                    data = PatternFactory.CreateNoise(typeof(uint[]), size.Width, size.Height, (1u << bitsStored) - 1);
                    samplesPerPixel = 3;
                    sampleMode = SampleMode.Packed;
                    break;
                case ImageType.RGB565:
                    data = PatternFactory.CreateNoise(typeof(ushort[]), size.Width, size.Height, (1u << bitsStored) - 1);
                    samplesPerPixel = 3;
                    sampleMode = SampleMode.Packed;
                    break;
                case ImageType.Byte3RGBPi:
                    // Byte images with three samples per pixel request three times the rows, so
                    // the buffer holds width × height × 3 bytes.
                    data = PatternFactory.CreateNoise(typeof(byte[]), size.Width, size.Height * 3, (1u << bitsStored) - 1);
                    samplesPerPixel = 3;
                    sampleMode = SampleMode.PixelInterleaved;
                    break;
                case ImageType.Byte3RGBBi:
                    data = PatternFactory.CreateNoise(typeof(byte[]), size.Width, size.Height * 3, (1u << bitsStored) - 1);
                    samplesPerPixel = 3;
                    sampleMode = SampleMode.BandInterleaved;
                    break;
                default:
                    // Any image type without a case here is rejected, and the pixmap is built only
                    // for the listed formats.
                    throw new ArgumentOutOfRangeException("imageType");
            }
            pixmap = new PixMap(size.Width, size.Height, bitsStored, bitsAllocated, samplesPerPixel, sampleMode, 1f, aspectRatio, data);
            img = new ImageModel();
            img.Init(pixmap, imageType);
            return img;
        }

        /// <summary>
        /// Each call builds a fresh presentation with one overlay layer and random colors. Every
        /// test image is therefore drawn with a different color set.
        /// </summary>
        private static IPresentationModel CreatePresentation() {
            IPresentationModel pres = new PresentationModel();
            pres.Gfx = new GfxModel();
            IGfxLayerModel gfx = new GfxLayerModel();
            gfx.Color = ColorUtils.RandomColor;
            gfx.Name = "Test";
            // The layer is stored in the gfx model under 200, the same key on every call.
            pres.Gfx.Put(gfx, 200);
            // With ImageRelative set, coordinates are fractions of the image. The text box spans
            // 0.2 to 0.8 across and 0.5 to 0.8 down.
            GfxTextBoxModel text = new GfxTextBoxModel(new PointF(0.2f, 0.5f), new PointF(0.8f, 0.8f));
            text.ImageRelative = true;
            text.Text = "Test\nImage";
            text.Color = ColorUtils.RandomColor;
            gfx.AddChild(text);
            // The line runs corner to corner, from (0,0) to (1,1) in image-relative units.
            GfxLineModel line = new GfxLineModel(new PointF(0.0f, 0.0f), new PointF(1.0f, 1.0f));
            line.ImageRelative = true;
            line.LineWidth = 4.0f;
            line.Color = ColorUtils.RandomColor;
            gfx.AddChild(line);
            // The four points are the midpoints of the left, right, top and bottom edges in
            // image-relative units. The ellipse therefore touches all four sides of the image.
            GfxEllipseModel ellipse = new GfxEllipseModel(new PointF(0.0f, 0.5f), new PointF(1.0f, 0.5f),
                    new PointF(0.5f, 0.0f), new PointF(0.5f, 1.0f));
            ellipse.ImageRelative = true;
            ellipse.LineWidth = 1.0f;
            ellipse.Color = ColorUtils.RandomColor;
            gfx.AddChild(ellipse);
            return pres;
        }

        /// <summary>
        /// Takes the same lock as CreateViewForm and the Owner getter. Clearing both fields makes
        /// the next CreateViewForm build a new form and a new view area with the current viewMode.
        /// </summary>
        private void DisposeViewForm() {
            lock (this) {
                if (viewForm != null) {
                    viewForm.Visible = false;
                    viewForm.Dispose();
                    viewForm = null;
                    viewArea = null;
                }
            }
        }

        private void CreateViewForm(int displayWidth, int displayHeight) {
            lock (this) {
                if (viewForm != null) {
                    // When a form already exists, it is only resized and shown again. Update
                    // followed by Refresh paints it synchronously, and the short sleep lets the
                    // new size settle before the next case.
                    viewForm.ClientSize = new Size(displayWidth, displayHeight);
                    viewForm.Visible = true;
                    viewForm.Invalidate(true);
                    viewForm.Update();
                    viewForm.Refresh();
                    Utils.Sleep(10);
                } else {
                    viewForm = new EasyForm();
                    viewForm.Text = "DisplayTest";
                    viewForm.TopMost = true;
                    // The view area is built with the viewMode in force now and fills the whole
                    // client area. The client size is set before Show, so the form first appears
                    // at the requested size.
                    viewArea = new ViewArea(viewMode);
                    viewArea.Dock = DockStyle.Fill;
                    viewForm.Controls.Add(viewArea);
                    viewForm.ClientSize = new Size(displayWidth, displayHeight);
                    viewForm.Show();
                }
                // TopMost is set again after either branch, so a reused form stays in front as
                // well.
                viewForm.TopMost = true;
            }
        }

        private void InitColumnsAndRows() {
            // Every size walk starts from a square image with both sides at the maximum.
            imageColumns = imageRows = maximumImageRows;
        }

        private bool NextColumnsAndRows() {
            // Columns shrink first. After columns reach the minimum, rows take one step and
            // columns reset to the maximum, so all column and row combinations are produced. For 1
            // to 9, each side takes the values 9, 2 and 1, which gives nine images.
            if (imageColumns > minimumImageRows) {
                // Images with odd raster dimension should also be tested.
                // There is a special case that may be not covered otherwise.
                bool isOdd = ((imageColumns & 1) != 0);
                // Divides by three, clamps to the minimum, then flips the low bit so the parity
                // changes. For example, 9 becomes 3 and then 2, and 1026 becomes 1022 after
                // clamping and then 1023.
                imageColumns = Math.Max(imageColumns / 3, minimumImageRows);
                if (isOdd) {
                    imageColumns &= (~1);
                }
                else {
                    imageColumns |= 1;
                }
                // Clearing the low bit can drop below an odd minimum, so the value is clamped once
                // more.
                if (imageColumns < minimumImageRows) {
                    imageColumns = minimumImageRows;
                }
            } else if (imageRows != minimumImageRows) {
                imageColumns = maximumImageRows;
                // Images with odd raster dimension should also be tested.
                // There is a special case that may be not covered otherwise.
                bool isOdd = ((imageRows & 1) != 0);
                // Rows step in the same way as columns: divide by three, clamp, and flip parity.
                // For 1022 to 1026 this gives 1026, 1023 and 1022.
                imageRows = Math.Max(imageRows / 3, minimumImageRows);
                if (isOdd) {
                    imageRows &= (~1);
                }
                else {
                    imageRows |= 1;
                }
                if (imageRows < minimumImageRows) {
                    imageRows = minimumImageRows;
                }
            } else {
                // Both sides are at the minimum, so the walk ends and the caller's do-while loop
                // stops after the smallest image has been shown.
                return false;
            }
            return true;
        }

    }
}
