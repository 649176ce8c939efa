using System;
using System.Drawing;
using System.IO;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Codec
{
	/// <summary>
	/// Provides the default and high level implementation of ICodec interface.
	/// </summary>
	/// <remarks>
	/// The default implementations are implemented to write not supported exceptions to show that they should be overridden in an appropriate way. 
	///	The high level implementations are made with streams on top of other stream writes.
	///	This simplifies the user code to manipulate ICodec instances.
	///	For example the {Pixels} property is implemented with {GetPixels()}, not just trowing an exception. 
	///	To provide just a initial default implementation.
	///	The advanced codec implementations will override this for performance reasons.
	///	In many cases the default implementations are exactly what one wants.
	/// </remarks>
	public abstract class AbstractCodec : ICodec, IUID, IEncoder
	{
		/// <summary>
		/// Internal field made for use by sublasses to store the content the image.
		/// </summary>
		protected internal object resource;

		/// <summary>
		/// Accumulated status: once false it stays false until Ok is set again or RestoreOk brings
		/// back a saved true.
		/// </summary>
		private bool accumulatedOk;

		/// <summary>
		/// Status of the last operation only; setting it false also clears the accumulated Ok.
		/// </summary>
		private bool operationOk;

		/// <summary>
		/// Holds the accumulated Ok between SaveOk and RestoreOk; it is only meaningful after
		/// SaveOk has run.
		/// </summary>
		private bool savedResult;

		/// <summary>
		///	Represents the dimensions of the pixmap.
		/// </summary>
		/// <returns>width,height</returns>
		public abstract Size Size
		{
			get;
			set;
		}

		/// <summary>
		///	Represents the number of allocated bits per smple.
		/// </summary>
		/// <returns>n bits</returns>
		public abstract int BitsAllocated
		{
			get;
			set;
		}

		/// <summary>
		/// Represents the number of significant bits per sample.
		/// </summary>
		/// <returns>n bits</returns>
		public abstract int BitsStored
		{
			get;
			set;
		}

		/// <summary>
		/// Represents the position of the most significant bit of a sample.
		/// </summary>
		/// <returns>n bits</returns>
		public abstract int HighBit
		{
			get;
			set;
		}

		/// <summary>
		/// Represents the number of samples per pixmap pixel.
		/// </summary>
		/// <returns>n = 1 for grayscale, n=3 for color</returns>
		/// <see cref="GetPixels(int)"/>
		public abstract int SamplesPerPixel
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates the ratio of the vertical to the horizontal physical pixel spacing.
		/// </summary>
		/// <returns>ratio</returns>
		public abstract double PixelAspectRatio
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates the order of color samples. 
		/// </summary>
		/// <remarks>
		/// If true, its samples are ordered in bands. If false, the samples are pixel interleaved. 
		/// </remarks>
		public abstract bool BandInterleaved
		{
			get;
			set;
		}

		/// <summary>
		/// Indicates the physical distance between pixmap points in mm. 
		/// </summary>
		/// <returns>depth, column, row</returns>
		public abstract double[] Spacing
		{
			get;
			set;
		}

		/// <summary>
		/// Represents the frame pointed to by the parameter 'frame'.
		/// </summary>
		/// <remarks>
		/// If the raw codec contains only one frame the parameter frame has no meaning.
		/// If the contained item is treated as a single frame it should be zero.
		/// If it is treated as a multiple framed thru 'WriteDICOMStream()'
		/// this should be -1.
		/// </remarks>
		/// <param name="frame"></param>
		/// <see cref="WriteDicomStream(int, Stream)"/>
		public abstract Array GetPixels(int frame);

		/// <summary>
		/// The resource that in one or another way contains the defenition of the pixmap.
		/// </summary>
		/// <returns>any</returns>
		public virtual object Resource
		{
			get
			{
				return resource;
			}
		}

		/// <summary>
		/// Represents the uid of the resource,
		///	this may only be valid after opening data.
		/// </summary>
		virtual public string UID
		{
			get
			{
				throw new NotImplementedException("subclass responsibilty");
			}
		}

		/// <summary>
		/// The implementations must make the pixmap ready for reading. 
		/// </summary>
		/// <remarks>
		/// The implementations must make the pixmap ready for reading.
		/// The following properties indicate the success of the initialisation.
		/// </remarks>
		public bool Ok
		{
			// Setting Ok replaces the accumulated status outright, so setting true hides any
			// earlier failure.
			set 
			{
				accumulatedOk = value;
			}
			get 
			{
				return accumulatedOk;
			}
		}

		/// <summary>
		/// Indicates result of last operation.
		/// </summary>
		/// <remarks>
		/// The implementations of the codec interface must immidiatly invalidate operation ok,
		/// when the condition fail. At the same time the accumulated result Ok (which also indicates
		/// the success of the init method) must be invalidated, however when the OpOk becomes true,it doesn't have to
		/// change value Ok, because it maybe be false already.
		/// </remarks>
		/// <returns>true or false</returns>
		/// <see cref="Ok"/>
		public bool OpOk
		{
			set 
			{
				operationOk = value;

				// Only a failure spreads to Ok; a success leaves Ok as it is, since an earlier
				// step may already have failed.
				if(value == false) 
				{
					Ok=false;
				}
			}

			get 
			{
				return operationOk;
			}
		}


		/// <summary>
		/// Both statuses start true, so a fresh codec reports success until some step clears them.
		/// </summary>
		public AbstractCodec()
		{
			accumulatedOk = true;
			operationOk = true;
		}

		/// <summary>
		/// Base initialisation only stores the resource; subclasses check its type first and then
		/// call this.
		/// </summary>
		public virtual void Init(object aResource)
		{
			resource = aResource;
		}

		/// <summary>
		/// Saves the ok to a temporary variable
		/// </summary>
		/// <remarks>
		/// Saves the ok to a temporary variable in order to make the external Ok all the time true
		/// for instances where you dont't really want do bother about the internal operational status
		/// but only want to know the exist state of the codec. 
		/// </remarks>
		protected void SaveOk()
		{
			// Pair with RestoreOk around work whose failures should not show in Ok afterwards.
			savedResult = accumulatedOk;
		}

		/// <summary>
		/// Restores the ok from the temporary variable
		/// </summary>
		/// <remarks>
		/// Restores the ok saved by {SaveOk()} in order to make the external Ok all the time true
		/// for instances where you dont't really want do bother about the internal operational status
		/// but only want to know the exist state of the codec. 
		/// </remarks>
		protected void RestoreOk()
		{
			// Undoes any Ok change made since SaveOk, including Ok cleared through OpOk; OpOk
			// itself is not restored.
			accumulatedOk = savedResult;
		}

		/// <summary>
		/// Writes a frame to the written stream as a valid DICOM image.
		/// </summary>
		/// <param name="aFrame">
		/// The selected frame.
		/// </param>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteDicomStream(int aFrame, Stream output)
		{
			throw new NotImplementedException("writeDICOMStream");
		}


		/// <summary>
		/// Writes (all) frame(s) to the output stream as valid DICOM image or volume.
		/// </summary>
		/// <param name="output"></param>
		/// <see cref="WriteDicomStream(int, Stream)"/>
		public virtual void WriteDicomStream(Stream output)
		{
			// The all-frames overload sends frame -1, which the frame overload treats as all frames.
			WriteDicomStream(-1, output);
		}

		/// <summary>
		/// Writes a frame to the output stream as a valid TIFF image in packet order with no compression. 
		/// </summary>
		/// <param name="aFrame">The selected frame.</param>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteTiffStream(int aFrame, Stream output)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes the first frame to the output stream as a valid TIFF image in packet order with no compression. 
		/// </summary>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteTiffStream(Stream output)
		{
			// Frame 0 is the first frame; overriding the frame overload is enough to support both
			// calls.
			WriteTiffStream(0, output);
		}

		/// <summary>
		/// Writes a frame to the output stream as a valid JPEG image
		/// </summary>
		/// <param name="aFrame">The selected frame.</param>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteJpegStream(int aFrame, Stream output)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes the first frame to the output stream as a valid JPEG image
		/// </summary>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteJpegStream(Stream output)
		{
			WriteJpegStream(0, output);
		}

		/// <summary>
		/// Writes a frame to the output stream as a valid JPEG image
		/// </summary>
		/// <param name="aFrame">The selected frame.</param>
		/// <param name="output">The stream to write to.</param>
		/// <param name="compressionRatio">Possible values are '0..n'. 0 = uncompressed and the higher the value the better the compression.</param>
		public virtual void WriteJpegStream(int aFrame, Stream output, long compressionRatio)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes a frame to the output stream as a valid JPEG 2000 image
		/// </summary>
		/// <param name="aFrame">The selected frame.</param>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteJpeg2000Stream(int aFrame, Stream output)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes the first frame to the output stream as a valid JPEG 2000 image
		/// </summary>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteJpeg2000Stream(Stream output)
		{
			WriteJpeg2000Stream(0, output);
		}

		/// <summary>
		/// Writes a frame to the output stream as a valid PNG image.
		/// </summary>
		/// <param name="aFrame">The selected frame.</param>
		/// <param name="output">The stream to write to.</param>
		public virtual void WritePngStream(int aFrame, Stream output)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes the first frame to the output stream as a valid PNG image.
		/// </summary>
		/// <param name="output">The stream to write to.</param>
		public virtual void WritePngStream(Stream output)
		{
			WritePngStream(0, output);
		}

		/// <summary>
		/// Writes a frame to the output stream as a valid 256 colors GIF image.
		/// </summary>
		/// <param name="aFrame">The selected frame.</param>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteGifStream(int aFrame, Stream output)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes the first frame to the output stream as a valid 256 colors GIF image.
		/// </summary>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteGifStream(Stream output)
		{
			WriteGifStream(0, output);
		}

		/// <summary>
		/// Writes a frame to the output stream as a valid BMP image.
		/// </summary>
		/// <param name="aFrame">The selected frame.</param>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteBmpStream(int aFrame, Stream output)
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Writes the first frame to the output stream as a valid BMP image.
		/// </summary>
		/// <param name="output">The stream to write to.</param>
		public virtual void WriteBmpStream(Stream output)
		{
			WriteBmpStream(0, output);
		}

		/// <summary>
		/// Represents a one dimensional array of the pixel data of the first image frame.
		/// </summary>
		/// <remarks>
		/// Retrieves the first image frame of the pixmap contained by this codec.
		/// </remarks>
		/// <returns>a rectangular array {samplePixel x rows x colums}</returns>
		/// <see cref="GetPixels(int)"/>
		public virtual Array Pixels
		{
			get
			{ 
				// Frame -1 follows the GetPixels rule for treating the content as multiple frames.
				Array result;
				// Locks on this instance, the same monitor ImageCodec takes, so a pixel read
				// cannot overlap the subclass's lazy loading.
				lock (this)
				{
					result = GetPixels(-1);
				}
				return result;
			}
			set
			{
				// The setter only logs; assigned pixels are dropped and nothing is thrown.
				Log.JLog.NotImplemented="Cannot set pixels";
			}
		}

		/// <summary>
		/// Represents a one dimensional array of the pixel data of the first image frame coded as 8 bit.
		/// </summary>
		/// <remarks>
		/// Retrieves the first image frame of the pixmap contained by this codec.
		/// </remarks>
		/// <returns>a rectangular array {samplePixel x rows x colums}</returns>
		public virtual Array PixelsRGB8
		{
			get
			{
				throw new NotImplementedException();
			}
		}


		/// <summary>
		/// Provides a hashcode.
		/// </summary>
		/// <remarks>
		/// Returns the hashcode of the resource, which Equals compares.
		/// </remarks>
		/// <returns>AbstractCodec.GetHashCode</returns>
		public override int GetHashCode()
		{
			return resource == null ? 0 : resource.GetHashCode();
		}

		/// <summary>
		/// Compares for equality.
		/// </summary>
		/// <param name="obj">The item to compare with.</param>
		/// <returns>true if codecs are equal</returns>
		public override bool Equals(object obj)
		{
			// Equal when both are codecs whose resources compare equal through Compare.Equals,
			// whatever their concrete types.
			return object.ReferenceEquals(obj,this) || (obj != null && obj is AbstractCodec && Zentevik.EvvaVex.Private.Viewing.Display.Basic.Compare.Equals(resource,((AbstractCodec) obj).Resource));
		}
	}
}
