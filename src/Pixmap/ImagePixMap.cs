using System;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

#region

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	#region

	#endregion

	/// <summary>
	/// Default implementation of IPixMap and which represents a picture.
	/// </summary>
	public class ImagePixMap : PersistentPixMap
	{
		/// <summary>
		/// Using ImageCodec as backend.
		/// </summary>
		/// <param name="aCodec"></param>
		public ImagePixMap(ICodec aCodec)
			: base(aCodec)
		{
			// Only packed sample mode is set here; ReadPixels handles no other mode.
			CacheEnabled = true;
			SampleMode = SampleMode.Packed;
		}

		/// <summary>Initialize the attributes of the pixmap.</summary>
		protected override void InitializeAttributes()
		{
			NrOfSamples = Codec.SamplesPerPixel;
			BitsAllocated = Codec.BitsAllocated;
			BitsStored = Codec.BitsStored;

			Size = Codec.Size;

			double[] spacing = Codec.Spacing;
			if (spacing != null)
			{
				// spacing[1] is taken as the cell width and spacing[0]/spacing[1] as the ratio;
				// for example spacing {0.5, 0.25} gives width 0.25 and ratio 2.
				CellWidth = (float) spacing[1];

				// Near-equal spacings are compared with a tolerance and give exactly 1, so float
				// noise does not produce a ratio like 0.9999.
				if (Basic.Compare.Equals(spacing[0], spacing[1]))
				{
					CellSizeRatio = 1;
				}
				else if (spacing[0] > 0 && spacing[1] > 0)
				{
					CellSizeRatio = (float) (spacing[0]/spacing[1]);
				}
				else
				{
					// A zero or negative spacing cannot give a ratio, so 1 is used after logging.
					JLog.Error = "cellSizeRatio cannot be computed";
					CellSizeRatio = 1;
				}
			}
			else
			{
				CellSizeRatio = (float) Codec.PixelAspectRatio;
			}

			// Thrown so that Initialize switches this pixmap to the corrupted placeholder.
			if (Size.IsEmpty) throw new Exception("size is undefined");
		}

		/// <summary>Read the pixel data and return the result. Can return <code>null</code> in case of failure.</summary>
		/// <exception cref="Exception"/>
		protected override Array ReadPixels()
		{
			try
			{
				// Any other sample mode throws on purpose, and the catch below turns that into the
				// null failure result.
				if (SampleMode == SampleMode.Packed) return Codec.Pixels;

				throw new NotImplementedException("SampleMode:" + SampleMode);
			}
			catch (Exception t)
			{
				JLog.Error = t;
			}

			return null;
		}
	}
}
