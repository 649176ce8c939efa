/*
 * Pixmap whose pixels live in the object only while it is accessed. On the last DeAccess the array
 * is put into Cache or Trash and only the returned key is kept; the first Access takes it back by
 * that key. A composed flag records whether the held pixels have been composed; it is cleared when
 * no pixels come back on Access, on DeCompose and when pixels are grabbed.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using IPixMap = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces.IPixMap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Pixmap
{
	public class VolatilePixMap : PixMap, ICompose
	{
		public VolatilePixMap()
		{
		}

		public VolatilePixMap ( int width, int height, int bitsStored, int bitsAllocated, int nrOfSamples, SampleMode sampleMode, float aCellWidth, float aCellSizeRatio, Array pixels )
			: base ( width, height, bitsStored, bitsAllocated, nrOfSamples, sampleMode, aCellWidth, aCellSizeRatio, pixels )
		{
		}

		public VolatilePixMap ( IPixMap template )
			: base ( template )
		{
		}

		#region overrides
		/// <summary>
		/// Releases the array whether it is held directly or stored under a key, and resets the
		/// composed flag.
		/// </summary>
		public override void DeAllocatePixels()
		{
            lock (this)
            {
                if (pixelsKey != null)
                {
                    // While a key is held, the array should be in the store and not in the field.
                    JLog.Assert = !HasPixels();
                    Array array;
                    // The store is chosen from the current CacheEnabled value, so it must match
                    // the one used when the key was issued.
                    if (CacheEnabled)
                    {
                        array = Cache.Remove(pixelsKey) as Array;
                    }
                    else
                    {
                        array = Trash.Remove(pixelsKey) as Array;
                    }
                    pixelsKey = null;
                    if (null != array)
                    {
                        ArrayFactory.ReUse(array);
                    }
                }
                composed = false;
                base.DeAllocatePixels();
            }
		}

		public override Array Pixels
		{
			get
			{
                // Reading without an Access only logs an error; the base getter may still allocate
                // an empty array.
                if (!IsAccessed())
                {
                    JLog.Error = "reading un-accessed pixmap";
                }
                return base.Pixels;
			}
			set
			{
				base.Pixels = value;
			}
		}

        public override Array GrabPixels
        {
            get
            {
                lock (this)
                {
                    if (!composed)
                    {
                        JLog.Info = "Grabbing non composed pixels.";
                    }
                    Array result;
                    // Shared pixels are copied so the shared array stays in place; otherwise
                    // ownership passes to the caller and the flag is cleared, since the pixmap no
                    // longer holds the composed data.
                    if (HasSharedPixels() && HasPixels())
                    {
                        result = ArrayFactory.Clone(Pixels);
                    }
                    else
                    {
                        composed = false;
                        result = base.GrabPixels;
                    }
                    return result;
                }
            }
        }

        public override void Access()
        {
            lock (this)
            {
                // Only the first nested Access restores the array. If none comes back, the next
                // read allocates an empty one, so the contents are marked as not composed.
                if (!IsAccessed())
                {
                    AccessFromCache();
                    if (!HasPixels())
                    {
                        composed = false;
                    }
                }
                base.Access();
            }
        }

		private void AccessFromCache()
		{
			if ( ! HasPixels() && pixelsKey != null )
			{
				Array array;
				if ( CacheEnabled )
				{
					array = Cache.Remove ( pixelsKey ) as Array;
				}
				else
				{
					array = Trash.Remove ( pixelsKey ) as Array;
				}
				pixelsKey = null;
				if ( array != null )
				{
					base.Pixels = array;
				}
			}
		}

        public override void DeAccess()
        {
            lock (this)
            {
                base.DeAccess();
                // After the last access the array is stored and the field cleared; shared pixels
                // are not stored but are still dropped from the field.
                if (AccessCount == 0 && HasPixels())
                {
                    DeAccessFromCache();
                    SetPixelsNull();
                }
            }
        }

        private void DeAccessFromCache()
        {
            if (HasSharedPixels())
            {
                return;
            }

			if ( CacheEnabled )
			{
				pixelsKey = Cache.Put ( base.Pixels );
			}
			else
			{
				pixelsKey = Trash.Put ( base.Pixels );
			}
		}

		public virtual void Compose()
		{
			composed = true;
		}

		#endregion overrides
		#region ICompose implementation
		public virtual void DeCompose()
		{
			DeAllocatePixels();
		}
		public virtual bool IsComposed()
		{
			// The flag is only meaningful while the pixels are held, so asking while unaccessed
			// throws.
			if ( AccessCount == 0 )
			{
				throw new InvalidOperationException ( "IsComposed() sent to unaccessed pixmap" );
			}
			return composed;
		}
		protected virtual bool HasSharedPixels()
		{
			return false;
		}

		#endregion ICompose implementation
		#region attributes
		public virtual bool CacheEnabled
		{
			get
			{
				// Caching is effective only when both this instance and Cache allow it.
				return cacheEnabled && Cache.Enabled;
			}
			set
			{
				if ( cacheEnabled != value )
				{
					// Pixels stored under a key are pulled back through Access from the old store,
					// and DeAccess then stores them in the new one, so a key is never looked up in
					// the wrong store.
					if ( pixelsKey != null )
					{
						Access();
						cacheEnabled = value;
						DeAccess();
					}
					else
					{
						cacheEnabled = value;
					}
				}
			}
		}
		#endregion attributes
		#region fields
		protected bool		composed;
		private object		pixelsKey;
		private bool		cacheEnabled;
		#endregion fields
	}
}
