using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
	/// <summary>Abstract container / representation of a retained image.</summary>
	#region

	public class RetainedImage
		: IRetainedImage, IDisposable
	{
		private object imageResource;

		// 
		// Design Notes:
		// 
		// I might like to pretend that this was abstract and the persistent resource could be either an
		// image or a Direct3D graphics object
		// 

		private WeakReference painterReference;

		#endregion



		#region Properties

		//
		// Properties
		//

		/// <summary>Is this image alive?</summary>
		public bool IsAlive
		{
			// True once a painter has been cached, even if the weak target has since been
			// collected; it is null only before any painter is stored or after one is cleared.
			get { return !(painterReference == null); }
		}

		/// <summary>Width of the image in pixels.</summary>
		public virtual int Width
		{
			get
			{
				ImagePainter lPainter = WeakPainter;
				// Returns -1 when no painter is cached, so a size read before the first paint or
				// after a flush reports -1, not the real image size.
				return lPainter == null? -1 : lPainter.Width;
			}
		}

		/// <summary>Height of the image in pixels.</summary>
		public virtual int Height
		{
			get
			{
				ImagePainter lPainter = WeakPainter;
				return lPainter == null? -1 : lPainter.Height;
			}
		}

		/// <summary>Object that represents and encapsulates the image.</summary>
		public object ImageResource
		{
			get { return imageResource; }
			set
			{
				// Only a different object clears the cached painter; setting the same instance
				// again keeps it.
				if (!object.ReferenceEquals(imageResource, value))
				{
					WeakPainter = null;		// no effective painter for a new image resource

					imageResource = value;
				}
			}
		}

		// 
		// Design Notes:
		// 
		// I think a reasonable design strategy is lazy create of the painter, and lazy release of the GPU
		// resource if possible.  So flush only the GPU resource when using weak references.
		// 

		/// <summary>Strongly typed and thread safe access to weak painter reference</summary>
		protected virtual ImagePainter Painter
		{
			get
			{
				ImagePainter result = WeakPainter;
				// Only an Image resource gets a painter; any other resource type yields null and
				// PaintUnscaled draws nothing.
				if ((result == null) && (imageResource != null) && (imageResource is Image))
				{
					// The new painter is stored in WeakPainter, so later paints reuse it and Flush
					// can dispose it.
					result = new ImagePainter((Image) imageResource);
					WeakPainter = result;
				}

				return result;
			}
		}

		/// <summary>Thread protected access weak reference to the retained image's painter.</summary>
		protected ImagePainter WeakPainter
		{
			get
			{
				lock (this)
				{
					ImagePainter result;
					try
					{
						// The target can be collected between the IsAlive check and the Target
						// read, so the result can still be null.
						if ((painterReference != null) && painterReference.IsAlive)
						{
							result = (ImagePainter) painterReference.Target;
						}
						else result = null;
					}
					catch (InvalidOperationException) {
						result = null;	// weak reference no longer valid
					}

					return result;
				}
			}
			set
			{
				lock (this)
				{
					// Setting null drops the weak reference entirely, which also makes IsAlive
					// false.
					if (value != null)
					{
						if (painterReference == null) {
							painterReference = new WeakReference(value );
						}
						else {
							painterReference.Target = value;
						}
					}
					else painterReference = null;
				}
			}
		}

		#endregion

		#region constructor

		//
		// Constructors
		//

		/// <summary>Create a retained image for the given resource.</summary>
		public RetainedImage(Object aResource)
		{
			ImageResource = aResource;
		}

		#endregion



		#region methods

		//
		// Methods
		//

		/// <summary>Release the image resource and any cached painter.</summary>
		public virtual void Dispose() {
			// Flushing first disposes the cached painter before the resource drops the reference.
			Flush();
			ImageResource = null;
		}

		/// <summary>Un-cache any GPU resources held by the <see cref="IPainter"/> for this image.</summary>
		public virtual void Flush() {
			lock (this)
			{
				ImagePainter painter = WeakPainter;
				if (painter != null)
				{
					// Dispose the painter before forgetting it, so its resources are released now
					// and not left for collection.
					painter.Dispose();
					WeakPainter = null;
				}
			}
		}

		/// <summary>Create painter and paint this image without scaling, opacity, off screen buffer, etc.</summary>
		public virtual void PaintUnscaled(RenderEventArgs ev)
		{
			ImagePainter painter = Painter;
			if (painter != null) {
				painter.PaintUnscaled(ev);
			}
		}

		#endregion
	}
}
