/*
 * Keeps a fixed number of slots holding discarded Direct3D textures, so that a later request for
 * the same adapter, usage, pool, format and size can take one back instead of making a new one.
 * Recycle stores a texture in an empty slot, or overwrites the slot filled longest ago, but
 * disposes it instead once the bin already holds Recurrence matching textures. Recover hands out
 * the first match and empties its slot without disposing it, so the caller then owns that texture.
 * Size, Recycle, Recover, CleanUp and the counting properties all take lockObject, so the slots
 * are changed by one thread at a time.
 */
using System;
using System.Text;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;
using Direct3D = Zentevik.EvvaVex.Public.Viewing.Foundation.DirectX.Direct3D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.ResourceManager
{
    class RecycleBin
    {
        /// <summary>
        /// Slot array. Every entry is a RecycleItem object, never null, and an empty slot is one
        /// whose texture is null.
        /// </summary>
        private RecycleItem[] recycleBin;

        /// <summary>
        /// Cap on matching textures kept at once. With 2 adapters this is Max(10, 8) = 10; with 4
        /// adapters it is 16.
        /// </summary>
        private int recurrence = Math.Max(10, 4 * Direct3D.Manager.Adapters.Count);
        private readonly object lockObject = new object();

        internal RecycleBin(int size)
        {
            Size = size;
        }

        internal int Size
        {
            get
            {
                lock (lockObject)
                {
                    return recycleBin != null ? recycleBin.Length : 0;
                }
            }

            set
            {
                lock (lockObject)
                {
                    // Setting the same size again on an existing bin keeps its textures. Any real
                    // change disposes every held texture, because the old slots are dropped.
                    if (recycleBin == null || Size != value)
                    {
                        CleanUp();
                        recycleBin = new RecycleItem[value];
                        for (int i = 0; i < recycleBin.Length; i++)
                        {
                            recycleBin[i] = new RecycleItem();
                        }
                    }
                }
            }
        }

        internal void Recycle(Texture texture)
        {
            lock (lockObject)
            {
                // Only level 0 is described, and that description is what later matches are judged
                // on.
                SurfaceDescription texDescription = texture.GetLevelDescription(0);
                int freePosition;
                if (CanRecycle(texture.Device, texDescription, out freePosition))
                {
                    // A negative freePosition with a true result means the bin has no empty slot
                    // but still holds fewer than Recurrence matches, so the oldest entry is
                    // evicted.
                    if (freePosition < 0)
                    {
                        int oldestPos = FindOldestPosition();
                        // FindOldestPosition gives -1 only for a zero-length bin, where the
                        // texture cannot be kept at all.
                        if (oldestPos >= 0)
                        {
                            // SetTexture disposes the texture already held in that slot before
                            // storing this one.
                            recycleBin[oldestPos].SetTexture(texture, texDescription);
                        }
                        else
                        {
                            texture.Dispose();
                        }
                    }
                    else
                    {
                        recycleBin[freePosition].SetTexture(texture, texDescription);
                    }
                }
                else
                {
                    // Freeing memory once here is not enough because texture.Dispose just submits a command to the pipe...
                    texture.Dispose();
                }
            }
        }

        internal Texture Recover(Device wantedDevice, Usage usage, Pool pool, Format format, int width, int height)
        {
            lock (lockObject)
            {
                int indexInBin = GetIndexInBin(wantedDevice, usage, pool, format, width, height);
                if (indexInBin >= 0)
                {
                    Texture Result = recycleBin[indexInBin].Texture;
                    // The slot is cleared without disposing, because the returned texture is now
                    // in use by the caller.
                    recycleBin[indexInBin].ReleaseReference();
                    return Result;
                }
            }
            // Null means no compatible texture is held, and the caller must create one.
            return null;
        }

        internal void CleanUp()
        {
            // Locks on lockObject; the Size setter calls this while already
            // holding lockObject, which is reentrant for the same thread.
            lock (this.lockObject)
            {
                if (this.recycleBin == null)
                    return;

                lock (this.lockObject)
                {
                    for (int iPos = 0; iPos < this.recycleBin.Length; iPos++)
                    {
                        if (this.recycleBin[iPos] != null && !this.recycleBin[iPos].IsEmpty)
                        {
                            // Dispose must be before ReleaseReference until dispose isn't saving texture itself
                            this.recycleBin[iPos].Texture.Dispose();
                            // Clearing the slot after disposing keeps later scans from treating a
                            // disposed texture as reusable.
                            this.recycleBin[iPos].ReleaseReference();
                        }
                    }
                }
            }
        }

        internal long BinSize
        {
            get
            {
                long binSize = 0;
                lock (lockObject)
                {
                    for (int pos = 0; pos < recycleBin.Length; pos++)
                    {
                        if (recycleBin[pos] != null)
                        {
                            // Empty slots hold a null texture, for which GetSizeInBytes gives 0.
                            // For example, a 512x512 L16 texture counts 524288 bytes, and any
                            // format other than L8 or L16 counts 4 bytes per pixel.
                            binSize += Utilities.GetSizeInBytes(recycleBin[pos].Texture);
                        }
                    }
                }

                return binSize;
            }
        }

        private int NrOfLiveTextures
        {
            get
            {
                int nrOfTextures = 0;
                lock (lockObject)
                {
                    for (int i = 0; i < recycleBin.Length; i++)
                    {
                        if (recycleBin[i] != null && !recycleBin[i].IsEmpty)
                        {
                            nrOfTextures++;
                        }
                    }
                }

                return nrOfTextures;
            }
        }

        internal int Recurrence
        {
            get
            {
                return recurrence;
            }

            // CanRecycle reads this on every call, so a lower value makes the bin refuse matching
            // textures sooner.
            set
            {
                recurrence = value;
            }
        }

        // Return true if one can find space in the Bin for wantedDevice...
        private bool CanRecycle(Device wantedDevice, SurfaceDescription wantedDescription, out int freePosition)
        {
            freePosition = -1;
            int nbIdentical = 0;
            for (int pos = 0; pos < recycleBin.Length; pos++)
            {
                if (recycleBin[pos].IsEmpty)
                {
                    // The last empty slot seen wins. With slots 0 and 2 empty, freePosition ends
                    // at 2.
                    freePosition = pos;
                }
                else
                { // Only one Dev at a time...
                    bool isIdentical = Utilities.IsCompatible(recycleBin[pos].Texture.Device,
                        recycleBin[pos].Description,
                        wantedDevice, wantedDescription.Usage, wantedDescription.Pool,
                        wantedDescription.Format, wantedDescription.Width, wantedDescription.Height);
                    if (isIdentical)
                    {
                        nbIdentical++;
                        // Counting stops at the limit. With Recurrence 10, the tenth match found
                        // makes Recycle dispose the incoming texture.
                        if (nbIdentical >= Recurrence)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        private int GetIndexInBin(Device wantedDevice, Usage usage, Pool pool, Format format, int width, int height)
        {
            for (int pos = 0; pos < recycleBin.Length; pos++)
            {
                // The first compatible slot in index order is returned, so lower slots are reused
                // first.
                if (!recycleBin[pos].IsEmpty && Utilities.IsCompatible(recycleBin[pos].Texture.Device,
                        recycleBin[pos].Description, wantedDevice, usage, pool, format, width, height))
                {
                    return pos;
                }
            }

            return -1;
        }

        private int FindOldestPosition()
        {
            if (recycleBin.Length == 0)
            {
                return -1;
            }

            int oldestPos = 0;
            // Slot 0 is the starting candidate without an emptiness check. This holds up in
            // Recycle, which calls this only when no slot is empty.
            int oldestTime = recycleBin[0].SequenceNr;
            for (int i = 1; i < recycleBin.Length; i++)
            {
                // Smaller sequence numbers were stored earlier. With numbers 7, 3 and 5 in slots 0
                // to 2, slot 1 is returned.
                if (!recycleBin[i].IsEmpty && recycleBin[i].SequenceNr < oldestTime)
                {
                    oldestTime = recycleBin[i].SequenceNr;
                    oldestPos = i;
                }
            }

            return oldestPos;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("RecycleBin");
            builder.Append("\n    Capacity:" + recycleBin.Length);
            builder.Append("\n    Size (bytes):" + BinSize);
            builder.Append("\n    Live Textures:" + NrOfLiveTextures);
            return builder.ToString();
        }

        private class RecycleItem : IDisposable
        {
            /// <summary>
            /// Shared by every RecycleItem in every bin, so sequence numbers give a single order of
            /// storage across all of them.
            /// </summary>
            private static int lastSequenceNr;

            private Texture texture;
            private SurfaceDescription description;
            private int sequenceNr;

            internal bool IsEmpty
            {
                // Compares the reference itself, so no equality operator the Texture type may
                // define is involved.
                get { return ReferenceEquals(texture, null); }
            }

            internal Texture Texture
            {
                get { return texture; }
            }

            // Title: Set Texture, Sets a new texture for the item...
            // Long description: if item contained another texture, it first releases the old texture...
            internal void SetTexture(Texture aTexture, SurfaceDescription aDescription)
            {
                if (!IsEmpty)
                {
                    texture.Dispose();
                }
                texture = aTexture;
                description = aDescription;
                // Each store takes the next number, which FindOldestPosition uses to pick the
                // eviction target.
                sequenceNr = lastSequenceNr++;
            }
            
            internal void ReleaseReference()
            {
                // Drops the reference without disposing. The texture stays alive for whoever took
                // it through Recover.
                texture = null;
            }

            internal SurfaceDescription Description
            {
                get { return description; }
            }

            internal int SequenceNr
            {
                get { return sequenceNr; }
            }

            #region IDisposable Members

            private bool disposed = false;

            ~RecycleItem()
            {
                // The finalizer path still disposes a held texture but skips SuppressFinalize.
                Dispose(false);
            }

            /// <summary>
            /// This does the actual disposing of any outstanding Direct3D resources
            /// </summary>
            /// <param name="disposing">True if this object has initiated the disposing, false otherwise.</param>
            protected virtual void Dispose(bool disposing)
            {
                // A second Dispose call does no work and only logs an error.
                if (!disposed)
                {
                    if (!IsEmpty)
                    {
                        texture.Dispose();
                        texture = null;
                    }
                    disposed = true;

                    if (disposing)
                    {
                        // After an explicit Dispose the finalizer will not run, so the texture is
                        // not released twice.
                        GC.SuppressFinalize(this);
                    }
                }
                else
                {
                    JLog.Error="Disposing already disposed item.";
                }
            }

            /// <summary>
            /// This call is required by the CA1063 rule.
            /// </summary>
            public void Dispose()
            {
                // Dispose(true): we initiated the dispose because it's no longer
                // needed
                Dispose(true);
            }
            #endregion
        }
    }
}
