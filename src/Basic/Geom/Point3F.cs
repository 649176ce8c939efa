using System ;
using System.Windows.Media.Media3D ;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    /// <summary>
	/// Summary  : 3d point
	/// </summary>
	public struct Point3F
	{
        /// <summary>
        /// Empty point3D (0,0,0)
        /// </summary>
        public static Point3F Empty {
			// Empty is the origin. IsEmpty depends on the tolerance in Compare.Equals, so points
			// very near the origin also count as empty.
			get {return new Point3F(0,0,0);}
		}

        /// <summary>
        /// The conversion to WPF widens from float to double without loss. The explicit reverse
        /// conversion rounds back to float.
        /// </summary>
        public static implicit operator System.Windows.Media.Media3D.Point3D(Point3F p) {
			return new System.Windows.Media.Media3D.Point3D(p.x, p.y, p.z);
		}
		public static explicit operator Point3F(System.Windows.Media.Media3D.Point3D p) {
			return new Point3F((float)p.X, (float)p.Y, (float)p.Z);
        }
		/// <summary>
		/// For structs
		/// </summary>
		public bool IsEmpty
		{
			get { return Equals(Empty); }
		}
		// Internal
		float x,y,z;
		
	    /// <summary>
	    /// Constructor
	    /// </summary>
	    public Point3F(
			    float ax,
			    float ay,
				float az
				)
	    {
		    x=ax;
		    y=ay;
		    z=az;
	    }

        /// <summary>
        /// Undefined Point3F
        /// </summary>
        public static Point3F Undefined{
            // NaN is used as a marker for "no value". NaN never compares equal to itself, so use
            // IsDefined instead of == Undefined.
            get { return new Point3F(float.NaN, float.NaN, float.NaN); }
        }

        /// <summary>
        /// Is this Point3F defined?
        /// </summary>
        public bool IsDefined{
            get { return !(float.IsNaN(X) || float.IsNaN(Y) || float.IsNaN(Z)); }
        }

        /// <summary>
        /// Normalized representation of this vector
        /// </summary>
        public Point3F AsUnitVector {
            get {
                // A zero-length vector divides by zero and yields NaN components, which IsDefined
                // reports as false.
                float size = Size;
                return new Point3F(x/size, y/size, z/size);
            }
        }

        /// <summary>
        /// length of this vector
        /// </summary>
        public float Size {
            get {
                return (float)Math.Sqrt(x*x+y*y+z*z);
            }
        }

	    #region Properties
        /// <summary>
        ///  Property
        /// </summary>
	    public float X 
	    {
		    get {return x;} 
		    set {x=value;}
	    }
        /// <summary>
        ///  Property
        /// </summary>
	    public float Y 
	    {
		    get {return y;} 
		    set {y=value;}
	    }
        /// <summary>
        ///  Property
        /// </summary>
	    public float Z 
	    {
		    get {return z;} 
		    set {z=value;}
	    }
		#endregion Properties



		#region Operators
        /// <summary>
        ///  Scale Point3F
        /// </summary>
		public static Point3F operator *(Point3F p, float s) {
			return new Point3F(p.X*s, p.Y*s, p.Z*s);
		}

 	    /// <summary>
 	    ///  Add a vector and a point to a vector
 	    /// </summary>
         public static Point3F operator+(Point3F p, Point3F q) {
		 	return new Point3F(p.X+q.X, p.Y+q.Y, p.Z+q.Z);
	    }

 	    /// <summary>
 	    ///  Subtract a vector from a vector
 	    /// </summary>
        public static Point3F operator-(Point3F p, Point3F q) {
			return new Point3F(p.X-q.X, p.Y-q.Y, p.Z-q.Z);
        }

        /// <summary>
        ///  Add a size to a point
        /// </summary>
		public static Point3F operator+(Point3F p, Size3F q) {
			return new Point3F(p.X+q.Width, p.Y+q.Height, p.Z+q.Depth);
		}

        /// <summary>
        ///  Subtract a size from a point
        /// </summary>
		public static Point3F operator-(Point3F p, Size3F q) {
			return new Point3F(p.X-q.Width, p.Y-q.Height, p.Z-q.Depth);
		}
		
	    /// <summary>
        ///  Negative version  of a Point3F
        /// </summary>
       	public static Point3F operator-(Point3F p) {
       		return new Point3F(-p.X, -p.Y, -p.Z);
       	}

        /// <summary>
        ///  Overrides ==
        /// </summary>
        public static bool operator==(Point3F a, Point3F b) {
            // object.Equals boxes and calls the override below, so == compares with a tolerance.
            return object.Equals(a, b);
        }

        /// <summary>
        ///  Overrides !=
        /// </summary>
		public static bool operator!=(Point3F a, Point3F b) {
			return !object.Equals(a,b);
		}

        /// <summary>
        ///  Dotproduct of two vectors
        /// </summary>
        public static float DotProduct(Point3F p, Point3F q) {
            return p.X*q.X + p.Y*q.Y + p.Z*q.Z;
        }

        /// <summary>
        ///  Crossproduct of two vectors
        /// </summary>
        public static Point3F CrossProduct(Point3F p, Point3F q) {
            // Right-handed cross product. For example, (1, 0, 0) × (0, 1, 0) = (0, 0, 1).
            return new Point3F(p.Y*q.Z-p.Z*q.Y, p.Z*q.X-p.X*q.Z, p.X*q.Y-p.Y*q.X);
        }
		#endregion Operators



		#region Object
        /// <summary>
        ///  Overrides
        /// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Point3F)
			{
				Point3F d2d = (Point3F)obj;
				// Comparison uses the default tolerance of Compare.Equals. The hash uses exact
				// sums, so equal points may hash differently.
				return Compare.Equals(x, d2d.X) && Compare.Equals(y,d2d.Y) && Compare.Equals(z,d2d.Z);
			}
			else return false;
		}

        /// <summary>
        ///  Equals with a specific precision
        /// </summary>
		public bool Equals(object obj, float precision) {
            if (obj is Point3F) {
                Point3F d2d = (Point3F)obj;
                return Compare.Equals(x, d2d.X, precision) && Compare.Equals(y, d2d.Y, precision) && Compare.Equals(z, d2d.Z, precision);
            } else return false;
		}

        /// <summary>
        ///  Provide hash code
        /// </summary>
		public override int GetHashCode() {
			// The hash uses the sum of the coordinates, so permuted coordinates collide.
			return (x+y+z).GetHashCode();
		}
		

        /// <summary>
        ///  Provide string representation
        /// </summary>
		public override string ToString() {
			return "("+x+", "+y+", "+z+")";
		}
		#endregion Object
	}
}
