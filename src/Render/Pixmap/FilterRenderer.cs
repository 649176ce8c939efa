using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;
using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
	/// <summary>
	/// Base linear filter class.
	/// 
	/// Currently, this class has support for unsharp masking
	/// It can use basic filters and create derived ones using the 
	/// callback method <see cref="Model.Implementation.BaseFilterModel.CreateFilter"/>
	/// </summary>
	/// <remarks>
	/// There are filter types:
	///   None :      no filtering, kernel ignored
	///   Fxxx2D :    an actual filtering is performed, from this type a 1D kernel 
	///               is derived by <see cref="Model.Implementation.SharpnessFilterModel.Get1DKernelFromType"/>
	///   Unsharp :   unsharp masking, using a base kernel to compute, such that
	///               out = gain*(in+convFactor*(in*kernel)).
	/// 
	/// </remarks>
	public class FilterRenderer : AbstractRenderer
	{
		protected IFilterModel filterModel;

		TimeStamp filterState;
		TimeStamp inputState;

		IFilterModel Filter
		{
			set { filterModel = value;
				if (filterModel!=null)
				{
					// Only a filter changed since the last composition invalidates the renderer.
					if (!filterModel.IsConsolidated(filterState))
					{
						Valid = false;
					}
				}
				else if (!IsTransparent)
					Valid = false;
			}
		}
		/**********************************************************************/
		// AbstractRenderer overrides
		/**********************************************************************/
		/// <summary>
		/// Sets filter render specific parameters
		/// </summary>
		/// <remarks>
		/// For the filter renderer the parameter to set is limited to 
		/// an IFilterModel.
		/// </remarks>
		///<param name="parm">The parameter to set</param>
		///<returns> True if the kind of parameter is supported. False if no
		/// action was done.</returns>
		public override bool SetParameter(object parm)
		{
			if (parm is IFilterModel)
			{
				IFilterModel fm = (IFilterModel) parm;
				Filter = fm;
				return true;
			}
			return base.SetParameter(parm);
		}

		/// <summary>
		/// Creates a FilterRenderer object</summary>
		public FilterRenderer() : this(false) 
		{}

		/// <summary>
		/// Creates a FilterRenderer object</summary>
		public FilterRenderer(bool enableCache) : base(enableCache) 
		{
			filterState = TimeStamp.Undefined;
			inputState = TimeStamp.Undefined;
		}

		protected override void ComposeDone()
		{
			if (filterModel != null)
			{
				// Records the filter and input states that were rendered so later renders can tell
				// whether the cached output is stale.
				filterState = filterModel.Consolidate();
			}
			// The model is dropped after composing, so a cached Render call without a newly set
			// filter returns false.
			filterModel = null;

			IPixMap pixmapIn = In;
			if (pixmapIn != null)
			{
				inputState = pixmapIn.Consolidate();
			}
			base.ComposeDone();
		}

		protected override bool Render()
		{
			// No filter, or an empty one, leaves the input untouched.
			if (filterModel == null || filterModel.IsEmpty)
			{
				return false;
			}
			
			ISpatialEnhancementModel filter = filterModel as ISpatialEnhancementModel;
			if (filter == null)
			{
				throw new NotImplementedException("Cannot (yet) handle:"+filterModel.GetType().Name);
			}
			
			IPixMap pixmapIn = In;
			
			RectangleF windowIn = WindowIn;

			Size sizeIn  = pixmapIn.Size;

			ISpatialEnhancementModel prefilter = filter.Predecessor as ISpatialEnhancementModel;
			// An empty predecessor stage is treated as absent.
			if (prefilter!=null && prefilter.IsEmpty)
				prefilter = null;
			
			// With caching on, the whole input is filtered once and kept; the window is only
			// applied downstream.
			if (this.CacheEnabled)
			{
				Rectangle inQuantRect = new Rectangle(0,0, sizeIn.Width, sizeIn.Height);
				WindowOut = windowIn;

				// Recomputes only when the filter or input changed, or the output is missing or
				// not composed.
				if (!filter.IsConsolidated(filterState) || 
					!pixmapIn.IsConsolidated(inputState) ||
					Out == null || 
					((Out is ICompose) &&! ((ICompose)Out).IsComposed())) 
				{
					CreateOut(pixmapIn, sizeIn, true);

					if (prefilter != null)
					{
						// The prefilter result goes into a temporary pixmap that is disposed after
						// the second pass.
						IPixMap pixTmp = PixMapFactory.CreateCompatible(Out, sizeIn);
						pixTmp.Access();
						FilterIt(pixmapIn, pixTmp, prefilter, inQuantRect, Point.Empty);
						FilterIt(pixTmp, Out, filter, inQuantRect, Point.Empty);
						pixTmp.DeAccess();
						pixTmp.Dispose();
					}
					else
					{
						FilterIt(pixmapIn, Out, filter, inQuantRect, Point.Empty);
					}
				}
			}
			else
			{
				// Without caching, only the window rounded to whole pixels is filtered.
				Rectangle inQuantRect = AbstractRenderer.RoundToDiscreteRectangle(windowIn,pixmapIn.Size);
				Rectangle outQuantRect = new Rectangle(0,0, inQuantRect.Width, inQuantRect.Height);


				Size sizeOut = new Size(outQuantRect.Width, outQuantRect.Height);
				CreateOut(pixmapIn, sizeOut, true);

				// Moves the window into the coordinates of the cropped output.
				WindowOut = new RectangleF(
					windowIn.X-inQuantRect.X, windowIn.Y-inQuantRect.Y, 
					windowIn.Width, windowIn.Height);

				// Shrinks the window by one pixel per side; a window narrower than 2 pixels gives
				// width 0 here, clamped below.
				Rectangle windowOutInside = new Rectangle(
					(int)(WindowOut.X+1), (int)(WindowOut.Y+1), 
					(int)(WindowOut.Width-2), (int)(WindowOut.Height-2));
				
				if (windowOutInside.Width<0)		windowOutInside.Width=0; 
				if (windowOutInside.Height<0)	windowOutInside.Height=0; 
				ClipUtil.ClipRectangleToSize(ref windowOutInside, sizeOut);
				IPixMap pixmapOut = Out;
				// Output pixels outside the inner window are cleared to 0 before filtering.
				PixelFiller.FillBackground(0x00000000, pixmapOut.Pixels, sizeOut, outQuantRect, windowOutInside);

				if (prefilter != null)
				{
					IPixMap pixTmp = PixMapFactory.CreateCompatible(Out, Out.Size);
					pixTmp.Access();
					FilterIt(pixmapIn, pixTmp, prefilter, inQuantRect, Point.Empty);
					FilterIt(pixTmp, Out, filter, outQuantRect, Point.Empty);
					pixTmp.DeAccess();
					pixTmp.Dispose();
				}
				else
				{
					FilterIt(pixmapIn, Out, filter, inQuantRect, Point.Empty);
				}
			}
			return true;
		}

		private void FilterIt(IPixMap pixmapIn, IPixMap pixmapOut, ISpatialEnhancementModel filter, Rectangle region, Point position)
		{
			Size sizeIn = pixmapIn.Size;
			int bitsIn = pixmapIn.BitsStored;
			Rectangle regionIn =  new Rectangle(region.X, region.Y, region.Width, region.Height);
			Point posIn = new Point(position.X, position.Y);
		
			Size sizeOut = pixmapOut.Size;
			// The type is read from the input renderer, so In must also be an IRenderer.
			ImageType imageType = ((IRenderer)In).ImageTypeOut;
			if (imageType == ImageType.ByteGray || imageType == ImageType.ShortGray) 
			{
				PixelUnsharpMask.Filter(imageType, filter.FilterType, 
					filter.KernelSize, filter.Gain, filter.ConvolutionFactor, filter.Offset, 
					pixmapIn.Pixels, pixmapIn.Size.Width, sizeIn, bitsIn, regionIn,
					pixmapOut.Pixels, pixmapOut.Size.Width, sizeOut, posIn);
			}
			else
			{
				//The lower level filter library does not do colour images so let us pass data per channel
				PixelCopier.Copy(imageType, pixmapIn.Pixels, sizeIn, regionIn, 
						pixmapOut.Pixels, sizeOut, posIn);

				// There are currently no 1-Byte per sample ARGB routines 
				// in the EmpiaLib filters.  Therefore, we filter three times with 1 Byte ARGB values
				foreach (int sd in new int[3]{0,1,2})
				{
					byte[] array = PixelUtils.GetComponent(sd, pixmapOut.Pixels, imageType);

					PixelUnsharpMask.Filter(ImageType.ByteGray, 
						filter.FilterType, filter.KernelSize, filter.Gain, 
						filter.ConvolutionFactor, filter.Offset,

						array, pixmapOut.Size.Width, sizeOut, 8, 
						new Rectangle(0, 0, sizeOut.Width, sizeOut.Height), 
						array, pixmapOut.Size.Width, sizeOut, new Point(0, 0));

					PixelUtils.SetComponent(sd, array, pixmapOut.Pixels, imageType);
					// Returns the component buffer to the array pool after it has been written
					// back.
					ArrayFactory.ReUse(array);
				}
			}
		}
	}
}
