using System.Collections.Generic;
namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
   using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
   using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
   using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
   using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
   using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
   using System;
   using System.Drawing;

   public class VolumeModel : AbstractModel, Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces.IVolumeModel
   {
      protected string uid;
      private int accessCount;

      /// <summary>
      /// Array of IMagesliceModels.
      /// </summary>
      private List<IntPtr> slices = new List<IntPtr>();
      /// <summary>
      /// Slices are plain handles; this model never frees them.
      /// </summary>
      public IntPtr this[int index]
      {
         get { return this.slices[index]; }
         set
         {
            // Writing the same handle again sends no notification.
            if ((IntPtr)slices[index] != value)
            {
               this.slices[index] = value;
               NotifyChange(null);
            }
         }
      } // slices

      public void Add(IntPtr slice)
      {
         slices.Add(slice);
         NotifyChange(null);
      }

      public void Add(IntPtr[] slice)
      {
         // A null array throws from AddRange before any notification.
         slices.AddRange(slice);
         NotifyChange(null);
      }

      public int Count
      {
         get { return this.slices.Count; }
      }

      public string UID
      {
         get { return this.uid; }
         set { this.uid = value; }
      } // property UID

      public virtual string FrameOfReferenceUid
      {
         get
         {
            return null;
         }
         set
         {
            // Do nothing.
         }
      }

      private object resource;
      public override object Resource
      {
         get
         {
            return this.resource;
         }
         set
         {
            this.resource = value;
         }
      }

      private ImageType imageType;
      public virtual ImageType ImageType
      {
         get
         {
            return this.imageType;
         }
         set
         {
            this.imageType = value;
         }
      } // property ImageType

      /// <summary>
      /// Not implemented!
      /// </summary>
      public Rectangle RegionOfInterest
      {
         get { return Rectangle.Empty; }
         set {}
      }

      public override string Name
      {
         get
         {
            return base.Name;
         }
         set
         {
            base.Name = value;
         }
      }

      public virtual Array Pixels
      {
         get
         {
            throw new NotImplementedException("VolumeModel does not implement IPixMap.Pixels");
         }
      } // property Pixels

      public virtual object Texture
      {
         get
         {
            throw new NotImplementedException("VolumeModel does not implement IPixMap.Texture");
         }
      }

      public virtual Array GrabPixels
      {
         get
         {
            throw new NotImplementedException("VolumeModel does not implement IPixMap.GrabPixels");
         }
      } // property GrabPixels

      public virtual object GrabTexture
      {
         get
         {
            throw new NotImplementedException();
         }
      }

      private Size size;
      public virtual Size Size
      {
         get
         {
            return this.size;
         }
         set
         {
            this.size = value;
         }
      } // property Size

      private int bitsStored;
      public virtual int BitsStored
      {
         get
         {
            return this.bitsStored;
         }
         set
         {
            this.bitsStored = value;
         }
      } // property BitsStored

      private int bitsAllocated;
      public virtual int BitsAllocated
      {
         get
         {
            return this.bitsAllocated;
         }
         set
         {
            this.bitsAllocated = value;
         }
      } // property BitsAllocated

      private int sampleDepth;
      public virtual int SampleDepth
      {
         get
         {
            return this.sampleDepth;
         }
         set
         {
            this.sampleDepth = value;
         }
      } // property SampleDepth

      private int nrOfSamples;
      public virtual int NrOfSamples
      {
         get
         {
            return this.nrOfSamples;
         }
         set
         {
            this.nrOfSamples = value;
         }
      } // property NrOfSamples

      private SampleMode sampleMode;
      public virtual SampleMode SampleMode
      {
         get
         {
            return this.sampleMode;
         }
         set
         {
            this.sampleMode = value;
         }
      } // property SampleMode

      private bool signedPixels;
      public virtual bool SignedPixels
      {
         get
         {
            return this.signedPixels;
         }
         set
         {
            this.signedPixels = value;
         }
      } // property SignedPixels

      public virtual float CellWidth
      {
         get
         {
            // The extent is divided by the pixel count, so a zero Size gives infinity or NaN and
            // not an exception.
            return extent.X / size.Width;
         }
         set
         {
            throw new NotImplementedException("VolumeModel has a fixed Cell Width");
         }
      }

      public virtual float CellHeight
      {
         get
         {
            return extent.Y / size.Height;
         }
      }

      public virtual float CellSizeRatio
      {
         get
         {
            // This is height over width, and VolumeModel's setter throws.
            return CellHeight / CellWidth;
         }
         set
         {
            throw new NotImplementedException("VolumeModel has a fixed Cell Size Ratio");
         }
      }

      /// <summary>
      /// Returns a string representation of the instance.
      /// </summary>
      /// <returns>
      /// Returns a string representation of the instance.
      /// </returns>
      public override string ToString()
      {
         // Throws on an empty volume, because index 0 does not exist.
         object frame = this[0];
         string count = System.Convert.ToString(this.Count);
         return Utils.Id(this) + "[ " + count + " images. ]" + "\nselected: " + Utils.Id(frame);
      }

      /// <summary>
      /// Not supported by a volume model.
      /// </summary>
      /// <param name="aPixMap">The pixelmap.</param>
      /// <param name="anImageType">The imagetype.</param>
      public virtual void Init(IPixMap aPixMap, ImageType anImageType)
      {
         throw new NotImplementedException("VolumeModel does not implement IImageModel.Init()");
      }

      /// <summary>
      /// Not supported by a volume model.
      /// </summary>
      /// <param name="aWidth">The width of the new image.</param>
      /// <param name="aHeight">The height of the new image.</param>
      /// <param name="aBitsStored">Nomber of bits per sample as stored by applicatuion.</param>
      /// <param name="aBitsAllocated">Number of bits needed to store a sample, maybe wasting 
      /// part of the last byte, for example when 12 bits are stored, 16 bits
      /// needed, 4 bits are wasted.</param>
      /// <param name="aNrOfSamples">Number of samples per pixel. For example is an RGB image
      /// has 3 samples per pixel, a grayscale hast 1.</param>
      /// <param name="aSampleMode">Unpacked means each sample ig given in its own byte of
      /// the data array.
      /// Packed means all samples of a pixel are packet together in one byte.
      /// This is possible if  aBitsStored * aNrOfSamples is less than 9.</param>
      /// <param name="aCellWidth">Width in mm of an element.</param>
      /// <param name="aCellSizeRatio">The size(height/width) of an element in mm.</param>
      /// <param name="aPixels">The data values.</param>
      public virtual void Init(int aWidth, int aHeight,
         int aBitsStored, int aBitsAllocated,
                       int aNrOfSamples, SampleMode aSampleMode,
                       float aCellWidth, float aCellSizeRatio, Array aPixels)
      {
         throw new NotImplementedException("VolumeModel does not implement IImageModel.Init()");
      }

      /// <summary>
      /// Pixel access is not supported by a volume model.
      /// </summary>
      /// <param name="x">The X\th pixel of the image.</param>
      /// <param name="y">TheY\th pixel of the image.</param>
      public virtual Pixel this[int y, int x]
      {
         get
         {
            throw new NotImplementedException();
         }
         set
         {
            throw new NotImplementedException();
         }
      }

      public virtual void Access()
      {
         this.accessCount++;
      }

      public virtual void DeAccess()
      {
         // Every Access must be paired with one DeAccess; an extra one throws rather than going
         // negative.
         if (this.accessCount > 0)
         {
            this.accessCount--;
         }
         else
         {
            throw new InvalidOperationException("Deaccessing unaccessed volume model.");
         }
      }

      public virtual bool IsAccessed()
      {
         return accessCount > 0;
      }

      protected internal int AccessCount
      {
         get
         {
            return this.accessCount;
         }
      }

      private Point3F origin = new Point3F(0.0f, 0.0f, 0.0f);
      public virtual Point3F Origin
      {
         get
         {
            return this.origin;
         }
         set
         {
            this.origin = value;
         }
      } // property Origin

      private Point3F axisX = new Point3F(1.0f, 0.0f, 0.0f);
      public virtual Point3F AxisX
      {
         get
         {
            return this.axisX;
         }
         set
         {
            this.axisX = value;
         }
      } // property AxisX

      private Point3F axisY = new Point3F(0.0f, 1.0f, 0.0f);
      public virtual Point3F AxisY
      {
         get { return this.axisY; }
         set { this.axisY = value; }
      } // property AxisY

      private Point3F axisZ = new Point3F(0.0f, 0.0f, 1.0f);
      public virtual Point3F AxisZ
      {
         get { return this.axisZ; }
         set { this.axisZ = value; }
      } // property AxisZ

      /// <summary>
      /// Not supported
      /// </summary>
      public virtual float Thickness
      {
         get { return 0.0f; }
      } // property Thickness

      private Point3F extent = new Point3F(0.0f, 0.0f, 0.0f);
      public virtual Point3F Extent
      {
         get
         {
            return this.extent;
         }
         set
         {
            this.extent = value;
         }
      } // property Extent

      private int capacity;

      public int Capacity
      {
         get { return this.capacity; }
         set { this.capacity = value; }
      } // property Capacity

      private object data;
      public object Data
      {
         get
         {
            return this.data;
         }
         set
         {
            this.data = value;
         }
      }

      #region dispose stuff

      /// <summary>
      /// Disposing while accessed throws, and base.Dispose is then skipped.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (IsDisposed == false)
         {
            if (disposing == true)
            {
               //               dispose managed resources
               if (IsAccessed())
               {
                  throw new InvalidOperationException("Disposing accessed volume model.");
               }
               DisposePrivateData();
            }
         }
         base.Dispose(disposing);
      }

      private void DisposePrivateData()
      {
         // Data is disposed only if it implements IDisposable, and the reference is always
         // cleared.
         System.IDisposable dataAsDisposableObject = this.data as System.IDisposable;
         if (dataAsDisposableObject != null)
         {
            dataAsDisposableObject.Dispose();
         }
         data = null;
      }

      #endregion
   } // class VolumeModel
} // namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
