/*
 * Holds a 3D affine transform as a 3x4 float matrix and composes, inverts, normalises and rotates
 * it, converting to and from WPF's Matrix3D, a 2D Matrix2D and TransformationMatrix3d. Points are
 * treated as column vectors: Multiply computes M·p + t, and m1*m2 clones m1 and calls Concatenate,
 * so m2 acts on a point first and m1 second. The indexer is the shared path into the twelve fields
 * for SetToIdentity, Assign, Equals and Concatenate's reads of its argument. Rotate builds a
 * second matrix and copies the product back through Assign.
 */
using System ;
using System.Windows.Media.Media3D;
using Zentevik.EvvaVex.Public.Viewing.Foundation.Types.Geometric;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
	/// <summary>
	/// summary :  Matrix functions for 3D operations
	/// </summary>
	public sealed class Matrix3D : ICloneable
	{
        /// <summary>
        /// Default tolerance that IsIdentity, IsUnity and Equals pass to Compare.Equals.
        /// </summary>
        const float PRECISION = 1e-6f;

        /// <summary>
        /// Rows 0 to 2 of the transform: columns 0 to 2 are the linear part and column 3 is the
        /// translation. The fourth row, 0 0 0 1, is implied and not stored.
        /// </summary>
        float m00,m01,m02,m03;
        float m10,m11,m12,m13;
        float m20,m21,m22,m23;

        static float Determinent2D(float a, float b, float c, float d) {
	        float RetVal  = a*d-b*c;
	        return (RetVal);
        }


        /// <summary>
        ///   Determinent of this matrix
        /// </summary>
        public float Determinent {
            get {
                // Expands the 3x3 linear part along its first column and ignores the translation.
                // The identity gives 1*(1*1-0*0) = 1.
                return m00*Determinent2D(m11,m12,m21,m22) - m10*Determinent2D(m01,m02,m21,m22) + m20*Determinent2D(m01,m02,m11,m12);
            }
        }

        /// <summary>
        ///   Translation vector
        /// </summary>
        public Point3F Translation {
            get {
                // Reads column 3 only. The setter replaces it without touching the linear part.
                return new Point3F(m03, m13, m23);
            }
            set {
                m03 = value.X;
                m13 = value.Y;
                m23 = value.Z;
            }
        }

        /// <summary>
        ///   Create from 12 floats
        /// </summary>
        public Matrix3D(
             float am00, float am01, float am02, float am03,
             float am10, float am11, float am12, float am13,
             float am20, float am21, float am22, float am23
        ) {
	        m00 = am00; m01 = am01; m02 = am02; m03 = am03;
	        m10 = am10; m11 = am11; m12 = am12; m13 = am13;
	        m20 = am20; m21 = am21; m22 = am22; m23 = am23;
        }

        /// <summary>
        ///   Default creator creates identity
        /// </summary>
	    public Matrix3D()  { 
		    this.SetToIdentity();
	    }

        /// <summary>
        ///   Creat Matrix3D from 2D matrix (3D extension is unity)
        /// </summary>
        public Matrix3D(Matrix2D matrix2D) {
            // Each 2D column is normalised, so any scale in the 2D matrix is dropped. z is the
            // normalised cross product of the two columns. If those columns are parallel, the
            // cross product has length 0 and AsUnitVector divides by zero, giving NaN.
            Point3F z, x = Util3D.CreateUnitVector(new Point3F(matrix2D[0, 0], matrix2D[1, 0], 0)); 
            Point3F y = Util3D.CreateUnitVector(new Point3F(matrix2D[0, 1], matrix2D[1, 1], 0)); 
            z = Point3F.CrossProduct(x, y).AsUnitVector; 

            // The 2D translation fills column 3. The z translation is 0 because the 2D matrix has
            // none.
            m00 = x.X; m01 = y.X; m02 = z.X; m03 = matrix2D[0,2];
            m10 = x.Y; m11 = y.Y; m12 = z.Y; m13 = matrix2D[1,2];
            m20 = x.Z; m21 = y.Z; m22 = z.Z; m23 = 0;
        }

        /// <summary>
        /// Convert to WPF Matrix3D
        /// </summary>
        public static implicit operator System.Windows.Media.Media3D.Matrix3D(Matrix3D m) {
            // WPF multiplies row vectors, so the linear part is written transposed and the
            // translation goes into the last row (OffsetX, OffsetY, OffsetZ). The WPF fourth
            // column is fixed at 0, 0, 0, 1.
            return new System.Windows.Media.Media3D.Matrix3D(
                    m.m00, m.m10, m.m20, 0,
                    m.m01, m.m11, m.m21, 0,
                    m.m02, m.m12, m.m22, 0,
                    m.m03, m.m13, m.m23, 1   );
        }

        /// <summary>
        /// Cast from WPF Matrix3D
        /// </summary>
        public static explicit operator Matrix3D(System.Windows.Media.Media3D.Matrix3D m) {
            // Reverses the transposition of the implicit conversion. M14, M24, M34 and M44 are not
            // read, so any projective part is dropped.
            return new Matrix3D(
                   (float)m.M11, (float)m.M21, (float)m.M31, (float)m.OffsetX,
                   (float)m.M12, (float)m.M22, (float)m.M32, (float)m.OffsetY,
                   (float)m.M13, (float)m.M23, (float)m.M33, (float)m.OffsetZ);
        }
        public static explicit operator Matrix3D(TransformationMatrix3d matrix) {
			// Copies indices [0..2, 0..3] element for element without transposing, so both types
			// are read as row-major with the translation in column 3.
			return new Matrix3D(
           (float) matrix[0, 0], (float) matrix[0, 1], (float) matrix[0, 2], (float) matrix[0, 3],
           (float) matrix[1, 0], (float) matrix[1, 1], (float) matrix[1, 2], (float) matrix[1, 3],
           (float) matrix[2, 0], (float) matrix[2, 1], (float) matrix[2, 2], (float) matrix[2, 3]
           );
        }

        /// <summary>
        /// Passes the twelve fields row by row, the inverse of the cast above.
        /// </summary>
        public static explicit operator TransformationMatrix3d(Matrix3D matrix) {
        	return new TransformationMatrix3d(
            	      matrix.m00, matrix.m01, matrix.m02, matrix.m03,
                	  matrix.m10, matrix.m11, matrix.m12, matrix.m13,
                  	  matrix.m20, matrix.m21, matrix.m22, matrix.m23
                	);
        }

        /// <summary>
        /// Accessor
        /// </summary>
        public float this[int row, int col] {
            // Rows 0 to 2 and columns 0 to 3 are valid. Any other pair, including a bad column in
            // a valid row, falls through to the throw.
            get {
                switch (row) {
                    case 0:
                        switch (col) {
                            case 0: return m00;
                            case 1: return m01;
                            case 2: return m02;
                            case 3: return m03;
                        }
                        break;
                    case 1:
                        switch (col) {
                            case 0: return m10;
                            case 1: return m11;
                            case 2: return m12;
                            case 3: return m13;
                        }
                        break;
                    case 2:
                        switch (col) {
                            case 0: return m20;
                            case 1: return m21;
                            case 2: return m22;
                            case 3: return m23;
                        }
                        break;
                }
                throw new ArgumentOutOfRangeException("row="+row+" col="+col);
            }
            set {
                // A bad row throws. A bad column inside a valid row only breaks out of the inner
                // switch, so nothing is written and no exception is raised.
                switch (row) {
                    case 0:
                        switch (col) {
                            case 0: m00 = value; break;
                            case 1: m01 = value; break;
                            case 2: m02 = value; break;
                            case 3: m03 = value; break;
                        }
                        break;
                    case 1:
                        switch (col) {
                            case 0: m10 = value; break;
                            case 1: m11 = value; break;
                            case 2: m12 = value; break;
                            case 3: m13 = value; break;
                        }
                        break;
                    case 2:
                        switch (col) {
                            case 0: m20 = value; break;
                            case 1: m21 = value; break;
                            case 2: m22 = value; break;
                            case 3: m23 = value; break;
                        }
                        break;
                    default: throw new ArgumentOutOfRangeException("row="+row+" col="+col);
                }
            }
        }

        /// <summary>
        /// Is this Matrix an identity
        /// </summary>
        public bool IsIdentity() {
            return IsIdentity(PRECISION);
        }

        /// <summary>
        /// Is this Matrix an identity with a specific precision
        /// </summary>
        public bool IsIdentity(float precision) {
		    // All twelve entries are checked, so a matrix with a pure translation is not an
		    // identity.
		    return Compare.Equals(m00,1.0, precision) && Compare.Equals(m01,0.0, precision) && Compare.Equals(m02,0.0, precision) && Compare.Equals(m03,0.0, precision)
       		    && Compare.Equals(m10,0.0, precision) && Compare.Equals(m11,1.0, precision) && Compare.Equals(m12,0.0, precision) && Compare.Equals(m13,0.0, precision)
       		    && Compare.Equals(m20,0.0, precision) && Compare.Equals(m21,0.0, precision) && Compare.Equals(m22,1.0, precision) && Compare.Equals(m23,0.0, precision);
        }

        /// <summary>
        /// Checks if the column vectors of this matrix are all unity vectors
        /// </summary>
        public bool IsUnity() {
            return IsUnity(PRECISION);
        }

        /// <summary>
        /// Checks if the column vectors of this matrix are all unity vectors with a specific precision
        /// </summary>
        public bool IsUnity(float precision) {
            // Checks only that each of the three linear columns has squared length 1.
            // Orthogonality and translation are not checked.
            return Compare.Equals((m00*m00+m10*m10+m20*m20), 1.0, precision)
                && Compare.Equals((m01*m01+m11*m11+m21*m21), 1.0, precision)
                && Compare.Equals((m02*m02+m12*m12+m22*m22), 1.0, precision);
        }

        /// <summary>
        /// Concatenate two matrices
        /// </summary>
        private void Concatenate(Matrix3D tx) {
            // Computes this = this·tx in homogeneous form. The linear part is the 3x3 product, and
            // the translation is this's linear part applied to tx's translation plus this's own
            // translation.
            float a00 = m00*tx[0,0] + m01*tx[1,0]+m02*tx[2,0];
            float a01 = m00*tx[0,1] + m01*tx[1,1]+m02*tx[2,1];
            float a02 = m00*tx[0,2] + m01*tx[1,2]+m02*tx[2,2];
            // Example: this translates by (1,0,0) and tx scales by 2. Then a03 = 0*1 + 1 = 1, so
            // the point (1,0,0) maps to (2,0,0) + (1,0,0) = (3,0,0).
            float a03 = tx[0,3]*m00 + tx[1,3]*m01+tx[2,3]*m02 + m03;

            float a10 = m10*tx[0,0] + m11*tx[1,0]+m12*tx[2,0];
            float a11 = m10*tx[0,1] + m11*tx[1,1]+m12*tx[2,1];
            float a12 = m10*tx[0,2] + m11*tx[1,2]+m12*tx[2,2];
            float a13 = tx[0,3]*m10 + tx[1,3]*m11+tx[2,3]*m12 + m13;

            float a20 = m20*tx[0,0] + m21*tx[1,0]+m22*tx[2,0];
            float a21 = m20*tx[0,1] + m21*tx[1,1]+m22*tx[2,1];
            float a22 = m20*tx[0,2] + m21*tx[1,2]+m22*tx[2,2];
            float a23 = tx[0,3]*m20 + tx[1,3]*m21+tx[2,3]*m22 + m23;

	        // All results are held in locals before any field is written. The formulas read m00 to
	        // m22 repeatedly, and writing early would feed half-updated values into later entries,
	        // even more so when tx is this matrix itself.
	        m00 = a00; m01 = a01; m02 = a02; m03 = a03;
	        m10 = a10; m11 = a11; m12 = a12; m13 = a13;
	        m20 = a20; m21 = a21; m22 = a22; m23 = a23;

        }


        /// <summary>
        /// Multiplication of a 3D point
        /// </summary>
        private Point3F Multiply(Point3F vec) {
               // Applies the linear part and then adds the translation, so the point is treated as
               // a position, not a direction.
               return new Point3F(
                          vec.X*m00 + vec.Y*m01 + vec.Z*m02 + m03,
                          vec.X*m10 + vec.Y*m11 + vec.Z*m12 + m13,
                          vec.X*m20 + vec.Y*m21 + vec.Z*m22 + m23
                       );
        }

        /// <summary>
        /// Transposed copy of this matrix
        /// </summary>
        public Matrix3D CreateTransposed() {
	        // Transposes the 3x3 part and sets the translation to the transposed linear part
	        // applied to the negated translation. For an orthonormal matrix this is the inverse. A
	        // rotation-free translation by (1,2,3) yields a translation of (-1,-2,-3).
	        float X=-m03, Y=-m13, Z=-m23;
	
	        float t03=X*m00 + Y*m10 + Z*m20  ;
	        float t13=X*m01 + Y*m11 + Z*m21  ;
	        float t23=X*m02 + Y*m12 + Z*m22  ;

	        Matrix3D transposed = new Matrix3D(m00, m10, m20, t03,
                                               m01, m11, m21, t13,
                                               m02, m12, m22, t23);
	        return transposed;
        }

        /// <summary>
        /// Inverse copy of this matrix
        /// </summary>
        public Matrix3D CreateInverse() {
            // Division by d is float division, so a zero determinant gives infinities or NaN
            // instead of an exception.
            float d = Determinent;
            // Each linear entry is a 2x2 minor over d. The argument order inside each
            // Determinent2D call sets the cofactor sign.
            float v00= Determinent2D(m11,m12,m21,m22)/d, v01= Determinent2D(m02,m01,m22,m21)/d, v02= Determinent2D(m01,m02,m11,m12)/d; 
            float v10= Determinent2D(m12,m10,m22,m20)/d, v11= Determinent2D(m00,m02,m20,m22)/d, v12= Determinent2D(m02,m00,m12,m10)/d; 
            float v20= Determinent2D(m10,m11,m20,m21)/d, v21= Determinent2D(m01,m00,m21,m20)/d, v22= Determinent2D(m00,m01,m10,m11)/d; 
            float X=-m03, Y=-m13, Z=-m23;
            // The new translation is the new linear part applied to the negated old translation,
            // so that the result maps (M·p + t) back to p.
            float v03=X*v00 + Y*v01 + Z*v02, v13=X*v10 + Y*v11 + Z*v12, v23=X*v20 + Y*v21 + Z*v22;

	        Matrix3D inverse = new Matrix3D(v00, v01, v02, v03, v10, v11, v12, v13, v20, v21, v22, v23);
	        return inverse;
        }

        /// <summary>
        /// Set Matrix to identity transformation
        /// </summary>
        public void SetToIdentity() {
	        // Zeroes all twelve entries through the indexer, then sets the diagonal, which leaves
	        // the translation at zero.
	        for (int i=0; i<3; i++) {
		        for (int j=0; j<4; j++) {
			        this[i,j]=0;
		        }
	        }
	        m00 = m11 = m22 = 1;
        }

        /// <summary>
        /// Set this matrix to a unity matrix
        /// </summary>
        public void SetToUnity() {
			// normalize main vectors
            Point3F Xi = new Point3F(m00,m10,m20).AsUnitVector;
            // This normalises each column of the linear part and sets the translation to zero. A zero
            // column produces NaN through AsUnitVector.
            Point3F Yi = new Point3F(m01,m11,m21).AsUnitVector;
            Point3F Zi = new Point3F(m02,m12,m22).AsUnitVector;

            m00 = Xi.X; m01 = Yi.X; m02 = Zi.X; m03 = 0;
            m10 = Xi.Y; m11 = Yi.Y; m12 = Zi.Y; m13 = 0;
            m20 = Xi.Z; m21 = Yi.Z; m22 = Zi.Z; m23 = 0;
        }

        /// <summary>
        /// Rotate this matrix
        /// </summary>
    	public void Rotate(float angle, Point3F axis) {
        
	        // The axis components are used as given, with no normalisation in this method.
	        float cosAngle = (float)Math.Sin(angle);
	        float sinAngle = (float)Math.Cos(angle);

	        float x = ((1 - sinAngle) * axis.X);
	        float y = ((1 - sinAngle) * axis.Y);
	        float z = ((1 - sinAngle) * axis.Z);

	        // rotMat starts from the identity, so its translation column stays zero and only the
	        // 3x3 entries below are overwritten.
	        Matrix3D rotMat = new Matrix3D();
	        rotMat[0,0] = ( sinAngle + x * axis.X);
	        rotMat[1,0] = ( cosAngle * axis.Z + x * axis.Y);
	        rotMat[2,0] = (-cosAngle * axis.Y + x * axis.Z);

	        rotMat[0,1] = (-cosAngle * axis.Z + y * axis.X);
	        rotMat[1,1] = ( sinAngle + y * axis.Y);
	        rotMat[2,1] = ( cosAngle * axis.X + y * axis.Z);

	        rotMat[0,2] = ( cosAngle * axis.Y + z * axis.X);
	        rotMat[1,2] = (-cosAngle * axis.X + z * axis.Y);
	        rotMat[2,2] = ( sinAngle + z * axis.Z);

	        // rotMat is on the left, so the rotation is applied after this matrix's existing
	        // transform. That also rotates the existing translation, because Concatenate maps it
	        // through rotMat's linear part.
	        Matrix3D result = rotMat*this;

            // The product is a new object, so its values are copied back through the indexer so
            // that this instance changes.
            this.Assign(result);
        }

        /// <summary>
        /// Make equal to other matrix
        /// </summary>
        public void Assign(Matrix3D m ) {
            // Copies all twelve entries, including the translation.
            for (int i=0; i<3; i++) {
                for (int j=0; j<4; j++) {
                    this[i, j] = m[i, j];
                }
            }
        }

        /// <summary>
        /// Deep copy
        /// </summary>
        public object Clone() {
	        // Matrix3D holds only float fields, so this copy shares no state with the original.
	        return new Matrix3D ( m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23);
        }


        #region Object

        /// <summary>
        ///  Compare to another Matrix3D object
        /// </summary>
        public override bool Equals(object obj) {
            // A null argument or a different type returns false. Otherwise each entry must match
            // within PRECISION.
            Matrix3D m3d=obj as Matrix3D;
            if (m3d == null) return false;

            for (int i=0; i<3; i++) {
                for (int j=0; j<4; j++) {
                    if (!Compare.Equals(this[i,j], m3d[i,j], PRECISION)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Get hash code for this object
        /// </summary>
        public override int GetHashCode() {
            return m00.GetHashCode()+m10.GetHashCode()+m20.GetHashCode()
                  +m01.GetHashCode()+m11.GetHashCode()+m21.GetHashCode()
                  +m02.GetHashCode()+m12.GetHashCode()+m22.GetHashCode()
                  +m03.GetHashCode()+m13.GetHashCode()+m23.GetHashCode();
        }
        #endregion Object


        #region Operators

      	public static Matrix3D operator *(Matrix3D m1, Matrix3D m2)	{
      		// Clones m1 first because Concatenate overwrites its receiver, which leaves both
      		// operands unchanged.
      		Matrix3D concatenated = (Matrix3D)m1.Clone();
      		concatenated.Concatenate(m2);
      		return concatenated;
        }

        public static Point3F operator*(Point3F vec, Matrix3D m) {
            // The point is on the left of the operator, but the computation is still the
            // column-vector product M·p + t.
            return m.Multiply(vec);
        }

        public static Line3F operator*(Line3F line, Matrix3D m) {
            // Transforms both endpoints with the full matrix, including the translation.
            return new Line3F(line.P1*m, line.P2*m);  
        }
        /// <summary>
        /// Format output
        /// </summary>
        public override string ToString() {
		    // Prints the three stored rows, one per line with tab-separated values. The implied
		    // fourth row is not shown.
		    return Utils.Id(this)
				+"(\n\t"+m00+" \t"+m01+" \t"+m02+" \t"+m03
				+"\n\t"+m10+" \t"+m11+" \t"+m12+" \t"+m13
				+"\n\t"+m20+" \t"+m21+" \t"+m22+" \t"+m23
				+"\n)";
        }

        #endregion Operators
    }
}
