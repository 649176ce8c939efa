using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

#region

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	#region

	#endregion

	/// <summary>
	/// Factory for pixmap.
	/// </summary>
	public static class PixMapFactory
	{
		/// <summary>Tests if both pixmaps are compatible. This means
		/// that they represent pixel data with the same properties.</summary>
		/// <param name="pixmap1">a pixel data container.</param>
		/// <param name="pixmap2">another pixel data container.</param>
		/// <returns>boolean true if pixmap1 is compatible with pixmap2.</returns>
		public static bool IsCompatible(IPixMap pixmap1, IPixMap pixmap2)
		{
			// The same instance, or two nulls, counts as compatible; only one null does not.
			if (ReferenceEquals(pixmap1, pixmap2)) return true;
			if (pixmap1 == null || pixmap2 == null) return false;

			// Compared field by field through the property check, so two different classes with
			// the same layout still match.
			return IsCompatible(
				pixmap2,
				pixmap1.Size,
				pixmap1.BitsStored,
				pixmap1.BitsAllocated,
				pixmap1.NrOfSamples,
				pixmap1.SampleMode);
		}

		/// <summary>Tests if pixmap is compatible with the parameters.</summary>
		/// <param name="pixmap">a pixel data container.</param>
		/// <param name="size">the size of the pixel data.</param>
		/// <param name="bitsStored">the pixel depth.</param>
		/// <param name="bitsAllocated">the bits allocated.</param>
		/// <param name="nrOfSamples">the nr of samples per pixel.</param>
		/// <param name="sampleMode">the samplemode.</param>
		/// <returns>boolean true if compatible.</returns>
		public static bool IsCompatible(IPixMap pixmap, Size size, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode)
		{
			if (pixmap == null) return false;

			// Cell width and ratio are ignored; only the pixel layout must match.
			return pixmap.Size.Width == size.Width && pixmap.Size.Height == size.Height
			       && pixmap.BitsAllocated == bitsAllocated
			       && pixmap.BitsStored == bitsStored
			       && pixmap.NrOfSamples == nrOfSamples
			       && pixmap.SampleMode == sampleMode;
		}

		/// <summary>Creates a pixmap compatible with the template with a given size.</summary>
		/// <param name="template">used to determine the composition of the pixel data.</param>
		/// <param name="size">the size of the new (empty) pixel data.</param>
		/// <returns>a pixel data container.</returns>
		public static IPixMap CreateCompatible(IPixMap template, Size size)
		{
			int nrOfSamples = template.NrOfSamples;
			int bitsStored = template.BitsStored;
			int bitsAllocated = template.BitsAllocated;

			SampleMode sampleMode = template.SampleMode;

			IPixMap pixmap;
			// The new pixmap keeps the template's volatile kind; every other kind becomes a PixMap
			// with empty pixels.
			if (template is VolatilePixMap)
			{
				pixmap = new VolatilePixMap(
					size.Width, size.Height,
					bitsStored, bitsAllocated,
					nrOfSamples,
					sampleMode,
					template.CellWidth,
					template.CellSizeRatio, null);
			}
			else
			{
				pixmap = new PixMap(
					size.Width, size.Height,
					bitsStored, bitsAllocated,
					nrOfSamples,
					sampleMode,
					template.CellWidth,
					template.CellSizeRatio, null);
			}

			return pixmap;
		}

		/// <summary>Gets the best imageType for the pixmap.</summary>
		/// <param name="pixmap">the pixmap.</param>
		/// <returns>the imageType.</returns>
		public static ImageType GetImageType(IPixMap pixmap)
		{
			ImageType imageType;

			int nrOfSamples = pixmap.NrOfSamples;
			int bitsAllocated = pixmap.BitsAllocated;

			// Three samples with 32 bits allocated map to the packed int type; with 8 bits the
			// sample mode picks the byte layout.
			if (nrOfSamples == 3) // planar
			{
				if (bitsAllocated == 32)
				{
					imageType = ImageType.IntRGB;
				}
				else if (bitsAllocated == 8)
				{
					SampleMode sampleMode = pixmap.SampleMode;
					imageType = sampleMode == SampleMode.BandInterleaved ? ImageType.Byte3RGBBi : ImageType.Byte3RGBPi;
				}
				else
				{
					// Layouts with no matching image type throw instead of falling back to a
					// default.
					throw new System.NotImplementedException("No imageType available for PixMap");
				}
			}
			else if (nrOfSamples == 1) // gray
			{
				if (bitsAllocated == 8)
				{
					imageType = ImageType.ByteGray;
				}
				else if (bitsAllocated == 16)
				{
					imageType = ImageType.ShortGray;
				}
				else
				{
					throw new System.NotImplementedException("No imageType available for PixMap");
				}
			}
			else
			{
				throw new System.NotImplementedException("No imageType available for PixMap");
			}

			return imageType;
		}

		/// <summary>Tests if the given pixmap can be converted to this imageType.</summary>
		/// <param name="pixmap">the data.</param>
		/// <param name="imageType">the target.</param>
		public static void Validate(IPixMap pixmap, ImageType imageType)
		{
			int bitsAllocated = pixmap.BitsAllocated;
			int nrOfSamples = pixmap.NrOfSamples;
			SampleMode sampleMode = pixmap.SampleMode;

			switch (imageType)
			{
				case ImageType.ByteGray:
					// Mismatches are reported through JLog assertions and do not throw; only an
					// unknown image type throws.
					JLog.Assert = bitsAllocated == 8;
					JLog.Assert = nrOfSamples == 1;
					break;
				case ImageType.ShortGray:
					JLog.Assert = bitsAllocated == 16;
					JLog.Assert = nrOfSamples == 1;
					break;
				case ImageType.Byte3RGBPi:
					JLog.Assert = bitsAllocated == 8;
					JLog.Assert = sampleMode == SampleMode.PixelInterleaved;
					JLog.Assert = nrOfSamples == 3;
					break;
				case ImageType.Byte3RGBBi:
					JLog.Assert = bitsAllocated == 8;
					JLog.Assert = sampleMode == SampleMode.BandInterleaved;
					JLog.Assert = nrOfSamples == 3;
					break;
				case ImageType.IntRGB:
					JLog.Assert = bitsAllocated == 32;
					JLog.Assert = sampleMode == SampleMode.Packed;
					JLog.Assert = nrOfSamples == 3;
					break;
				default:
					throw new System.ArgumentException("illegal imageType:" + imageType);
			}
		}
	}
}
