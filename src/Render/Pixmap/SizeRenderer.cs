/*
 * Resamples the input pixmap into an output whose size is the rounded ROI, using a scale-only
 * applied matrix built from the largest absolute entry of each matrix row. The input ROI is
 * widened by a margin derived from the interpolation kernel, and WindowIn narrows it back, so the
 * interpolator sees neighbours beyond the visible window. Render skips the work when input and
 * output already coincide; otherwise it creates Out, and Resample picks a gray, 32-bit RGB or
 * 8-bit RGB path by input image type. Each path returns the rectangle of real image data, which
 * ImageDataRect later intersects. Areas without image data get the background level, scaled to the
 * output's stored bit depth.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	using System;
	using System.Drawing;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

	/// <summary>
	/// A new pixmap object is calculated from a given pixmap by sample-wise intra-row and  
	/// intra-column interpolation.
	///
	/// The project PixelInterpolator contains the suppliers of this function and a more detailled 
	/// documentation is found there.
	///
	/// A pixmap "out" is different from a pixmap "in" if 
	/// o "out" is resized with respect to "in"
	/// o "out" contains a color
	///
	/// The quality is either exact or draft: In case of draft quality the background interpolation is 
	/// done later when generating the output. 
	/// </summary>
	public class SizeRenderer : AbstractRenderer
	{

		public static int DebugMargin
		{
			get { return debugMargin; }
			set { debugMargin = value; }
		}
		/// <summary>
		/// A negative value means no override, so Margin is derived from the interpolation kernel.
		/// </summary>
		private static int debugMargin = -1;
		private InterpolationMethod interpolationMethod;
		private float				backgroundLevel;
		/// <summary>
		/// Written by each Resample and read by ImageDataRect; it stays null until the first
		/// resample.
		/// </summary>
		private Rectangle?			imageDataRect = null; // volatile, null: not yet set

		public SizeRenderer() : this (false) {}
			
		
		public SizeRenderer (bool enableCache) : base (enableCache)
		{
			InterpolationMethod = InterpolationMethod.Default;
		}

			
		public override bool SetParameter (object parm)
		{
			if (parm is Color)
			{
				// An empty color maps to level 0, any other color to its HSB brightness in [0,1].
				// The color is then also passed to the base class.
				BackgroundLevel = ((Color)parm).IsEmpty ? 0 : ((Color)parm).GetBrightness();

				return base.SetParameter (parm);
			}
			else if (parm is InterpolationMethod)
			{
				InterpolationMethod im = (InterpolationMethod) parm;

				if (!InterpolationMethod.Equals (im))
				{
					InterpolationMethod = im;

					// A changed method invalidates only when quality is not Low. In both cases the
					// parameter is consumed here and not passed to the base class.
					if (Quality != Quality.Low)
					{
						Valid = false;
					}
				}

				return true;
			}
			
			return base.SetParameter (parm);
		}

			
		// Has to be adjusted with care...
		private int Margin
		{
			get
			{
				int val;

				if (SizeRenderer.DebugMargin >= 0) // following indentation intended to indicate debug code
				{
				val = SizeRenderer.DebugMargin; 
			}
			else
			{
				// Half the kernel size plus one pixel. A kernel size of 4 gives 4/2 + 1 = 3, and
				// because of integer division a size of 5 also gives 3.
				val = InterpolationMethod.KernelSize/2 + 1; 
			}

				return val;
			}
		}


		protected virtual InterpolationMethod InterpolationMethod
		{
			get { return interpolationMethod; }
			set { interpolationMethod = value; }
		}


		protected float BackgroundLevel
		{
			get	{ return backgroundLevel; }
			set	
			{
				if (value < 0 || 1 < value)
				{
					throw new ArgumentException ("Background level must be in range [0.0 .. 1.0]");
				}

				// Values outside [0,1] throw. The output is invalidated only when Compare.Doubles
				// reports a difference, so setting the same level again keeps the output.
				if (Compare.Doubles (backgroundLevel, value) != 0)
				{
					backgroundLevel = value;
					Valid = false; 
				}
			}
		}
		
		
		/// <summary>
		/// Creates a matrix with an identical translation part and a possibly modified scaling
		/// part.
		/// </summary>
		protected override Matrix2D ExtractAppliedMatrix (Matrix2D matrix)
		{
			// The scale for each axis is the largest absolute entry in that row. A 90-degree
			// rotation with zoom 2, whose row entries are 0 and ±2, still yields scale 2.
			float maxScaleX = System.Math.Max (System.Math.Abs (matrix[0,0]), System.Math.Abs (matrix[0,1]));
			float maxScaleY = System.Math.Max (System.Math.Abs (matrix[1,0]), System.Math.Abs (matrix[1,1]));

			// Normally, the translation would set to 0.0 for both values.
			// Unfortunately, this causes reductions of image size about lines of pixels if the
			// window/level changes. Thus, we avoid this with a trick that is quite close to the 
			// truth.
			
			Matrix2D result = new Matrix2D (

					maxScaleX, 				0.0f, 	0.5f * (maxScaleX - 1.0F), 
					0.0f, 					maxScaleY, 	0.5f * (maxScaleY - 1.0F)
		
				);

			// Each translation is 0.5 * (scale - 1). Scale 2 gives 0.5 and scale 1 gives 0, so an
			// unscaled axis is not translated.
			return result;
		}
		
		
		protected override RectangleF ComputeInputROI()
		{
			RectangleF resultRect = base.ComputeInputROI();

			int margin = Margin;
			
			// Widening by the margin on every side gives the kernel neighbours outside the window.
			// With margin 3, an ROI at x 10 with width 100 becomes x 7 with width 106.
			resultRect.X			-= margin;
			resultRect.Y			-= margin;
			resultRect.Height 	+= 2 * margin;
			resultRect.Width 		+= 2 * margin;
			
			return resultRect;
		}

		
		protected override RectangleF WindowIn
		{
			get
			{
				RectangleF resultRect = base.WindowIn;

				int margin = Margin;
			
				// Undoes the widening from ComputeInputROI, so the window given to the
				// interpolator is the visible area inside the enlarged input.
				resultRect.X 		+= margin;
				resultRect.Y 		+= margin;
				resultRect.Height 	-= 2 * margin;
				resultRect.Width 	-= 2 * margin;
			
				return resultRect;
			}
		}


		public override RectangleF ImageDataRect
		{
			get
			{
				RectangleF idR = base.ImageDataRect;
				
				// The stored rectangle holds output pixel indices, and the -0.5 shift moves it
				// into the same coordinates as the base rectangle. It applies only to a
				// non-transparent renderer after a resample has run.
				if (this.imageDataRect != null && !this.IsTransparent)
				{
					Rectangle idrIn = (Rectangle) this.imageDataRect;
					idR.Intersect (new RectangleF (idrIn.X - 0.5F, ((Rectangle)this.imageDataRect).Y - 0.5F, ((Rectangle)this.imageDataRect).Width, ((Rectangle)this.imageDataRect).Height));
				}
				
				return idR;
			}
		}

		private Size ResultSize
		{
			get
			{
				// The ROI size is rounded, so 255.6 x 100.4 becomes 256 x 100.
				RectangleF scaledROI = ROI;

				return new Size 
					(
						(int) System.Math.Round (scaledROI.Width), 
						(int) System.Math.Round (scaledROI.Height)
					);
			}
		}


		protected override bool Render()
		{
			// Resampling is skipped only when input size, ROI size and window size all match
			// within ACCURACY and the window starts at -0.5 on both axes. In that case no output
			// is created and false is returned.
			RectangleF rectIn = WindowIn;
			Size sizeIn = In.Size;

			// A resampling with the SizeRenderer is not needed and would also not be accurate if

			// o (ROI == windowIn) or
			// o (ROI =~ windowIn && windowIn contains the image)
			//
			// In both cases no resampling is done.
			if (!Compare.Equals (sizeIn.Width, ROI.Width, ACCURACY)  || 
				!Compare.Equals (sizeIn.Height, ROI.Height, ACCURACY) ||
				!Compare.Equals (rectIn.X, -0.5, 0.001F)    ||
				!Compare.Equals (rectIn.Y, -0.5, 0.001F)    ||
				!Compare.Equals (rectIn.Width, ROI.Width, ACCURACY)  ||
				!Compare.Equals (rectIn.Height, ROI.Height, ACCURACY))		
			{
				// With the same background level as input
				Size resultSize = ResultSize;

				// The output window uses the same -0.5 origin that Render tests on the input
				// window, with the rounded ROI as its extent. A non-positive rounded size throws
				// before any output is created.
				WindowOut = new RectangleF (-0.5F, -0.5F, resultSize.Width, resultSize.Height);
				if (resultSize.Width <= 0 || resultSize.Height <= 0)
				{
					throw new Exception ("illegal resultSize: " + resultSize);
				}

				CreateOut (In, resultSize, true);
				
				Resample();

				return true;
			}

			return false;
		}


		private void Resample()
		{
			IPixMap srcPixMap = In;
			if (srcPixMap == null)
			{
				throw new Exception ("pixmapIn == null");
			}
			
			IPixMap dstPixMap = Out;
			if (dstPixMap == null)
			{
				throw new Exception ("pixmapOut == null");
			}

			// The input type comes from the input renderer's ImageTypeOut. Every type other than
			// the listed RGB ones takes the gray path.
			ImageType imageTypeSrc = ((IRenderer)In).ImageTypeOut;
			if (imageTypeSrc == ImageType.Byte3RGBPi || imageTypeSrc == ImageType.Byte3RGBBi)
			{
				imageDataRect = ResampleRGB8 (dstPixMap, srcPixMap);
			}
			else if (imageTypeSrc == ImageType.IntRGB)
			{
				imageDataRect = ResampleRGB24 (dstPixMap, srcPixMap);
			}
			else  // ImageType.ByteGray, ImageType.ShortGray, ImageType.IntGray
			{
				imageDataRect = ResampleGray (dstPixMap, srcPixMap);
			}

			float scaleX      = AppliedMatrix.ScaleX;
			float scaleY      = AppliedMatrix.ScaleY;

		    // Output cell geometry follows the scale. With a source cell width of 1.0, ScaleX 2
		    // and ScaleY 1, the output cell width is 0.5, and the ratio is divided by 0.5, which
		    // doubles it.
		    float dyDx = scaleY / scaleX;
			
			dstPixMap.CellWidth     = srcPixMap.CellWidth / scaleX;
			dstPixMap.CellSizeRatio = srcPixMap.CellSizeRatio / dyDx;
		}


		/// <preliminary />
		private Rectangle ResampleBand (IPixMap dstPixMap, IPixMap srcPixMap, int band)		
		{
			Rectangle imageDataRectangle;

			ImageType imageType;
			// The gray image type follows the allocated bits; any depth other than 8, 16 or 32
			// throws.
			switch (srcPixMap.BitsAllocated)
			{
				case 8:
					imageType = ImageType.ByteGray;
					break;
				case 16:
					imageType = ImageType.ShortGray;
					break;
				case 32:
					imageType = ImageType.IntGray;
					break;
				default:
					throw new Exception ("BitsAllocated " + srcPixMap.BitsAllocated + " not supported");
			}

			Size sizeSrc   = srcPixMap.Size;
			Size sizeDst	 = dstPixMap.Size;

			// 32-bit gray always uses InterpolationMethod(1) in place of the configured method.
			InterpolationMethod iMethod = (imageType == ImageType.IntGray     ? new InterpolationMethod (1) :
			                               /*else*/							 this.InterpolationMethod);			

			
			
			RectangleF windowIn       = WindowIn;
			
			// Adding 0.5 turns the -0.5-based window origin into a pixel index: a window X of -0.5
			// gives 0, and 9.5 gives 10.
			float rectXBase      = windowIn.X              + 0.5F;
			float rectYBase      = windowIn.Y              + 0.5F;

			Rectangle insertRect = new Rectangle (
				(int) System.Math.Round (rectXBase), 
				(int) System.Math.Round (rectYBase), 
				0, 0
			);

		       
			// When the window starts on whole pixels and matches the destination size, pixels are
			// copied without interpolation.
			if (
				Compare.Equals (rectXBase, insertRect.X, ACCURACY) && 
				Compare.Equals (rectYBase, insertRect.Y, ACCURACY) && 
				Compare.Equals (windowIn.Width,  sizeDst.Width, ACCURACY) && 
				Compare.Equals (windowIn.Height, sizeDst.Height, ACCURACY)
			)
			{
				insertRect.Width   = sizeDst.Width;
				insertRect.Height = sizeDst.Height;
				
				Array srcPixels = srcPixMap.Pixels;
				Array dstPixels = dstPixMap.Pixels;

				if (srcPixels != null && dstPixels != null)
				{
					Point		targetDstPos = Point.Empty;

					// A non-zero offset clips the copy rectangle against source and destination
					// and fills the rest of the destination with background first. A zero offset
					// copies from the origin and uses the full destination rectangle as the data
					// area.
					if (!insertRect.Location.IsEmpty)
					{
						ClipUtil.ClipRectangleAtPosition (sizeSrc, ref insertRect, sizeDst, ref targetDstPos);

						imageDataRectangle = new Rectangle (targetDstPos, insertRect.Size);

						// insert a background clearing rectangle
						
						PixelInterpolator.FillInterpolationBackground  (imageType, 
																		(uint) (backgroundLevel * ((1 << dstPixMap.BitsStored) - 1)), 
																		dstPixels, 
																		sizeDst,
																		new Rectangle (Point.Empty, sizeDst),
																		imageDataRectangle	 );
					}
					else
					{
						imageDataRectangle = insertRect;
					}

					PixelCopier.Copy (imageType, srcPixels, sizeSrc, insertRect, dstPixels, sizeDst, targetDstPos);
				}
				else
				{
					// Missing pixel arrays yield an empty data rectangle and leave the output
					// pixels untouched.
					imageDataRectangle = Rectangle.Empty;
				}
			}
			else
			{
				int bitsStored		= srcPixMap.BitsStored;
				Rectangle   imageRect 	= new Rectangle (Point.Empty, ResultSize);

				Array srcPixels           = srcPixMap.Pixels;
				Array dstPixels           = dstPixMap.Pixels;

				// The background is given in stored-bit units: level 0.5 with 12 stored bits gives
				// (uint)(0.5 * 4095) = 2047. The interpolator returns the data rectangle through
				// its out parameter.
				if (srcPixels != null && dstPixels != null)
				{
					PixelInterpolator.Interpolate (imageType, iMethod, 
												   srcPixels, sizeSrc, bitsStored, windowIn, 
												   dstPixels, sizeDst, imageRect, (uint) (backgroundLevel * ((1 << dstPixMap.BitsStored) - 1)),
												   out imageDataRectangle);
				}
				else
				{
					imageDataRectangle = Rectangle.Empty;
				}		
			}

			return imageDataRectangle;
		}


		private Rectangle ResampleGray (IPixMap dstPixMap, IPixMap srcPixMap)
		{
			return ResampleBand (dstPixMap, srcPixMap, 0);
		}


		/// <preliminary />
		private Rectangle ResampleRGB24 (IPixMap dstPixMap, IPixMap srcPixMap)		
		{
			Rectangle imageDataRectangle;

			Size sizeSrc          = srcPixMap.Size;
			int srcNrOfSamples 	 = srcPixMap.NrOfSamples;
			int srcBitsAllocated = srcPixMap.BitsAllocated;

			Size sizeDst		     = dstPixMap.Size;
			int dstNrOfSamples   = dstPixMap.NrOfSamples;
			int dstBitsAllocated = dstPixMap.BitsAllocated;

			// Only 3-sample, 32-bit source and destination are accepted. Other layouts throw
			// NotImplementedException listing the four values.
			if
			(
				(srcNrOfSamples == 3) && 
				(dstNrOfSamples == 3) && 
				(srcBitsAllocated == 32) && 
				(dstBitsAllocated == 32)
			)
			{
				// In this path the background is scaled by a fixed 255 rather than by stored bits,
				// so level 0.5 gives 127.
				Rectangle   imageRect 	= new Rectangle (Point.Empty, ResultSize);

				PixelInterpolator.Interpolate (
						ImageType.IntRGB, InterpolationMethod, 
						srcPixMap.Pixels, sizeSrc, srcPixMap.BitsStored, WindowIn,
						dstPixMap.Pixels, sizeDst, imageRect, (uint) (backgroundLevel * 255), 
						out imageDataRectangle
					);
			}
			else
			{
				throw new NotImplementedException (
					Msg.Format ("srcNrOfSamples", srcNrOfSamples) + 
					Msg.Format ("dstNrOfSamples", dstNrOfSamples) +
					Msg.Format ("srcBitsAllocated", srcBitsAllocated) +
					Msg.Format ("dstBitsAllocated", dstBitsAllocated)
				);
			}

			return imageDataRectangle;
		}


		/// <preliminary />
		private Rectangle ResampleRGB8 (IPixMap dstPixMap, IPixMap srcPixMap)		
		{
			Rectangle imageDataRectangle;

			Size sizeSrc          = srcPixMap.Size;
			int srcNrOfSamples 	 = srcPixMap.NrOfSamples;
			int srcBitsAllocated = srcPixMap.BitsAllocated;
			SampleMode srcSampleMode = srcPixMap.SampleMode;

			Size sizeDst		     = dstPixMap.Size;
			int dstNrOfSamples   = dstPixMap.NrOfSamples;
			int dstBitsAllocated = dstPixMap.BitsAllocated;
			SampleMode dstSampleMode = dstPixMap.SampleMode;


			// Both pixmaps must be 3-sample and 8-bit, with the same pixel- or band-interleaved
			// mode. That mode selects Byte3RGBPi or Byte3RGBBi.
			if
			(
				(srcNrOfSamples == 3) &&			
				(dstNrOfSamples == 3) &&			
				(srcBitsAllocated == 8) &&
				(dstBitsAllocated == 8) &&
				(srcSampleMode == dstSampleMode) &&
				(srcSampleMode == SampleMode.PixelInterleaved || srcSampleMode == SampleMode.BandInterleaved)
			)
			{
				ImageType it       = (ImageType) 
					(srcSampleMode == SampleMode.PixelInterleaved ? 
						ImageType.Byte3RGBPi : ImageType.Byte3RGBBi);

				Rectangle   imageRect 	= new Rectangle (Point.Empty, ResultSize);

				PixelInterpolator.Interpolate (
						it,
						InterpolationMethod, 
						srcPixMap.Pixels, sizeSrc, srcPixMap.BitsStored, WindowIn,
						dstPixMap.Pixels, sizeDst, imageRect, (uint) (backgroundLevel * ((1 << dstPixMap.BitsStored) - 1)),
						out imageDataRectangle
				);
			}
			else
			{
				throw new NotImplementedException (
					Msg.Format ("srcNrOfSamples", srcNrOfSamples) + 
					Msg.Format ("dstNrOfSamples", dstNrOfSamples) +
					Msg.Format ("srcSampleMode", srcSampleMode) + 
					Msg.Format ("dstSampleMode", dstSampleMode) + 
					Msg.Format ("srcBitsAllocated", srcBitsAllocated) +
					Msg.Format ("dstBitsAllocated", dstBitsAllocated)
					);
			}

			return imageDataRectangle;
		}
	}
}
