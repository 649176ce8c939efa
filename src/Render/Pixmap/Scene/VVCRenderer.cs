/*
 * Runs 3D scene render requests on a dedicated background thread. At most one request waits in
 * pendingRequest and one runs in activeRequest, both guarded by a lock on the renderer object,
 * with Monitor waits and pulses coordinating callers and the worker. Render builds a new request
 * from the current mode, time limit and options, replacing any stale pending one. The worker takes
 * it, sizes non-quality requests from its measured render speed, starts it under the lock and
 * waits for it outside the lock. After an adaptive pass below the quality threshold it may follow
 * up with a full-resolution quality pass, and after a timeout it retries at minimum resolution.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using VolumeId = Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume.VvcId;
using IRenderable = Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume.IVvcObject;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;
using static Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform.VVC;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
    internal class VVCRenderer : IDisposable
    {
        /// <summary>
        /// Starting value of timeLimit. Non-quality requests store 2.5 times the limit, so 0.2
        /// becomes 0.5 in the request's own TimeLimit.
        /// </summary>
        private const double DefaultTimeLimit = 0.2;
        private const double DefaultFastResolution = 0.2;
        /// <summary>
        /// RenderedHighQuality needs a resolution strictly above this, while a follow-up quality
        /// pass is only queued for adaptive results strictly below it, so a result of exactly 0.95
        /// gets neither.
        /// </summary>
        private const double LowQualityThreshold = 0.95;
        /// <summary>
        /// Floor applied before a request starts: anything sized lower is clamped to 0.1 with its
        /// time limit cleared to 0, and timeout retries restart here.
        /// </summary>
        private const double MinResolution = 0.1;
        private const double MaxResolution = 1.0;
        /// <summary>
        /// Speed estimate handed to SetResolutionToTimeLimit until a successful pass replaces it
        /// through RenderSpeed; a timeout forces it down to 1.0.
        /// </summary>
        private const double InitRenderSpeed = 1e7;
        /// <summary>
        /// Resolution of the last successful pass, written by the worker; it stays 0 until then, so
        /// RenderedHighQuality starts out false.
        /// </summary>
        private double renderedResolution;

        private RenderMode renderMode = RenderMode.Adaptive;
        private double timeLimit = DefaultTimeLimit;
        private double renderSpeed = InitRenderSpeed;

        /// <summary>
        /// Copied into each request when it is queued, so later changes only affect requests queued
        /// afterwards.
        /// </summary>
        private string options = "";

        /// <summary>
        /// Owned by whichever side clears it: Render and CancelLocked dispose a replaced request,
        /// the worker takes it and sets the field to null.
        /// </summary>
        private VVCRenderRequest pendingRequest;
        /// <summary>
        /// Non-null only between a successful RenderStart and the end of that pass; CancelLocked
        /// and Wait block until it clears.
        /// </summary>
        private VVCRenderRequest activeRequest;

        private Thread renderThread;
        private bool threadStopRequested = false;

        public event RendererEventHandler RenderingCompleted;

        private delegate void RenderingCompletedCallback(RendererEventArgs args);

        /// <summary>
        /// The worker starts immediately and, being a background thread, does not keep the process
        /// alive.
        /// </summary>
        public VVCRenderer()
        {
            renderThread = new Thread(RenderMain);
            renderThread.Name = "Render thread";
            renderThread.Priority = ThreadPriority.Normal;
            renderThread.IsBackground = true;
            renderThread.Start();
        }

        /// <summary>
        /// Only flags the worker to stop and pulses it; it neither cancels, joins nor disposes a
        /// leftover pending request.
        /// </summary>
        ~VVCRenderer()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing, any running pass is cancelled or waited out first, then the stop flag
        /// wakes the worker.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            lock (this)
            {
                if (disposing)
                {
                    CancelLocked();
                }

                threadStopRequested = true;
                Monitor.PulseAll(this);
            }

            if (disposing)
            {
                // Joined outside the lock because the worker must reacquire the lock to observe
                // the stop flag and leave its loop.
                renderThread.Join();

                // The worker exits before taking a request that was requeued, for example a
                // timeout retry, so it is disposed here.
                if (pendingRequest != null)
                {
                    pendingRequest.Dispose();
                }
            }
        }

        #endregion

        public double TimeLimit
        {
            get { return timeLimit; }
            set { timeLimit = value; }
        }

        public RenderMode RenderMode
        {
            get { return renderMode; }
            set { renderMode = value; }
        }

        public string Options
        {
            get { return options; }
            set { options = value; }
        }

        public bool RenderedHighQuality
        {
            get { return (renderedResolution > LowQualityThreshold); }
        }

        /// <summary>
        /// A running quality pass is aborted and waited out, blocking the caller until the worker
        /// clears it. A running adaptive pass is left to finish and only the stale pending request
        /// is dropped, so the new request follows it.
        /// </summary>
        public void Render(VolumeId sceneId, List<IRenderable> resources)
        {
            lock (this)
            {
                if (CancelableLocked)
                {
                    CancelLocked();
                }
                else if (pendingRequest != null)
                {
                    pendingRequest.Dispose();
                    pendingRequest = null;
                }

                QueueRequestLocked(sceneId, resources);
            }
        }

        /// <summary>
        /// A follow-up quality pass the worker is still holding in a local does not count, so this
        /// can return just before that pass starts.
        /// </summary>
        public void Wait()
        {
            lock (this)
            {
                while (activeRequest != null || pendingRequest != null)
                {
                    Monitor.Wait(this);
                }
            }
        }

        public void Cancel()
        {
            lock (this)
            {
                CancelLocked();
            }
        }

        /// <summary>
        /// Reports 1.0 whenever nothing is active, even if a request is still pending.
        /// </summary>
        public double Progress()
        {
            double progress;

            lock (this)
            {
                if (activeRequest != null)
                {
                    progress = activeRequest.RenderProgress;
                }
                else
                {
                    progress = 1.0;
                }
            }

            return progress;
        }

        public bool IsRendering()
        {
            bool isRendering;

            lock (this)
            {
                isRendering = (activeRequest != null || pendingRequest != null);
            }

            return isRendering;
        }

        public bool IsRenderingHighQuality()
        {
            bool isRendering;

            lock (this)
            {
                isRendering = (activeRequest != null &&
                                activeRequest.RenderMode == RenderMode.Quality);
            }

            return isRendering;
        }

        /// <summary>
        /// True when nothing runs or the running pass is a quality pass, the only kind aborted with
        /// RenderCancel.
        /// </summary>
        private bool CancelableLocked
        {
            get { return (activeRequest == null ||
                            activeRequest.RenderMode == RenderMode.Quality); }
        }

        /// <summary>
        /// Quality requests are fixed at full resolution with no time limit. Other requests get
        /// their resolution later from the worker's speed estimate. The caller must hold the lock
        /// and have cleared pendingRequest, since the old reference is overwritten without
        /// disposal.
        /// </summary>
        private void QueueRequestLocked(VolumeId sceneId, List<IRenderable> resources)
        {
            VVCRenderRequest request = new VVCRenderRequest();

            request.Scene = sceneId;
            request.RenderMode = renderMode;
            request.RenderableResources = resources;

            if (renderMode == RenderMode.Quality)
            {
                request.Resolution = MaxResolution;
                request.TimeLimit = 0;
            }
            else
            {
                request.TimeLimit = 2.5 * timeLimit;
            }

            request.Options = this.options;

            pendingRequest = request;
            // Wakes the worker both in its idle wait and in its 100 ms grace wait, so a new
            // request pre-empts a held-back quality follow-up.
            Monitor.PulseAll(this);
        }

        /// <summary>
        /// Caller holds the lock; Monitor.Wait below releases it so the worker can finish and clear
        /// activeRequest. A running adaptive pass is not aborted, so this waits until it ends
        /// naturally.
        /// </summary>
        private void CancelLocked()
        {
            // Cancel any pending request
            if (pendingRequest != null)
            {
                pendingRequest.Dispose();
                pendingRequest = null;
                Monitor.PulseAll(this);
            }

            // Cancel the rendering operation if it is of high quality
            if (activeRequest != null)
            {
                if( activeRequest.RenderMode == RenderMode.Quality )
                {
                    activeRequest.RenderCancel();
                }

                // Wait till the request was cancelled
                while (activeRequest != null)
                {
                    Monitor.Wait(this);
                }
            }

            // Cancel a pending request that may have derived from the active request
            if (pendingRequest != null)
            {
                // While waiting, the worker may have requeued the active request as a timeout
                // retry; that retry is dropped here.
                pendingRequest.Dispose();
                pendingRequest = null;
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// Invoked on the render thread, and in one case while that thread holds the lock on this
        /// renderer.
        /// </summary>
        protected virtual void OnRenderingCompleted(RendererEventArgs args)
        {
            if (RenderingCompleted != null)
            {
                RenderingCompleted(this, args);
            }
        }

        /// <summary>
        /// Each iteration takes one request, starts it under the lock, waits for it outside the
        /// lock, then records speed and quality and may queue a retry or follow-up.
        /// </summary>
        private void RenderMain()
        {
            // A high quality rendering request to be issued after the current
            // adaptive rendering request has been completed
            VVCRenderRequest highQualityRequest = null;
            // deferSignal suppresses this iteration's completion event when a retry or quality
            // follow-up is still to come; signal records that a request was taken.
            bool deferSignal = false;
            bool signal = false;
            ReturnStatus renderStatus = ReturnStatus.EmptyResult;
            while (!threadStopRequested)
            {
                VVCRenderRequest request = null;
                try
                {
                    // Acquire a pending request to be issued (all but high quality
                    // requests are planned). Note that high quality requests are part
                    // of the ongoing adaptive request.
                    deferSignal = false;
                    signal = false;

                    lock (this)
                    {
                        // If a high quality request is available (would only be available
                        // if the corresponding adaptive request has been completed) then
                        // issue it immediately, but standby if the new request appears
                        // immediately.

                        if (highQualityRequest != null)
                        {
                            if (pendingRequest == null)
                            {
                                // Grace period: if Render queues something within 100 ms, the
                                // follow-up quality pass is abandoned.
                                Monitor.Wait(this, 100);
                                if (pendingRequest == null)
                                {
                                    pendingRequest = highQualityRequest;
                                }
                            }

                            // The adaptive pass's event was deferred, so abandoning its follow-up
                            // raises the event now, with the same argument the loop passes for a
                            // cancelled status.
                            if (highQualityRequest != pendingRequest)
                            {
                                highQualityRequest.Dispose();
                                OnRenderingCompleted(new RendererEventArgs(true));
                            }

                            highQualityRequest = null;
                        }

                        // If our render request is not pending (ready to go)
                        // then wait for it. We may get cancelled in the meantime.

                        while (pendingRequest == null && !threadStopRequested)
                        {
                            Monitor.Wait(this);
                        }

                        // Also true when the request is disposed on stop or fails to start, so the
                        // final event still fires for it.
                        signal = (pendingRequest != null);

                        request = pendingRequest;
                        pendingRequest = null;

                        if (threadStopRequested)
                        {
                            if (request != null)
                            {
                                request.Dispose();
                                request = null;
                            }
                        }
                        else
                        {
                            // The request is now ours. Issue it if we didn't get cancelled.

                            if (request.RenderMode != RenderMode.Quality)
                            {
                                // Picks a resolution from the current speed estimate and the plain
                                // timeLimit, not the 2.5 times value stored by QueueRequestLocked;
                                // the status is overwritten by RenderStart.
                                renderStatus = request.SetResolutionToTimeLimit(
                                    renderSpeed,
                                    timeLimit);
                            }

                            if (request.Resolution < MinResolution)
                            {
                                request.Resolution = MinResolution;
                                request.TimeLimit = 0;
                            }

                            // Started while holding the lock so activeRequest is set before
                            // CancelLocked or Progress can look; a failed start is disposed and
                            // never becomes active.
                            renderStatus = request.RenderStart();

                            if (renderStatus == ReturnStatus.OK)
                            {
                                activeRequest = request;
                            }
                            else
                            {
                                request.Dispose();
                                request = null;
                            }
                        }

                        // Wakes CancelLocked and Wait, which re-check the slots after the
                        // hand-off.
                        Monitor.PulseAll(this);
                    }

                    // Wait for the active request (if any) to be completed
                    if (request != null)
                    {
                        // Waited outside the lock so Cancel, Progress and Render stay responsive
                        // during the pass.
                        renderStatus = request.RenderWait();

                        lock (this)
                        {
                            if (request.RenderMode != RenderMode.Quality &&
                                renderStatus == ReturnStatus.Timeout)
                            {
                                // Fake a very low rendering speed. This will cause
                                // the renderer to decrease the maximum processing time,
                                // and eventually get a successful rendering pass.
                                renderSpeed = 1.0;

                                // If no active or pending request has been issued since this one,
                                // the dynamic rendering speed estimate is insufficient. In that
                                // case we issue the current request again (with very low estimated
                                // speed). If a new request has been issued, we let go of the current
                                // request.
                                if (pendingRequest == null)
                                {
                                    // Retry at minimum resolution with no time limit; the event is
                                    // deferred until the retry finishes. Setting request to null
                                    // skips the success branch and the disposal below.
                                    request.Resolution = MinResolution;
                                    request.TimeLimit = 0;
                                    pendingRequest = request;
                                    deferSignal = true;
                                }
                                else
                                {
                                    request.Dispose();
                                }

                                request = null;
                            }

                            if (renderStatus == ReturnStatus.OK)
                            {
                                renderedResolution = request.Resolution;
                                // Updates the speed estimate from this pass so the next adaptive
                                // request is sized to timeLimit.
                                request.RenderSpeed(ref renderSpeed);

                                // Example: an adaptive pass finishing at 0.5 with nothing pending
                                // yields a quality request at 1.0 that shares the same resource
                                // list, issued after the grace period.
                                if (request.RenderMode == RenderMode.Adaptive &&
                                    request.Resolution < LowQualityThreshold &&
                                    pendingRequest == null)
                                {
                                    highQualityRequest = new VVCRenderRequest();
                                    highQualityRequest.Scene = request.Scene;
                                    highQualityRequest.RenderMode = RenderMode.Quality;
                                    highQualityRequest.TimeLimit = 0;
                                    highQualityRequest.Resolution = MaxResolution;
                                    highQualityRequest.Options = request.Options;
                                    highQualityRequest.RenderableResources = request.RenderableResources;
                                    deferSignal = true;
                                }
                            }
                            else if (renderStatus != ReturnStatus.Cancelled &&
                                     renderStatus != ReturnStatus.Timeout)
                            {
                                // Cancelled and timed-out passes are expected and not logged.
                                JLog.Info = String.Format("3D rendering failed ({0})", renderStatus);
                                Console.WriteLine("3D rendering failed ({0})", renderStatus);
                            }

                            // Dispose of this renderer, we're done with it
                            if (request != null)
                            {
                                request.Dispose();
                                request = null;
                            }

                            // Cleared after disposal; the pulse releases CancelLocked and Wait.
                            activeRequest = null;
                            Monitor.PulseAll(this);
                        }
                    }
                    else
                    {
                        lock (this)
                        {
                            // Pulses even when nothing ran, so waiters re-check after the pending
                            // slot changed.
                            Monitor.PulseAll(this);
                        }
                    }
                }
                catch (Exception ex)
                {
                    JLog.Error = "Exception in RenderMain: " + ex.Message + ex.StackTrace;
                    JLog.Error = "Skipping render request...";
                    if (request != null)
                    {
                        request.Dispose();
                        request = null;
                    }

                    lock (this)
                    {
                        // The active slot is cleared so callers blocked in CancelLocked or Wait
                        // are not left waiting after a failure.
                        activeRequest = null;
                        Monitor.PulseAll(this);
                    }
                }
                finally
                {
                    // Runs outside the lock; raises one event per request taken in this iteration
                    // unless a retry or follow-up is still due.
                    if (signal && !deferSignal)
                    {
                        OnRenderingCompleted(new RendererEventArgs(
                            renderStatus == ReturnStatus.Cancelled));
                    }
                }
            }
        }
    }
}
