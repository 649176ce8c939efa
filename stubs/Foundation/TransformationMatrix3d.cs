// Stand-in for the platform assembly Zentevik.EvvaVex.Public.Viewing.Foundation.Types (Geometric):
// the 4x4 transformation matrix handed to the volume renderer.
namespace Zentevik.EvvaVex.Public.Viewing.Foundation.Types.Geometric
{
	/// <summary>
	/// 4x4 transformation of column vectors, indexed [row, col]; the translation is column 3 and
	/// the last row is (0, 0, 0, 1) for an affine transformation.
	/// </summary>
	public class TransformationMatrix3d
	{
		private readonly double[,] m;

		/// <summary>
		/// Affine transformation from its first three rows.
		/// </summary>
		public TransformationMatrix3d(
			double m00, double m01, double m02, double m03,
			double m10, double m11, double m12, double m13,
			double m20, double m21, double m22, double m23)
			: this(new double[,] { { m00, m01, m02, m03 }, { m10, m11, m12, m13 }, { m20, m21, m22, m23 }, { 0, 0, 0, 1 } })
		{
		}

		private TransformationMatrix3d(double[,] m)
		{
			this.m = m;
		}

		public double this[int row, int col]
		{
			get
			{
				return m[row, col];
			}
		}

		/// <summary>
		/// Transposes a row-vector matrix (offsets in the last row) into this column-vector layout.
		/// </summary>
		public static explicit operator TransformationMatrix3d(System.Windows.Media.Media3D.Matrix3D w)
		{
			return new TransformationMatrix3d(new double[,] {
				{ w.M11, w.M21, w.M31, w.OffsetX },
				{ w.M12, w.M22, w.M32, w.OffsetY },
				{ w.M13, w.M23, w.M33, w.OffsetZ },
				{ w.M14, w.M24, w.M34, w.M44 } });
		}
	}
}
