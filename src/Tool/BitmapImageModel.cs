using System;
using System.Collections.Generic;
using System.Drawing;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Codec;
using Zentevik.EvvaVex.Private.Viewing.Display.Model;
using Zentevik.EvvaVex.Private.Viewing.Display.Pixmap;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool {
    /// <summary>
    /// Provides a ImageModel Interface to a Bitmap.
    /// </summary>
    public class BitmapImageModel : ImageModel {
        /// <summary>
        /// Maps each Bitmap to the model that is currently active for it. The dictionary is static
        /// and shared by every instance, and it is guarded by a lock on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<Bitmap, BitmapImageModel> activeModels;
        private Bitmap bitmap;

        /// <summary>
        /// Gets a dictionary of all active image models.
        /// </summary>
        public static Dictionary<Bitmap, BitmapImageModel> ActiveModels {
            get { return activeModels; }
        }

        /// <summary>
        /// Gets or sets the Bitmap.
        /// </summary>
        public Bitmap Image {
            get { return bitmap; }
            set {
                if (!ReferenceEquals(bitmap, value)) {
                    bitmap = value;
                    // Clears the old codec before any new one is made; setting the same bitmap
                    // again is a no-op and keeps the existing resource.
                    Resource = null;
                    if (bitmap != null) {
                        Resource = new ImageCodec(bitmap);
                    }
                }
            }
        }

        ///<summary>
        /// Gets the image pixmap.
        ///</summary>
        protected override IPixMap PixMap {
            get {
                if (pixmap == null) {
                    // The pixmap is built lazily from the codec of the current bitmap, so Resource
                    // must not be null when it is first read.
                    pixmap = new ImagePixMap((ICodec)Resource);
                }
                return pixmap;
            }
        }

        /// <summary>
        /// Gets a unique id for the shared model.
        /// </summary>
        public override String UID {
            get {
                if (uid == null) {
                    if (Image != null) {
                        // The UID is based on the bitmap's identity, so models for the same bitmap
                        // share an id. It is computed once and not recomputed if Image changes
                        // later.
                        uid = GetType().Name + Utils.Id(Image);
                    } else {
                        uid = base.UID;
                    }
                }
                return uid;
            }
        }

        static BitmapImageModel() {
            activeModels = new Dictionary<Bitmap, BitmapImageModel>();
        }

        /// <summary>
        /// If a model for the passed image already exists then the shared instance is returned.
        /// Otherwise, a new instance is created.
        /// </summary>
        /// <param name="aBitmap">the Bitmap instance</param>
        /// <returns>the image model</returns>
        public static BitmapImageModel Create(Bitmap aBitmap) {
            BitmapImageModel model;
            // A null bitmap makes TryGetValue throw. An inactive model is not registered, so each
            // call returns a new instance until that model is activated.
            lock (activeModels) {
                activeModels.TryGetValue(aBitmap, out model);
            }
            if (model != null) {
                return model;
            }
            return new BitmapImageModel(aBitmap);
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="aBitmap">the Bitmap</param>
        private BitmapImageModel(Bitmap aBitmap) {
            Image = aBitmap;
            // Reading PixMap here builds the pixmap from the bitmap that was just set.
            Init(PixMap, ImageType.Undefined);
        }

        /// <summary>
        /// Activates the instance by registering it in the shared models dictionary,
        /// if there is no instance sharing this resource already.
        /// </summary>
        public override void Activate() {
            lock (this) {
                if (!IsActive()) {
                    // Only the first activation registers this model, replacing any earlier model
                    // registered for the same bitmap.
                    lock (activeModels) {
                        activeModels[bitmap] = this;
                    }
                }
                base.Activate();
            }
        }

        /// <summary>
        /// Deactivates and unregisters this instance if this is the last instance sharing the resource.
        /// </summary>
        public override void DeActivate() {
            lock (this) {
                base.DeActivate();
                // The model is unregistered only when base.DeActivate leaves it inactive.
                if (!IsActive()) {
                    lock (activeModels) {
                        activeModels.Remove(bitmap);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes previously allocated resources.
        /// Does nothing when called subsequent times.
        /// Will be called implicitly by the Finalizer if not done explicitly before.
        /// </summary>
        /// <param name="disposing">true when called explicitly, false when called implicitly by the Finalizer</param>
        protected override void Dispose(bool disposing) {
            // Setting Image to null drops the codec before the base class disposes.
            Image = null;
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates and returns a clone of this instance.
        /// </summary>
        /// <returns>the clone</returns>
        public override Object Clone() {
            return DeepClone();
        }

        /// <summary>
        /// Creates and returns a clone of this instance that has no shared elements.
        /// </summary>
        /// <returns>the clone</returns>
        public override Object DeepClone() {
            // The deep clone returns the registered shared model for the bitmap if there is one,
            // so it may be an existing instance rather than a new copy.
            return Create(Image);
        }
    }
}
