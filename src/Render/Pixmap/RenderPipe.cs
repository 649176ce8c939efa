/*
 * Chains renderers into a single renderer whose Out holds the last (output-end) renderer, each
 * renderer reaching its predecessor through In, so the whole chain is walked by following In from
 * Out until a non-renderer input is met. Most members forward to the last renderer, whose
 * AbstractRenderer logic recurses inward (matrix, ROI, validity, composition), while In and
 * ImageTypeIn go to the first (input-end) renderer found by GetFirstRenderer. Init must run before
 * composing: parameters first, then SetMatrix, then ROI, because each renderer's input ROI is
 * derived from the matrix it applied. AddLast appends renderers and resets the cached renderer
 * list.
 */
using System;
using System.Drawing;
using System.Text;
using System.Collections.Generic;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Log = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog;
using Msg = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.Msg;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    // ==========================================================================================================
    // ==========================================================================================================
    /// <summary>
    /// This RenderPipe is nothing more then glue between the different pixmap renderers. With its Add methode you can
    /// add renderers. Because the renderer is based on IPixMap, IConsolidate and IGrid it is also a renderer itself (pipe line in a pipe line).
    /// IPixMap gives you accsess to the final image, IConsolidate is to change the settings (zoom, pan and rotation) and
    /// IGrid to acces the informations of the final image.
    /// </summary>
    [Serializable]
    public class RenderPipe : AbstractRenderer, IBlit
    {
        // ----------------------------------------------------------------------
        // all renderers (out to in) that are in the RenderPipe
        // ----------------------------------------------------------------------
        private IList<IRenderer> renderers;
        /// <summary>
        /// Gets all renderers of the RenderPipe (out to In)
        /// </summary>
        public IList<IRenderer> Renderers
        {
            // Builds the list once from Out, following In while it is an IRenderer; for a pipe
            // built from OrientationRenderer + SizeRenderer the list is [SizeRenderer,
            // OrientationRenderer], index 0 being the output end.
            get
            {
                // The cached list is reset only in AddLast, so it reflects the chain as of the
                // first request after the last AddLast.
                if (renderers == null)
                {
                    renderers = new List<IRenderer>();
                    for (IRenderer renderer = Out as IRenderer; renderer != null; renderer = renderer.In as IRenderer)
                    {
                        renderers.Add(renderer);
                    }
                }
                return renderers;
            }

        }
        /// <summary>
        /// Gets all the renderer types of the RenderPipe (out to In)
        /// This only should be used for logging and debugging porpose
        /// </summary>
        public IList<Type> RendererTypes
        {
            // Index-aligned with Renderers, so entry 0 is the type of the output-end renderer.
            get
            {
                IList<IRenderer> renderers = Renderers;
                List<Type> rendererTypes = new List<Type>();
                for (int i = 0; i < renderers.Count; i++)
                {
                    rendererTypes.Add(renderers[i].GetType());
                }
                return rendererTypes;
            }
        }


        // ==========================================================================================================
        // ==========================================================================================================
        override public IPixMap In
        {
            // Reports the pipe's input as the input of its first renderer; null when the pipe has
            // no renderer.
            get
            {
                IRenderer renderer = GetFirstRenderer((IRenderer)Out);
                return (renderer == null) ? null : renderer.In;
            }

            // Hands the new input to the first renderer, whose AbstractRenderer setter wraps a
            // plain pixmap in a SourceRenderer unless that renderer is itself a source renderer.
            set
            {
                IRenderer renderer = GetFirstRenderer((IRenderer)Out);
                if (renderer != null)
                {
                    renderer.In = value;
                }
                else if (value != null)
                {
                    // Setting null on an empty pipe is a no-op, but any real input needs a
                    // renderer to receive it.
                    throw new InvalidOperationException("pipeline not created");
                }
            }
        }
        // ==========================================================================================================
        // before any rendering: setting of zoom matrix and ROI
        // ==========================================================================================================
        public void Init(Object[] parameters, Matrix2D matrix, RectangleF roi)
        {
            // parameters must not be null; null entries are skipped, and each other entry is
            // offered to the renderers through SetParameter.
            for (int i = 0; i < parameters.Length; i++)
            {
                object parameter = parameters[i];
                if (parameter != null)
                {
                    bool recompose = SetParameter(parameter);
                }
            }

            // set orientation and zoom in order to compute the *required* panrect
            SetMatrix(matrix);

            // sets roi and recursively computes ROI for all renderers
            ROI = roi;
        }
        // ==========================================================================================================
        // ==========================================================================================================
        override public Matrix2D SetMatrix(Matrix2D matrix)
        {
            // The last renderer's SetMatrix first recurses to its input, so the source renderer
            // takes its share of the matrix first and each later renderer receives what is left;
            // what comes back here is the part no renderer applied.
            Matrix2D remainder = ((IRenderer)Out).SetMatrix(matrix);

            // A remainder within 0.02 of identity counts as achieved; otherwise the mismatch is
            // only logged and the remainder is still returned.
            if (!remainder.IsIdentity(0.02f))
            {
                //log this matrix, since it cannot be achieved by this pipeline
                Log.Info = "This pipeline is not capable of applying the transformation."
                       + "\nRemainder =\n" + remainder;
            }

            return remainder;
        }
        // ==========================================================================================================
        // ==========================================================================================================
        override public RectangleF ROI
        {
            // The last renderer's ROI setter converts the rectangle into each input's window
            // through ComputeInputROI, so one assignment sets the ROI of every renderer in the
            // chain.
            get { return ((IRenderer)Out).ROI; }
            set { ((IRenderer)Out).ROI = value; }
        }
        // ==========================================================================================================
        /// <summary>
        /// Gets and Sets the window of the last renderer
        /// </summary>
        override public RectangleF WindowOut
        {
            // Forwarded to the last renderer, whose getter falls back to its input's window while
            // its own window is still undefined.
            get { return ((IRenderer)Out).WindowOut; }
            set { ((IRenderer)Out).WindowOut = value; }
        }
        // ==========================================================================================================
        /// <summary>
        /// Gets and sets the Cache mode for the last renderer
        /// </summary>
        override public bool CacheEnabled
        {
            // Reads the last renderer only; the cache flag of inner renderers is not reported
            // here.
            get { return ((IRenderer)Out).CacheEnabled; }
            set
            {
                // The base constructor assigns CacheEnabled before AddLast has run, when Out is
                // still null, so this guard keeps that call from reaching a missing renderer.
                if (Out != null)
                {
                    ((IRenderer)Out).CacheEnabled = value;
                }
            }
        }
        // ==========================================================================================================
        // ==========================================================================================================
        override public ImageType ImageTypeIn
        {
            // Only the first renderer can take the input image type; AbstractRenderer's own setter
            // throws InvalidOperationException, so this works only when that renderer overrides
            // it, and is silently ignored on an empty pipe.
            set
            {
                IRenderer renderer = GetFirstRenderer((IRenderer)Out);
                if (renderer != null)
                {
                    renderer.ImageTypeIn = value;
                }
            }
        }
        // ==========================================================================================================
        // ==========================================================================================================
        override public ImageType ImageTypeOut
        {
            // The last renderer's getter falls back to its input's type while its own is
            // undefined, so this yields the first defined type found walking inward.
            get
            {
                return ((IRenderer)Out).ImageTypeOut;
            }

            set
            {
                IRenderer renderer = (IRenderer)Out;
                renderer.ImageTypeOut = value;
                
            }
        }
        // ==========================================================================================================
        /// <summary>
        /// Determines whether or not Blit can be used for rendering.
        /// </summary>
        public bool Blitable
        {
            // False when the last renderer does not implement IBlit; Compose(RenderEventArgs)
            // relies on this same test.
            get
            {
                IBlit pipe = Out as IBlit;
                return (pipe != null && pipe.Blitable);
            }
        }

        // ==========================================================================================================
        // ==========================================================================================================
        override public bool SetParameter(object parm)
        {
            // Walks from the input end (highest index) toward the output end and stops at the
            // first renderer that returns true; AbstractRenderer.SetParameter always returns
            // false, so renderers that keep that version never end the loop early.
            bool pipeComposed = false;
            IList<IRenderer> tempRendererPipe = Renderers;
            int n = tempRendererPipe.Count;
            for (int i = n - 1; i >= 0 && !pipeComposed; i--)
            {
                pipeComposed = tempRendererPipe[i].SetParameter(parm);
            }
            return pipeComposed;
        }
        // ==========================================================================================================
        // ==========================================================================================================
        override public bool Valid
        {
            // AbstractRenderer.Valid ANDs in its input's validity, so the last renderer's answer
            // is false as soon as any renderer in the chain is invalid.
            get { return ((IRenderer)Out).Valid; }

            // Only invalidation is allowed; validity is restored by Compose on each renderer.
            set
            {
                // only supports the invalidate method
                if (value)
                    throw new ArgumentException("Cannot declare valid!");
                // Marks every renderer invalid, from the output end inward, until an input that is
                // not a renderer ends the walk.
                IRenderer renderer = (IRenderer)Out;
                while (renderer != null)
                {
                    renderer.Valid = false;
                    IPixMap inputPixMap = renderer.In;
                    if (inputPixMap is IRenderer)
                    {
                        renderer = (IRenderer)inputPixMap;
                    }
                    else
                    {
                        renderer = null;
                    }
                }
            }
        }

        // ==========================================================================================================
        // Methods and Constructors
        // ==========================================================================================================
        // ==========================================================================================================
        // Constructors
        // ==========================================================================================================
        public RenderPipe(IRenderer renderer) 
        {
            // Called after the base constructor, so the pipe has no Out until this call; a null
            // renderer leaves the pipe empty.
            AddLast(renderer);
        }
        // ==========================================================================================================
        // ==========================================================================================================
        virtual public void AddLast(IRenderer renderer)
        {
            // renderer may be a single renderer or the last of a chain already joined with the +
            // operator; the whole chain is appended.
            if (renderer != null)
            {
                // Dropping the cached list forces Renderers to rebuild it so it includes the new
                // renderer.
                renderers = null;//since e.g. ((also RenderPipe, but not RasterPipe).Out as ICompose).IsComposed(); causes the full request of all renderers,
                // a pipe certainly should invalidate its renderer list, to make the treatment of its list independent on its ICompose aspect
                IPixMap lastPixMap = Out;
                if (lastPixMap != null)
                {
                    // The previous last renderer becomes the input of the appended chain's first
                    // renderer, so the new renderer takes over as the output end.
                    IRenderer firstRenderer = GetFirstRenderer(renderer);
                    firstRenderer.In = lastPixMap;
                }
                // The renderer must derive from PixMapProcessor, or the cast on the next line
                // throws InvalidCastException; update requests from it are routed to this pipe's
                // UpdateRequested.
                Out = renderer;
                ((PixMapProcessor)renderer).UpdateDelegate = UpdateRequested;
            }
        }
        // ==========================================================================================================
        // FindRenderer will O(n) search for aRenderer
        // Caller is responsible for the correct type casting
        // ==========================================================================================================
        virtual public IRenderer GetRenderer(Type aRenderer)
        {
            // Searches from the output end inward and returns the first match; IsInstanceOfType
            // also matches subclasses and implemented interfaces; null when none matches.
            IRenderer returnRenderer = (IRenderer)Out;
            while (returnRenderer != null && !aRenderer.IsInstanceOfType(returnRenderer))
            {
                IPixMap inputPixMap = returnRenderer.In;
                if (inputPixMap is IRenderer)
                {
                    returnRenderer = (IRenderer)inputPixMap;
                }
                else
                {
                    returnRenderer = null;
                }
            }
            return returnRenderer;
        }
        // ==========================================================================================================
        // ==========================================================================================================
        static private IRenderer GetFirstRenderer(IRenderer sequence)
        {
            // Returns sequence itself when its In is not a renderer, and null only when sequence
            // is null; for SizeRenderer whose In is OrientationRenderer whose In is a plain
            // pixmap, the result is OrientationRenderer.
            IRenderer lastValidRenderer = sequence;
            IRenderer renderer = sequence;
            while (renderer != null)
            {
                IPixMap inputPixMap = renderer.In;
                if (inputPixMap is IRenderer)
                {
                    renderer = lastValidRenderer = (IRenderer)inputPixMap;
                }
                else
                {
                    renderer = null;
                }
            }
            return lastValidRenderer;
        }
        // ==========================================================================================================
        // Overrides of AbstractRenderer
        // ==========================================================================================================
        override public bool IsComposed()
        {
            // The last renderer's check includes its Valid, which covers the whole chain, so the
            // pipe counts as composed only when every renderer is valid and the last Out is
            // composed.
            return ((ICompose)(IRenderer)Out).IsComposed();
        }
        // ============================
        // ============================
        override public void DeCompose()
        {
            // Decomposes every renderer, output end first; AbstractRenderer.DeCompose throws if a
            // renderer is still accessed, which stops the walk there.
            IRenderer renderer = (IRenderer)Out;
            while (renderer != null)
            {
                ((ICompose)renderer).DeCompose();
                IPixMap inputPixMap = renderer.In;
                if (inputPixMap is IRenderer)
                {
                    renderer = (IRenderer)inputPixMap;
                }
                else
                {
                    renderer = null;
                }
            }
        }
        // ============================
        // ============================
        override public void Compose()
        {
            ((ICompose)(IRenderer)Out).Compose();
        }
        // ============================
        // inherited abstract method, the real implementation was done in the Compose method above
        // ============================
        override protected bool Render()
        {
            // Compose is redirected to the last renderer, so the base Compose that would call
            // Render never runs on the pipe itself.
            throw new InvalidOperationException("This method should never be invoked");
        }
        // ==========================================================================================================
        // ==========================================================================================================
        public override void Compose(RenderEventArgs ev)
        {
            // Rendering with event arguments is only possible when the last renderer can blit;
            // otherwise the pipe refuses.
            IBlit blit = Out as IBlit;
            if (blit != null && blit.Blitable)
            {
                blit.Compose(ev);
            }
            else
            {
                // No fallback to the plain Compose path is taken when the pipe is not blitable.
                throw new NotImplementedException("This pipeline is not Blitable");
            }
        }

        // ==========================================================================================================
        // ==========================================================================================================
        public bool IsForeign
        {                                
            get
            {
                // An empty pipe is not foreign; otherwise the pipe is foreign only when none of
                // its renderers is a RasterRenderer.
                IList<IRenderer> renderers = Renderers;
                if (renderers.Count == 0)
                {
                    return false;
                }
                foreach (IRenderer renderer in renderers)
                {
                    if (renderer is RasterRenderer)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        // ==========================================================================================================
        // Only for logging and testing purposes
        // ==========================================================================================================
        public string TerseString
        {
            // One type name per line, output end first, in the same order as RendererTypes.
            get
            {
                StringBuilder log = new StringBuilder();
                IList<Type> renderers = RendererTypes;
                for (int i = 0; i < renderers.Count; i++)
                {
                    log.Append(renderers[i].Name + "\n");
                }
                return log.ToString();
            }
        }
        // ==========================================================================================================
        // Only for logging and testing purposes
        // ==========================================================================================================
        override public string ToString()
        {
            // Dumps each renderer's ToString from the output end inward, and at the end the type
            // and grid size of a non-renderer input.
            StringBuilder log = new StringBuilder();
            log.Append("\n------------------------------------------------------Pipeline State Dump------------------------------------------------------\n");
            IRenderer renderer = (IRenderer)Out;
            while (renderer != null)
            {
                log.Append(renderer + "------------------------------------------------------\n");
                IPixMap inputPixMap = renderer.In;
                if (inputPixMap is IRenderer)
                {
                    renderer = (IRenderer)inputPixMap;
                }
                else
                {
                    // The final input must implement IGrid for its size to be written; a null
                    // input adds nothing.
                    if (inputPixMap != null)
                    {
                        log.Append(inputPixMap.GetType().FullName + "\n"
                          + Msg.Format("Size", ((IGrid)inputPixMap).Size.ToString())
                          + "------------------------------------------------------\n");
                    }
                    renderer = null;
                }
            }
            return log.ToString();
        }
    }
}
