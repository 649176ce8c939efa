using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// <see cref="Alignment"/> is a wrapper arround C.Net System.Drawing.ContentAlignment
	/// as described for C.Net System.Drawing.ContentAlignment.
	/// </summary>
	public sealed class Alignment : System.ICloneable
	{
		/// <summary>
		/// Immutable after construction, so Equals and GetHashCode stay stable for the object's
		/// lifetime.
		/// </summary>
		private ContentAlignment val;
		
		/// <summary>
		/// The ContentAlignment value.
		/// </summary>
		public ContentAlignment Value 
		{
			get
			{
				return val;
			}
		}
		
		/// <summary>
		/// Creates a new default <see cref="Alignment"/>.
		/// </summary>
		public Alignment()
		{
			// The parameterless constructor defaults to TopLeft, the case in which the anchor is
			// already the top-left corner.
			val = ContentAlignment.TopLeft;
		}
		
		/// <summary>
		/// Creates a new <see cref="Alignment"/> with the specified ContentAlignment.
		/// </summary>
		/// <param name="aValue">The required ContentAlignment.</param>
		public Alignment(ContentAlignment aValue)
		{
			val = aValue;
		}
		
		/// <summary>
		/// Gets the top left point for the specified alignment.
		/// </summary>
		/// <param name="anchor">The point position.</param>
		/// <param name="size">The size of the object.</param>
		/// <returns>The top left point.</returns>
		public Point GetTopLeftPosition(Point anchor, Size size)
		{
			// Shifts the anchor back by the whole size or half of it, depending on the alignment.
			// Example: MiddleCenter, anchor (100,50), size (21,10) gives (90,45), because 21/2
			// truncates to 10.
			int x = anchor.X;
			int y = anchor.Y;
			int width = size.Width;
			int height = size.Height;
			// Values outside the nine named alignments match no case and return the anchor
			// unchanged.
			switch (val)
			{
				case ContentAlignment.TopLeft:
					break;
				
				case ContentAlignment.TopCenter:
					x -= width / 2;
					break;
				
				case ContentAlignment.TopRight:
					x -= width;
					break;
				
				case ContentAlignment.MiddleLeft:
					y -= height / 2;
					break;
				
				case ContentAlignment.MiddleCenter:
					x -= width / 2;
					y -= height / 2;
					break;
				
				case ContentAlignment.MiddleRight:
					x -= width;
					y -= height / 2;
					break;
				
				case ContentAlignment.BottomLeft:
					y -= height;
					break;
				
				case ContentAlignment.BottomCenter:
					x -= width / 2;
					y -= height;
					break;
				
				case ContentAlignment.BottomRight:
					x -= width;
					y -= height;
					break;
			}
			
			return new Point(x, y);
		}

		/// <summary>
		/// Overload. Gets the top left point for the specified alignment.
		/// </summary>
		/// <param name="anchor">The point position.</param>
		/// <param name="size">The size of the object.</param>
		/// <returns>The top left point.</returns>
		public PointF GetTopLeftPosition(PointF anchor, SizeF size)
		{
			// Float version of the same mapping, without integer truncation. Example:
			// MiddleCenter, anchor (100,50), size (21,10) gives (89.5,45).
			float x = anchor.X;
			float y = anchor.Y;
			float width = size.Width;
			float height = size.Height;
			switch (val)
			{
				case ContentAlignment.TopLeft:
					break;
				
				case ContentAlignment.TopCenter:
					x -= width / 2;
					break;
				
				case ContentAlignment.TopRight:
					x -= width;
					break;
				
				case ContentAlignment.MiddleLeft:
					y -= height / 2;
					break;
				
				case ContentAlignment.MiddleCenter:
					x -= width / 2;
					y -= height / 2;
					break;
				
				case ContentAlignment.MiddleRight:
					x -= width;
					y -= height / 2;
					break;
				
				case ContentAlignment.BottomLeft:
					y -= height;
					break;
				
				case ContentAlignment.BottomCenter:
					x -= width / 2;
					y -= height;
					break;
				
				case ContentAlignment.BottomRight:
					x -= width;
					y -= height;
					break;
			}
			
			return new PointF(x, y);
		}

		/// <summary>
		/// Gets the anchor position of the property for the specified container.
		/// </summary>
		/// <param name="containerSize">The size of the container.</param>
		/// <param name="xGap">The width gap between the anchor position and the border.</param>
		/// <param name="yGap">The height gap between the anchor position and the border.</param>
		/// <returns>The Anchor position.</returns>
		public Point GetAnchorPosition(Size containerSize, int xGap, int yGap)
		{
			// Integer edges sit at width - 1 - gap, so a gap of 0 lands on the last pixel inside
			// the container. Example: width 100, xGap 5, right alignment gives x = 94.
			int x = 0;
			int y = 0;
			int width = containerSize.Width;
			int height = containerSize.Height;
			
			// The centre cases ignore the gap entirely. An unmatched alignment value returns
			// (0,0).
			switch (val)
			{
				case ContentAlignment.TopLeft:
					x = xGap;
					y = yGap;
					break;
				
				case ContentAlignment.TopCenter:
					x = width / 2;
					y = yGap;
					break;
				
				case ContentAlignment.TopRight:
					x = width - 1 - xGap;
					y = yGap;
					break;
				
				case ContentAlignment.MiddleLeft:
					x = xGap;
					y = height / 2;
					break;
				
				case ContentAlignment.MiddleCenter:
					x = width / 2;
					y = height / 2;
					break;
				
				case ContentAlignment.MiddleRight:
					x = width - 1 - xGap;
					y = height / 2;
					break;
				
				case ContentAlignment.BottomLeft:
					x = xGap;
					y = height - 1 - yGap;
					break;
				
				case ContentAlignment.BottomCenter:
					x = width / 2;
					y = height - 1 - yGap;
					break;
				
				case ContentAlignment.BottomRight:
					x = width - 1 - xGap;
					y = height - 1 - yGap;
					break;
			}
			
			return new Point(x, y);
		}

		/// <summary>
		/// Overload. Gets the anchor position of the property for the specified container.
		/// </summary>
		/// <param name="containerSize">The size of the container.</param>
		/// <param name="xGap">The width gap between the anchor position and the border.</param>
		/// <param name="yGap">The height gap between the anchor position and the border.</param>
		/// <returns>The Anchor position.</returns>
		public PointF GetAnchorPosition(SizeF containerSize, float xGap, float yGap)
		{
			// Unlike the integer overload, far edges are width - gap with no -1. Example: width
			// 100, xGap 5 gives 95 here, but 94 in the integer overload.
			float x = 0;
			float y = 0;
			float width = containerSize.Width;
			float height = containerSize.Height;
			
			switch (val)
			{
				case ContentAlignment.TopLeft:
					x = xGap;
					y = yGap;
					break;
				
				case ContentAlignment.TopCenter:
					x = width / 2;
					y = yGap;
					break;
				
				case ContentAlignment.TopRight:
					x = width - xGap;
					y = yGap;
					break;
				
				case ContentAlignment.MiddleLeft:
					x = xGap;
					y = height / 2;
					break;
				
				case ContentAlignment.MiddleCenter:
					x = width / 2;
					y = height / 2;
					break;
				
				case ContentAlignment.MiddleRight:
					x = width - xGap;
					y = height / 2;
					break;
				
				case ContentAlignment.BottomLeft:
					x = xGap;
					y = height - yGap;
					break;
				
				case ContentAlignment.BottomCenter:
					x = width / 2;
					y = height - yGap;
					break;
				
				case ContentAlignment.BottomRight:
					x = width - xGap;
					y = height - yGap;
					break;
			}
			
			return new PointF(x, y);
		}
		
		/// <summary>
		/// See Object.Equals().
		/// </summary>
		public override bool Equals(object obj)
		{
			// Two instances are equal exactly when they wrap the same ContentAlignment, which
			// matches GetHashCode.
			return obj is Alignment && val == ((Alignment)obj).Value;
		}
		
		/// <summary>
		/// See Object.GetHashCode().
		/// </summary>
		public override int GetHashCode()
		{
			return val.GetHashCode();
		}
		
		#region ICloneable Members
		
		/// <summary>
		/// Returns a deep copy of this instance.
		/// </summary>
		/// <returns>A deep copy of this instance.</returns>
		public object Clone()
		{
			return new Alignment(val);
		}
		
		#endregion
	}
}
