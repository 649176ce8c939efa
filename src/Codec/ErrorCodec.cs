using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Grab;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Codec
{
	/// <summary>
	/// A codec instance that represent image errors.
	/// </summary>
	public class ErrorCodec : AbstractCodec
	{
		Uri url;

		Bitmap image;

		/// <summary>
		/// The source url of the codec.
		/// </summary>
		/// <returns></returns>
		public virtual Uri URL
		{
			get
			{
				return url;
			}
		}

		/// <summary>
		/// Image size of the pixmap.
		/// </summary>
		/// <remarks>
		/// The size is derived from the size of the generated error image.
		/// </remarks>
		/// <returns>size of image</returns>
		public override Size Size
		{
			get
			{
				// Size comes from the generated placeholder picture, which is built at 256 x 256.
				return new Size(image.Width, image.Height);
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
		/// Always returns 1.
		/// </summary>
		/// <returns></returns>
		public override double PixelAspectRatio
		{
			get
			{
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
		/// Always returns {1,1}.
		/// </summary>
		/// <returns></returns>
		public override double[] Spacing
		{
			get
			{
				return new double[]{1,1};
			}
			set
			{

			}
		}

		/// <summary>
		/// Always returns special id for this class.
		/// </summary>
		/// <returns></returns>
		public override string UID
		{
			get
			{
				// Every ErrorCodec returns the same UID, so the UID cannot tell two failed images
				// apart.
				return "Codec Error !!!";
			}
		}


		/// <summary>
		/// Constructs an ErrorCodec with an url initialization.
		/// </summary>
		/// <param name="anUrl"></param>
		public ErrorCodec(Uri anUrl)
		{
			url=anUrl;
			// Built once in the constructor; anUrl must not be null because AbsolutePath is read
			// here.
			image=new TextImageGenerator("Invalid Image:      "+url.AbsolutePath,new Size(256,256)).Bitmap;
		}

		/// <summary>
		/// Initializes ICodec instance if the source is an Uri.
		/// </summary>
		/// <param name="source"></param>
		public override void Init(object source)
		{
			if (source is Uri) 
			{
				// Replacing the URL does not rebuild the placeholder, which still shows the path
				// given to the constructor.
				url = (Uri)source;
			}
			else 
			{
				throw new ArgumentException("Not supported source: "+Utils.Id(source));
			}
		}

		/// <summary>
		/// Returns the 32 bit unsigned pixels for the image.
		/// </summary>
		/// <param name="frame"></param>
		/// <returns></returns>
		public override Array GetPixels(int frame)
		{
			// Builds a new grabber on each call; the frame is ignored because the placeholder has
			// only one image.
			BitmapGrabber g = new BitmapGrabber(image, PixelFormat.Format32bppPArgb);
			return g.Pixels;
		}

		/// <summary>
		/// Returns true if the other instance is an ErrorCodec with an equal URL.
		/// </summary>
		/// <param name="obj">The object to compare to.</param>
		/// <returns>obj.Equals()</returns>
		public override bool Equals(object obj)
		{
			// Matches only ErrorCodecs with equal URLs; the hash is derived from the URL as well.
			return obj is ErrorCodec && Compare.Equals(url, ((ErrorCodec) obj).URL);
		}

		/// <summary>
		/// Returns the hashcode of the URL.
		/// </summary>
		/// <returns>n structural implementation defined.</returns>
		public override int GetHashCode()
		{
			return url == null ? 0 : url.GetHashCode();
		}
	}
}
