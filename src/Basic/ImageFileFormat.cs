using System;
using System.Globalization;
using System.Net;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
	/// File format constants and convenience methods for making decisions about well-known file formats.
	/// Use these methods to determine special image handling before calling JImageIO methods.
	/// </summary>
	public sealed class ImageFileFormat
	{
		/// <summary>Unknown format</summary>
		public const int UNKNOWN	= 0;
		/// <summary>Joint Photographic Expert Group</summary>
		public const int JPG		= 1;
		/// <summary>Compuserve's Graphic Interchange Format</summary>
		public const int GIF		= 2;
		/// <summary>Microsoft/IBM OS/2 bitmap format</summary>
		public const int BMP		= 3;
		/// <summary>Tagged Image File Format</summary>
		public const int TIF		= 4;
		/// <summary>Digital Imaging and Communications in Medicine.
		/// <p>Note: This format is probably only useful if you have also defined your own codec. Otherwise
		///          use the dicom package classes directly.</p></summary>
		public const int DICOM		= 5;
		/// <summary>Microsoft/IBM OS/2 bitmap format</summary>
		public const int BM			= 6;
		public const int CUR		= 7;
		public const int DIB		= 8;
		public const int DCX		= 9;
		public const int IMG		= 10;
		public const int ICO		= 11;
		public const int JPE		= 12;
		public const int PCT		= 13;
		public const int PIC		= 14;
		public const int PSD		= 15;
		public const int PICT		= 16;
		public const int PCX		= 17;
		public const int RLE		= 18;
		public const int RAS		= 19;
		public const int TGA		= 20;
		public const int XBM		= 21;
		public const int XPM		= 22;
		public const int PPM		= 23;
		public const int PGM		= 24;
		/// <summary>JPEG 2000 bitmap format</summary>
		public const int J2K		= 25;
		/// <summary>Generic bitmap format</summary>
		public const int BITMAP		= 26;
		/// <summary>Portable Network Graphics</summary>
		public const int PNG		= 27;
		/// <summary>MPEG movie</summary>
		public const int MPEG		= 28;

		private ImageFileFormat() {}

		/// <summary>
		/// Get the image file format constant.
		/// </summary>
		/// <param name="filename">The name of the file given by a relative or absolute [file] name.</param>
		/// <returns>A constant of the value of one of the format constants.</returns>
		/// <exception cref="ArgumentNullException"> if filename is null. </exception>
		/// <exception cref="ArgumentException"> if filename is Empty
		/// or contains one or more of the invalid characters defined in GetInvalidPathChars(). </exception>
		public static int Get(String filename)
		{
			// several tasks use flat (i.e. no dirs) datasets
			// NetView has URL's that look like ".../NetView/views/<dir>/<userKey>/"
			// or ".../NetView/views/<dir>/<userKey>[/..]...
			if (filename.EndsWith("/")) filename = filename.Substring(0, filename.Length - 1);
			// The query-style "format=" suffix wins over a file extension.
			int format = MatchNetView(filename);
			if (format == UNKNOWN)
			{
				String ext = Utils.GetExtension(filename);
				// Files without an extension stay UNKNOWN.
				if (ext != null) format = Match(ext);
			}
			return format;
		}

		/// <summary>
		/// Get the image file format constant.
		/// </summary>
		/// <param name="url">The file url.</param>
		/// <returns>A constant of the value of one of the format constants.</returns>
		/// <exception cref="ArgumentNullException"> if the url is null. </exception>
		public static int Get(Uri url)
		{
			int format = UNKNOWN;
			try
			{
				// Because the URL can come from a web server, the order here is important
				//
				//
				// first see if we find a supported filename extension

                string fileName = url.LocalPath;		// eliminate protocol, host pot, parameters, etc.
				// The URL path is tried first so a recognized extension never needs a network
				// request.
				format = Get(fileName);
				if (format == UNKNOWN)
				{
					// second check if the URL supplies a content type (like jpg)
					WebRequest conn = WebRequest.Create(url);
					if (conn != null)
					{
						string s;
						try
						{
							using (WebResponse response = conn.GetResponse())
							{
								s = response.Headers.Get( "Content-Type" );
							}
						}
						catch (ArgumentNullException)
						{
							s = null;
						}
						// a rather common return value is "image/jpeg" 
						String contentType = s;
						// Content types match on their ending, so "image/jpeg" maps to JPG.
						if (contentType != null) format = Match(contentType);
					}
				}
			}
			catch (Exception exception)
			{
				// Any failure, including network errors, is logged and yields UNKNOWN.
				JLog.Error = exception;
			}
			return format;
		}

		/// <summary>
		/// Match image file extension or multipurpose internet mail extensions (MIME) to format constant.
		/// </summary>
		/// <param name="name">Image file name</param>
		/// <returns>A constant of the value of one of the format constants.</returns>
		private static int Match(String name)
		{
			int format = UNKNOWN;
			if (name != null)
			{
				name = name.ToLower(CultureInfo.InvariantCulture);
				// Order matters: "bm" is also the ending of "xbm", so that case is excluded here
				// and caught further down.
				if (name.EndsWith("bm") && !name.EndsWith("xbm")) format = BM;
				else if (name.EndsWith("bmp")) format = BMP;
				else if (name.EndsWith("cur")) format = CUR;
				else if (name.EndsWith("dib")) format = DIB;
				else if (name.EndsWith("dcx")) format = DCX;
				else if (name.EndsWith("gif")) format = GIF;
				else if (name.EndsWith("img")) format = IMG;
				else if (name.EndsWith("ico")) format = ICO;
				else if (name.EndsWith("jpg")) format = JPG;
				else if (name.EndsWith("jpeg")) format = JPG;
				else if (name.EndsWith("jpe")) format = JPE;
				else if (name.EndsWith("png")) format = PNG;
				else if (name.EndsWith("pct")) format = PCT;
				else if (name.EndsWith("pic")) format = PIC;
				else if (name.EndsWith("prs")) format = DICOM;
				else if (name.EndsWith("psd")) format = PSD;
				else if (name.EndsWith("pict")) format = PICT;
				else if (name.EndsWith("pcx")) format = PCX;
				else if (name.EndsWith("rle")) format = RLE;
				else if (name.EndsWith("ras")) format = RAS;
				else if (name.EndsWith("tif")) format = TIF;
				else if (name.EndsWith("tiff")) format = TIF;
				else if (name.EndsWith("tga")) format = TGA;
				else if (name.EndsWith("xbm")) format = XBM;
				else if (name.EndsWith("xpm")) format = XPM;
				else if (name.EndsWith("dcm")) format = DICOM;
				else if (name.EndsWith("dic")) format = DICOM;
				else if (name.EndsWith("dicom")) format = DICOM;
				else if (name.EndsWith("spi")) format = DICOM;
				else if (name.EndsWith("ppm")) format = PPM;
				else if (name.EndsWith("pgm")) format = PGM;
				else if (name.EndsWith("j2k")) format = J2K;
				else if (name.EndsWith("jp2")) format = J2K;
				else if (name.EndsWith("mpg")) format = MPEG;
				else if (name.EndsWith("mpeg")) format = MPEG;
				else format = UNKNOWN;
			}
			return format;
		}

		/// <summary>
		/// Match NetView view Url querry string for format.
		/// </summary>
		/// <param name="name">NetView URL</param>
		/// <returns>A constant of the value of one of the format constants.</returns>
		private static int MatchNetView(String name)
		{
			int format = UNKNOWN;
			if (name != null)
			{
				name = name.ToLower(CultureInfo.InvariantCulture);
				// Matching is by ending only, so anything after the format value defeats it.
				if (name.EndsWith("format=jpeg")) format = JPG;
				else if (name.EndsWith("format=gif")) format = GIF;
				else if (name.EndsWith("format=dicom")) format = DICOM;
				else if (name.EndsWith("format=png")) format = PNG;
				else if (name.EndsWith("format=bmp")) format = BMP;
				else if (name.EndsWith("format=tif")) format = TIF;
				else format = UNKNOWN;
			}
			return format;
		}
	}
}
