/*
 * Bundles the display settings of one image into nine submodels: transformation, LUT, modality
 * LUT, filter, mixing, graphics, shutters, blending and scene. Each getter creates a default
 * submodel on first read under a lock. Each setter disposes the submodel it replaces, subscribes
 * AspectChanged to the new one and raises a change tagged with that submodel's aspect bit;
 * AspectChanged forwards a submodel's own changes with a matching bit, and Collapse merges queued
 * aspect arguments into one. Access and DeAccess keep a use count, so Dispose(true) on a model
 * still in use waits for the last DeAccess. Equality and hashing rest on the lazily built UID.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using System;
    using System.Collections.Generic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Pm = Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
    using Model.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Model.Scene;
    using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;

    ///<summary>Model for management of a image.</summary>
    public class PresentationModel :
        AbstractModel,
        IPresentationModel
    {

        ///<inherit/>
        public static PresentationModel Default { get { return new Zentevik.EvvaVex.Private.Viewing.Display.Model.PresentationModel(); } }

        ///<inherit/>
        public virtual object PipelineCookie
        {
            // An auto property not read anywhere in this class; it returns whatever a caller
            // stored.
            get;
            set;
        }

        ///<inherit/>
        public virtual string UID
        {
            get
            {
                // The UID is built on first read and cached in uid, so changing Resource
                // afterwards does not change it.
                if (uid==null)
                {
                    if (Resource!=null)
                    {
                        if (Resource is IUID)
                        {
                            // Example: a resource implementing IUID with UID "A" gives
                            // "PresentationModelA"; a subclass gets its own type name as the
                            // prefix.
                            uid = GetType().Name + ((IUID) Resource).UID;
                        }
                        else
                        {
                            uid = GetType().Name + Utils.Id(Resource);
                        }
                    }
                    else
                    {
                        // Calls the base hash rather than the override below, which reads UID
                        // itself and would recurse.
                        uid = GetType().Name + base.GetHashCode();
                    }
                }
                return uid;
            }
        }

        /// <summary>
        /// Graphics submodel, aspect bit 2; it shares the IGfxModel type with Shutters, which uses
        /// bit 4.
        /// </summary>
        public virtual IGfxModel Gfx
        {
            get
            {
                // The lock makes the null check and creation one step, so two threads reading at
                // once cannot both create a default.
                lock (this)
                {
                    if (gfx==null)
                    {
                        // The default goes through the setter so it is subscribed; the setter's
                        // NotifyChange runs while State is Ignore, and State is then set to
                        // Enabled.
                        State = NotifierState.Ignore;
                        Gfx = new GfxModel();
                        State = NotifierState.Enabled;
                    }
                    return gfx;
                }
            }
            set
            {
                // Assigning the reference already held does nothing, so it is neither disposed nor
                // notified again.
                if (!ReferenceEquals(gfx, value))
                {
                    if (gfx!=null)
                    {
                        // Unsubscribing before Dispose keeps changes the old submodel raises while
                        // disposing from being forwarded.
                        gfx.Change-=AspectChanged;
                        // The presentation model owns its submodels: a replaced one is disposed,
                        // so a caller must not keep using an object after assigning another in its
                        // place.
                        gfx.Dispose();
                    }

                    gfx=value;

                    if (gfx!=null)
                    {
                        gfx.Change+=AspectChanged;
                    }
                    // Aspect bits in use: 1 LUT, 2 graphics, 4 shutters, 8 filter, 16
                    // transformation, 32 scene, 64 blending, 128 modality LUT, 256 mixing; a
                    // setter and AspectChanged give one submodel the same bit, except that
                    // graphics and shutters changes are forwarded as 6.
                    NotifyChange(new AspectArgs(2));
                }
            }
        }

        public virtual IGfxModel Shutters
        {
            get
            {
                lock(this)
                {
                    if (shutters==null)
                    {
                        State=NotifierState.Ignore;
                        Shutters = new GfxModel();
                        State = NotifierState.Enabled;
                    }

                    return shutters;
                }
            }
            set
            {
                if (!ReferenceEquals(shutters,value))
                {
                    if (shutters!=null)
                    {
                        shutters.Change-=AspectChanged;
                        shutters.Dispose();
                    }

                    shutters=value;

                    if (shutters!=null)
                    {
                        shutters.Change+=AspectChanged;
                    }

                    // Assigning null also notifies, so clearing the shutters is reported under bit
                    // 4.
                    NotifyChange(new AspectArgs(4));
                }
            }
        }

        public virtual ITransformationModel Transformation
        {
            get
            {
                lock (this)
                {
                    if (transformation==null)
                    {
                        State=NotifierState.Ignore;
                        // Same lazy pattern as Gfx, with the transformation default taken from
                        // TransformationModel.Default.
                        Transformation = Zentevik.EvvaVex.Private.Viewing.Display.Model.TransformationModel.Default;
                        State=NotifierState.Enabled;
                    }
                    return transformation;
                }
            }
            set
            {
                if (!ReferenceEquals(transformation, value))
                {
                    if (transformation!=null)
                    {
                        transformation.Change-=AspectChanged;
                        transformation.Dispose();
                    }

                    transformation=value;

                    if (transformation!=null)
                    {
                        transformation.Change+=AspectChanged;
                    }

                    NotifyChange(new AspectArgs(16));
                }
            }
        }

        public virtual ILutModel Lut
        {
            get
            {
                lock (this)
                {
                    if (lut==null)
                    {
                        State=NotifierState.Ignore;
                        Lut = LutModel.Default;
                        State=NotifierState.Enabled;
                    }

                    return lut;
                }
            }
            set
            {
                if (!ReferenceEquals(lut, value))
                {
                    if (lut!=null)
                    {
                        lut.Change-=AspectChanged;
                        lut.Dispose();
                    }

                    lut=value;

                    if (lut!=null)
                    {
                        lut.Change+=AspectChanged;
                    }

                    NotifyChange(new AspectArgs(1));
                }
            }
        }

        public virtual IModalityLutModel ModalityLut
        {
            get
            {
                lock (this)
                {
                    if (modalityLut==null)
                    {
                        State=NotifierState.Ignore;
                        ModalityLut = ModalityLutModel.Default;
                        State=NotifierState.Enabled;
                    }

                    return modalityLut;
                }
            }
            set
            {
                if (!ReferenceEquals(modalityLut, value))
                {
                    if (modalityLut!=null)
                    {
                        modalityLut.Change-=AspectChanged;
                        modalityLut.Dispose();
                    }

                    modalityLut=value;

                    if (modalityLut!=null)
                    {
                        modalityLut.Change+=AspectChanged;
                    }

                    NotifyChange(new AspectArgs(128));
                }
            }
        }

        public virtual IFilterModel Filter
        {
            get
            {
                lock (this)
                {
                    if (filter==null)
                    {
                        State=NotifierState.Ignore;
                        // The filter default is a new SpatialEnhancementModel with zero gain and
                        // an empty kernel size.
                        Filter = SpatialEnhancementModel.Empty;
                        State=NotifierState.Enabled;
                    }

                    return filter;
                }
            }
            set
            {
                if (!ReferenceEquals(filter, value))
                {
                    if (filter!=null)
                    {
                        filter.Change-=AspectChanged;
                        filter.Dispose();
                    }

                    filter=value;

                    if (filter!=null)
                    {
                        filter.Change+=AspectChanged;
                    }

                    NotifyChange(new AspectArgs(8));
                }
            }
        }

        public virtual IMixingModel Mixing
        {
            get
            {
                lock(this)
                {
                    if (mixing==null)
                    {
                        State=NotifierState.Ignore;
                        // The mixing default is a new MixingModel without mask UIDs, which reports
                        // IsEmpty.
                        Mixing = MixingModel.Empty;
                        State=NotifierState.Enabled;
                    }

                    return mixing;
                }
            }
            set
            {
                if (!ReferenceEquals(mixing, value))
                {
                    if (mixing!=null)
                    {
                        mixing.Change-=AspectChanged;
                        mixing.Dispose();
                    }

                    mixing=value;

                    if (mixing!=null)
                    {
                        mixing.Change+=AspectChanged;
                    }

                    NotifyChange(new AspectArgs(256));
                }
            }
        }

        public virtual ISceneModel Scene
        {
            get
            {
                lock(this)
                {
                    if (scene==null)
                    {
                        State=NotifierState.Ignore;
                        Scene = SceneModel.Empty;
                        State=NotifierState.Enabled;
                    }

                    return scene;
                }
            }
            set
            {
                if (!ReferenceEquals(scene, value))
                {
                    if (scene!=null)
                    {
                        scene.Change-=AspectChanged;
                        scene.Dispose();
                    }

                    scene=value;

                    if (scene!=null)
                    {
                        scene.Change+=AspectChanged;
                    }

                    NotifyChange(new AspectArgs(32));
                }
            }
        }

        public virtual IBlendModel Blending
        {
            get
            {
                lock(this)
                {
                    if (blending==null)
                    {
                        State=NotifierState.Ignore;
                        Blending = BlendModel.Empty;
                        State=NotifierState.Enabled;
                    }

                    return blending;
                }
            }
            set
            {
                if (!ReferenceEquals(blending, value))
                {
                    if (blending!=null)
                    {
                        blending.Change-=AspectChanged;
                        blending.Dispose();
                    }

                    blending=value;

                    if (blending!=null)
                    {
                        blending.Change+=AspectChanged;
                    }

                    NotifyChange(new AspectArgs(64));
                }
            }
        }

        /// <summary>
        /// Backing fields are protected internal; writing them directly, as Reset and DeepClone do,
        /// skips the subscribe, dispose and notify work of the setters.
        /// </summary>
        protected internal ITransformationModel transformation;
        protected internal ILutModel lut;
        protected internal IModalityLutModel modalityLut;
        protected internal IFilterModel filter;
        protected internal IMixingModel mixing;
        protected internal IGfxModel gfx;
        protected internal IGfxModel shutters;
        protected internal IBlendModel blending;
        protected internal ISceneModel scene;

        ///<inherit />
        protected string uid;

        /// <summary>
        /// Number of Access calls not yet matched by DeAccess; it never goes below zero.
        /// </summary>
        private int accessCount;
        /// <summary>
        /// Set when Dispose(true) arrives while the model is accessed; DeAccess then disposes once
        /// the count reaches zero.
        /// </summary>
        protected bool delayedDispose;

        ///<summary>Reacts on aspect change and extend notification with reason.</summary>
        ///<param name="sender">Emitter of notification.</param>
        ///<param name="arg">Argument of notification.</param>
        private void AspectChanged(object sender, object arg)
        {
            // Starts empty, so a sender of a type not listed below raises nothing.
            AspectArgs reason = AspectArgs.Empty;

            if (sender is ITransformationModel)
            {
                reason = new AspectArgs(16);
            }
            else if (sender is IModalityLutModel)
            {
                // Tested before ILutModel: ModalityLutModel derives from LutModel, so with the
                // order reversed a modality LUT change could be reported with bit 1 instead of
                // 128.
                reason = new AspectArgs(128);
            }
            else if (sender is ILutModel)
            {
                reason = new AspectArgs(1);
            }
            else if (sender is IFilterModel)
            {
                reason = new AspectArgs(8);
            }
            else if (sender is IMixingModel)
            {
                reason = new AspectArgs(256);
            }
            else if (sender is IGfxModel)
            {
                // 6 is 2 plus 4: graphics and shutters are both IGfxModel, so a change from either
                // is reported as both aspects.
                reason = new AspectArgs(6);
            }
            else if (sender is IBlendModel)
            {
                reason = new AspectArgs(64);
            }
            else if(sender is ISceneModel)
            {
                reason = new AspectArgs(32);
            }

            if (!reason.IsEmpty)
            {
                NotifyChange(reason);
            }
        }

        /// <summary>Constructor</summary>
        /// <since>1.0.9.1</since> 
        public PresentationModel()
        {
        }

        /// <summary>
        /// Each non-null submodel is copied through DeepClone so that the new model shares no state
        /// with the template.
        /// </summary>
        public PresentationModel(IPresentationModel template)
        {
            // On a PresentationModel template each getter read creates a missing submodel there
            // first, so that default is what gets cloned.
            if (template.Transformation!=null)
            {
                Transformation = (ITransformationModel)template.Transformation.DeepClone();
            }
            if (template.Lut!=null)
            {
                Lut = (ILutModel)template.Lut.DeepClone();
            }
            if (template.Filter != null)
            {
                Filter = (IFilterModel)template.Filter.DeepClone();
            }
            if (template.Mixing != null)
            {
                Mixing = (IMixingModel)template.Mixing.DeepClone();
            }
            if (template.Gfx != null)
            {
                Gfx = (IGfxModel)template.Gfx.DeepClone();
            }
            if (template.Shutters != null)
            {
                Shutters = (IGfxModel)template.Shutters.DeepClone();
            }
            if (template.Blending != null)
            {
                Blending = (IBlendModel)template.Blending.DeepClone();
            }
            if (template.Scene != null)
            {
                Scene = (ISceneModel)template.Scene.DeepClone();
            }
            if (template.ModalityLut != null)
            {
                ModalityLut = (IModalityLutModel)template.ModalityLut.DeepClone();
            }
        }

        /// <summary>Resets all containing models to empty models.</summary>
        /// <incompatibilitie>Optimsation in Viewing box not compliant:
        /// Default initialisation is made firsthand without Reset being called, but is defined according to image content.</incompatibilitie>
        public override void Reset()
        {
            //Force setting to nul to be sure types are as simple as possible
            filter=null;
            // Cleared fields raise nothing one by one; the single notification below covers them,
            // and the next getter read of a cleared field creates a fresh default.
            gfx=null;
            shutters=null;
            blending=null;
            transformation=null;
            lut=null;
            scene=null;

            // 255 is 1+2+4+8+16+32+64+128, the bits of every aspect except mixing's 256.
            NotifyChange(new AspectArgs(255));
        }

        ///<summary>Access to an instance of <see cref="ViewingModel"/>. Access the model also <b>implies</b> that
        /// the last <see cref="DeAccess"/>(=0) <b>implies</b> an dispose of the bag.</summary>
        ///<incompatibilitie>None</incompatibilitie>
        public virtual void Access()
        {
            lock (this)
            {
                // Increments under the same lock that DeAccess and Dispose take, so the count and
                // the delayed flag change together.
                accessCount++;
            }
        }

        ///<summary>De-Access, see IPipelineBag.Access</summary>
        ///<incompatibilitie>None</incompatibilitie>
        public virtual void DeAccess()
        {
            lock (this)
            {
                // A DeAccess at zero is ignored rather than driving the count negative.
                if (accessCount>0)
                {
                    accessCount--;
                }

                //If the count becomes zero and the delayed disposing flag is on, dispose
                if ((delayedDispose) && (!IsAccessed()))
                {
                    // Cleared before Dispose(true) so that call runs the clean-up instead of
                    // deferring again; the lock is reentrant, so Dispose taking it again here does
                    // not block.
                    delayedDispose=false;
                    Dispose(true);
                }
            }
        }

        ///<summary>Check if bag in ise.</summary>
        ///<incompatibilitie>None</incompatibilitie>
        public virtual bool IsAccessed()
        {
            lock (this)
            {
                return accessCount>0;
            }
        }

        ///<inherit/>
        public override object DeepClone()
        {
            // The copy from base.DeepClone can share this model's submodel references and access
            // state, which the lines below replace.
            PresentationModel clone = (PresentationModel)base.DeepClone();

            // A clone starts unaccessed, so its own disposal is not held back by this model's
            // users.
            clone.accessCount = 0;
            clone.delayedDispose = false;

            // The shared references are dropped so the setters below do not dispose this model's
            // submodels.
            clone.transformation = null;
            clone.lut = null;
            clone.modalityLut = null;
            clone.filter = null;
            clone.mixing = null;
            clone.gfx = null;
            clone.shutters = null;
            clone.blending = null;
            clone.scene = null;

            //Recursive work on individual submodels
            if (transformation!= null)
            {
                // Going through the setter subscribes the clone to its own copy of the submodel.
                clone.Transformation = (ITransformationModel)transformation.DeepClone();
            }
            if (lut!= null)
            {
                clone.Lut = (ILutModel)lut.DeepClone();
            }
            if (modalityLut != null)
            {
                clone.ModalityLut = (IModalityLutModel)modalityLut.DeepClone();
            }
            if (filter!= null)
            {
                clone.Filter = (IFilterModel)filter.DeepClone();
            }
            if (mixing != null)
            {
                clone.Mixing = (IMixingModel)mixing.DeepClone();
            }
            if (gfx!=null)
            {
                clone.Gfx = (IGfxModel)gfx.DeepClone();
            }
            if (shutters != null)
            {
                clone.Shutters = (IGfxModel)shutters.DeepClone();
            }
            if (blending != null)
            {
                clone.Blending = (IBlendModel)blending.DeepClone();
            }
            if (scene != null)
            {
                clone.Scene = (ISceneModel)scene.DeepClone();
            }

            return clone;
        }

        /// <summary>Disposes the object</summary>
        /// <param name="disposing"><b>True</b> if the object is actually being Disposed, <b>False</b> if the destructor
        /// is being called</param>
        /// <since>1.0.7</since>
        protected override void Dispose(bool disposing)
        {
            // On the finalizer path an accessed model is only logged; cleanup still runs, because
            // deferral happens only when disposing is true.
            if (!disposing)
            {
                if (IsAccessed())
                {
                    //This indicate the object is not disposed properly
                    JLog.Error = "Finalizing accessed presentationModel";
                }
            }

            lock (this)
            {
                //Due to concusion, the ReaderBag must never be disposed if used
                if ((disposing) && (IsAccessed()))
                {
                    // Example: after two Access calls, Dispose(true) sets this flag and returns;
                    // the second DeAccess brings the count to 0 and disposes.
                    delayedDispose=true;
                    return;
                }

                //Ignore all aspect change during destruction
                Disposing=true;

                //Starts clean-up
                Transformation=null;
                // Each null assignment goes through the setter, which unsubscribes and disposes
                // the current submodel; a submodel never created stays null and no default is
                // made.
                Lut=null;
                ModalityLut=null;
                Filter=null;
                Mixing=null;
                Gfx=null;
                Shutters=null;
                Blending=null;
                Scene=null;

                // The base disposal runs last, after all submodels are released.
                base.Dispose(disposing);
            }
        }

        /// <summary>Collapses a list of model into a single one.</summary>
        /// <param name="argumentList"> list of models subjected to collapsing.</param>
        /// <param name="argument"> model to be collapsed.</param>
        /// <since>1.0.9.0</since>
        protected override void Collapse(List<object> argumentList, object argument)
        {
            // Scanning from the end merges the new argument into the most recent AspectArgs
            // already queued, so several aspect changes become one notification. Example: queue
            // [AspectArgs(1)] and argument AspectArgs(16) give the entry Add(16), and nothing new
            // is queued.
            bool done = false;
            for (int i = argumentList.Count-1; i >= 0; i--)
            {
                if (argument is AspectArgs)
                {
                    if (argumentList[i] is AspectArgs)
                    {
                        AspectArgs args = (AspectArgs)argumentList[i];
                        args.Add((AspectArgs)argument);
                        // Written back so the list holds the result of Add.
                        argumentList[i] = args;
                        done = true;

                        JLog.Info = "Collapsed:" + Utils.Id(argument);
                        break;
                    }
                }
            }
            // An argument that is not AspectArgs, or a queue holding no AspectArgs, goes to the
            // base Collapse.
            if (!done)
            {
                base.Collapse(argumentList, argument);
            }
        }

        ///<inheritdoc />
        public override bool Equals(object obj)
        {
            // Two PresentationModels are equal when their UIDs match, for example two models built
            // over the same IUID resource; reading UID builds it if needed.
            return (obj is PresentationModel) && Compare.Equals(((PresentationModel)obj).UID, this.UID);
        }

        ///<inheritdoc />
        public override int GetHashCode()
        {
            // Matches Equals since both use UID; as UID is cached, the hash stays stable while the
            // model sits in a hash set.
            return UID.GetHashCode();
        }
    }
}
