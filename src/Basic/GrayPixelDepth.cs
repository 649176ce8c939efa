namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Pixel depth (in bits) of a gray-level pixel (without color lookup).
    /// </summary>
    public sealed class GrayPixelDepth
	{
		private int depth;

		public int Value
		{
			get
			{
				return this.depth;
			}
		}

		/// <summary>
		/// Unused parameterless constructor; instances always come from the int constructor.
		/// </summary>
		private GrayPixelDepth() { }

		public GrayPixelDepth(int aValue)
		{
			this.depth = aValue;
		}

		public override bool Equals(object obj)
		{
			// Value equality on the bit depth, so two instances with the same depth match as keys.
			return obj is GrayPixelDepth && this.depth == ((GrayPixelDepth) obj).Value;
		}

		public override int GetHashCode()
		{
			return this.depth.GetHashCode();
		}


	}
}
