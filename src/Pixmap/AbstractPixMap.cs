/*
 * Holds an image's pixel array together with its layout: size, bits stored and allocated per
 * sample, sample count, sample mode and cell size. Callers bracket use with Access and DeAccess,
 * which keep a locked counter and, when tracing is on, the stack of the latest Access. Consolidate
 * and DeConsolidate manage a time stamp, so a caller can save a stamp and later test with
 * IsConsolidated whether DeConsolidate has run since. Dispose and the finalizer share
 * Dispose(bool), which logs when the pixmap is still accessed and then drops the pixel reference.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using IPixMap = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces.IPixMap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	public abstract class AbstractPixMap : IPixMap
	{
		protected AbstractPixMap()
		{
			// Each instance gets its own stamp from TimeStamp.Next at construction; DeConsolidate
			// replaces it the same way.
			timeStamp = TimeStamp.Next;
		}

		public virtual void Init ( int aWidth, int aHeight, int aBitsStored, int aBitsAllocated, int aNrOfSamples, SampleMode aSampleMode, float aCellWidth, float aCellSizeRatio, Array aPixels )
		{
			throw new System.NotImplementedException();
		}

		#region properties
		public virtual Array Pixels
		{
			get
			{
				return pixels;
			}
			set
			{
				pixels = value;
				// Only byte[], ushort[] and uint[] are accepted; null is allowed and clears the
				// pixels.
				if (pixels != null
					&& pixels.GetType() != typeof(byte[])
					&& pixels.GetType() != typeof(ushort[])
					&& pixels.GetType() != typeof(uint[]))
				{
					throw new ArgumentException( "Pixels of wrong type:" + ObjectInfo.ToString( pixels ) );
				}
			}
		}

        public virtual object Texture
        {
            get { return null; }
        }

        public virtual object GrabTexture
        {
            get { return null; }
        }

		public virtual Array GrabPixels
		{
			get
			{
				throw new System.NotImplementedException ( "Only for volatile pixmaps" );
			}
		} 

		public virtual Size Size
		{
			get
			{
				return size;
			}
			set
			{
				size = value;
			}
		}

		public virtual float CellWidth
		{
			get
			{
				return cellWidth;
			}
			set
			{
				cellWidth = value;
			}
		}

		public virtual float CellHeight
		{
			get
			{
				// Derived rather than stored, e.g. a cell width of 0.5 with a ratio of 2 gives a
				// cell height of 1.0.
				return CellWidth * CellSizeRatio;
			}
		}

		public virtual float CellSizeRatio
		{
			get
			{
				return cellSizeRatio;
			}
			set
			{
				cellSizeRatio = value;
				// NaN and zero are rejected, since CellHeight is computed from this ratio.
				if (float.IsNaN(cellSizeRatio) || Compare.Equals(cellSizeRatio, 0f))
				{
					throw new ArgumentException ("Illegal cellSizeRatio:" + cellSizeRatio);
				}
			}
		}

		public virtual int BitsStored
		{
			get
			{
				return bitsStored;
			}
			set
			{
				bitsStored = value;
			}
		}

		public virtual int BitsAllocated
		{
			get
			{
				return bitsAllocated;
			}
			set
			{
				bitsAllocated = value;
			}
		}

        public virtual int SampleDepth
        {
            get
            {
                // In packed mode all samples share one stored word, so the depth is divided among
                // them, e.g. 24 bits over 3 samples gives 8 bits per sample; other modes store
                // each sample in its own element.
                if ( SampleMode.Packed == sampleMode )
                {
                    return BitsStored / NrOfSamples;
                }
                return BitsStored;
            }
        }

        public virtual int NrOfSamples
		{
			get
			{
				return nrOfSamples;
			}
			set
			{
				nrOfSamples = value;
			}
		}

		public virtual SampleMode SampleMode
		{
			get
			{
				return sampleMode;
			}
			set
			{
				sampleMode = value;
			}
		}

		/// <summary>
		/// An existing array decides the type; otherwise it is inferred from BitsAllocated (8, 16
		/// or 32), and any other width yields null.
		/// </summary>
		protected internal virtual Type PixelType
		{
			get
			{
				if ( pixels != null )
				{
					return pixels.GetType();
				}
				if ( bitsAllocated == 8 )
				{
					return typeof(byte[]);
				}
				if ( bitsAllocated == 16 )
				{
					return typeof ( ushort[] );
				}
				if ( bitsAllocated == 32 )
				{
					return typeof ( uint[] );
				}
				return null;
			}
		}
		
		protected internal int AccessCount
		{
			get
			{
				return accessCount;
			}
		}
		#endregion
		#region IAccess implementation
		/// <summary>
		/// Counts nested accesses under the instance lock; with tracing on, only the stack of the
		/// most recent Access is kept for the disposal log.
		/// </summary>
		public virtual void Access()
		{
			lock ( this )
			{
				accessCount++;
				if ( TracingEnabled )
				{
					accessTrace = new StackTrace();
				}
			}
		}

		/// <summary>
		/// The count never drops below zero: an unmatched call only logs an error. The trace is
		/// cleared when the last access is released.
		/// </summary>
		public virtual void DeAccess()
		{
			lock ( this )
			{
				if ( 0 < accessCount )
				{
					accessCount--;
					if ( accessCount == 0 )
					{
						accessTrace = null;
					}
				}
				else
				{
					JLog.Error = "Deaccessing unaccessed pixmap.";
				}
			}
		}
		
		public virtual bool IsAccessed()
		{
            bool result;
            lock (this)
            {
                result = 0 < accessCount;
            }
            return result;
		}
		#endregion IAccess
		#region IConsolidate implementation
		/// <summary>
		/// Returns the current stamp for a later IsConsolidated check; the stamp changes only
		/// through DeConsolidate.
		/// </summary>
		public virtual TimeStamp Consolidate()
		{
            TimeStamp result;
            lock (this)
            {
                result = timeStamp;
            }
            return result;
		}

		public virtual void DeConsolidate()
		{
			lock (this)
			{
				timeStamp = TimeStamp.Next;
			}
		}

		public virtual bool IsConsolidated(TimeStamp stamp)
		{
            bool result;
            lock (this)
            {
                result = timeStamp.Equals(stamp);
            }
            return result;
		}
		#endregion IConsolidate
		protected internal bool HasPixels()
		{
			return null != pixels;
		}
		protected internal void SetPixelsNull()
		{
			pixels = null;
		}
		#region IDisposable implementation
		protected bool IsDisposed
		{
			get
			{
				return disposed;
			}
		}

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// The disposed flag makes repeat calls no-ops. A still accessed pixmap is logged, with its
		/// trace if tracing is on, and disposal continues anyway. Finalization is suppressed only
		/// on the explicit path.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if ( IsAccessed() )
				{
					string msg = "Disposing accessed pixmap.";
					if ( TracingEnabled )
					{
						msg += "\nACCESS TRACE:\n" + accessTrace;
					}
					JLog.Error = msg;
				}
				pixels = null;
				if (disposing)
				{
					GC.SuppressFinalize(this);
				}
				disposed = true;
			}
		}
		#endregion IDisposable

		#region IPixMap implementation
		/// <summary>
		/// MemberwiseClone copies every field, so the access count is reset and the pixel array is
		/// copied, keeping the clone's counter and pixel buffer separate from this instance's.
		/// </summary>
		public virtual object DeepClone()
		{
			PixMap clone = this.MemberwiseClone() as PixMap;
			clone.accessCount = 0;
			if ( pixels != null )
			{
				clone.pixels = ArrayFactory.Clone ( pixels );
			}
			return clone;
		}
		#endregion IPixMap implementation

		#region IPixMap interface
		public virtual Pixel this[int y, int x]
		{
			get
			{
				throw new System.NotImplementedException();
			}
			set
			{
				throw new System.NotImplementedException();
			}
		}
		#endregion IPixMap interface
		#region attributes
		/// <summary>
		/// Static, so switching it affects every pixmap at once.
		/// </summary>
		public static bool TracingEnabled
		{
			get
			{
				return tracingEnabled;
			}
			set
			{
				tracingEnabled = value;
			}
		}

		private float		cellWidth			= 1;
		private float		cellSizeRatio		= 1;

		#endregion attributes
		
		#region fields
		private static bool		tracingEnabled		= false;	
		private Array			pixels;
		private Size			size;
		private int				bitsStored;
		private int				bitsAllocated;
		private int				nrOfSamples;
		private SampleMode		sampleMode;
		private int				accessCount;
		private TimeStamp		timeStamp;
		private	bool			disposed;
		private StackTrace		accessTrace = null;
		#endregion fields
		/// <summary>
		/// Exceptions are caught and logged so none escapes the finalizer.
		/// </summary>
		~AbstractPixMap()
		{
			try
			{
				Dispose(false);
			}
			catch (Exception exception)
			{
				JLog.Error = exception;
			}
		}
	}
}
