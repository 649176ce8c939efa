#region

using System;
using System.Drawing;
using System.Threading;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Pattern;
using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	#region

	

	#endregion

	/// <summary>Default implementation of a pixmap for codecs.</summary>
	public abstract class PersistentPixMap : VolatilePixMap
	{
		/// <summary>the codec for lazy init of the pixel data.</summary>
		private readonly ICodec codec;

		/// <summary>if initialization failed.</summary>
		private bool corrupted;

		/// <summary>if lazy initialization is done.</summary>
		private bool initialized;

		/// <summary>the thread that is initializing.</summary>
		private Thread initializingThread;

		/// <summary>A default instance is private.</summary>
		private PersistentPixMap()
		{
		}

		/// <summary>Creates an instance of <code>PersistentPixMap</code> with the specified codec.</summary>
		/// <param name="aCodec">the codec to be used to read the pixel data.</param>
		protected PersistentPixMap(ICodec aCodec)
		{
			// A null codec is rejected here, so every later use of the codec can assume it is set.
			if (aCodec == null) throw new ArgumentException("codec == null");
			codec = aCodec;
		}

		/// <summary>Gets the <code>ICodec</code> if any.</summary>
		public virtual ICodec Codec
		{
			get
			{
				if (codec == null) JLog.Info = "codec == null";
				return codec;
			}
		}

		/// <summary>size.</summary>
		/// <exception cref="Exception"/>
		public override Size Size
		{
			get
			{
				// Attribute getters all call Initialize first, so the first read of any attribute
				// triggers the codec read.
				Initialize();
				// An empty size after initialization is treated as an error instead of being
				// returned.
				if (base.Size.IsEmpty) throw new Exception("size undefined");
				return base.Size;
			}
		}

		/// <summary>bitsStored.</summary>
		/// <see cref="IPixelInformation.BitsStored" />
		public override int BitsStored
		{
			get
			{
				Initialize();
				return base.BitsStored;
			}
		}

		/// <summary>bitsAllocated.</summary>
		/// <see cref="IPixelInformation.BitsAllocated" />
		public override int BitsAllocated
		{
			get
			{
				Initialize();
				return base.BitsAllocated;
			}
		}

		/// <summary>nrOfSamples.</summary>
		/// <see cref="IPixelInformation.NrOfSamples" />
		public override int NrOfSamples
		{
			get
			{
				Initialize();
				return base.NrOfSamples;
			}
		}

		/// <summary>sampleMode.</summary>
		/// <see cref="IPixelInformation.SampleMode" />
		public override SampleMode SampleMode
		{
			get
			{
				Initialize();
				return base.SampleMode;
			}
		}

		/// <summary>cellWidth.</summary>
		public override float CellWidth
		{
			get
			{
				Initialize();
				return base.CellWidth;
			}
		}

		/// <summary>aspectRatio.</summary>
		public override float CellSizeRatio
		{
			get
			{
				Initialize();
				return base.CellSizeRatio;
			}
		}

		/// <summary>Compose</summary>
		public override void Compose()
		{
			base.Compose();
			AllocatePixels();
		}

		/// <summary>Initialize the attributes of the pixmap.</summary>
		protected internal virtual void Initialize()
		{
			// Set inside the lock and read after the try, so the fallback runs even when the
			// failure came out of InitializeAttributes or ValidateAttributes.
			bool corruptedFailure;

			lock (this)
			{
				corruptedFailure = false;

				// first access triggers initialization
				try
				{
					// The initializingThread check stops a getter called from InitializeAttributes
					// from starting initialization again on the same thread; that nested call
					// returns with the attributes only partly set.
					if (!initialized && initializingThread == null)
					{
						// make sure that the initialization does not cause a re-entrant initialization
						initializingThread = Thread.CurrentThread;
						InitializeAttributes();
						ValidateAttributes();
						initializingThread = null;
						initialized = true;
					}
				}
				catch (Exception e)
				{
					JLog.Error = e;
					corruptedFailure = true;
				}

				// After a failure the pixmap is marked initialized, so a broken codec is read only
				// once and every later access sees the dummy attributes.
				if (corruptedFailure)
				{
					// ensure we don't retry
					initialized = true;
					initializingThread = null;
					InitializeCorruptedAttributes();
				}
			}
		}


		/// <summary>
		/// Replaces the codec attributes with a 256 by 256, one sample, 8 bit image, so
		/// AllocatePixels can still draw the error text.
		/// </summary>
		private void InitializeCorruptedAttributes()
		{
			JLog.Error = "Initialization error: " + Basic.Utils.Id(codec.Resource);

			// define a 'dummy' image
			Size = new Size(256, 256);
			NrOfSamples = 1;
			SampleMode = SampleMode.Packed;
			BitsAllocated = 8;
			BitsStored = 8;
			corrupted = true;
		}


		/// <summary>Test if the codec returned attributes have sensible values.</summary>
		/// <exception cref="Exception"/>
		private void ValidateAttributes()
		{
			// Called while initializingThread is still set, so these getters do not re-enter
			// Initialize.
			if (Size.Width <= 0 || Size.Height <= 0 || NrOfSamples < 1 || BitsAllocated < 1 || BitsStored < 1)
			{
				JLog.Error = "Invalid attributes:\n"
				             + Log.Msg.Format("size", Size)
				             + Log.Msg.Format("nrOfSamples", NrOfSamples)
				             + Log.Msg.Format("bitsAllocated", BitsAllocated)
				             + Log.Msg.Format("bitsStored", BitsStored);
				// Invalid attributes do not throw; they switch the pixmap to the corrupted dummy
				// image directly.
				InitializeCorruptedAttributes();
			}
		}

		/// <summary>Sets all pixel data to zero.</summary>
		public override void AllocatePixels()
		{
			lock (this)
			{
				// Initialize must run first because the corrupted flag and the sizes used below
				// are only known after it.
				Initialize();

				// Pixels are read only once; a pixmap that already has pixels is left unchanged.
				if (!HasPixels())
				{
					if (corrupted)
					{
						// Placeholder uses the brightest value for the stored bits; with the dummy
						// 8 bits that is (1 << 8) - 1 = 255.
						Pixels = PatternFactory.CreateText(
							PixelType,
							Size.Width, Size.Height,
							(1u << BitsStored) - 1u,
							"\nError:\nCorrupted\nImage\n");
						JLog.Error = "Corrupted pixmap. (initialization error)";
					}
					else
					{
						// A null result means the read failed, so a labelled placeholder is made
						// instead of leaving the pixmap empty.
						Array pixels = ReadPixels();

						if (pixels == null)
						{
							// read pixeldata failed
							if (NrOfSamples > 1)
							{
								// Multi-sample images get a packed uint placeholder that is then
								// split to pixel-interleaved layout, so it matches a multi-sample
								// pixel layout.
								pixels = PatternFactory.CreateText(
									typeof (uint[]),
									Size.Width, Size.Height,
									(1u << BitsStored) - 1u,
									"\nError:\nPixelData\nMissing\n");
								pixels = Basic.PixelUtils.ConvertPackedToPixelInterleaved((uint[]) pixels);
								Pixels = pixels;
							}
							else
							{
								Pixels = PatternFactory.CreateText(
									PixelType,
									Size.Width, Size.Height,
									(1u << BitsStored) - 1u,
									"\nError:\nPixelData\nMissing\n");
							}

							JLog.Error = "Cannot read pixeldata";
						}
						else
						{
							Pixels = pixels;
						}
					}
				}
			}
		}

		/// <summary>Initialize the attributes of the pixmap.</summary>
		/// <exception cref="Exception"/>
		protected abstract void InitializeAttributes();

		/// <summary>Read the pixel data and return the result. Can return <code>null</code> in case of failure.</summary>
		/// <exception cref="Exception"/>
		protected abstract Array ReadPixels();

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// ToString logs and returns an empty string if building the text throws, so it never
			// throws itself.
			try
			{
				return base.ToString() + "\n" + codec;
			}
			catch (Exception t)
			{
				JLog.Error = t;
			}

			return "";
		}
	}
}
