using System.Drawing.Imaging;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
	/// <summary>
	/// Factory and arithmetic methods for color matrices.
	/// </summary>
	public class ColorMatrices
	{
		/// <summary>
		/// The class holds only static members and is never instantiated.
		/// </summary>
		private ColorMatrices()
		{
		}

		/// <summary>
		/// Gets the gray.
		/// </summary>
		/// <value>The gray.</value>
		public static ColorMatrix Gray
		{
			get
			{
				// GDI+ multiplies row vectors, so row i is the source channel and column j the
				// output channel. Each output takes the luma weights 0.299, 0.587 and 0.114, which
				// add up to 1.
				float[][] matrix = new float[][] 
				{
					// red
					new float[] {0.299f, 0.299f, 0.299f, 0, 0},
					// green 
					new float[] {0.587f, 0.587f, 0.587f, 0, 0},
					// blue 
					new float[] {0.114f, 0.114f, 0.114f, 0, 0},
					// alpha 
					new float[] {0, 0, 0, 1, 0},
					new float[] {0, 0, 0, 0, 1}
				};

				return new ColorMatrix(matrix);
			}
		}

		/// <summary>
		/// Creates an alpha (Red Green Blue Alpha) matrix with the desired alpha factor for each of Red Green Blue
		/// </summary>
		/// <remarks>
		///  0 to 1 for alpha indicate how much information taken from the input texture color that factor represents.
		/// </remarks>
		/// <param name="alpha">The alpha factor</param>
		/// <returns></returns>
		public static ColorMatrix CreateAlphaMatrix(float alpha)
		{
			// create the identity color matrix with the alpha factor
			float[][] matrix = new float[][] 
			{
				// red
				new float[] {1, 0, 0, 0, 0}, 
				// green
				new float[] {0, 1, 0, 0, 0}, 
				// blue
				new float[] {0, 0, 1, 0, 0}, 
				// alpha
				new float[] {0, 0, 0, alpha, 0}, 
				new float[] {0, 0, 0, 0, 1}
			};

			// Only the source alpha is scaled; 0.5 halves the opacity. The colour channels pass
			// through unchanged.
			return new ColorMatrix(matrix);
		}

		/// <summary>
		/// Multiplies one matrix with another
		/// </summary>
		/// <param name="m1">The first matrix</param>
		/// <param name="m2">The second matrix</param>
		/// <returns></returns>
		public static ColorMatrix Multiply(ColorMatrix m1, ColorMatrix m2)
		{
			// create a new color matrix
			ColorMatrix matrix = new ColorMatrix();

			// Each entry is matrix[j,i] = sum over k of m2[j,k] * m1[k,i], which is m2 times m1.
			// For row-vector colours, m2 is applied first and m1 second.
			int i, j, k;
			const int dimension = 5;

			// Holds column i of m1 while the entries of that column are computed.
			float[] column = new float[dimension];

			for (i = 0; i < dimension; i++)
			{
				for (j = 0; j < dimension; j++)
				{
					column[j] = m1[j, i];
				}
				for (j = 0; j < dimension; j++)
				{
					float s = 0;
					for (k = 0; k < dimension; k++)
					{
						s += m2[j, k]*column[k];
					}
					matrix[j, i] = s;
				}
			}

			return matrix;
		}
	}
}
