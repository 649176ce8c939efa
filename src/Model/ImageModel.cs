/*
 * Wraps a pixel map together with its image type, a unique id and plane geometry, and passes most
 * pixel and grid queries through to the pixmap. Callers bracket pixel work with Access and
 * DeAccess; a Dispose that arrives while the pixmap is accessed is delayed until the last
 * DeAccess. The image type is derived from the pixmap on first use if it was not given.
 * CreateBitmap copies 32-bit RGB pixels into a GDI+ bitmap. Two subclasses fill the pixmap from a
 * screen capture of a Windows Forms control or from a generated gray ramp.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Interfaces = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Pixmap = Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using IGrid = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces.IGrid;
using Platform = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Drawing = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Geom = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Constants = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model {
	using Codec = Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
	using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

	public class ImageModel : AbstractModel, IImageModel {
		protected internal Basic.Interfaces.IPixMap pixmap;
		protected internal Constants.ImageType imageType;
		protected string uid;
		/// <summary>
		/// Set when Dispose(true) is called while the pixmap is accessed; DeAccess then does the
		/// real dispose later.
		/// </summary>
		protected bool delayedDispose;

		#region Implementations

		System.Drawing.Rectangle regionOfInterest = System.Drawing.Rectangle.Empty;
		#endregion

		#region Properties
		public virtual string UID {
			get {
				// The id is built once and cached in uid; later changes to Resource do not update
				// it, and Equals and GetHashCode depend on it.
				if (uid == null) {
					if (Resource != null) {
						if (Resource is Codec.IUID) {
							uid = ((Codec.IUID) Resource).UID;
						} else {
							// Resources without their own UID get the class name plus the Id
							// string of the resource.
							uid = GetType().Name+Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(Resource);
						}
					} else {
						uid = GetType().Name+base.GetHashCode();
					}
				}
				return uid;
			}
		}

		public virtual string FrameOfReferenceUid {
			get {
				return null;
			}
			set {
			}
		}

		public override object Resource {
			get {
				return base.Resource;
			}
			set {
				// Null is allowed; any other value must implement ICodec or an ArgumentException
				// is thrown before the base is touched.
				if (value != null && ! (value is Codec.ICodec)) {
					throw new System.ArgumentException("resource must be ICodec");
				}
				base.Resource = value;
			}
		}

		///<summary>If imageType is still undefined, gets the pixmap
		///and derives imageType from pixmap characteristics.</summary>
		public virtual Constants.ImageType ImageType {
			get {
				lock (this) {
					if (imageType == Constants.ImageType.Undefined) {
						// PixMap must be read first, because when it builds the placeholder it
						// also sets imageType to ByteGray.
						Basic.Interfaces.IPixMap pixMap = PixMap; // got to get pixmap first!
						int nrOfSamples = pixMap.NrOfSamples;
						int bits = pixMap.BitsAllocated;
						// For example, 3 samples at 8 bits in band-interleaved mode give
						// Byte3RGBBi, any other 8-bit 3-sample mode gives Byte3RGBPi, and 1 sample
						// at 16 bits gives ShortGray; any other combination throws.
						if (nrOfSamples == 3) {
							if (bits == 32) {
								imageType = Constants.ImageType.IntRGB;
							} else if (bits == 8) {
								Constants.SampleMode sampleMode = pixMap.SampleMode;
								imageType = (sampleMode == Constants.SampleMode.BandInterleaved ?
									Constants.ImageType.Byte3RGBBi : Constants.ImageType.Byte3RGBPi);
							} else {
								throw new System.NotImplementedException("No imageType for PixMap");
							}
						} else if (nrOfSamples == 1) {
							if (bits == 8) {
								imageType = Constants.ImageType.ByteGray;
							} else if (bits == 16) {
								imageType = Constants.ImageType.ShortGray;
							}else {
								throw new System.NotImplementedException("No imageType for PixMap");
							}
						} else {
							throw new System.NotImplementedException("No imageType for PixMap samples:"+nrOfSamples+" bits"+bits);
						}
					}
					return imageType;
				}
			}
		}
		public System.Drawing.Rectangle RegionOfInterest {
			get {
				return regionOfInterest;
			}
			set {
				regionOfInterest = value;
			}
		}
		protected virtual Basic.Interfaces.IPixMap PixMap {
			get {
				lock (this) {
					// A missing pixmap is logged as an error and replaced by a small built-in gray
					// placeholder, so callers never get null here.
					if (pixmap == null) {
						JLog.Error = "image has no pixmap";
						pixmap = new Pixmap.PixMap(5,10,8,8,1,Constants.SampleMode.Packed,1.0f,1.0f,new byte[] {
							0,0,0,0,0,0,128,128,128,
							0,128,0,0,0,128,128,0,0,
							0,128,0,0,0,128,0,0,0,
							128,0,0,0,0,128,0,0,0,
							0,0,0,0,0,0,128,0,0,0,0,0,0,0});
						imageType = Constants.ImageType.ByteGray;
					}
					return pixmap;
				}
			}
		}

		public override string Name 
		{
			get 
			{
				try 
				{
					// An unnamed model falls back to the UID of its resource; a resource that is
					// not an IUID throws InvalidCastException, which is logged and shown as
					// "error".
					if (base.Name == null && Resource != null)
						return ((Codec.IUID)((Codec.ICodec)Resource)).UID;
				}
				catch (Exception x) 
				{
					JLog.Error = x;
					return "error";
				}
				return base.Name;
			}
			set 
			{
				base.Name = value;
			}
		}

		public virtual System.Array Pixels {
			get {
				return PixMap.Pixels;
			}
		}

		public virtual object Texture {
			get {
				return PixMap.Texture;
			}
		}

		public virtual System.Array GrabPixels {
			get {
				return PixMap.GrabPixels;
			}
		}
		public virtual object GrabTexture {
			get {
				return PixMap.GrabTexture;
			}
		}

		public virtual System.Drawing.Size Size {
			get {
				return ((Basic.Interfaces.IGrid)PixMap).Size;
			}
			set {
				((Basic.Interfaces.IGrid)PixMap).Size = value;
			}
		}

		public virtual int BitsStored {
			get {
				return PixMap.BitsStored;
			}
		}

		public virtual int BitsAllocated {
			get {
				return PixMap.BitsAllocated;
			}
		}

		public virtual int SampleDepth {
			get {
				return PixMap.SampleDepth;
			}
		}

		public virtual int NrOfSamples {
			get {
				return PixMap.NrOfSamples;
			}
		}

		public virtual Constants.SampleMode SampleMode
		{
            get {
                return PixMap.SampleMode;
            }
        }

		public virtual float CellWidth {
			get {
				return ((Basic.Interfaces.IGrid)PixMap).CellWidth;
			}
			set {
				((Basic.Interfaces.IGrid)PixMap).CellWidth = value;
			}
		}

		public virtual float CellHeight {
			get {
				return ((Basic.Interfaces.IGrid)PixMap).CellHeight;
			}
		}

		public virtual float CellSizeRatio {
			get {
				return ((Basic.Interfaces.IGrid)PixMap).CellSizeRatio;
			}
			set {
				((Basic.Interfaces.IGrid)PixMap).CellSizeRatio = value;
			}
		}

		public virtual float Thickness {
			get {
				// Without an image plane, thickness is 0 and the geometry points are
				// Point3F.Undefined.
				return (ImagePlane == null ? 0.0f :ImagePlane.Thickness);
			}
		}

		public virtual Geom.Point3F Origin {
			get {
				return (ImagePlane == null ? Geom.Point3F.Undefined : ImagePlane.Origin);
			}
		}

		public virtual Geom.Point3F AxisX {
			get {
				return (ImagePlane == null ? Geom.Point3F.Undefined : ImagePlane.AxisX);
			}
		}

		public virtual Geom.Point3F AxisY {
			get {
				return (ImagePlane == null ? Geom.Point3F.Undefined : ImagePlane.AxisY);
			}
		}

		public virtual Basic.Interfaces.IImagePlane ImagePlane {
			get;
			set;
		}

		#endregion

		public ImageModel()
		{
			imageType = Constants.ImageType.Undefined;
		}

		public ImageModel(Basic.Interfaces.IPixMap aPixMap,Constants.ImageType anImageType) {
			Init(aPixMap,anImageType);
		}

		#region Methods

		public virtual void Init(Basic.Interfaces.IPixMap aPixMap, Constants.ImageType anImageType) {
			pixmap = aPixMap;
			imageType = anImageType;
		}

		public virtual void Init(int aWidth, int aHeight, int aBitsStored, int aBitsAllocated, int aNrOfSamples,	Constants.SampleMode aSampleMode,float aCellWidth, float aCellSizeRatio, System.Array aPixels) {
			// This overload always throws; the model must be filled through the pixmap overload of
			// Init or a constructor.
			throw new System.NotImplementedException("ImageModel must be initialized with IImageModel.init()");
		}

		///<summary>Returns string with only Pixmap info.</summary>
		public override System.String ToString() {
			string pix = PixMap+"";
			return Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(this)+"\n"
				+ "["+pix+"]\n";
		}

        public virtual Pixel this[int y, int x] {
			get {
				return PixMap[y,x];
			}
			set {
				PixMap[y,x] = value;
			}
		}

		public virtual void Access() {
			lock (this) {
				// A disposed model is only logged here; the access call still reaches the pixmap.
				if (IsDisposed) {
					JLog.Error = "Accessing disposed model";
				}
				PixMap.Access();
			}
		}

		public virtual void DeAccess() {
			lock (this) {
				PixMap.DeAccess();
				// Completes a Dispose that was delayed while the pixmap was in use, once the last
				// access has been released.
				if (delayedDispose && ! PixMap.IsAccessed()) {
					delayedDispose = false;
					Dispose(true);
				}
			}
		}

		public virtual bool IsAccessed() {
			// Checks IsDisposed first so a disposed model reports false without asking the pixmap.
			return ! IsDisposed && PixMap.IsAccessed();
		}

		///<summary>Throws NotImplementedException if not IntRGB.</summary>
		public System.Drawing.Bitmap CreateBitmap(PixelFormat format) {
			// Checks the imageType field, not the ImageType property, so an undefined type is not
			// derived here.
			if (imageType != Constants.ImageType.IntRGB) {
				throw new System.NotImplementedException("Unsupported imageType:"+imageType);
			}
			// DontCare is mapped to premultiplied ARGB; only the two 32-bit formats are accepted.
			if (format.Equals(PixelFormat.DontCare)) {
				format = PixelFormat.Format32bppPArgb;
			} else if (!format.Equals(PixelFormat.Format32bppPArgb) &&
				!format.Equals(PixelFormat.Format32bppRgb)) {
				throw new System.NotImplementedException("Unsupported format:"+format);
			}

			System.Drawing.Size siz = this.Size;
			System.Drawing.Bitmap bitmap = new Bitmap(siz.Width, Size.Height, format);
			// Access keeps the pixmap from being disposed during the copy; the finally block
			// always releases it.
			Access();
			try {
				System.Array pixelArray = Pixels;
				System.Type arrayType = pixelArray.GetType();
				if(arrayType.Equals(typeof(uint[])))
                {
                    uint[] pixels = (pixelArray as uint[]);
                    unsafe
                    {
						System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
						System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(rect, System.Drawing.Imaging.ImageLockMode.WriteOnly, format);
                        uint* pixTgt = (uint*)bitmapData.Scan0;
                        // Copies all pixels in one run from Scan0; with 4 bytes per pixel, the
                        // source holds exactly width times height entries.
                        int n = pixels.Length;
                        fixed (uint* pixSrc = pixels)
                        {
                            uint* src = pixSrc;
                            for (int i = 0; i < n; i++)
                            {
                                *pixTgt++ = *src++;
                            }
                        }
                        bitmap.UnlockBits(bitmapData);
                    }
                }
                else {
					throw new System.InvalidCastException("Pixmap not supported.");
                }
			} finally {
				DeAccess();
			}
			// Resolution comes from the cell sizes, which PixelSizeInMillimetersToDpi converts
			// from millimeters to dots per inch.
			bitmap.SetResolution(((float)Geom.Resolution.PixelSizeInMillimetersToDpi(this.CellWidth)), ((float)Geom.Resolution.PixelSizeInMillimetersToDpi(this.CellHeight)));
			return bitmap;
		}

		public override object DeepClone() {
			ImageModel m = (base.DeepClone() as ImageModel);
			// The pixmap is deep-cloned so the copy does not share pixel data with this model, and
			// the clone starts with no pending delayed dispose.
			if (pixmap != null) {
				m.pixmap = (pixmap as Pixmap.PixMap).DeepClone() as Basic.Interfaces.IPixMap;
				m.delayedDispose = false;
			}
			return m;
		}

		public override bool Equals(object obj) {
			return (obj is ImageModel && Compare.Equals(((ImageModel)obj).UID,UID));
		}

		public override int GetHashCode() {
			return UID.GetHashCode();
		}

		protected override void Dispose(bool disposing) {
			lock(this) {
				// While accessed, a disposing call only marks the dispose as pending; DeAccess
				// finishes it later.
				if (disposing && IsAccessed()) {
					delayedDispose = true;
				} else {
					Disposing = true;
					if (pixmap != null) {
						(pixmap as System.IDisposable).Dispose();
						pixmap = null;
					}
					base.Dispose(disposing);
				}
			}
		}
		#endregion
	}


	/// <summary>
	/// Builds an IntRGB image from a screen capture of a Windows Forms control.
	/// </summary>
	public class ControlImageModel : ImageModel {
		public override Constants.ImageType ImageType {
			get {
				return Constants.ImageType.IntRGB;
			}
		}

        public ControlImageModel(System.Windows.Forms.Control component)
		{
			if (component == null) {
				throw new System.ArgumentException("undefined component");
			}
			// precondition: to get a bitmap of a gdi+ component
			Bitmap bitmap = Platform.GDIControl.CaptureBitBlt(component);
			// If the capture fails, a 1024 by 1024 text image carrying the error message and the
			// control id is used instead.
			if (bitmap == null) {
				bitmap = new Basic.TextImageGenerator("Error Capturing Bitmap for:"+Zentevik.EvvaVex.Private.Viewing.Display.Basic.Utils.Id(component),new System.Drawing.Size(1024,1024)).Bitmap;
			}

			Size size = bitmap.Size;
			// Grabs the bitmap as premultiplied 32-bit ARGB and wraps it as a packed 3-sample
			// pixmap.
			pixmap = new Pixmap.PixMap(size.Width, size.Height, 24, 32, 3, Constants.SampleMode.Packed,
				1.0f, 1.0f, new Grab.BitmapGrabber(bitmap, PixelFormat.Format32bppPArgb).Pixels);
			imageType = Constants.ImageType.IntRGB;
		}
		
		protected internal virtual Bitmap CreateBitmap(System.Windows.Forms.Control component) {
			Size size = component.Size;
			// Creates a canvas of the control's size, fills it with the control's back color and
			// refreshes the control; the canvas is returned to the caller.
			Bitmap canvas = new Bitmap(size.Width,size.Height,component.CreateGraphics());
			System.Drawing.Graphics graphics = Graphics.FromImage(canvas);
			graphics.SetClip(new System.Drawing.Rectangle(0,0,size.Width,size.Height));
			graphics.FillRectangle(Drawing.DrawUtil.CreateBrush(component.BackColor),0,0,size.Width,size.Height);
			component.Refresh();
			graphics.Dispose();
			return canvas;
		}
	}


	public class DebugImageModel : ImageModel {
        public DebugImageModel() : this(5, 5)
        {
		}

		/// <summary>
		/// Fills a gray ramp where each pixel is (x + y) * 255 / (width - 1), taken modulo 255; in
		/// the default 5 by 5 image, pixel (1, 1) gets 127.
		/// </summary>
		public DebugImageModel(int width,int height) {
			byte[] pixels = new byte[width*height];
			for (int y = 0;y < height;y++) {
				for (int x = 0;x < width ;x++) {
					pixels[y*width+x] = (byte) ((x+y)*255/(width-1)%255);
				}
			}
			pixmap = new Pixmap.PixMap(width, height, 8, 8, 1, Constants.SampleMode.Packed, 1.0f, 1.0f, pixels);
			imageType = Constants.ImageType.ByteGray;
		}
	}
}
