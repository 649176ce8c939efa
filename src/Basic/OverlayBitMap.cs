using System;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// One-bit overlay plane: width x height cells, packed row after row without padding, eight
	/// cells per byte with the first cell in the lowest bit.
	/// </summary>
	public class OverlayBitMap : ICloneable, IDisposable
	{
		private readonly Size size;
		private byte[] bits;
		private Rectangle innerRectangle;

		public OverlayBitMap(int width, int height)
		{
			this.size = new Size(width, height);
			this.bits = new byte[(width * height + 7) / 8];
		}

		/// <summary>
		/// Cell in row y, column x: 1 when set, else 0. Setting a cell grows InnerRectangle.
		/// </summary>
		public int this[int y, int x]
		{
			get
			{
				int i = y * this.size.Width + x;
				return (this.bits[i >> 3] >> (i & 7)) & 1;
			}
			set
			{
				int i = y * this.size.Width + x;
				if (value != 0)
				{
					this.bits[i >> 3] |= (byte) (1 << (i & 7));
					this.innerRectangle = this.innerRectangle.IsEmpty ? new Rectangle(x, y, 1, 1)
						: Rectangle.Union(this.innerRectangle, new Rectangle(x, y, 1, 1));
				}
				else
				{
					this.bits[i >> 3] &= (byte) ~(1 << (i & 7));
				}
			}
		}

		/// <summary>
		/// The packed bits.
		/// </summary>
		public byte[] Bits
		{
			get { return this.bits; }
		}

		/// <summary>
		/// Colour to paint the set cells with; Empty (nothing sets it) means the colour of the owning layer.
		/// </summary>
		public Color Color { get; }

		/// <summary>
		/// Bounds of the cells set so far; no cell outside it is set.
		/// </summary>
		public Rectangle InnerRectangle
		{
			get { return this.innerRectangle; }
		}

		public Size Size
		{
			get { return this.size; }
		}

		/// <summary>
		/// Sets every cell to value (0 or 1).
		/// </summary>
		public void Clear(int value)
		{
			byte fill = value != 0 ? (byte) 0xFF : (byte) 0;
			for (int i = 0; i < this.bits.Length; i++)
			{
				this.bits[i] = fill;
			}
			this.innerRectangle = value != 0 ? new Rectangle(Point.Empty, this.size) : Rectangle.Empty;
		}

		public object Clone()
		{
			OverlayBitMap clone = (OverlayBitMap) MemberwiseClone();
			clone.bits = (byte[]) this.bits.Clone();
			return clone;
		}

		public void Dispose()
		{
			this.bits = new byte[0];
			this.innerRectangle = Rectangle.Empty;
		}
	}
}
