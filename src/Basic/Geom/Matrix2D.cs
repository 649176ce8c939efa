using System ;
using System.Drawing ;
using JLog = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log.JLog ;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom {
	/// <summary>
	/// Affine 2D transform stored as two rows [m00 m01 m02; m10 m11 m12]. The third row is
	/// implicitly (0 0 1). Points are mapped as x' = m00*x + m01*y + m02 and y' = m10*x + m11*y +
	/// m12.
	/// </summary>
	public sealed class Matrix2D : ICloneable {

        #region Construction

        /// <summary>
        /// Default tolerance for the identity, unity and Equals checks. Values closer than this
        /// count as equal.
        /// </summary>
        const float Precision = .0001f;

        float m00, m01, m02, m10, m11, m12;

        public Matrix2D(float am00, float am01, float am02, float am10, float am11, float am12) {
            m00=am00;
            m01=am01;
            m02=am02;
            m10=am10;
            m11=am11;
            m12=am12;
        }

	    public Matrix2D() {
            SetToIdentity();
	    }

        public Matrix2D(Matrix2D template) : this(template[0,0], template[0,1], template[0,2], template[1,0], template[1,1], template[1,2]) {
        }

        /// <summary>
        /// GDI+ lists its elements in the order m11, m12, m21, m22, dx, dy, which is column-major
        /// relative to these fields. So index 1 goes to m10 and index 2 goes to m01, not the other
        /// way round.
        /// </summary>
        public Matrix2D(System.Drawing.Drawing2D.Matrix gdiMatrix) {
            float[] elements = gdiMatrix.Elements;
            m00 = elements[0];
            m10 = elements[1];
            m01 = elements[2];
            m11 = elements[3];
            m02 = elements[4];
            m12 = elements[5];
        }

        #endregion Construction


        #region Converter

        /// <summary>
        /// WPF uses row vectors with the offset in the last row, so this matrix is transposed into
        /// it. m02 and m12 become OffsetX and OffsetY, and the z axis passes through unchanged.
        /// </summary>
        public static implicit operator System.Windows.Media.Media3D.Matrix3D(Matrix2D m) {
            return new System.Windows.Media.Media3D.Matrix3D(
                    m.m00, m.m10, 0, 0,
                    m.m01, m.m11, 0, 0,
                    0, 0,1, 0,
                    m.m02, m.m12, 0, 1);
        }

        /// <summary>
        /// This is the inverse of the implicit conversion above. Any z components, perspective
        /// terms and double precision beyond float are dropped.
        /// </summary>
        public static explicit operator Matrix2D(System.Windows.Media.Media3D.Matrix3D m) {
           return new Matrix2D(
               (float)m.M11, (float)m.M21, (float)m.OffsetX, 
               (float)m.M12, (float)m.M22, (float)m.OffsetY);
        }

        #endregion Converter


        #region Properties

        /// <summary>
        /// Accessor
        /// </summary>
        public float this[int row, int col] {
            get {
                // Only rows 0 and 1 with columns 0 to 2 are valid. Any other pair falls through to
                // the exception.
                switch (row) {
                    case 0:
                        switch (col) {
                            case 0: return m00;
                            case 1: return m01;
                            case 2: return m02;
                        }
                        break;
                    case 1:
                        switch (col) {
                            case 0: return m10;
                            case 1: return m11;
                            case 2: return m12;
                        }
                        break;
                }
                throw new ArgumentOutOfRangeException("row="+row+" col="+col);
            }
            set {
                // A bad row throws, but a bad column in a valid row is ignored without any error.
                switch (row) {
                    case 0:
                        switch (col) {
                            case 0: m00 = value; break;
                            case 1: m01 = value; break;
                            case 2: m02 = value; break;
                        }
                        break;
                    case 1:
                        switch (col) {
                            case 0: m10 = value; break;
                            case 1: m11 = value; break;
                            case 2: m12 = value; break;
                        }
                        break;
	                default: throw new ArgumentOutOfRangeException("row="+row+" col="+col);
                }
            }
        }

        /// <summary>
        /// Scaling factor in x-direction
        /// </summary>
        public float ScaleX {
            get {
                // This reports the length of the first row (m00, m01), not of the first column.
                // For a pure rotation it is 1. For a diagonal scale of (2, 3) it is 2.
                return Math.Abs(Multiply(new SizeF(1,1)).Width);  
            }
        }

        /// <summary>
        /// Scaling factor in y-direction
        /// </summary>
        public float ScaleY {
            get {
                // This reports the length of the second row (m10, m11). For a diagonal scale of
                // (2, 3) it is 3.
                return Math.Abs(Multiply(new SizeF(1,1)).Height);  
            }
        }

        /// <summary>
        /// Determinent of this matrix
        /// </summary>
        public float Determinent {
            get {
                // The determinant of the linear 2x2 part only, since translation does not affect
                // it. A value of zero means the matrix cannot be inverted.
                return m00*m11-m01*m10;
            }
        }

        /// <summary>
        /// Translation vector
        /// </summary>
        public PointF Translation {
            get {
                return new PointF(m02, m12);
            }
            set {
                m02 = value.X;
                m12 = value.Y;
            }
        }

        /// <summary>
        /// Transposed copy of this matrix
        /// </summary>
        public Matrix2D CreateTransposed() {
            // The linear part is swapped across the diagonal. The new translation is the old
            // translation, negated, and multiplied by the columns of the original linear part.
            float X=-m02, Y=-m12;
	
            float _02=X*m00 + Y*m10;
            float _12=X*m01 + Y*m11;

	        Matrix2D transposed = new Matrix2D(m00, m10, _02,
                                               m01, m11, _12);
            return transposed;
        }

        /// <summary>
        /// Inverse copy of this matrix
        /// </summary>
        public Matrix2D CreateInverse() {
            // If the determinant is zero, float division yields infinities or NaN rather than
            // throwing. Callers must make sure the matrix is invertible.
            float d = Determinent;
            float v00= m11/d, v01= -m01/d; 
            float v10= -m10/d, v11= m00/d; 
            float X=-m02, Y=-m12;
            float v02=X*v00 + Y*v01, v12=X*v10 + Y*v11;

	        Matrix2D inverse = new Matrix2D(v00, v01, v02,
                                            v10, v11, v12);
            return inverse;
        }

	    #endregion Properties


        #region Operations

        /// <summary>
        /// Multiplication of a point
        /// </summary>
        private PointF Multiply(PointF vec) {
            return new PointF(
                    vec.X*m00 + vec.Y*m01 + m02,
                    vec.X*m10 + vec.Y*m11 + m12
                    );
        }

        /// <summary>
        /// Scale a size (take the row vectors of this matrix to determine length)
        /// </summary>
        private SizeF Multiply(SizeF size) {        // helper to take transformed height or width
            // The lengths of the row vectors are used, so rotation does not change the result. A
            // 90° rotation scaled by 2 maps a size of (1, 1) to (2, 2).
            float ewx = (float)Math.Sqrt(m00*m00 + m01*m01);
            float ewy = (float)Math.Sqrt(m10*m10 + m11*m11);

            SizeF result = new SizeF(Math.Abs(size.Width*ewx), Math.Abs(size.Height*ewy));
            return result;
        }

        /// <summary>
        /// Scale a gradient
        /// </summary>
        private Gradient Multiply(Gradient g) {
            // A gradient is a direction, so only the linear part applies and translation is left
            // out.
            Gradient result = new Gradient(g.X * m00 + g.Y * m01, 
                                           g.X * m10 + g.Y * m11);
            return result;
        }


        /// <summary>
        /// Concatenate two matrices
        /// </summary>
        private void Concatenate(Matrix2D tx) {

            // Computes this = this * tx, so tx is applied first to a point and then this matrix.
            // The temporaries are needed because the fields are overwritten only after all six
            // values have been computed.
            float a00 = m00*tx[0,0] + m01*tx[1,0];
            float a10 = m10*tx[0,0] + m11*tx[1,0];
            float a01 = m00*tx[0,1] + m01*tx[1,1];
            float a11 = m10*tx[0,1] + m11*tx[1,1];
            float a02 = m00*tx[0,2] + m01*tx[1,2] + m02;
            float a12 = m10*tx[0,2] + m11*tx[1,2] + m12;

	        m00 = a00;
	        m10 = a10;
	        m01 = a01;
	        m11 = a11;
	        m02 = a02;
	        m12 = a12;
        }

        /// <summary>
        /// Set matrix to identity transformation
        /// </summary>
        public void SetToIdentity() {
		    m00=m11=1;  m10=m01=m02=m12=0;
        }

        /// <summary>
        /// Is this Matrix an identity
        /// </summary>
        public bool IsIdentity() {
            return IsIdentity(Precision);
        }

        /// <summary>
        /// Is this Matrix an identity with a specific precision
        /// </summary>
        public bool IsIdentity(float precision) {
            return Compare.Equals(m00, 1.0, precision)
                && Compare.Equals(m01, 0.0, precision)
                && Compare.Equals(m02, 0.0, precision)
                && Compare.Equals(m10, 0.0, precision)
                && Compare.Equals(m11, 1.0, precision)
                && Compare.Equals(m12, 0.0, precision);
        }

        /// <summary>
        /// Set this matrix to a unity matrix
        /// </summary>
        public void SetToUnity() {
            // Normalises each column (the images of the x and y axes) to length 1 and keeps the
            // translation. A zero column leads to division by zero, depending on Util2D.
            PointF Xi = Util2D.CreateUnitVector(new PointF(m00,m10));
            PointF Yi = Util2D.CreateUnitVector(new PointF(m01,m11));

            m00 = Xi.X;
            m01 = Yi.X;
            m10 = Xi.Y;
            m11 = Yi.Y;
        }

        /// <summary>
        /// Checks if the column vectors of this matrix are both unity vectors
        /// </summary>
        public bool IsUnity() {
            return IsUnity(Precision);
        }

        /// <summary>
        /// Checks if the column vectors of this matrix are both unity vectors with a specific precision
        /// </summary>
        public bool IsUnity(float precision) {
            // Checks squared lengths against 1. Since |v|² ≈ 1 + 2ε, the tolerance on the length
            // itself is about half of precision.
            return Compare.Equals((m00*m00+m10*m10), 1.0, precision)
                && Compare.Equals((m01*m01+m11*m11), 1.0, precision);
        }

        /// <summary>
        /// Calculate the rotation angle (expressed in radians from 0 to 2Pi)
        /// (assuming a unity matrix)
        /// </summary>
        private float AngleInRadians {
            get {
                // The angle is taken from the normalised first column, which is the image of the x
                // axis, so any scaling does not affect it.
                Matrix2D unity = new Matrix2D(this);
                unity.SetToUnity();
                float x = unity.m00;
                float y = unity.m10;

                float angle;
                // The axis-aligned cases are snapped so that almost-zero components return exactly
                // 0, π/2, π or 3π/2. This avoids Atan2 returning values near 0 or 2π.
                if (Compare.Equals(x, 0)) {
                    angle = (y > 0) ? (float)(Math.PI/2) : (float)(Math.PI+Math.PI/2);
                }
                else if (Compare.Equals(y, 0)) {
                    angle = (x > 0) ? 0 : (float)Math.PI;
                } else {
                    angle = (float)Math.Atan2(y, x);
                    // Atan2 returns values in (-π, π]. Adding 2π moves negative angles into [0,
                    // 2π). For example, -π/2 becomes 3π/2.
                    if (angle < 0) angle=(float)(2*Math.PI+angle);
                }
                return angle;
            }
        }

        /// <summary>
        /// Calculate the rotation angle (expressed in degrees from 0 to 360)
        /// (assuming a unity matrix)
        /// </summary>
        private float AngleInDegrees {
            get {
                return AngleInRadians/(float)(System.Math.PI/180);
            }
        }

        #endregion Operations


        #region Object

        /// <summary>
        /// Compare to another Matrix2D object
        /// </summary>
        public override bool Equals(object obj) {
            Matrix2D m2d = obj as Matrix2D;
            if (m2d==null) return false;
            // Equality uses a tolerance, but GetHashCode uses exact float bits. Two matrices that
            // are equal within Precision can therefore have different hash codes.
            return Compare.Equals(m00, m2d[0,0], Precision) 
                && Compare.Equals(m01, m2d[0,1], Precision)
                && Compare.Equals(m02, m2d[0,2], Precision)
                && Compare.Equals(m10, m2d[1,0], Precision)
                && Compare.Equals(m11, m2d[1,1], Precision)
                && Compare.Equals(m12, m2d[1,2], Precision);
        }

        /// <summary>
        /// Get hash code for this object
        /// </summary>
        public override int GetHashCode() {
            return m00.GetHashCode()+m10.GetHashCode()+m01.GetHashCode()+m11.GetHashCode()+m02.GetHashCode()+m12.GetHashCode();
        }

        /// <summary>
        /// Format output
        /// </summary>
        public override string ToString() {
		    return Utils.Id(this)
				+"(\n    "+m00+"  "+m01+"  "+m02
				+"\n    "+m10+"  "+m11+"  "+m12
				+"\n)";
        }

        #endregion Object


        #region ICloneable Members

        /// <summary>
        /// Deep copy of the Matrix2D object
        /// </summary>
        public object Clone() {
            return new Matrix2D(m00,m01,m02,m10,m11,m12);
        }

		#endregion ICloneable Members


        #region Operators

        /// <summary>
        /// Multiplication of two matrices
        /// </summary>
        public static Matrix2D operator*(Matrix2D m1, Matrix2D m2) {
            // The product is computed on a clone, so neither operand is changed. In m1 * m2 a
            // point is transformed by m2 first and then by m1.
            Matrix2D concatenated = (Matrix2D)m1.Clone();
            concatenated.Concatenate(m2);
            return concatenated;
        }

        /// <summary>
        /// Multiplication of a Point
        /// </summary>
        public static PointF operator*(Point vec, Matrix2D m) {
            // Vectors are written on the left (p * m), but the multiplication itself treats the
            // point as a column vector.
            return m.Multiply((PointF)vec);
        }

        /// <summary>
        /// Multiplication of a PointF
        /// </summary>
        public static PointF operator*(PointF vec, Matrix2D m) {
            return m.Multiply(vec);
        }

        /// <summary>
        /// Multiplication of a line
        /// </summary>
        public static LineF operator*(LineF line, Matrix2D m) {
            return new LineF(line.P1*m, line.P2*m);  
        }

        /// <summary>
        /// Scale a gradient
        /// </summary>
        public static Gradient operator*(Gradient g, Matrix2D m) {        
            return m.Multiply(g);                 
        }

        /// <summary>
        /// Multiplication of a size
        /// </summary>
        public static SizeF operator*(SizeF size, Matrix2D m) {        // helper to take transformed height or width
            return m.Multiply(size);                 
        }

        /// <summary>
        /// Multiplication of a rectangle (only rotations of 0 (or close to) and multiples of 90 degrees make sense)
        /// </summary>
        public static RectangleF operator*(RectangleF rect, Matrix2D m) {
            // The message is logged only when both m00 and m01 are clearly non-zero, meaning the
            // rotation is not a multiple of 90°. The result is still returned, as the bounding box
            // of just two corners.
            if(!Compare.Equals(m.m00, 0.0, 0.01) && !Compare.Equals(m.m01, 0.0, 0.01)) {
                JLog.Error = string.Format("Rotating a rectangle over {0} degrees makes no sense.", m.AngleInDegrees);
            }
            PointF tlt = rect.Location*m;
            PointF brt = new PointF(rect.Right, rect.Bottom)*m;

            // Min and Abs normalise the rectangle so its width and height stay non-negative even
            // when the transform flips an axis.
            return  new RectangleF(Math.Min(brt.X, tlt.X), Math.Min(brt.Y, tlt.Y), Math.Abs(brt.X-tlt.X), Math.Abs(brt.Y-tlt.Y));
        }

        #endregion Operators


        #region Gdi+

        /// <summary>
        /// Gdi+ Matrix
        /// </summary>
        public System.Drawing.Drawing2D.Matrix GdiMatrix 
        {
            get { 
			    // The arguments are in the same column-major order as the GDI+ constructor above,
			    // so a round trip keeps all six values.
			    return new System.Drawing.Drawing2D.Matrix(m00,m10,m01,m11,m02,m12);
            }
        }

        /// <summary>
        /// Initialize from Gdi+ Matrix
        /// </summary>
        public void InitFrom(System.Drawing.Drawing2D.Matrix gdiMatrix) {
            float[] elements = gdiMatrix.Elements;
            m00 = elements[0];
            m01 = elements[2];
            m02 = elements[4];
            m10 = elements[1];
            m11 = elements[3];
            m12 = elements[5];
        }

        #endregion Gdi+
    }
}
