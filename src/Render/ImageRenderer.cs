/*
 * Turns an input pixmap into an output image of a requested size by handing the work to a render
 * pipeline, which it keeps as its Out. Init sets the input, the image types, the size and the
 * hints. Access builds the pipeline from the context, input, hints and caching flag if none
 * exists. Compose then pushes the input, the types, every hint value, a transformation matrix and
 * the output frame into the pipeline and composes it. Changing the hints, the caching flag or the
 * node id can drop the pipeline, so the next Access rebuilds it. Results leave as a gray bitmap or
 * as a painter.
 */
#region using directives

using System;
using System.Drawing;
using System.Drawing.Imaging;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render
{
public class ImageRenderer : PixMapProcessor, IBlit
{
	/// <summary>
	/// Elapsed time of the last Compose on any instance, shared by all renderers. It reads zero
	/// when the pipeline was already composed.
	/// </summary>
	private static Int32 renderTime;

	/// <summary>
	/// Shared by all instances, this counts compositions that actually ran a pipeline's Compose;
	/// callers may reset it through RenderCount.
	/// </summary>
	private static Int32 renderCount;

	private readonly String context;

	/// <summary>
	/// Output size the caller asked for. Compose does nothing while either side is zero, and it
	/// adopts the pipeline's size when the two differ.
	/// </summary>
	private Size requestedSize;

	private ImageType imageTypeIn;

	private ImageType imageTypeOut;

	private RenderHints hints;

	private Boolean minimizeCaching;


	public ImageRenderer(String aContext)
	{
		context = aContext;
		imageTypeIn = ImageType.Undefined;
		imageTypeOut = ImageType.Undefined;
	}

	#region public fields

	public String Context
	{
		get { return context; }
	}

	#endregion

	public override Size Size
	{
		get
		{
			return requestedSize;
		}

		set
		{
			requestedSize = value;
		}
	}

	/// <summary>
	/// When the hints carry no pixel width, it is derived from the input cell size, the zoom and
	/// the ratio of output width to input width. Example: an input 512 wide with cell width 0.5, a
	/// requested width of 256 and zoom 1 give zoomWidth 0.5 and a cell width of 0.5 / (1 × 0.5) =
	/// 1.0. When tilted, the requested height and the input cell height are used instead, still
	/// divided by the input width.
	/// </summary>
	public override float CellWidth
	{
		get
		{
			Single cellWidth = Hints.PixelWidth;
			if (Compare.Equals(cellWidth, 0d))
			{
				ITransformationModel tr = Hints.Transformation;
				Single zoomFactor = tr.ZoomFactor;
				if (tr.Tilted)
				{
					Single zoomHeight = (((Single)requestedSize.Height) / ((Single)In.Size.Width));
					cellWidth = (In.CellHeight / (zoomFactor * zoomHeight));
				}
				else
				{
					Single zoomWidth = (((Single)requestedSize.Width) / ((Single)In.Size.Width));
					cellWidth = (In.CellWidth / (zoomFactor * zoomWidth));
				}
			}

			return cellWidth;
		}

		set
		{
			throw new InvalidOperationException("invoking setCellWidth is not allowed, cellWidth is derived from the source.");
		}
	}

	public override float CellHeight
	{
		get
		{
			// Height follows width through the ratio, so a ratio of 2 on a width of 1.0 gives 2.0.
			return CellWidth * CellSizeRatio;
		}
	}

	public override float CellSizeRatio
	{
		get
		{
			Single ratio = Hints.PixelSizeRatio;
			// A zero ratio in the hints is read as 1, which means square cells.
			if (Compare.Equals(ratio, 0f))
			{
				ratio = 1f;
			}

			return ratio;
		}
		set
		{
			throw new InvalidOperationException("invoking setCellSizeRatio is not allowed");
		}
	}

	public virtual void Init(IPixMap pixmapIn, ImageType anImageTypeIn, Int32 aWidth, Int32 aHeight, ImageType anImageTypeOut, RenderHints aHints)
	{
		In = pixmapIn;
		imageTypeIn = anImageTypeIn;
		imageTypeOut = anImageTypeOut;
		Size = new Size(aWidth, aHeight);
		Hints = aHints;
	}

	/// <summary>
	/// Under the lock, a first disposing call decomposes the pipeline, clears the hints and sets
	/// Pipeline to null, whose setter disposes the pipeline. The base call then clears In and Out
	/// and marks the object disposed.
	/// </summary>
	protected override void Dispose(Boolean disposing)
	{
		lock (this)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					DeCompose();
					hints = null;
					Pipeline = null;
				}
			}

			base.Dispose(disposing);
		}
	}

	public override void Access()
	{
		// The pipeline is built lazily on first access and reused until something sets it to null.
		// base.Access then accesses the pipeline itself, because the pipeline is Out.
		if (Pipeline == null)
		{
			Pipeline = RenderFactory.ConfigurePipeline(Context, In, Hints, MinimizeCaching);
			HasForeignPipeline = Pipeline.IsForeign;
		}
		base.Access();
	}

	public override Boolean IsAccessed()
	{
		return (Pipeline != null) && base.IsAccessed();
	}


	public override void DeCompose()
	{
		lock (this)
		{
			if (Pipeline != null)
			{
				Pipeline.DeCompose();
			}
		}
	}

	public override void Compose()
	{
		Compose(null);
	}

	public virtual RenderHints Hints
	{
		get
		{
			if (hints == null)
			{
				hints = new RenderHints();
			}
			return hints;
		}
		set
		{
			// While the pipeline is accessed, new hints are refused and only an error is logged,
			// so the old hints stay in force. Otherwise the pipeline is dropped, to be rebuilt on
			// the next Access, when the factory finds it incompatible with the new hints or when
			// the node id changes.
			if (Pipeline != null)
			{
				if (IsAccessed())
				{
					JLog.Error = "Changing hints while the pipeline is accessed";
					return;
				}

				Boolean isCompatible = RenderFactory.IsCompatible(Pipeline, In, value, Context);
				if (!isCompatible)
				{
					Pipeline = null;
				}
				if ((hints != null) && (hints.NodeId != value.NodeId))
				{
					JLog.Info = "NodeId changed";
					Pipeline = null;
				}
			}

			hints = value;
		}
	}

	public virtual Matrix2D TransformationMatrix
	{
		get
		{
			// Built from the same input grid that Compose uses, with this renderer as the output,
			// so it equals the matrix handed to the pipeline.
			return Hints.Transformation.GetTransformationMatrix(InputGrid, this);
		}
	}

	public ImageType ImageTypeIn
	{
		get
		{
			return imageTypeIn;
		}
	}

	public ImageType ImageTypeOut
	{
		get
		{
			return imageTypeOut;
		}
	}

	public virtual RenderPipe Pipeline
	{
		get
		{
			return (RenderPipe) Out;
		}

		set
		{
			// Replacing the pipeline disposes the previous one. The new pipeline's update requests
			// are routed to this renderer, which passes them on through its own update delegate.
			if (Pipeline != null)
			{
				Pipeline.Dispose();
			}
			Out = value;
			if (value != null)
			{
				value.UpdateDelegate = new UpdateRequestDelegate(UpdateRequested);
			}
		}
	}

	public bool Blitable
	{
		get
		{
			// Throws while no pipeline exists, so Access must run first.
			return Pipeline.Blitable;
		}
	}

	public Boolean HasForeignPipeline { get; set; }

	public bool MinimizeCaching
	{
		get
		{
			return minimizeCaching;
		}
		set
		{
			// A change drops the pipeline, so the next Access builds one with the new caching
			// setting.
			if (minimizeCaching != value)
			{
				minimizeCaching = value;
				Pipeline = null;
			}
		}
	}

	public static int RenderTime
	{
		get
		{
			return renderTime;
		}
	}

	public static int RenderCount
	{
		get
		{
			return renderCount;
		}
		set
		{
			renderCount = value;
		}
	}

	private IGrid InputGrid
	{
		get
		{
			IGrid input;
			// A non-empty scene supplies the input grid; otherwise a grid is built over the input
			// pixmap. A cell width of zero becomes 1.
			if ((Hints.Scene != null) && Hints.Scene.IsEmpty == false)
			{
				input = Hints.Scene.SceneResultGrid;
			}
			else
			{
				input = new Grid(In);
			}
			if (Compare.Equals(input.CellWidth, 0f))
			{
				input.CellWidth = 1f;
			}

			return input;
		}	
	}

	public void Compose(RenderEventArgs ev)
	{
		// Nothing is rendered for an empty output, and renderTime is left unchanged.
		if ((requestedSize.Width == 0) || (requestedSize.Height == 0))
		{
			return;
		}

		StopWatch watch = null;

		lock (this)
		{
			// Pipeline is used without a null check, so Access must have run before Compose.
			if (In == null)
			{
				throw new InvalidOperationException("In == null");
			}
			Pipeline.In = In;
			Pipeline.ImageTypeIn = imageTypeIn;
			Pipeline.ImageTypeOut = imageTypeOut;
			// The hint values are handed to Pipeline.Init by position, in this order.
			Object[] aProps = new Object[]
			{
				Hints.RenderQuality,
				Hints.RasterGrayDepth,
				Hints.MinimumProcessingGrayDepth,
				Hints.Transformation.InterpolationMethod,
				Hints.Filter,
				Hints.Mixing,
				Hints.PixelFunction,
				Hints.PixelShift,
				Hints.BackColor,
				Hints.GammaCorrection,
				Hints.SceneFrameRate,
				Hints.Scene,
				Hints.ModalityLut,
				Hints.Lut,
				Hints.Blending,
				Hints.Target,
				Hints.PipelineCookie,
				Hints.NodeId,
				Hints.DisplacementMatrix
			};
			Matrix2D m = Hints.Transformation.GetTransformationMatrix(InputGrid, this);
			// The output frame spans the requested size, with its origin shifted to -0.5 on both
			// axes.
			RectangleF f = new RectangleF(-0.5f, -0.5f, requestedSize.Width, requestedSize.Height);
			Pipeline.Init(aProps, m, f);
			// Work is done only when the pipeline is not yet composed. The counter and the
			// stopwatch run just in that case, so renderTime reads zero when the result was
			// already there.
			if (!Pipeline.IsComposed())
			{
				++RenderCount;
				watch = new StopWatch();
				if (ev != null)
				{
					Pipeline.Compose(ev);
				}
				else
				{
					Pipeline.Compose();
				}

				// A computed ratio that differs from the requested one by more than 0.01 is only
				// logged, not corrected.
				if (!Compare.Equals(Pipeline.CellSizeRatio, CellSizeRatio, 0.01))
				{
					JLog.Info = String.Format("Inconsistent cellSizeRatio requested:{0} computed:{1}", CellSizeRatio, Pipeline.CellSizeRatio);
				}
			}
			// A pipeline that produced a different size wins: the mismatch is logged and the
			// requested size is replaced by the pipeline's.
			if (Pipeline.Size != requestedSize)
			{
				JLog.Error = String.Format("Pipeline.Size:{0} != requestedSize:{1}", Pipeline.Size, requestedSize);
				Size = Pipeline.Size;
			}
		}

		renderTime = watch != null ? watch.Elapsed : 0;
	}

	/// <summary>
	/// Always false, so Compose never skips at this level; whether work is done is decided by the
	/// pipeline's IsComposed.
	/// </summary>
	public override Boolean IsComposed()
	{
		return false;
	}

	public Bitmap GetBitmapGray(PixelFormat format)
	{
		// The format argument is ignored. Output is forced to 16-bit gray, and the image type and
		// the hints' gray depth are set to match; these changes stay on the renderer after the
		// call. The hints object is changed in place, so the Hints setter's compatibility check
		// does not run.
		imageTypeOut = ImageType.ShortGray;
		format = PixelFormat.Format16bppGrayScale;
		Hints.RasterGrayDepth = new GrayPixelDepth(16);
		Bitmap bmp;
		lock (this)
		{
			Access();
			Compose();
			// Pixels are read as one UInt16 array of width × height values, row after row, which
			// the copy below indexes as y × width + x.
			UInt16[] pixels = (UInt16[]) Pixels;
			Int32 width = requestedSize.Width;
			Int32 height = requestedSize.Height;
			bmp = new Bitmap(width, height, format);
			BitmapData data = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
			try
			{
				unsafe
				{
					fixed (UInt16* ptr = pixels)
					{
						// The Bitmap owns its memory; the pixel rows are copied in, two bytes per
						// pixel, using the Bitmap's own stride.
						for (Int32 y = 0; y < height; y++)
						{
							UInt16* src = ptr + y * width;
							UInt16* dst = (UInt16*)((Byte*)data.Scan0 + y * data.Stride);
							for (Int32 x = 0; x < width; x++)
							{
								dst[x] = src[x];
							}
						}
					}
				}
			}
			finally
			{
				bmp.UnlockBits(data);
			}
			DeAccess();
		}
		return bmp;
	}

	public ImagePainter GetImagePainter(PixelFormat format)
	{
		// Undefined selects premultiplied 32-bit ARGB. Only that format and 32-bit RGB are
		// accepted; any other format throws.
		if (format == PixelFormat.Undefined)
		{
			format = PixelFormat.Format32bppPArgb;
		}
		else
			if (!format.Equals(PixelFormat.Format32bppPArgb) && !format.Equals(PixelFormat.Format32bppRgb))
			{
				throw new ArgumentException("Unsupported format:" + format);
			}
		return new ImagePainter(format, this, Hints.Blending.Underlying.IsTrue);
	}
}
}
