using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	/// <summary>
	/// Converts the displayed depth of the image.
	/// </summary>
	///<remarks>
	/// The depth of an image refers to the number of significant bits. Normally, the depth
	/// is equal to the number of bits in the pixel (BitsStored). There are situations,
	/// however, where an image has been windowed such that pixels are stored in 16 bits while
	/// significant image content only uses 11 bits. The significant bits of a pixel are always
	/// the most significant bits, i.e. the bits that encode the gray level of the pixel in
	/// combination with <see cref="DataConverter.EquipmentIntensity"/>.
	/// 
	/// The original image remains unchanged, so the rendered image looks exactly as the 
	/// corresponding input image. The DepthRenders just adds a RenderOut in which the pixels
	/// have the desired number of significant <b>and</b> stored bits.
	/// It enables the determination of actual and/or stored significant bits of an image.
	/// Two situations:
	/// 1) an image changes its depth at windowing. 
	/// 2) an image requires a specific number of significant bits per pixel and it has
	///    to be smaller than the input image
	/// 
	/// In situation 1): the DepthRenderer interprets the pixel values based on two parameters:
	/// the number of significant bits, specified by DepthOut and the number of stored bits
	/// in the media (=8 for bytes, =16 for shortd) of the pixel values. The pixels values are
	/// interpreted accordingly. The RenderOut.ImageType remains a facility to specify the
	/// byte size of the media that stores the pixel values. It can, thus, not specify the
	/// actual depth. The display can also specify (IGrid) GrayPixmapDepth.
	/// 
	/// Example 1): input image has 12 stored bits and 10 sign.dig. The RenderOut.pixmapDepth
	/// will be 10 the RenderOut.ImageType will remain ShortGray. The RenderOut.GrayPixelDepth.Value
	/// will show 10, by which the actual significance of the bits can be determined.
	/// 
	/// Example 2): the image has so far 10 bits stored/10 sign.dig every bit significant. The
	/// DepthRenderer now specifies a pixelDepth of 12 bits. The rendered output will have 12
	/// bits stored/12 sign.digg.
	/// 
	/// Since conversion of pixel depth makes no sense for RGB images, the RenderOut for
	/// color images will have the same depth as the input.
	/// </remarks>
	///<example>
	/// The RenderOut.PixMap has the following properties when an image is rendered with a
	/// depth of 12 bits:
	/// - RenderOut.PixMap.ImageType			= GrayShort
	/// - RenderOut.PixmapDepth.Value		= 12
	///</example>
	public class DepthRenderer : AbstractRenderer
	{
		GrayPixelDepth depth;

		/**********************************************************************/
		// AbstractRenderer overrides
		/**********************************************************************/
		public override ImageType ImageTypeOut
		{
			get 
			{ 
				// The output type follows the requested depth: 8 bits or fewer give bytes, more
				// give shorts; without a depth the base type is returned.
				if (depth!=null)
				{
					if (depth.Value <= 8)
						ImageTypeOut = ImageType.ByteGray;
					else
						ImageTypeOut = ImageType.ShortGray;
				}
				return base.ImageTypeOut;
			}
		}

		/// <summary>
		/// Constructor</summary>
		public DepthRenderer() : this(false)
		{
		}

		/// <summary>
		/// Constructor</summary>
		public DepthRenderer(bool enableCache) : base(enableCache)
		{
		}

		public override bool SetParameter(object parm)
		{
			if (parm is GrayPixelDepth)
			{
				GrayPixelDepth gpd =(GrayPixelDepth)parm;
				// Only a change of depth invalidates the renderer.
				if (!Compare.Equals(depth, gpd))
				{
					depth = gpd;
					Valid = false;
				}
				return true;
			}
			return base.SetParameter(parm);
		}

		protected override bool Render()
		{

			IPixMap inPixmap = In;

			int inBits = inPixmap.BitsStored;

			// When no depth is set, or it equals the stored bits, nothing is rendered and the
			// input passes through.
			if (depth != null && depth.Value != inBits)
			{
				// Only single-sample gray images are converted; colour images are logged and pass
				// through unchanged.
				if (inPixmap.NrOfSamples == 1)
				{
					CreateOut(In, inPixmap.Size, true);
					IPixMap outPixmap = Out;
					Array inPixels = inPixmap.Pixels;
					int outBits = outPixmap.BitsStored;
					Array outPixels = outPixmap.Pixels;
					// A positive shift scales up and a negative one scales down; 10 stored bits to
					// 12 gives a shift of 2, so 1023 becomes 4092.
					int shift = outBits-inBits;
					DataConverter.Shift(inPixels, 0, outPixels, 0, outPixels.Length, shift);
					return true;
				}
				else
				{
					Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog.Error = "Depth conversion for RGB images ignored!";
				}
			}
			return false;
		}



		/// <summary>
		/// Overrides AbstractRenderer
		/// </summary>
		protected override void CreateOut(IPixMap template, System.Drawing.Size aSize, 
			bool setComposed)
		{
			// Expects depth to be set; Render only calls this when it is not null.
			if (template==null) throw new System.Exception("template == null");
			if (IsTransparent)
				Out = null;
			int nrOfSamples = template.NrOfSamples;
			// Colour templates are rejected, matching the check in Render.
			if (nrOfSamples>1)
				throw new System.Exception("RGB images not supported");
			int bitsStored = depth.Value;

			// 9 to 16 significant bits are held in 16-bit storage, and 1 to 8 bits in 8-bit
			// storage.
			int bitsAllocated = (bitsStored>8)? 16:8;
			SampleMode sampleMode = template.SampleMode;
			if (bitsAllocated == 8)
			{
				ImageTypeOut = ImageType.ByteGray;
			}
			else
			{
				ImageTypeOut = ImageType.ShortGray;
			}

			IPixMap outPixmap = Out;
			// An existing output is reused when size and layout match; only its cell geometry is
			// refreshed and it is marked as changed.
			if (!PixMapFactory.IsCompatible(outPixmap, aSize,
				bitsStored, bitsAllocated, nrOfSamples, sampleMode))
			{
				VolatilePixMap pixmap = new VolatilePixMap( aSize.Width, aSize.Height, bitsStored, bitsAllocated,
					nrOfSamples, sampleMode,
					template.CellWidth, template.CellSizeRatio, null);
				// The new pixmap takes this renderer's cache setting.
				pixmap.CacheEnabled = this.CacheEnabled;
				Out = pixmap;
			}
			else
			{
				outPixmap.CellWidth = template.CellWidth;
				outPixmap.CellSizeRatio = template.CellSizeRatio;
				outPixmap.DeConsolidate();
			}

			if (setComposed)
			{
				IPixMap pixMap = Out;
				if (pixMap is ICompose && !((ICompose)pixMap).IsComposed())
				{
					((ICompose)pixMap).Compose();
				}
			}
		}

	}
}
