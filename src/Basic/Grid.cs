/*
 * Describes a grid of cells by pixel size, cell width and a height-to-width ratio, from which cell
 * height is derived. Equality combines an optional Guid identity with these values, so two Grids
 * with different Ids are unequal even when their shape matches.
 */
using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	public class Grid : IGrid
	{
		private Guid id = Guid.Empty;
		private Size size;
		private float cellWidth;
		private float cellSizeRatio = 1;

		public virtual Guid Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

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
		}

		public virtual float CellWidth
		{
			get
			{
				return this.cellWidth;
			}
			set
			{
				this.cellWidth = value;
			}
		}

		/// <summary>
		/// Derived rather than stored: a cell width of 0.5 with a ratio of 2 gives a height of 1.0.
		/// </summary>
		public virtual float CellHeight
		{
			get
			{
				return this.cellWidth * cellSizeRatio;
			}
		}

		public virtual float CellSizeRatio
		{
			get
			{
				return this.cellSizeRatio;
			}
			set
			{
				this.cellSizeRatio = value;
			}
		}

		public Grid() : this(0, 0, 0, 1) {}

		public Grid(int aWidth, int aHeight) : this(aWidth, aHeight, 0, 1) {}

		/// <summary>
		/// Only size, cell width and ratio are copied, and Id stays Guid.Empty. A copy of a Grid
		/// with a non-empty Id therefore does not equal its template.
		/// </summary>
		public Grid(IGrid template) : this(template.Size.Width, template.Size.Height, template.CellWidth,
		                                   template.CellSizeRatio) {}

		public Grid(int aWidth, int aHeight, float aCellWidth, float aRatio)
		{
			this.size = new Size(aWidth, aHeight);
			this.cellWidth = aCellWidth;
			this.cellSizeRatio = aRatio;
		}

		/// <summary>
		/// Ids must match when obj is a Grid. For any other IGrid, this grid's Id must be empty.
		/// Size, width and ratio then decide.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Grid)
			{
				if ((obj as Grid).Id != this.Id) return false;
			}
			else
			{
				if (this.Id != Guid.Empty) return false;
			}
			IGrid mask = obj as IGrid;
			return mask != null &&
			       this.size.Equals(mask.Size) &&
			       Compare.Equals(cellWidth, mask.CellWidth) &&
			       Compare.Equals(cellSizeRatio, mask.CellSizeRatio);
		}

		public override int GetHashCode()
		{
			return this.Id.GetHashCode() + this.size.GetHashCode() + cellWidth.GetHashCode() +
			       cellSizeRatio.GetHashCode();
		}

		public override string ToString()
		{
			return ObjectInfo.ToString(this);
		}
	}
}
