using System ;
using System.Windows.Media.Media3D ;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    /// <summary>
	/// Summary  : integer 3d point
	/// </summary>
	public struct Point3
	{
		// Internal
		int x,y,z;

        /// <summary>
        /// Empty point3D (0,0,0)
        /// </summary>
        public static Point3 Empty {
			get {return new Point3(0,0,0);}
		}

		/// <summary>
		/// For structs
		/// </summary>
		public bool IsEmpty
		{
			// Empty means exactly (0, 0, 0). The default value of the struct is therefore empty.
			get { return Equals(Empty); }
		}

	    /// <summary>
	    /// Constructor
	    /// </summary>
	    public Point3(
			    int ax,
			    int ay,
				int az
				)
	    {
		    x=ax;
		    y=ay;
		    z=az;
	    }


	    #region Properties
        /// <summary>
        ///  Property
        /// </summary>
	    public int X 
	    {
		    get {return x;} 
		    set {x=value;}
	    }
        /// <summary>
        ///  Property
        /// </summary>
	    public int Y 
	    {
		    get {return y;} 
		    set {y=value;}
	    }
        /// <summary>
        ///  Property
        /// </summary>
	    public int Z 
	    {
		    get {return z;} 
		    set {z=value;}
	    }
	    #endregion Properties



		#region Object
        /// <summary>
        ///  Overrides
        /// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Point3)
			{
				Point3 d2d = (Point3)obj;
				return (x==d2d.X) && (y==d2d.Y) && (z==d2d.Z);
			}
			else return false;
		}

        /// <summary>
        ///  Overrides ==
        /// </summary>
        public static bool operator==(Point3 a, Point3 b)
		{
			// object.Equals boxes both values and then calls the overridden Equals, so the
			// comparison is exact per component.
			return object.Equals(a, b);
		}

        /// <summary>
        ///  Overrides !=
        /// </summary>
		public static bool operator!=(Point3 a, Point3 b)
		{
			return !object.Equals(a,b);
		}

        /// <summary>
        ///  Provide hash code
        /// </summary>
		public override int GetHashCode() {
			// The hash uses the sum of the coordinates, so (1, 2, 0) and (0, 0, 3) get the same
			// hash.
			return (X+Y+Z).GetHashCode();
		}
		

        /// <summary>
        ///  Provide string representation
        /// </summary>
		public override string ToString() {
			return "("+X+","+Y+","+Z+")";
		}
		#endregion Object
	}
}
