namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
    /// Minimum pixel depth (in bits) at which gray-level pixels are processed.
    /// </summary>
    public sealed class MinimumGrayPixelDepth
	{
		private int depth;

		public int Value
		{
			get
			{
				return this.depth;
			}
		}

		public MinimumGrayPixelDepth(int aValue)
		{
			this.depth = aValue;
		}

		public override bool Equals(object obj)
		{
			return obj is MinimumGrayPixelDepth && this.depth == ((MinimumGrayPixelDepth) obj).Value;
		}

		public override int GetHashCode()
		{
			return this.depth.GetHashCode();
		}
	}
}
