/*
 * Pairs two merge renderers that share a view area or node id and blends them in the output of the
 * non-underlying one. One renderer is marked as the underlying layer and the other as the layer
 * drawn over it. Pairing goes through the shared Trash store: the first renderer to ask for a peer
 * parks itself under the key, and the second takes it out and links both sides. A blend model must
 * come through SetParameter before each compose, because ComposeDone drops it. The underlying
 * renderer holds an extra Access while waiting, so its pixels stay available until the other side
 * has copied them and released it from DeAccess.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    public class MergeRenderer : AbstractRenderer
    {
        public MergeRenderer() : this(false) { }

        public MergeRenderer(bool enableCache) : base(enableCache)
        {
            blendState = TimeStamp.Undefined;
        }

        protected bool IsTransparentSuperimposed => isTransparentSuperimposed;

        protected override void ComposeInput()
        {
            // An overlay with zero alpha adds nothing, so its input is not composed at all and
            // Render only copies the underlying pixels. Otherwise the input is asked for IntRGB,
            // the type Render checks for before merging.
            if (!isTransparentSuperimposed)
            {
                (In as IRenderer).ImageTypeOut = ImageType.IntRGB;
                base.ComposeInput();
            }
        }

        protected override void ComposeDone()
        {
            if (blendModel != null)
            {
                // The stamp returned here is what SetParameter later checks with IsConsolidated,
                // so a model that changed after this compose makes the renderer invalid.
                blendState = blendModel.Consolidate();
            }
            // With the model gone, Render returns no image on the next compose unless SetParameter
            // supplies a model again.
            blendModel = null;
            base.ComposeDone();
        }

        public override bool SetParameter(object parm)
        {
            if (parm is IBlendModel)
            {
                blendModel = (IBlendModel)parm;
                if (!blendModel.IsConsolidated(blendState))
                {
                    Valid = false;
                }
                // Any access held for an earlier model is released first, so at most one extra
                // Access is outstanding however often a model is set.
                if (waitingToBeBlended)
                {
                    BlendingDone();
                }
                underlying = blendModel.Underlying.IsTrue;
                if (underlying)
                {
                    // The underlying renderer accesses itself so its output survives until the
                    // overlay has copied it; the overlay's DeAccess later calls BlendingDone on
                    // it.
                    WaitForBlending();
                }
                // When Underlying is neither true nor false, the renderer is neither underlying
                // nor transparent. Alpha counts as zero when Compare.Floats reports it equal to 0.
                isTransparentSuperimposed = blendModel.Underlying.IsFalse && Compare.Floats(blendModel.Alpha, 0) == 0;
                return true;
            }
            if (parm is IGrid)
            {
                viewArea = (IGrid)parm;
                // Reading Peer once the view area is known runs the pairing lookup under the new
                // key.
                _ = Peer;
            }
            return base.SetParameter(parm);
        }

        protected override bool Render()
        {
            bool isImage = false;
            if (blendModel != null && !blendModel.IsEmpty)
            {
                // The underlying renderer draws nothing itself. If it is invalid, it invalidates
                // its peer so that the peer copies the new pixels.
                if (blendModel.Underlying.IsTrue)
                {
                    MergeRenderer peer = Peer;
                    if (peer != null && !Valid)
                    {
                        peer.Valid = false;
                    }
                }
                else
                {
                    // Out becomes a copy of the peer's pixels, or keeps its old value when the
                    // peer is missing, unaccessed or empty.
                    CopyUnderlyingToOut();
                    if (isTransparentSuperimposed)
                    {
                        if (Out == null)
                        {
                            JLog.Info = "Blending not possible";
                            // With nothing copied, a single-sample 8-bit pixmap of this renderer's
                            // Size, filled with zeros, becomes the output.
                            byte[] dummyPixels = (byte[])ArrayFactory.Create(typeof(byte), Size.Width * Size.Height);
                            ArrayFactory.Fill(dummyPixels, (byte)0);
                            Out = new PixMap(Size.Width, Size.Height, 8, 8, 1, SampleMode.Packed, 1.0f, 1.0f, dummyPixels);
                        }
                    }
                    else
                    {
                        if (ImageTypeIn != ImageType.IntRGB && ImageTypeIn != ImageType.IntARGB)
                        {
                            throw new InvalidOperationException($"ImageType({ImageTypeIn}) != IntRGB");
                        }
                        IPixMap target = Out;
                        if (target == null)
                        {
                            JLog.Info = "Blending not possible";
                            return false;
                        }
                        // The input is merged over the whole target starting at its origin, using
                        // the model's color key and alpha.
                        PixelMerger.Merge(ImageTypeIn, In.Pixels, In.Size, In.BitsStored, new Rectangle(Point.Empty, target.Size), ImageTypeOut, target.Pixels, target.Size, target.BitsStored, Point.Empty, blendModel.ColorKey, blendModel.Alpha);
                    }
                    isImage = true;
                }
            }
            // A renderer that produced no image passes its cache setting down to the input's
            // renderer, but only when caching is on.
            if (!isImage && CacheEnabled)
            {
                (In as IRenderer).CacheEnabled = CacheEnabled;
            }
            return isImage;
        }

        public override void DeAccess()
        {
            base.DeAccess();
            // Only the overlay, and only once its last access is gone, frees the underlying peer's
            // held access. The field is read directly, so no pairing lookup runs here.
            if (!underlying && !IsAccessed())
            {
                peer?.BlendingDone();
            }
        }

        private void CopyUnderlyingToOut()
        {
            MergeRenderer peer = Peer;
            if (peer == null)
            {
                JLog.Info = "underlying renderer lost!!!";
                return;
            }
            // An unaccessed peer is logged, and nothing is copied.
            if (!peer.IsAccessed())
            {
                JLog.Error = "underlying data is not accessed!!!";
                return;
            }
            Size size = peer.Size;
            if (size.Width <= 0 || peer.Size.Height <= 0)
            {
                return;
            }
            IRenderer renderer = peer.In as IRenderer;
            ImageType imageTypeOut = renderer.ImageTypeOut;
            if (imageTypeOut != ImageType.IntRGB && imageTypeOut != ImageType.IntARGB)
            {
                throw new InvalidOperationException($"ImageType({imageTypeOut}) != IntRGB");
            }
            // Out is shaped from the peer's input at the peer's size and composed, then the peer's
            // pixels are copied into it element for element.
            CreateOut(peer.In, peer.Size, true);
            ArrayFactory.Copy(peer.Pixels, Out.Pixels, peer.Pixels.Length);
        }

        private void WaitForBlending()
        {
            // The flag keeps Access and DeAccess balanced: repeated waits access once, and
            // BlendingDone deaccesses only after a wait.
            if (!waitingToBeBlended)
            {
                Access();
                waitingToBeBlended = true;
            }
        }

        private void BlendingDone()
        {
            if (waitingToBeBlended)
            {
                DeAccess();
                waitingToBeBlended = false;
            }
        }

        public override void DeCompose()
        {
            if (waitingToBeBlended)
            {
                JLog.Info = "still waiting to be blended";
                BlendingDone();
            }
            base.DeCompose();
        }

        protected override void Dispose(bool disposing)
        {
            if (waitingToBeBlended)
            {
                JLog.Info = "still waiting to be blended";
                BlendingDone();
            }
            if (disposing)
            {
                // Only a Trash entry that still points at this renderer is removed, so a key
                // already taken by another renderer is left alone.
                if (PeerKey != null && ReferenceEquals(Trash.Get(PeerKey), this))
                {
                    Trash.Remove(PeerKey);
                }
                if (peer != null)
                {
                    // Clearing the peer's link makes the peer park itself under its own key again,
                    // ready to pair with another renderer.
                    peer.Peer = null;
                    peer = null;
                }
            }
            base.Dispose(disposing);
        }

        protected IBlendModel blendModel;
        private TimeStamp blendState;

        /// <summary>
        /// The view area takes precedence over the node id; with neither, no pairing is possible.
        /// </summary>
        private object PeerKey
        {
            get
            {
                if (viewArea != null)
                {
                    return viewArea;
                }
                if (NodeId != Guid.Empty)
                {
                    return NodeId;
                }
                return null;
            }
        }

        protected MergeRenderer Peer
        {
            get
            {
                if (!Trash.Enabled)
                {
                    JLog.Error = "Trash mechanism is not enabled";
                }
                if (IsDisposed)
                {
                    JLog.Error = "Trying to obtain the peer of a disposed renderer.";
                    return null;
                }
                if (peer != null)
                {
                    // A disposed peer or one with the same role is dropped, as is a peer that has
                    // since linked to another renderer.
                    if (peer.IsDisposed || peer.underlying == underlying)
                    {
                        peer = null;
                    }
                    else
                    {
                        MergeRenderer mr = peer.peer;
                        if (mr != null && !ReferenceEquals(mr, this))
                        {
                            peer.peer = null;
                            peer = null;
                        }
                    }
                }
                if (peer == null && PeerKey != null)
                {
                    // The stored renderer is taken out of Trash. If it can't pair (disposed, this
                    // very renderer, or the same role), this renderer takes the slot instead;
                    // otherwise the two are linked.
                    if (Trash.Remove(PeerKey) is MergeRenderer present)
                    {
                        if (present.IsDisposed || ReferenceEquals(present, this) || present.underlying == underlying)
                        {
                            Trash.Put(PeerKey, this, 7);
                        }
                        else
                        {
                            Peer = present;
                        }
                    }
                    else
                    {
                        Trash.Put(PeerKey, this, 7);
                    }
                }
                else if (peer == null && PeerKey == null)
                {
                    JLog.Info = "This should not happen.(peer == null) && (PeerKey == null)";
                }
                return peer;
            }
            set
            {
                if (IsDisposed)
                {
                    JLog.Error = "Trying to set the peer of a disposed renderer.";
                }
                if (!ReferenceEquals(peer, value))
                {
                    // The field is set before calling peer.Peer = this, which ends the recursion:
                    // on the second call the values are already equal.
                    peer = value;
                    if (peer != null)
                    {
                        peer.Peer = this;
                    }
                    else if (PeerKey != null)
                    {
                        Trash.Put(PeerKey, this, 7);
                    }
                }
            }
        }

        private IGrid viewArea;
        private MergeRenderer peer;
        private bool underlying;
        private bool waitingToBeBlended;
        private bool isTransparentSuperimposed;

        public override Size Size
        {
            get
            {
                RectangleF roi = ROI;
                // ROI sides are rounded to whole pixels; for example, 511.6 by 300.2 gives 512 by
                // 300.
                return new Size((int)Math.Round(roi.Width), (int)Math.Round(ROI.Height));
            }
        }

        public override float CellSizeRatio
        {
            get
            {
                // The ratio comes from the output of the input's renderer, and is 1 while that
                // output does not exist yet.
                IPixMap pixmap = (In as IRenderer).Out;
                if (pixmap != null)
                {
                    return pixmap.CellSizeRatio;
                }
                else
                {
                    JLog.Info = "CellSizeRatio unknown because input is NOT composed.";
                    return 1f;
                }
            }
        }
    }
}
