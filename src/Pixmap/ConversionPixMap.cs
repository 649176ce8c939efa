/*
 * Builds a new pixmap that copies a source's size and cell geometry and fills its pixels by
 * converting the source's pixel layout. The constructor accesses the source, picks a conversion
 * from the target's sample count and sample mode, then releases the source. Only three-sample
 * sources converted to three-sample targets are handled; every other sample-count combination
 * throws NotImplementedException.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using IPixMap = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces.IPixMap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	public class ConversionPixMap : PixMap
	{
		private IPixMap source;

		/// <summary>
		/// Private, so a conversion pixmap can only be built from a source.
		/// </summary>
		private ConversionPixMap()
		{
		}

		/// <summary>
		/// The base constructor runs with null pixels; Convert then assigns them. Access keeps the
		/// source's pixels available while Convert reads them.
		/// </summary>
		public ConversionPixMap ( int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode, IPixMap aSource )
			:base ( aSource.Size.Width, aSource.Size.Height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aSource.CellWidth, aSource.CellSizeRatio, null )
		{
			source = aSource;
			source.Access();
			Convert();
			source.DeAccess();
		}

		/// <summary>
		/// The target's SampleMode chooses the conversion; when that method finds no matching
		/// source layout, no array is assigned here and the PixMap getter allocates one when Pixels
		/// is next read.
		/// </summary>
		private void Convert()
		{
			if ( NrOfSamples == source.NrOfSamples && NrOfSamples == 3 )
			{
				if ( SampleMode == SampleMode.PixelInterleaved )
				{
					ConvertToPixelInterleaved();
				}
				else if ( SampleMode == SampleMode.BandInterleaved )
				{
					ConvertToBandInterleaved();
				}
				else if ( SampleMode == SampleMode.Packed )
				{
					ConvertToPacked();
				}
			}
			else if ( source.NrOfSamples == 3 && NrOfSamples == 1 )
			{
				throw new NotImplementedException ( "RGB to Gray" );
			}
			else if ( source.NrOfSamples == 1 && NrOfSamples == 3 )
			{
				throw new NotImplementedException ( "Gray to RGB" );
			}
			else
			{
				throw new NotImplementedException ();
			}
		}

		/// <summary>
		/// Packed sources are cast to uint[] whatever their BitsStored.
		/// </summary>
		private void ConvertToPixelInterleaved()
		{
			if ( BitsStored == 8 )
			{
				if ( source.BitsStored == 8 
					&& source.SampleMode == SampleMode.BandInterleaved )
				{
					byte [] pixels = PixelUtils.ConvertBandToPixelInterleaved ( (byte [])source.Pixels );
					Pixels = pixels;
				}
				else if ( source.BitsStored == 8 
					&& source.SampleMode == SampleMode.PixelInterleaved )
				{
					byte [] pixels = (byte [])ArrayFactory.Clone ( source.Pixels );
					Pixels = pixels;
				}
				else if ( source.SampleMode == SampleMode.Packed )
				{
					byte [] pixels = PixelUtils.ConvertPackedToPixelInterleaved ( (uint [])source.Pixels );
					Pixels = pixels;
				}
			}
			else
			{
				throw new NotImplementedException ( "bitsStored:" + BitsStored );
			}
		}

		private void ConvertToBandInterleaved()
		{
			if ( BitsStored == 8 )
			{
				if ( source.BitsStored == 8 
					&& source.SampleMode == SampleMode.BandInterleaved )
				{
					byte [] pixels = (byte [])ArrayFactory.Clone ( source.Pixels );
					Pixels = pixels;
				}
				else if ( source.BitsStored == 8 
					&& source.SampleMode == SampleMode.PixelInterleaved )
				{
					byte [] pixels = PixelUtils.ConvertPixelToBandInterleaved ( (byte [])source.Pixels );
					Pixels = pixels;
				}
				else if ( source.SampleMode == SampleMode.Packed )
				{
					throw new NotImplementedException ();
				}
			}
			else
			{
				throw new NotImplementedException ( "bitsStored:" + BitsStored );
			}
		}

		/// <summary>
		/// A packed target needs at least 24 bits to hold three 8-bit samples; 8-bit sources in
		/// either interleaving, or a packed source copied as is, are accepted.
		/// </summary>
		private void ConvertToPacked()
		{
			if ( BitsStored >= 24 )
			{
				if ( source.BitsStored == 8 
					&& source.SampleMode == SampleMode.BandInterleaved )
				{
					uint [] pixels = PixelUtils.ConvertBandInterleavedToPacked ( (byte [])source.Pixels );
					Pixels = pixels;
				}
				else if ( source.BitsStored == 8 
					&& source.SampleMode == SampleMode.PixelInterleaved )
				{
					uint [] pixels = PixelUtils.ConvertPixelInterleavedToPacked ( (byte [])source.Pixels );
					Pixels = pixels;
				}
				else if ( source.SampleMode == SampleMode.Packed )
				{
					uint [] pixels = (uint [])ArrayFactory.Clone ( source.Pixels );
					Pixels = pixels;
				}
			}
			else
			{
				throw new NotImplementedException ( "bitsStored:" + BitsStored );
			}
		}
	}
}
