/*
 * Base for processing stages that sit between an input pixmap and an output pixmap and present
 * themselves as a pixmap. Nearly every property, and the access and consolidation calls, forward
 * to Out, while subclasses supply Compose, DeCompose and IsComposed. When the input is itself a
 * processor, setting In hooks the input's update delegate to this stage. A RequestUpdate is then
 * passed from stage to stage until it reaches one without a delegate. Dispose with disposing set
 * clears In, which unhooks the input, and clears Out.
 */
#region using directives

using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
public abstract class PixMapProcessor : IPixMap, ICompose
{
	private IPixMap pixmapIn;

	private IPixMap pixmapOut;

	private UpdateRequestDelegate updateDelegate;

	private bool disposed;


	public virtual IPixMap In
	{
		get
		{
			return pixmapIn;
		}

		set
		{
			// Assigning the same input again does nothing. Otherwise the old input, if it is a
			// processor, loses its delegate before the new input gets this stage's delegate.
			if (!Object.ReferenceEquals(pixmapIn, value))
			{
				if ((pixmapIn != null) && (pixmapIn is PixMapProcessor))
				{
					(pixmapIn as PixMapProcessor).UpdateDelegate = null;
				}
				pixmapIn = value;
				if ((pixmapIn != null) && (pixmapIn is PixMapProcessor))
				{
					(pixmapIn as PixMapProcessor).UpdateDelegate = new UpdateRequestDelegate(UpdateRequested);
				}
			}
		}
	}


	public virtual IPixMap Out
	{
		get
		{
			return pixmapOut;
		}

		set
		{
			pixmapOut = value;
		}
	}


	public virtual Array Pixels
	{
		get
		{
			return Out.Pixels;
		}
	}

	public virtual Object Texture
	{
		get
		{
			return Out.Texture;
		}
	}

	public virtual Array GrabPixels
	{
		get
		{
			return Out.GrabPixels;
		}
	}

	public virtual Object GrabTexture
	{
		get
		{
			return Out.GrabTexture;
		}
	}

	public virtual Size Size
	{
		get
		{
			return Out.Size;
		}

		set
		{
			Out.Size = value;
		}
	}

	public virtual float CellWidth
	{
		get
		{
			return Out.CellWidth;
		}

		set
		{
			Out.CellWidth = value;
		}
	}

	public virtual float CellHeight
	{
		get
		{
			return Out.CellHeight;
		}
	}

	public virtual float CellSizeRatio
	{
		get
		{
			return Out.CellSizeRatio;
		}

		set
		{
			Out.CellSizeRatio = value;
		}
	}

	public virtual Int32 BitsStored
	{
		get
		{
			return Out.BitsStored;
		}
	}

	public virtual Int32 BitsAllocated
	{
		get
		{
			return Out.BitsAllocated;
		}
	}

	public virtual Int32 SampleDepth
	{
		get
		{
			return Out.SampleDepth;
		}
	}

	public virtual Int32 NrOfSamples
	{
		get
		{
			return Out.NrOfSamples;
		}
	}

	public virtual SampleMode SampleMode
	{
		get
		{
			return Out.SampleMode;
		}
	}

	public Pixel this[Int32 y, Int32 x]
	{
		get
		{
			return Out[y, x];
		}

		set
		{
			Out[y, x] = value;
		}
	}

	/// <summary>
	/// Write-only and holding a single delegate, so a stage reports only to the last stage that set
	/// it.
	/// </summary>
	internal UpdateRequestDelegate UpdateDelegate
	{
		set
		{
			updateDelegate = value;
		}
	}


	#region method

	public delegate void UpdateRequestDelegate(Object sender);

	#endregion

	protected void RequestUpdate()
	{
		if (updateDelegate != null)
		{
			// BeginInvoke runs the delegate asynchronously, so the request reaches the next stage
			// on another thread and this call returns at once.
			updateDelegate.BeginInvoke(this, null, null);
		}
	}

	protected void UpdateRequested(Object sender)
	{
		RequestUpdate();
	}

	public virtual void Init(Int32 aWidth, Int32 aHeight, Int32 aBitsStored, Int32 aBitsAllocated, Int32 aNrOfSamples, SampleMode aSampleMode, Single aCellWidth,
	                         Single aCellSizeRatio, Array aPixels)
	{
		Out.Init(aWidth, aHeight, aBitsStored, aBitsAllocated, aNrOfSamples, aSampleMode, aCellWidth, aCellSizeRatio, aPixels);
	}

	public virtual void Access()
	{
		Out.Access();
	}

	public virtual void DeAccess()
	{
		Out.DeAccess();
	}

	public virtual Boolean IsAccessed()
	{
		return Out.IsAccessed();
	}

	public virtual TimeStamp Consolidate()
	{
		// Runs under this object's lock, the same lock that ImageRenderer takes while composing.
		lock (this)
		{
			return Out.Consolidate();
		}
	}

	public virtual void DeConsolidate()
	{
		Out.DeConsolidate();
	}

	public virtual Boolean IsConsolidated(TimeStamp stamp)
	{
		lock (this)
		{
			return Out.IsConsolidated(stamp);
		}
	}

	#region IDisposable Members

	public void Dispose()
	{
		Dispose(true);
	}

	protected bool IsDisposed
	{
		get
		{
			return disposed;
		}
	}

	protected virtual void Dispose(Boolean disposing)
	{
		// Only a disposing call does work. The finalizer's Dispose(false) leaves everything alone,
		// and the object is not marked disposed.
		if (!IsDisposed)
		{
			if (disposing)
			{
				In = null;
				Out = null;
				updateDelegate = null;
				GC.SuppressFinalize(this);
				disposed = true;
			}
		}
	}

	#endregion

	~PixMapProcessor()
	{
		// Exceptions from disposal are logged rather than let out of the finalizer.
		try
		{
			Dispose(false);
		}
		catch (Exception e)
		{
			JLog.Error = e;
		}
	}

	#region abstract methods

	public abstract void Compose();

	public abstract void DeCompose();

	public abstract Boolean IsComposed();

	#endregion
}
}
