// Stand-in for System.Windows.Media.Media3D.Size3D of WPF's PresentationCore (which Mono lacks).
namespace System.Windows.Media.Media3D
{
	/// <summary>
	/// Size in three dimensions; no extent may be negative.
	/// </summary>
	public struct Size3D
	{
		public Size3D(double x, double y, double z)
		{
			if (x < 0 || y < 0 || z < 0)
			{
				throw new ArgumentException("Size3D dimensions cannot be negative");
			}
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; }
		public double Y { get; }
		public double Z { get; }
	}
}
