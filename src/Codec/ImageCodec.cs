using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Grab;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Codec
{
	/// <summary>
	/// A codec instance that represent image files.
	/// </summary>
	public class ImageCodec : AbstractCodec, IDisposable
	{
		private Size size;

		private int format;

		/// <summary>
		/// Cache key for the image loaded from a file; it stays null when the resource is a Bitmap.
		/// </summary>
		private string imageTrashKey;

		private WeakReference imageGrabberReference;
		
		private bool disposed;

		/// <summary>
		/// Cache key of the image file.
		/// </summary>
		private string ImageTrashKey
		{
			get
			{
				// && binds tighter than ||, so a null key is always rebuilt and an empty key only
				// when a resource is set.
				if(imageTrashKey == null || imageTrashKey.Length <= 0 && resource!=null)
				{
					if(resource is Uri) 
					{
						Uri urlTemp = (Uri)resource;
						imageTrashKey = urlTemp.ToString();
					}
				}
				return imageTrashKey;
			}
		}

		/// <summary>
		/// The unique id of the image.
		/// </summary>
		public override string UID
		{
			get
			{
				string id=null;
				if (resource != null) 
				{
					if (resource is IUID) 
					{
						id=((IUID)resource).UID;
					}
					else if (resource is Uri)
					{
						id=((Uri)resource).ToString();
					}
					else if(resource is System.Drawing.Bitmap)
					{
						id=Utils.Id(resource);
					}
				}
				// Falls back to the instance's own id, so a codec without a usable resource still
				// gets a UID; the type name is always put in front.
				if (id == null) id=Utils.Id(this);
				id=this.GetType().Name+id;
				return id;
			}
		}

		/// <summary>
		/// Image size of the pixmap.
		/// </summary>
		/// <remarks>
		/// The size is derived from image size of the source image file.
		/// </remarks>
		/// <returns>size of image</returns>
		public override Size Size
		{
			get
			{ 
				lock (this)
				{
					// An empty size means not yet read; a failed load clears Ok and leaves it
					// empty, so the next read tries again.
					if (this.size.IsEmpty) 
					{
						Bitmap image=Image;
						if (image!=null) 
						{
							int w=image.Width;
							int h=image.Height;
							this.size=new Size(w,h);
						}
						else 
						{
							Ok=false;
						}
					}
					return this.size; 
				}
			}
			set
			{
				
			}
		}

		/// <summary>
		/// Always returns 32. (no method to get it)
		/// </summary>
		/// <returns></returns>
		public override int BitsAllocated
		{
			get
			{
				return 32;
			}
			set
			{

			}
		}

		/// <summary>
		/// Always returns 24.
		/// </summary>
		/// <returns></returns>
		public override int BitsStored
		{
			get
			{
				return 24;
			}
			set
			{

			}
		}

		/// <summary>
		/// Always returns 23.
		/// </summary>
		/// <returns></returns>
		public override int HighBit
		{
			get
			{
				return 23;
			}
			set
			{

			}
		}

		/// <summary>
		/// Always returns 3.
		/// </summary>
		/// <returns></returns>
		public override int SamplesPerPixel
		{
			get
			{
				return 3;
			}
			set
			{

			}
		}

		/// <summary>
		/// Returns the ratio of the spacing, or 1 if the spacing is unknown.
		/// </summary>
		/// <returns></returns>
		public override double PixelAspectRatio
		{
			get
			{
				double[] space = Spacing;
				if (space != null) 
				{
					// Gives vertical over horizontal spacing; it follows Spacing's order of
					// vertical first, then horizontal.
					return space[0]/space[1];
				}
				return 1.0d;
			}
			set
			{

			}
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		/// <returns></returns>
		public override bool BandInterleaved
		{
			get
			{
				return false;
			}
			set
			{

			}
		}

		/// <summary>
		/// Returns the pixel size derived from the image resolution, or null if there is no image or
		/// no resolution.
		/// </summary>
		/// <returns>size in mm</returns>
		public override double[] Spacing
		{
			get
			{
				double[] spacing = null;
				Bitmap image=this.Image;
				// Mono's GDI+ gives 0 dpi for a file that stores no resolution (Windows gives 96);
				// the spacing is then unknown.
				if (image!=null && image.HorizontalResolution>0 && image.VerticalResolution>0) 
				{
					// Vertical resolution first and horizontal second, so index 0 is row spacing
					// and index 1 is column spacing.
					spacing = new double[] { Basic.Geom.Resolution.DpiToPixelSizeInMillimeters(image.VerticalResolution),
											 Basic.Geom.Resolution.DpiToPixelSizeInMillimeters(image.HorizontalResolution) 
										   };
				}
				return spacing;
			}
			set
			{

			}
		}

		/// <summary>
		/// The image of the resource, read from file and cached when the resource is an Uri.
		/// </summary>
		private Bitmap Image
		{
			get
			{
				lock (this) 
				{
					// A Bitmap resource is returned as it is and never put in the cache, so
					// Dispose does not free it.
					if (resource!=null && resource is System.Drawing.Bitmap)
					{
						return (System.Drawing.Bitmap)resource;
					}
					else 
					{
						// The cache may drop the image at any time; it is then read again from the
						// file.
						Bitmap image=(Bitmap)Trash.Get(ImageTrashKey);
						if (image==null && resource!=null && resource is Uri) 
						{
							Uri loc = (Uri)resource;
							// Logs the cached size, which may still be empty on the first load.
							JLog.Info = "Read: " + loc +
								" size(" + size.Width + "," + size.Height + ")";
					 
							try 
							{
								if (format == 0) 
								{
									// The detected format is only stored; it is not used when
									// reading the file here.
									format = ImageFileFormat.Get(loc);
								}
								image=(Bitmap)Bitmap.FromFile(loc.LocalPath);
								if (image != null)
								{
									Trash.Put(ImageTrashKey, image);
								}
							} 
							catch ( Exception e)
							{
								// A failed read clears Ok and returns null; callers must handle
								// the null.
								Ok = false;
								JLog.Error=e;
							}
						}
						return image;
					}
				}
			}
		}

		/// <summary>
		/// Not supported.
		/// </summary>
		/// <returns>An UInt32 array.</returns>
		/// <see cref="ICodec.PixelsRGB8"/>
		/// <see cref="ICodec.Pixels"/>
		public override Array PixelsRGB8
		{
			get
			{
				throw new NotImplementedException("PixelsRGB8");
			}
		}

		/// <summary>
		/// Constructs an ImageCodec with an url initialization.
		/// </summary>
		/// <param name="anUrl"></param>
		public ImageCodec(Uri anUrl)
		{
			Init(anUrl);
		}

		/// <summary>
		/// Constructs an ImageCodec with an url initialization.
		/// </summary>
		/// <param name="anUrl"></param>
		/// <param name="theFormat"></param>
		public ImageCodec(Uri anUrl,  int theFormat) 
		{
			format = theFormat;
			Init(anUrl);
		}

		/// <summary>
		/// Constructs an ImageCodec with an image initialization.
		/// </summary>
		/// <param name="anImage"></param>
		public ImageCodec(Bitmap anImage)
		{
			Init(anImage);
		}

		/// <summary>
		/// Initializes ICodec instance with an Uri or a Bitmap.
		/// </summary>
		/// <param name="aResource"></param>
		/// <exception cref="ArgumentException">if the resource is not valid.</exception> 
		public override void Init(object aResource)
		{
			if (aResource is Uri || aResource is Bitmap)
			{
				base.Init(aResource); 
			}
			else 
			{
				throw new ArgumentException("Not supported resource: "+ Utils.Id(aResource) );
			}
		}

		
		private BitmapGrabber GetImageGrabber()
		{
			lock (this) 
			{
				BitmapGrabber grabber = null;
				// The grabber is held weakly, so after a collection the pixels are grabbed again
				// from the image.
				if (imageGrabberReference != null && imageGrabberReference.IsAlive) 
				{
					grabber = (BitmapGrabber)imageGrabberReference.Target;
				}
				if (grabber == null) 
				{
					Bitmap image=Image;
					if (image != null) 
					{
						grabber = new BitmapGrabber(image, PixelFormat.Format32bppPArgb);
						imageGrabberReference = new WeakReference(grabber, false);
					}
				}
				return grabber;
			}
		}

		/// <summary>
		/// Represents the unsigned 32 bit pixmap for this instance.
		/// </summary>
		/// <remarks>
		/// This method always returns the unsigned 32 bit pixmap (4 bytes per pixel ).
		/// This pixmap is encoded regards the first frame in the image file. The frame parameter is ignored.
		/// </remarks>
		/// <returns>a unsigned 32 bit one dimensional pixmap</returns>
		/// <see cref="ICodec.Pixels"/>
		/// <see cref="ICodec.PixelsRGB8"/>
		public override Array GetPixels(int frame)
		{
			lock (this)
			{
				uint[] pixels = null;
				BitmapGrabber g = GetImageGrabber();
				if (g != null)
				{
					pixels = (uint[]) g.Pixels;
				}
				// Null when the image cannot be loaded; Size or Image report that failure through
				// Ok.
				return pixels;
			}
		}

		/// <summary>
		/// Tests if filename has supported image encoding file format.
		/// </summary>
		/// <param name="filename">The filename.</param>
		/// <returns></returns>
		/// <see cref="ImageFileFormat.Get"/>
		public static bool IsSupported(string filename)
		{
			int type = ImageFileFormat.Get(filename);

			switch (type) 
			{
				// Format codes 0, 5 and 28 are the only ones rejected; any other value counts as
				// supported.
				case 0: return false;
				case 5: return false;
				case 28: return false;
			}
			return true;
		}

		/// <summary>
		/// Frees the image instance.
		/// </summary>
		/// <remarks>
		/// Explicitly invoke this method to immediately free the resource 
		/// when this no longer is requered.
		/// </remarks>
		public void Dispose() 
		{
			Dispose(true);
		}

		/// <summary>
		/// Returns whether the codec is disposed (freed).
		/// </summary>
		protected bool IsDisposed
		{
			get 
			{
				return disposed;
			}
		}

		/// <summary>
		/// Drops the cached image only, so a Bitmap given as the resource stays with its owner.
		/// Safe to call more than once.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!IsDisposed) 
			{
				// The image is only dropped from the shared cache and not disposed, as other
				// codecs of the same file may still use it.
				Trash.Remove(ImageTrashKey);
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
				disposed=true;
			}
		}

		~ImageCodec()
		{
			Dispose(false);
		}
	}
}
