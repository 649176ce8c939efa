/*
 * Concrete pixmap that allocates its pixel array on demand and reads or writes single pixels.
 * Reading Pixels allocates an array sized from the layout when none is held, and changing bits
 * stored, bits allocated or sample mode releases the current array to ArrayFactory for reuse. The
 * indexer maps (row, column) to an offset and reads or writes grey, packed RGB, pixel-interleaved
 * or band-interleaved byte data.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using IPixMap = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces.IPixMap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	public class PixMap : AbstractPixMap
	{
		public PixMap()
		{
		}

		public PixMap ( int aWidth, int aHeight, int aBitsStored, int aBitsAllocated, int aNrOfSamples, SampleMode aSampleMode, float aCellWidth, float aCellSizeRatio, Array aPixels )
		{
			Init ( aWidth, aHeight, aBitsStored, aBitsAllocated, aNrOfSamples, aSampleMode, aCellWidth, aCellSizeRatio, aPixels );
		}

		/// <summary>
		/// The element type is checked before any field changes, so a rejected array leaves the
		/// pixmap as it was.
		/// </summary>
		public override void Init ( int aWidth, int aHeight, int aBitsStored, int aBitsAllocated, int aNrOfSamples, SampleMode aSampleMode, float aCellWidth, float aCellSizeRatio, Array aPixels )
		{
			if ( aPixels != null
				&& aPixels.GetType() != typeof ( byte [ ] )
				&& aPixels.GetType() != typeof ( ushort [ ] )
				&& aPixels.GetType() != typeof ( uint [ ] ) )
			{
				throw new NotImplementedException ( "pixel type:" + aPixels.GetType().Name );
			}
			// Pixels is set last because the BitsStored, BitsAllocated and SampleMode setters
			// release the current array; assigning it earlier would lose it.
			Size = new Size ( aWidth, aHeight );
			// BitsStored may raise BitsAllocated to a power of two; the explicit BitsAllocated on
			// the next line then takes its place.
			BitsStored = aBitsStored;
			BitsAllocated = aBitsAllocated;
			NrOfSamples = aNrOfSamples;
			SampleMode = aSampleMode;
			CellWidth = aCellWidth;
			CellSizeRatio = aCellSizeRatio;
			Pixels = aPixels;
		}

		/// <summary>
		/// The template's pixels are copied, so later writes to either pixmap don't reach the
		/// other.
		/// </summary>
		public PixMap ( IPixMap template )
			: this ( template.Size.Width, template.Size.Height, template.BitsStored, template.BitsAllocated, template.NrOfSamples, template.SampleMode, template.CellWidth, template.CellSizeRatio, ArrayFactory.Clone ( template.Pixels ) )
		{
		}		
		protected override void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				// The array goes back to ArrayFactory for reuse before the base clears the
				// reference.
				DeAllocatePixels();
			}
			base.Dispose(disposing);
		}

		#region new public members
		public virtual void AllocatePixels()
		{
            lock (this)
            {
                if (HasPixels())
                {
                    throw new InvalidOperationException(Utils.Id(this) + ":Allocating already allocated pixmap.");
                }

                // A packed pixel holds all samples in one element, so it counts as one channel.
                int nrOfSampleChannels = SampleMode.Packed == SampleMode ? 1 : NrOfSamples;
                if (8 == BitsAllocated)
                {
                    // e.g. a 512x512 pixel-interleaved RGB image with 8 bits allocated gets
                    // 3*512*512 = 786432 bytes; packed with 32 bits gives 262144 uints. Other
                    // BitsAllocated values allocate nothing.
                    int count = nrOfSampleChannels * Size.Width * Size.Height;
                    Pixels = ArrayFactory.Create(typeof(byte), count);
                }
                else if (16 == BitsAllocated)
                {
                    int count = nrOfSampleChannels * Size.Width * Size.Height;
                    Pixels = ArrayFactory.Create(typeof(ushort), count);
                }
                else if (32 == BitsAllocated)
                {
                    int count = nrOfSampleChannels * Size.Width * Size.Height;
                    Pixels = ArrayFactory.Create(typeof(uint), count);
                }
            }
		}

		private bool Contains(int x, int y)
		{
			return 
				0 <= x
				&& 0 <= y
				&& x < Size.Width
				&& y < Size.Height;
		}

		public virtual void DeAllocatePixels()
		{
			lock ( this )
			{
				if ( HasPixels() )
				{
					ArrayFactory.ReUse ( base.Pixels );
					SetPixelsNull();
				}
			}
		}
		#endregion new public members
		#region override members

		public override Array Pixels
		{
			get
			{
                lock (this)
                {
                    if (HasPixels())
                    {
                        Type pixelType = base.Pixels.GetType();
                        // An array whose element type doesn't match BitsAllocated is released and
                        // replaced by a fresh allocation, so its contents are not kept.
                        if ((8 == BitsAllocated && pixelType != typeof(byte[])) ||
                            (16 == BitsAllocated && pixelType != typeof(ushort[])) ||
                            (32 == BitsAllocated && pixelType != typeof(uint[])))
                        {
                            DeAllocatePixels();
                        }
                    }
                    if (!HasPixels())
                    {
                        AllocatePixels();
                    }
                    return base.Pixels;
                }
			}
			set
			{
                lock (this)
                {
                    if (HasPixels())
                    {
                        DeAllocatePixels();
                    }

                    // Null just leaves the pixmap empty, and the next read allocates.
                    if (value != null)
                    {
                        var size = Size;
                        int length = size.Width * Size.Height;
                        base.Pixels = value;

                        // Only the width times height pixel count is checked here, not that count
                        // multiplied by the number of samples.
                        if (value.Length < length)
                        {
                            throw new ArgumentException("pixel matrix size " + value.Length + " inconsistent with pixmap size " + length);
                        }
                    }
                }
			}
		}

		/// <summary>
		/// Hands the array to the caller and detaches it without recycling; the next read of Pixels
		/// allocates a new array. Reading Pixels first makes sure there is something to hand over.
		/// </summary>
		public override Array GrabPixels
		{
			get
			{
                lock (this)
                {
                    Array result = Pixels;
                    if (HasPixels())
                    {
                        SetPixelsNull();
                    }
                    return result;
                }
			}
		} 

		public override int BitsStored
		{
			get
			{
				return base.BitsStored;
			}
			set
			{
				if ( value != base.BitsStored )
				{
					DeAllocatePixels();
					base.BitsStored = value;
					// Finds the smallest power of two from 8 up that holds the stored bits, e.g.
					// 12 gives 8 then 16, and 24 gives 32. BitsAllocated is only raised, never
					// lowered.
					int allocated = 8;
					for ( ; allocated < BitsStored; allocated <<= 1 )
					{
					}
					if ( BitsAllocated < allocated )
					{
						BitsAllocated = allocated;
					}
				}
			}
		}

		public override int BitsAllocated
		{
			get
			{
				return base.BitsAllocated;
			}
			set
			{
				// A changed width releases the array so the next read allocates one with the new
				// element type.
				if ( value != BitsAllocated )
				{
					DeAllocatePixels();
					base.BitsAllocated = value;
				}
			}
		}

		public override SampleMode SampleMode
		{
			get
			{
				return base.SampleMode;
			}
			set
			{
				if ( value != SampleMode )
				{
					DeAllocatePixels();
					base.SampleMode = value;
				}
			}
		}

		/// <summary>
		/// Index order is (y, x), passed to the helpers as (x, y).
		/// </summary>
		public override Pixel this[int y, int x]
		{
			get
			{
				return GetPixel( x, y );
			}
			set
			{
				SetPixel( x,y, value );
			}
		}

		private void SetPixel(int x, int y, Pixel pixelValue)
		{
			if ( Contains ( x,y ) )
			{
				// Row-major, e.g. width 4 with x=1, y=2 gives 2*4+1 = 9. Coordinates outside the
				// size are ignored without error.
				int pixelOffset = y * Size.Width + x;
				Array pixelArray = Pixels;
				Type pixelType = pixelArray.GetType();
				if ( NrOfSamples == 1 )
				{
					// Grey values are truncated to the element width by the casts below.
					uint greyValue = pixelValue.Value;
					if ( pixelType == typeof( byte []))
					{
						((byte [])pixelArray)[pixelOffset] = (byte)greyValue;
					}
					else if ( pixelType == typeof ( ushort [] ) )
					{
						((ushort [])pixelArray)[pixelOffset] = (ushort)greyValue;
					} 
					else
					{
						throw new NotImplementedException();
					}
				}
				else
				{
					if ( SampleMode.Packed == SampleMode
						&& pixelType == typeof ( uint [] ) )
					{
						((uint [])pixelArray)[pixelOffset] = pixelValue.Value;
					}
					else if ( 
						SampleMode == SampleMode.PixelInterleaved 
						&& pixelType == typeof ( byte [] ) )
					{
						// Each pixel takes three consecutive bytes, so offset 9 becomes bytes 27,
						// 28 and 29, filled from bits 16-23, 8-15 and 0-7 of the value.
						pixelOffset *= 3;//3 components
						uint colourValue =pixelValue.Value;
						((byte [])pixelArray) [ pixelOffset++ ] = (byte)(( colourValue >> 16 ) & 0xff);
						((byte [])pixelArray) [ pixelOffset++ ] = (byte)(( colourValue >>  8 ) & 0xff);
						((byte [])pixelArray) [ pixelOffset++ ] = (byte)(( colourValue       ) & 0xff);
					}
					else if ( 
						SampleMode == SampleMode.BandInterleaved 
						&& pixelType == typeof ( byte [] ) )
					{
						// Each colour is a separate plane of width*height bytes, so offset 9
						// writes bytes 9, 9+size and 9+2*size.
						int size = Size.Width * Size.Height;
						uint colourValue =pixelValue.Value;
						((byte [])pixelArray) [ pixelOffset ] = (byte)(( colourValue >> 16 ) & 0xff);
						((byte [])pixelArray) [ pixelOffset + size ] = (byte)(( colourValue >>  8 ) & 0xff);
						((byte [])pixelArray) [ pixelOffset + size + size ] = (byte)(( colourValue       ) & 0xff);
					} 
					else
					{
						throw new NotImplementedException();
					}
				}
			}
		}

		private Pixel GetPixel(int x, int y)
		{
			Pixel pixel = null;
			if ( Contains ( x,y ) )
			{
				int pixelOffset = y * Size.Width + x;
				Array pixelArray = Pixels;
				Type pixelType = pixelArray.GetType();
				if ( NrOfSamples == 1 )
				{
					uint greyValue = 0;
					if ( pixelType == typeof( byte []))
					{
						greyValue = ((byte [])pixelArray)[pixelOffset];
					}
					else if ( pixelType == typeof ( ushort [] ) )
					{
						greyValue = ((ushort [])pixelArray)[pixelOffset];
					} 
					else
					{
						throw new NotImplementedException();
					}
					// The maximum is 2^BitsStored - 1, e.g. 12 stored bits gives 4095.
					pixel = new Pixel( greyValue, ( 1 << BitsStored ) - 1 );
				}
				else
				{
					if ( SampleMode.Packed == SampleMode
						&& pixelType == typeof ( uint [] ) )
					{
						// Only the low 24 bits are kept, so any bits above bit 23 are dropped.
						uint colourValue = ((uint [])pixelArray) [ pixelOffset ] & 0xffffff;

                        pixel = new Pixel(colourValue, 0xff0000, 0x00ff00, 0x0000ff);
					}
					else if ( 
						SampleMode == SampleMode.PixelInterleaved 
						&& pixelType == typeof ( byte [] ) )
					{
						pixelOffset *= 3;//3 components
						uint r = ((byte [])pixelArray) [ pixelOffset++ ];
						uint g = ((byte [])pixelArray) [ pixelOffset++ ];
						uint b = ((byte [])pixelArray) [ pixelOffset++ ];
						uint colourValue = ( r << 16 ) | ( g << 8 ) | ( b );

                        pixel = new Pixel(colourValue, 0xff0000, 0x00ff00, 0x0000ff);
					}
					else if ( 
						SampleMode == SampleMode.BandInterleaved 
						&& pixelType == typeof ( byte [] ) )
					{
						int size = Size.Width * Size.Height;
						uint r = ((byte [])pixelArray) [ pixelOffset ];
						uint g = ((byte [])pixelArray) [ pixelOffset + size ];
						uint b = ((byte [])pixelArray) [ pixelOffset + size + size ];
						uint colourValue = ( r << 16 ) | ( g << 8 ) | ( b );

                        pixel = new Pixel(colourValue, 0xff0000, 0x00ff00, 0x0000ff);
					} 
					else
					{
						throw new NotImplementedException();
					}
				}
			}
			else
			{
                // Outside the image a zero grey pixel is returned, with the same maximum as the
                // in-range grey case.
                pixel = new Pixel(0u, (1 << BitsStored) - 1);
			}
			return pixel;
		}

		public override string ToString()
		{
			return ObjectInfo.ToString ( this );
		}
		#endregion override members
	}
}
