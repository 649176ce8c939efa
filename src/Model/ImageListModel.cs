/*
 * Presents a list of image models as if it were one image: nearly every image, pixel-map, grid and
 * plane property reads from or writes to the list's currently selected item, and falls back to a
 * fixed default when nothing is selected. SelectedItem and SelectedIndex come from the generic
 * one-of-list base, so changing the selection changes every value read here without copying
 * anything. Access and DeAccess are the exception: they walk every item rather than only the
 * selected one, while IsAccessed reports on the selection alone. Initialisation and per-pixel
 * indexing throw, so pixel data can only be set up on the individual image models.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
    using System;
    using System.Drawing;

    using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants; 
    using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
    using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;


    public class ImageListModel : OneOfListModel<IImageModel>, IImageListModel
    {
        #region IUID

        public string UID
        {
            get
            {
                // SelectedItem is read once into a local so the null check and the member access
                // use the same item even if the selection changes in between; the same pattern
                // repeats in each delegating member below.
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.UID;
                // With no selection the list offers no identifier of its own, so callers must
                // handle null.
                return null;
            }
        }

        #endregion
        #region IFrameOfReference

        public virtual string FrameOfReferenceUid
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.FrameOfReferenceUid;
                return null;
            }
        }

        #endregion
        #region IModel

        /// <summary> The resource object of this model. </summary>
        public override object Resource
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.Resource;
                return null;
            }
        }

        #endregion
        #region IImageModel

        /// <summary>
        /// Returns ImageType.Undefined rather than null when nothing is selected, since an enum
        /// value cannot be null.
        /// </summary>
        public virtual ImageType ImageType
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.ImageType;
                return ImageType.Undefined;
            }
        }

        #endregion
        #region IName 

        /// <summary> This name could be used as an index in OneOfListModel. </summary>
        public override string Name
        {
            get
            {
                // The selected image's name hides any name stored on the list itself; base.Name
                // only shows through when nothing is selected.
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.Name;
                return base.Name;
            }
            set
            {
                // Writes only the list's own name, never the selected image's, so after setting it
                // the getter still returns the selected image's name until no item is selected.
                base.Name = value;
            }
        }

        #endregion
        #region IPixMap

        public virtual Array Pixels
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.Pixels;
                return null;
            }
        }

        public virtual object Texture
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.Texture;
                return null;
            }
        }

        public virtual Array GrabPixels
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.GrabPixels;
                return null;
            }
        }

        public virtual object GrabTexture
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.GrabTexture;
                return null;
            }
        }

        public virtual Size Size
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.Size;
                return Size.Empty;
            }
            set
            {
                // With no selection the assigned size is dropped silently: no exception is thrown,
                // and the getter keeps returning Size.Empty.
                IImageModel model = SelectedItem;
                if (model != null)
                    model.Size = value;
            }
        }

        /// <summary>
        /// Zero stands for no selected image in this and the next three counts, so any computation
        /// that divides by one of them must check for a selection first.
        /// </summary>
        public virtual int BitsStored
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.BitsStored;
                return 0;
            }
        }

        public virtual int BitsAllocated
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.BitsAllocated;
                return 0;
            }
        }

        public virtual int SampleDepth
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.SampleDepth;
                return 0;
            }
        }

        public virtual int NrOfSamples
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.NrOfSamples;
                return 0;
            }
        }

        public virtual SampleMode SampleMode
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.SampleMode;
                // Packed is returned when nothing is selected, so by this value alone it cannot be
                // told apart from a selected image that really is packed.
                return SampleMode.Packed;
            }
        }

        #endregion
        #region IImageModel

        public Rectangle RegionOfInterest
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.RegionOfInterest;
                return Rectangle.Empty;
            }
            set
            {
                // As with Size, an assignment with no selection is discarded and the getter keeps
                // returning Rectangle.Empty.
                IImageModel model = SelectedItem;
                if (model != null)
                    model.RegionOfInterest = value;
            }
        }

        #endregion
        #region IGrid

        public virtual float CellWidth
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.CellWidth;
                return 0f;
            }
            set
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    model.CellWidth = value;
            }
        }

        public virtual float CellHeight
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.CellHeight;
                return 0f;
            }
        }

        public virtual float CellSizeRatio
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.CellSizeRatio;
                // Unlike the other grid values, the ratio falls back to 1 rather than 0 when
                // nothing is selected.
                return 1f;
            }
            set
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    model.CellSizeRatio = value;
            }
        }

        #endregion
        #region IImagePlane

        public virtual float Thickness
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.Thickness;
                return 0f;
            }
        }

        public virtual Basic.Geom.Point3F Origin
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.Origin;
                // Point3F.Undefined is the shared fallback for Origin, AxisX and AxisY alike.
                return Basic.Geom.Point3F.Undefined;
            }
        }

        public virtual Basic.Geom.Point3F AxisX
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.AxisX;
                return Basic.Geom.Point3F.Undefined;
            }
        }

        public virtual Basic.Geom.Point3F AxisY
        {
            get
            {
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.AxisY;
                return Basic.Geom.Point3F.Undefined;
            }
        }

        #endregion
        #region IOneOfListModel

        public override void Reset()
        {
            // Moves the selection back to the first item and then sends one change notification
            // with a null argument, so observers re-read the delegated values; the items
            // themselves are not reset.
            SelectedIndex = 0;
            NotifyChange(null);
        }

        public override string ToString()
        {
            object selected = SelectedItem;
            string count = Convert.ToString(this.Count);
            // For a list of 3 images this yields the list's Utils.Id, then "[ 3 images. ]", a
            // newline, and "selected: " followed by the Utils.Id of the selected item.
            return Utils.Id(this) + "[ " + count + " images. ]\n" + "selected: " + Utils.Id(selected);
        }

        #endregion

        /// <summary> Initialise the wrapped IImageModel. </summary>
        /// <remarks> Calling this method is an error. </remarks>
        public virtual void Init(IPixMap aPixMap, ImageType anImageType)
        {
            // Always throws; the list holds no pixel data of its own, and every pixel value above
            // comes from the selected item.
            throw new NotImplementedException("ImageListModel does not implement IImageModel.init()");
        }

        /// <summary> Initialise the wrapped IPixMap. </summary>
        /// <remarks> Calling this method is an error. </remarks>
        public virtual void Init(int aWidth, int aHeight, int aBitsStored, int aBitsAllocated,
                                 int aNrOfSamples, SampleMode aSampleMode,
                                 float aCellWidth, float aCellSizeRatio, Array aPixels)
        {
            throw new NotImplementedException("ImageListModel does not implement IPixMap.init()");
        }

        /// <summary> Access for a pixel on position ( xpos , ypos ). </summary>
        /// <remarks> Calling this accessor is an error. </remarks>
        public virtual Pixel this[ int y, int x ]  // x,y coords are not consistent in .NET, so get it right here
        {
            // Both accessors throw for any coordinates, so per-pixel access has to go through an
            // individual image model.
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #region IAccess
        /// <summary> Gives access to the IImageModels. </summary>
        public virtual void Access()
        {
            // Locks on the list itself so Access, DeAccess and IsAccessed on the same list do not
            // interleave. Every non-null item gets one Access call, including items that are not
            // selected, and null entries are skipped. The cast throws InvalidCastException for an
            // item that does not implement that IAccess interface.
            lock (this)
            {
                foreach (IImageModel model in this)
                    if (model != null)
                        ((Zentevik.EvvaVex.Private.Interfaces.Viewing.Display.IAccess)model).Access();
            }
        }

        /// <summary>
        /// Release access to the IImageModels.
        /// This operation is cumulative, meaning the same number of DeAccess() calls must be done as Access().
        /// In other words, only the last DeAccess() call disposes the IImageModels.
        /// </summary>
        public virtual void DeAccess()
        {
            lock (this)
            {
                // Each item receives one DeAccess per call, so Access and DeAccess must be paired
                // on the list as a whole; an item added between the two calls gets a DeAccess
                // without a matching Access.
                foreach (IImageModel model in this)
                    if (model != null)
                        ((Zentevik.EvvaVex.Private.Interfaces.Viewing.Display.IAccess)model).DeAccess();
            }
        }

        /// <summary> Is ImageListModel accessed, if so, SelectedItem can be accessed. </summary>
        public virtual bool IsAccessed()
        {
            lock (this)
            {
                // Only the selected item is asked, so true here says nothing about the other
                // items; with no selection the result is false.
                IImageModel model = SelectedItem;
                if (model != null)
                    return model.IsAccessed();
                return false;
            }
        }
        #endregion
    }
}
