using System;

using Zentevik.EvvaVex.Private.Viewing.Display.Grab;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Codec
{
	/// <summary>
	/// A pixmap geometry (size,encoding )
	/// </summary>
	public class ImageGeometry : ICloneable
	{
		private System.Drawing.Size size;

		private int bitsAllocated;

		private int bitsStored;

		private float pixelWidth;

		private float pixelAspectRatio = 1f;

		private bool signed;

		/// <summary>
		/// Represents the geometry dimensions.
		/// </summary>
		/// <returns>the size</returns>
		virtual public System.Drawing.Size Size
		{
			get
			{
				return this.size;
			}
			set
			 {
				 size = value;
			 }
		}

		/// <summary>
		/// Represents the total number of bits per sample.
		/// </summary>
		/// <returns>nbits</returns>
		virtual public int BitsAllocated
		{
			get
			{
				return bitsAllocated;
			}
			set
			{
				bitsAllocated = value;
		   }
		}

		/// <summary>
		/// Represents the number of significant bits per sample.
		/// </summary>
		/// <returns>nbits</returns>
		virtual public int BitsStored
		{
			get
			{
				return bitsStored;
			}
			set
			{
				bitsStored = value;
			}
		}

		/// <summary>
		/// Indicates the physical width of a pixel.
		/// </summary>
		/// <returns>nmm</returns>
		virtual public float PixelWidth
		{
			get
			{
				return pixelWidth;
			}
			set
			{
				pixelWidth = value;
			}
		}

		/// <summary>
		/// Indicates the ratio of the vertical to the horizontal physical pixel spacing.
		/// </summary>
		/// <returns>a ratio</returns>
		virtual public float PixelAspectRatio
		{
			get
			{
				return pixelAspectRatio;
			}
			set
			{
				pixelAspectRatio  = value;
			}
		}

		/// <summary>
		/// Indicates whether each data-point is signed or unsigned.
		/// </summary>
		/// <remarks>
		/// If true, the data-points are 2's complement coded with negative values. 
		/// If false, the data-points are unsigned. 
		/// </remarks>
		/// <returns> true/false </returns>
		virtual public bool SignedPixels
		{
			get
			{
				return signed;
			}
			set
			{
				signed = value;
			}
		}

		/// <summary>
		/// Returns a grid that represents the geometry.
		/// </summary>
		/// <returns>grid</returns>
		virtual public IGrid Grid
		{
			get
			{
				// Reads Size twice; they match because Size is a plain field unless a subclass
				// overrides it.
				System.Drawing.Size size = this.Size;
				return new Grid(size.Width, this.Size.Height,
					this.PixelWidth, PixelAspectRatio);
			}
		}

		/// <summary>
		/// Constructor. 
		/// </summary>
		public ImageGeometry()
		{
		}

		/// <summary>
		/// Constructor. 
		/// </summary>
		/// <param name="grid"></param>
		/// <param name="aBitsStored"></param>
		/// <param name="aBitsAllocated"></param>
		/// <param name="signed"></param>
		public ImageGeometry(IGrid grid, int aBitsStored,int aBitsAllocated, bool signed)
		{
			// The stored bit count is passed before the allocated one, opposite to the field
			// order.
			this.Size = grid.Size;
			this.PixelWidth = grid.CellWidth;
			this.PixelAspectRatio = grid.CellSizeRatio;
			this.BitsAllocated=aBitsAllocated;
			this.BitsStored=aBitsStored;
			this.SignedPixels=signed;
		}

		/// <summary>
		/// Constructor. 
		/// </summary>
		/// <param name="pixmap"></param>
		/// <param name="signed"></param>
		public ImageGeometry(IPixMap pixmap, bool signed)
		{
			this.Size = pixmap.Size;
			this.PixelWidth = pixmap.CellWidth;
			this.PixelAspectRatio = pixmap.CellSizeRatio;
			this.BitsAllocated=pixmap.BitsAllocated;
			this.BitsStored=pixmap.BitsStored;
			this.SignedPixels=signed;
		}

		/// <summary>
		/// Represents the encoding as a text string.
		/// </summary>
		/// <returns></returns>
		/// <see cref="System.Object.ToString()"/>
		public override string ToString()
		{
			return ObjectInfo.ToString(this);
		}

		/// <summary>
		/// Provides a copy of the encoding.
		/// </summary>
		/// <returns>ImageGeometry</returns>
		/// <see cref=" System.ICloneable"/>
		public object Clone()
		{
			// A shallow copy is enough because every field is a value type.
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Compares the encodings .
		/// </summary>
		/// <param name="obj">
		/// The second instance.
		/// </param>
		/// <returns>
		/// True if instances are equal, else false.
		/// </returns>
		/// <see cref="System.Object.Equals(object)"/>
		public override bool Equals(object obj)
		{
			ImageGeometry other = obj as ImageGeometry;

			return 
				other!=null && 
				size.Equals(other.size) &&  
				bitsAllocated == other.bitsAllocated &&
				bitsStored == other.bitsStored && 
				signed == other.signed &&
				Compare.Equals(pixelWidth, other.pixelWidth) && 
				Compare.Equals(pixelAspectRatio, other.pixelAspectRatio);
		}

		/// <summary>
		/// Provides a hashcode.
		/// </summary>
		/// <returns>int</returns>
		/// <see cref="System.Object.GetHashCode()"/>
		public override int GetHashCode()
		{
			// Hashes only the exactly compared fields, so equal geometries hash alike.
			return size.GetHashCode() ^ (bitsAllocated << 8) ^ (bitsStored << 16) ^ (signed ? 1 : 0);
		}

	}

}
