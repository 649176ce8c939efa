#region Using Directives
//----------------------------------------------------------------------------
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.Volume;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

#endregion


//----------------------------------------------------------------------------
#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
    /// <summary>
    /// Async render request for platform independent plugin scenes.
    /// </summary>
    internal class VVCRenderRequest : IDisposable
    {

        #region Public Constants

        /// <summary>
        /// Caps how many scene visuals this request handles. It sizes the per-visual arrays, and a
        /// scene reporting more visuals than this gets InvalidRequest instead of having its volumes
        /// swapped.
        /// </summary>
        public const int MaxVisuals = 10;
        #endregion

        #region Protected Constants
        /// <summary>
        /// Number of slots passed to GetVolumeAverageSubVolumes. Slots the library leaves as Nil
        /// are skipped when choosing a sub-volume.
        /// </summary>
        private const int MaxSubVolumes = 64;
        private const Double VoxelStepMax = 1.7;
        /// <summary>
        /// Relative tolerance for SetResolutionToTimeLimit: with a 2 s limit, any estimate within
        /// 0.2 s of it ends the search.
        /// </summary>
        private const Double Accuracy = 0.1;
        /// <summary>
        /// A projected pixel step spanning more than 1.1 voxels in either direction counts as too
        /// much sub-sampling, which triggers the search for a coarser averaged sub-volume.
        /// </summary>
        private const Double SubSampleThreshold = 1.1;
        /// <summary>
        /// Floor, in seconds, for render times used as divisors in RenderSpeed, and the smallest
        /// render time treated as a real measurement.
        /// </summary>
        private const Double RenderTimeAccuracy = 0.0001;
        #endregion

        #region Public Members

        /// <summary>
        /// Make sure that we do not make use of objects that had not been
        /// dereferenced and received a negative dereference.
        /// </summary>
        ~VVCRenderRequest()
        {
            // Runs only when Dispose was never called, because Dispose suppresses finalization. It
            // logs the current stack trace and touches no VVC objects.
            Log.JLog.Error = "Non recoverable exception in RenderMain: " + new StackTrace();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose(true) drops the scene reference and releases every locked resource.
            // Suppressing finalization afterwards keeps the finalizer from logging an error for a
            // properly disposed request.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// We will dereference objects that we referenced in the constructor.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            // Balances the VVC.Reference taken in the Scene setter. The field itself is not reset
            // to Nil.
            VVC.Dereference(sceneId);
            // Going through the property setter unlocks each held object and releases its volume
            // claim under ResourceClientId.
            RenderableResources = null;
        }

        /// <summary>
        /// Returns a string identifying this instance, to be used as a client
        /// ID for all resources claimed by this instance.
        /// </summary>
        protected string ResourceClientId
        {
            get
            {
                // Built lazily and cached, so Access and Release always see the same client string
                // for the lifetime of this instance.
                if (resourceClientId == null)
                {
                    resourceClientId = "VVCRenderRequest#" + GetHashCode();
                }
                return resourceClientId;
            }
        }


        /// <summary>
        /// Each assignment holds exactly one VVC reference on the current scene. The previous scene
        /// is dereferenced before the new one is referenced, and Dispose drops the last reference.
        /// </summary>
        public VvcId Scene
        {
            get { return sceneId; }
            set
            {
                // The initial Nil scene was never referenced, so it is skipped here.
                if (sceneId != VvcId.Nil)
                {
                    VVC.Dereference(sceneId);
                }
                sceneId = value;
                VVC.Reference(sceneId);
            }
        }

        /// <summary>
        /// Assigning a list first releases whatever set is currently held. It then claims and
        /// read-locks the new objects all or nothing: if any volume resource refuses access, the
        /// getter returns null and RenderStart fails.
        /// </summary>
        public List<IVvcObject> RenderableResources
        {
            set
            {
                // Every held object is unlocked, and volume resources also release the claim made
                // with ResourceClientId. This keeps the earlier LockForReading and Access calls
                // balanced.
                if (renderableResources != null)
                {
                    foreach (IVvcObject renderable in renderableResources)
                    {
                        IVolumeResource resource = renderable as IVolumeResource;
                        if (renderable != null)
                        {
                            renderable.UnlockForReading();
                        }
                        if (resource != null)
                        {
                            resource.Release(ResourceClientId);
                        }
                    }
                }
                // A fresh empty list is installed even when the value is null, so assigning null
                // leaves an empty, non-null list.
                renderableResources = new List<IVvcObject>();
                if (value != null)
                {
                    // Starts true so objects that are not volume resources are accepted without a
                    // claim. Only a volume resource can turn it false.
                    bool accessGranted = true;
                    for (int indexVisual = 0; indexVisual < value.Count; indexVisual++)
                    {
                        IVvcObject renderableObject = value[indexVisual];
                        if (renderableObject != null)
                        {
                            IVolumeResource volumeResource = renderableObject as IVolumeResource;
                            if (volumeResource != null)
                            {
                                // Claims the volume for this request. A refusal stops the loop
                                // before the object is locked or added.
                                accessGranted = volumeResource.Access(ResourceClientId);
                            }
                            if (accessGranted == false)
                            {
                                // Objects accepted before the refusal are still locked and listed
                                // here. The block after the loop releases them.
                                break;
                            }
                            // Null entries are skipped. Each accepted object is read-locked before
                            // it is added, so the list holds exactly the locked objects.
                            renderableObject.LockForReading();
                            renderableResources.Add(renderableObject);
                        }
                    }
                    if (accessGranted == false)
                    {
                        // Recursive call releases the partial set, then the list is cleared to null,
                        // so a request never renders with only some of its resources.
                        RenderableResources = null;
                        renderableResources = null;
                    }
                }
            }

            // Null after a refused claim, which makes RenderStart return Failed without touching
            // the scene.
            get { return renderableResources; }
        }


        public RenderMode RenderMode
        {
            set { renderMode = value; }
            get { return renderMode; }
        }

        /// <summary>
        /// Fraction of the full display size to render at. Below 1.0 SetDisplay installs smaller
        /// displays. Above 0.99 RenderStart tells the library not to sub-sample the display.
        /// </summary>
        public Double Resolution
        {
            set { resolution = value; }
            get { return resolution; }
        }

        /// <summary>
        /// Passed to VVC.RenderWait. SetResolutionToTimeLimit takes its own timeLimit parameter and
        /// does not store it here.
        /// </summary>
        public Double TimeLimit
        {
            set { timeLimit = value; }
            get { return timeLimit; }
        }

        public String Options
        {
            set { options = value; }
            get { return options; }
        }

        /// <summary>
        /// Filled by RenderWait through an out parameter. RenderSpeed reads it after a render.
        /// </summary>
        public Double RenderTime
        {
            get { return renderTime; }
        }

        public Double RenderProgress
        {
            get
            {
                Double progress;
                // Polls the library. On a failed poll the last cached value is returned, which
                // comes from an earlier poll or from RenderWait.
                VVC.ReturnStatus status = VVC.RenderProgress(sceneId, out progress);
                if (status == VVC.ReturnStatus.OK)
                {
                    renderProgress = progress;
                }
                return renderProgress;
            }
        }

        /// <summary>
        /// Start the asynchronous render.
        /// </summary>
        /// <returns>
        /// VVC.ReturnStatus.OK        if the render was launched properly.
        /// VVC.ReturnStatus.Failed    if the thread could not be launched.
        /// </returns>
        public VVC.ReturnStatus RenderStart()
        {
            // Stays Failed when resource claims were refused, so nothing is swapped or started.
            VVC.ReturnStatus status = VVC.ReturnStatus.Failed;
            if (renderableResources != null)
            {
                // For example, resolution 1.0 gives true and 0.5 gives false.
                bool noDisplaySub = (resolution > 0.99);
                // SetDisplay must run before SetVolumes. Once the original display is saved in
                // replacedDisplay, GetDisplaySize reports the full-size display, and SetVolumes
                // scales that size by resolution.
                SetDisplay();
                SetVolumes();
                try
                {
                    // Any exception from the library is logged and turned into Failed, so the undo
                    // steps below still run.
                    status = VVC.RenderStart(sceneId, noDisplaySub, options);
                }
                catch (System.Exception ex)
                {
                    Log.JLog.Error = "Exception in RenderStart: " + ex.Message + ex.StackTrace;
                    status = VVC.ReturnStatus.Failed;
                }
                // RenderWait will not follow a failed start, so the display swap and volume swap
                // are undone here. The restored original display is cleared to its background.
                if (status != VVC.ReturnStatus.OK)
                {
                    RestoreDisplay();
                    ClearDisplay();
                    RestoreVolumes();
                }
            }
            return status;
        }

        /// <summary>
        /// Must follow a successful RenderStart. It waits for the render, copies a
        /// reduced-resolution result back to the original displays, then undoes the display and
        /// volume swaps whatever the outcome.
        /// </summary>
        public VVC.ReturnStatus RenderWait()
        {
            VVC.ReturnStatus status;
            try
            {
                // Blocks for up to timeLimit and writes the renderTime and renderProgress fields
                // directly.
                status = VVC.RenderWait(sceneId, out renderTime, timeLimit, out renderProgress);
            }
            catch (System.Exception ex)
            {
                Log.JLog.Error = "Exception in RenderWait: " + ex.Message + ex.StackTrace;
                status = VVC.ReturnStatus.Failed;
            }

            if (status == VVC.ReturnStatus.OK)
            {
                // Only set when a reduced display was installed. The scene's current reduced
                // display and the saved original are passed to DisplayReplicate before the
                // original is put back.
                if (replacedDisplay != VvcId.Nil)
                {
                    VvcId realDisplay;
                    status = VVC.GetSceneDisplay(sceneId, out realDisplay);
                    status = VVC.DisplayReplicate(realDisplay, replacedDisplay);
                }
                if (replacedDistance != VvcId.Nil)
                {
                    VvcId realDistance;
                    status = VVC.GetSceneDistance(sceneId, out realDistance);
                    status = VVC.DisplayReplicate(realDistance, replacedDistance);
                }
            }
            // Restoration always runs. The display is cleared only when the wait or the
            // replication did not return OK.
            RestoreDisplay();
            if (status != VVC.ReturnStatus.OK)
            {
                ClearDisplay();
            }

            // Reinstates the original volumes and masks saved by SetVolumes.
            RestoreVolumes();

            return status;
        }

        public void RenderCancel()
        {
            // Only forwards the cancel to the library. Displays and volumes are put back only by
            // RenderWait or by a failed RenderStart.
            VVC.RenderCancel(sceneId);
        }

        /// <summary>
        /// Set the resolution to try to attain the requested timeLimit
        /// </summary>
        /// <param name="renderSpeed"> A rough estimate of rendering speed (pixels * voxels / second) </param>
        /// <param name="timeLimit">   The requested render time in seconds</param>
        /// <returns> VVC.ReturnStatus.OK .. if successful </returns>
        public VVC.ReturnStatus SetResolutionToTimeLimit(double renderSpeed, double timeLimit)
        {
            // Bisects the rendered width between 0 and the full display width. Example: display
            // 1000x800, 100 samples, speed 1e7. At width 1000 the estimate is 8 s, over a 2 s
            // limit, so xMax=1000. The next width is 500 (height 400), giving 2 s, within 10%, so
            // resolution becomes 0.5.
            int xMin = 0;
            int xMid = 0;
            int xOld = 0;
            int xMax;
            int yMid;
            int displayWidth;
            int displayHeight;

            GetDisplaySize(out displayWidth, out displayHeight);

            xMid = displayWidth;
            xMax = displayWidth;

            // Ends when integer bisection stops moving xMid, or earlier when the estimate falls
            // within Accuracy of the limit.
            while (xMid != xOld)
            {
                xOld = xMid;
                // xMid round-trips through a resolution fraction, while yMid scales the height by
                // the same fraction to keep the aspect ratio.
                double tmpRes = ((double)xMid / (double)displayWidth);
                xMid = (int)((double)displayWidth * tmpRes);
                yMid = (int)((double)displayHeight * tmpRes);

                int outNumberOfVisuals;
                int[] outNumberSamples;
                VvcId[] outSubVolumes = GetBestSubVolumes(xMid, yMid, out outNumberOfVisuals, out outNumberSamples);

                // Only the first visual's sample count enters the time estimate.
                int outNumberSamplesX = outNumberSamples[0];

                // Cost model: pixels × samples along the view ÷ speed. The sample count is
                // recomputed for each candidate size, because the chosen sub-volume depends on it.
                double time = ((double)(xMid) * (double)(yMid) * (double)(outNumberSamplesX)) / renderSpeed;
                if (time > timeLimit)
                {
                    xMax = xMid;
                }
                else if (System.Math.Abs(time - timeLimit) < (Accuracy * timeLimit))
                {
                    break;
                }
                else
                {
                    xMin = xMid;
                }

                xMid = (xMin + xMax) / 2;
            }

            // Stores the final width fraction in the resolution field. The method always returns
            // OK.
            resolution = ((double)xMid / (double)displayWidth);
            return VVC.ReturnStatus.OK;
        }

        /// <summary>
        /// Updates a caller-held speed estimate from the last render. A faster measurement is
        /// averaged in (1e7 and 2e7 give 1.5e7), while a slower one is adopted outright (5e6 gives
        /// 5e6).
        /// </summary>
        public void RenderSpeed(ref Double renderSpeed)
        {
            int actualWidth = 0;
            int actualHeight = 0;

            GetDisplaySize(out actualWidth, out actualHeight);

            int Width = (int)((double)actualWidth * resolution);
            int Height = (int)((double)actualHeight * resolution);

            int outNumberOfVisuals;
            int[] outNumberSamples;
            VvcId[] outSubVolumes = GetBestSubVolumes(Width, Height, out outNumberOfVisuals, out outNumberSamples);

            int Depth = (int)outNumberSamples[0];

            // The measurement is trusted only when render time exceeds RenderTimeAccuracy and the
            // sample depth is positive.
            if (RenderTime > RenderTimeAccuracy && Depth > 0)
            {
                double avgSpeed = ((double)(Width) * (double)(Height) * (double)(Depth)) / RenderTime;
                if (avgSpeed > renderSpeed)
                {
                    renderSpeed = ((renderSpeed + avgSpeed) / 2.0);
                }
                else
                {
                    renderSpeed = (avgSpeed);
                }
            }
            else
            {
                // Fallback: depth is forced to at least 1 and time to at least 0.0001 s. For
                // example, 500x400 pixels with no measured time gives 200000 / 0.0001 = 2e9.
                if (Depth == 0)
                {
                    Depth = 1;
                }
                renderSpeed = ((double)(Width) * (double)(Height) * (double)(Depth)) / System.Math.Max(RenderTime, RenderTimeAccuracy);
            }
        }

        #endregion
        #region Internal

        /// <summary>
        /// While a reduced display is installed, this reports the saved original's size, so
        /// resolution always scales the full-size display. The returned status reflects only the
        /// size query.
        /// </summary>
        internal VVC.ReturnStatus GetDisplaySize(out Int32 nx, out Int32 ny)
        {
            VVC.ReturnStatus status = VVC.ReturnStatus.OK;
            VvcId realDisplay = replacedDisplay;
            if (replacedDisplay == VvcId.Nil)
            {
                status = VVC.GetSceneDisplay(sceneId, out realDisplay);
            }
            status = VVC.GetDisplaySize(realDisplay, out nx, out ny);
            return status;
        }

        /// <summary>
        /// Queries the sub-volume that would be chosen for each visual at nx by ny, along with its
        /// sample count, without modifying the scene. On any failure the arrays keep their
        /// defaults: Nil volumes and zero samples.
        /// </summary>
        private VvcId[] GetBestSubVolumes(Int32 nx, Int32 ny, out int numberOfVisuals, out int[] numberOfSamples)
        {
            VvcId geometry = VvcId.Nil;

            VVC.ReturnStatus status = VVC.GetSceneGeometry(sceneId, out geometry);

            // Pre-filled with Nil so slots beyond the scene's visual count are well defined.
            VvcId[] outSubResolutions = new VvcId[MaxVisuals];
            for (int i = 0; i < MaxVisuals; ++i)
            {
                outSubResolutions[i] = VvcId.Nil;
            }
            status = VVC.GetSceneVisualsSize(sceneId, out numberOfVisuals);
            // A scene with more than MaxVisuals visuals is rejected, and the visuals are not read
            // into the fixed-size buffer.
            if (numberOfVisuals > MaxVisuals)
            {
                status = VVC.ReturnStatus.InvalidRequest;
            }
            else
            {
                status = VVC.GetSceneVisuals(sceneId, numberOfVisuals, outSubResolutions);
            }

            VvcId[] outSubVolumes = new VvcId[numberOfVisuals];
            numberOfSamples = new int[numberOfVisuals];

            if (status == VVC.ReturnStatus.OK)
            {
                for (int i = 0; i < numberOfVisuals; ++i)
                {
                    // The entries are visuals. GetBestSubVolumeResolution looks up each visual's
                    // volume itself.
                    outSubVolumes[i] = GetBestSubVolumeResolution(outSubResolutions[i], geometry, nx, ny, out numberOfSamples[i]);
                }
            }
            return outSubVolumes;
        }


        #endregion

        #region protected
        /// <summary>
        /// Replaces each visual's volume and mask with the best-matching averaged sub-volume for
        /// the reduced display size. The originals go into replacedVolumes and replacedMasks at the
        /// same index as the visual.
        /// </summary>
        private void SetVolumes()
        {
            VVC.ReturnStatus status;
            VvcId geometry = VvcId.Nil;
            status = VVC.GetSceneGeometry(sceneId, out geometry);

            int xNew, yNew, xOld, yOld;
            status = GetDisplaySize(out xOld, out yOld);
            // Rounds to nearest, for example 1000 × 0.333 + 0.5 = 333.5, which becomes 333.
            xNew = (int)((double)(xOld) * resolution + 0.5);
            yNew = (int)((double)(yOld) * resolution + 0.5);

            VvcId[] visuals = new VvcId[MaxVisuals];
            // Overwritten by GetSceneVisualsSize. The initial value only sizes the Nil pre-fill
            // loop.
            int NumberOfVisuals = MaxVisuals;

            for (int i = 0; i < NumberOfVisuals; ++i)
            {
                visuals[i] = VvcId.Nil;
            }
            status = VVC.GetSceneVisualsSize(sceneId, out NumberOfVisuals);
            if (status == VVC.ReturnStatus.OK && MaxVisuals < NumberOfVisuals)
            {
                status = VVC.ReturnStatus.InvalidRequest;
            }
            if (status == VVC.ReturnStatus.OK)
            {
                status = VVC.GetSceneVisuals(sceneId, NumberOfVisuals, visuals);
            }

            if (status == VVC.ReturnStatus.OK)
            {
                // Index i pairs visual i with replacedVolumes[i] and replacedMasks[i].
                // RestoreVolumes relies on the scene listing its visuals in the same order.
                for (int i = 0; i < NumberOfVisuals; i++)
                {
                    int numberSamples;
                    ResolveVisualVolumeResolution(visuals[i], geometry, xNew, yNew, out numberSamples, out replacedVolumes[i], out replacedMasks[i]);
                }
            }
        }
        /// <summary>
        /// Puts back the volumes and masks saved by SetVolumes, matching them by visual index, then
        /// resets the saved slots to Nil.
        /// </summary>
        private void RestoreVolumes()
        {
            VVC.ReturnStatus status;

            VvcId[] visuals = new VvcId[MaxVisuals];

            int NumberOfVisuals = MaxVisuals;
            for (int i = 0; i < NumberOfVisuals; ++i)
            {
                visuals[i] = VvcId.Nil;
            }

            status = VVC.GetSceneVisualsSize(sceneId, out NumberOfVisuals);
            if (status == VVC.ReturnStatus.OK && MaxVisuals < NumberOfVisuals)
            {
                status = VVC.ReturnStatus.InvalidRequest;
            }
            if (status == VVC.ReturnStatus.OK)
            {
                status = VVC.GetSceneVisuals(sceneId, NumberOfVisuals, visuals);
            }
            if (status == VVC.ReturnStatus.OK)
            {
                for (int i = 0; i < NumberOfVisuals; i++)
                {
                    // Each individual status is overwritten. The restore carries on through every
                    // visual regardless.
                    status = VVC.SetVisualVolume(visuals[i], replacedVolumes[i]);
                    status = VVC.SetVisualMask(visuals[i], replacedMasks[i]);
                    replacedVolumes[i] = VvcId.Nil;
                    replacedMasks[i] = VvcId.Nil;
                }
            }
        }

        /// <summary>
        /// Bits per band for a display value type. Types not listed give 0.
        /// </summary>
        private int ValueTypeBits(VVC.ValueType type)
        {
            switch (type)
            {
                case VVC.ValueType.Int8:
                case VVC.ValueType.UnsignedInt8:
                case VVC.ValueType.Grey:
                case VVC.ValueType.Colour:
                    return 8;

                case VVC.ValueType.Int16:
                case VVC.ValueType.UnsignedInt16:
                    return 16;

                case VVC.ValueType.Float:
                    return 32;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Colour displays use 4 bands and all others 1. Combined with ValueTypeBits, Colour gives
        /// 8 × 4 / 8 = 4 bytes per pixel and Int16 gives 2.
        /// </summary>
        private int ValueTypeBands(VVC.ValueType type)
        {
            return type == VVC.ValueType.Colour ? 4 : 1;
        }

        /// <summary>
        /// Builds a display scaled by resize over memory allocated here. It copies the source
        /// display's value type and background, so fills and clears look the same as on the
        /// original.
        /// </summary>
        private VvcId CreateLowResDisplay(VvcId display, double resize)
        {
            VVC.ValueType valueType;
            VVC.GetDisplayValueType(display, out valueType);

            Int32 width, height;
            VVC.GetDisplaySize(display, out width, out height);
            // For example, 1024x768 at 0.5 gives 512x384. A Colour display then needs 512 × 384 ×
            // 4 = 786432 bytes.
            width = (int)((double)(width) * resize + 0.5);
            height = (int)((double)(height) * resize + 0.5);

            Int32 pitch, lines;
            VVC.GetDisplayPixelSize(display, out pitch, out lines);

            int bytesPerSample = this.ValueTypeBits(valueType) * this.ValueTypeBands(valueType) / 8;
            VVCAllocation bulk = new VVCAllocation(width * height * bytesPerSample);
            bool safeLock;
            // The locked address is handed to CreateDisplayShared, so the display renders into
            // this allocation.
            IntPtr address = bulk.Lock(out safeLock);

            if (bulkAllocations == null)
            {
                bulkAllocations = new ArrayList();
            }
            // Kept so RestoreDisplay can free the memory, after the displays using it have been
            // destroyed.
            bulkAllocations.Add(bulk);

            VvcId newDisplay = VvcId.Nil;
            VVC.CreateDisplayShared(out newDisplay, valueType, width, width, height, address, pitch, lines);

            // Colour displays carry an RGB background. The listed scalar types carry a single
            // background value.
            if (valueType == VVC.ValueType.Colour)
            {
                double r, g, b;
                VVC.GetDisplayBackgroundColourRgb(display, out r, out g, out b);
                VVC.SetDisplayBackgroundColourRgb(newDisplay, r, g, b);
            }
            else if (valueType == VVC.ValueType.Grey || valueType == VVC.ValueType.UnsignedInt16 || valueType == VVC.ValueType.UnsignedInt8 ||
                valueType == VVC.ValueType.Int16 || valueType == VVC.ValueType.Int8)
            {
                double background;
                VVC.GetDisplayBackground(display, out background);
                VVC.SetDisplayBackground(newDisplay, background);
            }
            else
            {
                Log.JLog.Error = "Unknown Display Value Type encountered.";
            }

            return newDisplay;
        }

        /// <summary>
        /// Does nothing at full resolution. Otherwise it saves and references the scene's display,
        /// and its distance display if one exists, then installs reduced copies that RestoreDisplay
        /// later swaps back.
        /// </summary>
        private void SetDisplay()
        {
            if (resolution < 1.0)
            {
                VVC.GetSceneDisplay(sceneId, out replacedDisplay);
                // The extra reference keeps the original alive while it is detached from the
                // scene.
                VVC.Reference(replacedDisplay);
                VvcId newDisplay = CreateLowResDisplay(replacedDisplay, resolution);
                VVC.SetSceneDisplay(sceneId, newDisplay);

                VVC.GetSceneDistance(sceneId, out replacedDistance);
                // A scene without a distance display only gets its main display replaced.
                if (replacedDistance != VvcId.Nil)
                {
                    VVC.Reference(replacedDistance);
                    newDisplay = CreateLowResDisplay(replacedDistance, resolution);
                    VVC.SetSceneDistance(sceneId, newDisplay);
                }
            }
        }

        /// <summary>
        /// Undoes SetDisplay. A Nil replacedDisplay means nothing was swapped, so the method does
        /// nothing and is harmless to call twice.
        /// </summary>
        private void RestoreDisplay()
        {
            if (replacedDisplay != VvcId.Nil)
            {
                VvcId inDisplay;
                VVC.GetSceneDisplay(sceneId, out inDisplay);
                // The original is reattached before the reduced display is destroyed, so the scene
                // never points at a destroyed display.
                VVC.SetSceneDisplay(sceneId, replacedDisplay);
                VVC.Dereference(replacedDisplay);
                replacedDisplay = VvcId.Nil;
                VVC.Destroy(inDisplay);

                if (replacedDistance != VvcId.Nil)
                {
                    VVC.GetSceneDistance(sceneId, out inDisplay);
                    VVC.SetSceneDistance(sceneId, replacedDistance);
                    VVC.Dereference(replacedDistance);
                    replacedDistance = VvcId.Nil;
                    VVC.Destroy(inDisplay);
                }

                // Freed only after both reduced displays are destroyed, because those displays
                // share this memory.
                foreach (VVCAllocation bulk in bulkAllocations)
                {
                    bulk.Free();
                }
                bulkAllocations = null;
            }
        }

        /// <summary>
        /// Fills whatever display the scene currently holds with that display's own background.
        /// </summary>
        private void ClearDisplay()
        {
            VvcId display;
            VVC.GetSceneDisplay(sceneId, out display);

            VVC.ValueType valueType;
            VVC.GetDisplayValueType(display, out valueType);

            // Colour displays are filled with their RGB background. Every other type uses the
            // scalar background.
            switch (valueType)
            {
                case VVC.ValueType.Colour:
                    {
                        double r, g, b;
                        VVC.GetDisplayBackgroundColourRgb(display, out r, out g, out b);
                        VVC.DisplayFillColourRgb(display, r, g, b);
                    }
                    break;
                default:
                    {
                        double background;
                        VVC.GetDisplayBackground(display, out background);
                        VVC.DisplayFill(display, background);
                    }
                    break;
            }
        }

        /// <summary>
        /// Dot Product
        /// </summary>
        private static double Dot(double ax, double ay, double az, double bx, double by, double bz)
        {
            return (ax * bx + ay * by + az * bz);
        }

        /// <summary>
        /// Voxel to pixel ratio
        /// </summary>
        private static VVC.ReturnStatus VoxelSampleGrid(VvcId geometry, Int32 nx, Int32 ny, VvcId volume, out double sx, out double sy, out int numberSamples)
        {
            // These defaults are what callers get when the geometry class is unsupported or any
            // query fails: one voxel per pixel and zero samples.
            sx = 1.0;
            sy = 1.0;
            numberSamples = 0;

            VVC.Class geometryClass;
            VVC.ReturnStatus status = VVC.ObjectClass(geometry, out geometryClass);
            Double eix = 0.0, eiy = 0.0, eiz = 0.0;
            Double ejx = 0.0, ejy = 0.0, ejz = 0.0;
            Double ekx = 0.0, eky = 0.0, ekz = 0.0;
            Double ex, ey;
            Boolean cone = false;
            Boolean ribbon = false;
            if (status == VVC.ReturnStatus.OK)
            {
                // Frame and cone geometries supply eye axes in world space. Ribbon geometries skip
                // the axis projection and keep fixed values of 1.
                if (geometryClass == VVC.Class.FrameSlice ||
                    geometryClass == VVC.Class.FrameSlab ||
                    geometryClass == VVC.Class.FrameProjection
                )
                {
                    status = VVC.GetFrameAxes(
                    geometry,
                    out eix, out eiy, out eiz, // Eye Coordinate axes in World Space
                    out ejx, out ejy, out ejz,
                    out ekx, out eky, out ekz);
                }
                else if (geometryClass == VVC.Class.ConePyramid || geometryClass == VVC.Class.ConeSphere)
                {
                    cone = true;
                    status = VVC.GetConeAxes(
                    geometry,
                    out eix, out eiy, out eiz, // Eye Coordinate axes in World Space
                    out ejx, out ejy, out ejz,
                    out ekx, out eky, out ekz);
                }
                else if (geometryClass == VVC.Class.RibbonSlice || geometryClass == VVC.Class.RibbonSlab)
                {
                    ribbon = true;
                    sx = 1.0;
                    sy = 1.0;
                    numberSamples = 1;
                }
                else
                {
                    // Any other geometry class ends the computation with NotImplemented.
                    status = VVC.ReturnStatus.NotImplemented;
                }
            }

            // Eye-plane extent in world units, set per geometry below.
            ex = ey = 0.0;

            Double viewDistance;

            if (status == VVC.ReturnStatus.OK)
            {
                if (cone)
                {
                    Double eyeAngleY, eyeAngleZ;
                    status = VVC.GetConePerspective(geometry, out eyeAngleY, out eyeAngleZ);
                    if (status == VVC.ReturnStatus.OK)
                    {
                        status = VVC.GetConeViewDistance(geometry, out viewDistance);
                        if (status == VVC.ReturnStatus.OK)
                        {
                            // Cone extent comes from the view angle at the view distance. For
                            // example, distance 100 and angle 0.5 rad give 2 × 100 × tan(0.25) ≈
                            // 51.07.
                            ex = 2.0 * System.Math.Abs(viewDistance) * System.Math.Tan(eyeAngleY / 2.0);
                            ey = 2.0 * System.Math.Abs(viewDistance) * System.Math.Tan(eyeAngleZ / 2.0);
                        }
                    }
                }
                else if (ribbon)
                {
                    Double bottom, top;
                    // A ribbon's height is its top minus its bottom. Its width comes straight from
                    // the library.
                    status = VVC.GetRibbonExtent(geometry, out ex, out bottom, out top);
                    ey = top - bottom;
                }
                else
                {
                    status = VVC.GetFrameExtent(geometry, out ex, out ey);
                }
            }

            VvcId grid = VvcId.Nil;
            if (status == VVC.ReturnStatus.OK)
            {
                status = VVC.GetVolumeGrid(volume, out grid);
            }
            // Defaults of 1 keep later divisions finite if a grid query fails. The values are only
            // used when every query returns OK.
            double gix_ = 1;
            double giy_ = 1;
            double giz_ = 1;
            double gjx_ = 1;
            double gjy_ = 1;
            double gjz_ = 1;
            double gkx_ = 1;
            double gky_ = 1;
            double gkz_ = 1;
            if (status == VVC.ReturnStatus.OK)
            {
                status = VVC.GetGridAxes(
                grid,
                out gix_, out giy_, out giz_, // Grid matrix
                out gjx_, out gjy_, out gjz_,
                out gkx_, out gky_, out gkz_);
            }
            double gx_ = 1;
            double gy_ = 1;
            double gz_ = 1;

            if (status == VVC.ReturnStatus.OK)
            {
                status = VVC.GetGridExtent(grid, out gx_, out gy_, out gz_);
            }

            // Ribbons keep the fixed values set above.
            if (status == VVC.ReturnStatus.OK && !ribbon)
            {
                // Scaling by extent over pixel count gives a one-pixel step in world units. For
                // example, ex 200 over nx 400 gives 0.5.
                eix *= ex / nx; // set up unit vectors in eye coords
                eiy *= ex / nx; // in world coords, including the voxel
                eiz *= ex / nx; // width for the i, j plane
                ejx *= ey / ny;
                ejy *= ey / ny;
                ejz *= ey / ny;
                // Dividing each world component by the voxel size re-expresses the pixel step in
                // voxels. A voxel size of 0.25 turns the 0.5 step into 2 voxels.
                eix /= gx_;
                eiy /= gy_;
                eiz /= gz_;
                ejx /= gx_; // normalize the scale.
                ejy /= gy_;
                ejz /= gz_;
                // Project the grid unit vectors onto the x and y eye coords
                // to find the inplane dimension of the voxel for each
                double xex = Math.Abs(Dot(eix, eiy, eiz, gix_, giy_, giz_));
                double xex2 = Math.Abs(Dot(eix, eiy, eiz, gjx_, gjy_, gjz_));
                double xex3 = Math.Abs(Dot(eix, eiy, eiz, gkx_, gky_, gkz_));
                double xey = Math.Abs(Dot(ejx, ejy, ejz, gix_, giy_, giz_));
                double xey2 = Math.Abs(Dot(ejx, ejy, ejz, gjx_, gjy_, gjz_));
                double xey3 = Math.Abs(Dot(ejx, ejy, ejz, gkx_, gky_, gkz_));
                // take the greatest of the projected dim.
                double sxVar = xex;
                // sx is the largest projection of the pixel step onto any grid axis, so the
                // worst-case axis decides whether sub-sampling is excessive.
                if (sxVar < xex2)
                    sxVar = xex2;
                if (sxVar < xex3)
                    sxVar = xex3;

                double syVar = xey;
                if (syVar < xey2)
                    syVar = xey2;
                if (syVar < xey3)
                    syVar = xey3;

                sx = sxVar;
                sy = syVar;

                // Project the grid unit vectors onto the z eye coord
                // to find the slab thickness (eye coord) of each.
                double xez = Math.Abs(Dot(ekx, eky, ekz, gix_, giy_, giz_) * gx_);
                // Each grid axis projected onto the view direction and multiplied by its voxel
                // size gives that axis's depth contribution. Their sum, xez4, is the depth step
                // per sample.
                double xez2 = Math.Abs(Dot(ekx, eky, ekz, gjx_, gjy_, gjz_) * gy_);
                double xez3 = Math.Abs(Dot(ekx, eky, ekz, gkx_, gky_, gkz_) * gz_);
                // take the sum of the projected dim.
                double xez4 = xez + xez2 + xez3;

                int nxx, nyy, nzz;
                VVC.GetVolumeSize(volume, out nxx, out nyy, out nzz);
                double nx_ = gx_ * nxx;
                double ny_ = gy_ * nyy;
                double nz_ = gz_ * nzz;
                // The volume's diagonal in world units caps any slab depth and is the full depth
                // for projections.
                double volLength = Math.Sqrt(nx_ * nx_ + ny_ * ny_ + nz_ * nz_);

                if (geometryClass == VVC.Class.FrameSlab)
                {
                    Double bottom, top;
                    VVC.GetFrameSlabBounds(geometry, out bottom, out top);
                    Double dez = top - bottom;
                    dez = Math.Min(dez, volLength);
                    // For example, a slab 10 deep inside a volume with diagonal 50, at step 0.5,
                    // gives 20 samples.
                    numberSamples = (int)(dez / xez4);
                }
                else if (geometryClass == VVC.Class.FrameProjection)
                {
                    numberSamples = (int)(volLength / xez4);
                }
                else if (geometryClass == VVC.Class.FrameSlice)
                {
                    // A single slice needs one sample.
                    numberSamples = 1;
                }
                else if (cone)
                {
                    Double bottom, top;
                    VVC.GetConeSlab(geometry, out bottom, out top);
                    Double dez = top - bottom;
                    dez = Math.Min(dez, volLength);
                    numberSamples = (int)(dez / xez4);
                }
                else
                {
                    Log.JLog.Error = "Unknown View Geometry encountered.";
                }
                // A depth shorter than one step truncates to 0. It is raised to 1 so cost
                // estimates never drop to zero.
                if (numberSamples == 0)
                {
                    numberSamples = 1;
                }
            }
            return status;
        }

        /// <summary>
        /// Determines if there is too much sub-sampling
        /// </summary>
        private static bool TooMuchSubSampling(Double sx, Double sy)
        {
            // For example, sx 1.05 with sy 1.2 is true, and 1.0 with 0.9 is false.
            return SubSampleThreshold < sx || SubSampleThreshold < sy;
        }

        /// <summary>
        /// Keeps the original volume unless its pixel step exceeds SubSampleThreshold. It then
        /// prefers the finest averaged sub-volume within the threshold, otherwise the least
        /// sub-sampled one that still improves on the original. Example: original 3.0 with
        /// candidates 1.5, 0.9 and 0.45 gives the 0.9 sub-volume.
        /// </summary>
        private static VvcId BestSubVolumeMatchingResolution(VvcId volume, VvcId geometry, Int32 nx, Int32 ny, out int numberSamples)
        {
            // By default, return the original volume.
            VvcId returnVolume = volume;

            Double sampleResolutionX;
            Double sampleResolutionY;
            int samples;

            // Also sets the sample count for the case where the original volume is kept.
            VVC.ReturnStatus status = VoxelSampleGrid(geometry, nx, ny, volume, out sampleResolutionX, out sampleResolutionY, out samples);
            numberSamples = samples;

            // The sub-volume search only runs when the original is too fine for the pixel grid.
            if (status == VVC.ReturnStatus.OK && TooMuchSubSampling(sampleResolutionX, sampleResolutionY))
            {
                VvcId[] subVolumes = new VvcId[MaxSubVolumes];
                status = VVC.GetVolumeAverageSubVolumes(volume, MaxSubVolumes, subVolumes);
                if (status == VVC.ReturnStatus.OK)
                {
                    Double resolutionTarget = 0.0;

                    VvcId volumeSmaller;
                    int numberSamplesSmaller;

                    // The coarser of the two directions decides. Candidates must beat this value
                    // to count as an improvement.
                    Double minSampleResolution = System.Math.Max(sampleResolutionX, sampleResolutionY);

                    // Starts from the original with 1 sample, which is the result when no
                    // candidate qualifies.
                    volumeSmaller = volume;
                    numberSamplesSmaller = 1;

                    for (Int32 i = 0; i < MaxSubVolumes; ++i)
                    {
                        VvcId subVolume = subVolumes[i];
                        if (subVolume != VvcId.Nil)
                        {
                            status = VoxelSampleGrid(geometry, nx, ny, subVolume, out sampleResolutionX, out sampleResolutionY, out samples);

                            if (status == VVC.ReturnStatus.OK)
                            {
                                Double sampleResolution = System.Math.Max(sampleResolutionX, sampleResolutionY);
                                // A candidate still over the threshold is only remembered if it is
                                // less sub-sampled than the best so far.
                                if (TooMuchSubSampling(sampleResolution, sampleResolution))
                                {
                                    if (sampleResolution < minSampleResolution)
                                    {
                                        minSampleResolution = sampleResolution;
                                        volumeSmaller = subVolume;
                                        numberSamplesSmaller = samples;
                                    }
                                }
                                else if (resolutionTarget < sampleResolution)
                                {
                                    // Among candidates within the threshold, the largest step
                                    // wins, because it is the finest volume that still does not
                                    // sub-sample.
                                    resolutionTarget = sampleResolution;
                                    returnVolume = subVolume;
                                    numberSamples = samples;
                                }
                            }
                        }
                    }
                    // resolutionTarget stays 0.0 when no candidate was within the threshold, so
                    // the fallback choice is used.
                    if (Compare.Equals(resolutionTarget, 0.0))
                    {
                        returnVolume = volumeSmaller;
                        numberSamples = numberSamplesSmaller;
                    }
                }
            }
            return returnVolume;
        }
        #endregion

        /// <summary>
        /// Saves the visual's current volume and mask through the out parameters, then installs the
        /// chosen volume with a mask averaged to match it. SetVolumes stores the saved pair for
        /// RestoreVolumes.
        /// </summary>
        private static void ResolveVisualVolumeResolution(VvcId visual, VvcId geometry, Int32 nx, Int32 ny, out int numberSamples, out VvcId replacedVolume, out VvcId replacedMask)
        {
            // get the original volume
            VVC.GetVisualVolume(visual, out replacedVolume);

            // get the original mask
            VVC.GetVisualMask(visual, out replacedMask);

            // resolve the best volume
            VvcId newVolume = GetBestSubVolumeResolution(visual, geometry, nx, ny, out numberSamples);

            VvcId subMask;
            // The mask must match the chosen volume, so it is derived from the original mask for
            // that volume.
            VVC.GetMaskAveraged(replacedMask, newVolume, out subMask);

            VVC.SetVisualVolume(visual, newVolume);
            VVC.SetVisualMask(visual, subMask);
        }

        /// <summary>
        /// Reads the visual's current volume and delegates the choice to
        /// BestSubVolumeMatchingResolution. The scene is not modified.
        /// </summary>
        private static VvcId GetBestSubVolumeResolution(VvcId visual, VvcId geometry, Int32 nx, Int32 ny, out int numberSamples)
        {
            numberSamples = 0;
            VvcId volume = VvcId.Nil;
            VVC.GetVisualVolume(visual, out volume);

            VvcId newVolume = BestSubVolumeMatchingResolution(volume, geometry, nx, ny, out numberSamples);

            return newVolume;
        }

        /// <summary>
        /// The VVC Scene that will be rendered by this request.
        /// </summary>
        private VvcId sceneId = VvcId.Nil;
        /// <summary>
        /// Original scene display while a reduced copy is installed, and Nil otherwise.
        /// GetDisplaySize and RestoreDisplay branch on it.
        /// </summary>
        private VvcId replacedDisplay = VvcId.Nil;
        /// <summary>
        /// Original distance display while a reduced copy is installed. It stays Nil when the scene
        /// has none.
        /// </summary>
        private VvcId replacedDistance = VvcId.Nil;

        /// <summary>
        /// Original volumes by visual index, saved by SetVolumes and cleared by RestoreVolumes. The
        /// same applies to replacedMasks.
        /// </summary>
        private VvcId[] replacedVolumes = new VvcId[MaxVisuals];
        private VvcId[] replacedMasks = new VvcId[MaxVisuals];

        /// <summary>
        /// Objects currently read-locked and claimed by this request. Null after a refused claim.
        /// </summary>
        private List<IVvcObject> renderableResources;

        private string resourceClientId;

        private RenderMode renderMode;

        /// <summary>
        /// Fraction of full display size, set directly or by SetResolutionToTimeLimit.
        /// </summary>
        private Double resolution;

        private Double timeLimit;
        private String options;
        private Double renderTime;
        /// <summary>
        /// Last known progress, written by RenderWait and by successful polls in RenderProgress.
        /// </summary>
        private Double renderProgress;

        /// <summary>
        /// Memory behind the reduced displays, created on first use by CreateLowResDisplay and
        /// released by RestoreDisplay.
        /// </summary>
        private ArrayList bulkAllocations;
    }
}
