namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// View geometry in the form of a ribbon.
    /// </summary>
    public struct RibbonGeometry : Interfaces.IViewGeometry
    {
        /// <summary>
        /// Ribbon spatial frame centerline coordinate path.
        /// </summary>
        /// <remarks>The Z coordinates of successive points must be equal.</remarks>
        public Geom.Point3F[] Centerline
        {
            get { return centerline; }
            set { centerline = value; }
        }

        /// <summary>
        /// Ribbon spatial frame linear direction.
        /// </summary>
        /// <remarks>
        /// This is the linear direction (and is contained by the Y and Z axes) that is
        /// used to dictate the X axis (the axis orthogonal to Y and Z) of the ribbon spatial frame
        /// at each point in the centerline.  This will typically be an anatomically
        /// meaningful direction (e.g. up, down, left, right, anterior, posterior, superior, inferior).
        /// </remarks>
        public Geom.Point3F LinearDirection
        {
            get { return linearDirection; }
            set { linearDirection = value; }
        }

        /// <summary>
        /// Gets the origin.
        /// </summary>
        public Geom.Point3F Origin
        {
            // Reads element 0 of the centerline. It throws when the centerline is null or empty.
            get
            {
                return centerline[0];
            }
            set
            {
                // Writes into the shared centerline array, so the change is seen through every
                // copy of this struct.
                centerline[0] = value;
            }
        }

        public System.Drawing.SizeF Extent
        {
            get
            {
                // Width is XExtent and height is YUpper - YLower. For yLower -20 and yUpper 30 the
                // height is 50, and it comes out negative if the bounds are swapped.
                return new System.Drawing.SizeF(this.XExtent, this.YUpper - this.YLower);
            }
        }


        /// <summary>
        /// Extent in X direction (for each slab thickness).
        /// </summary>
        /// <remarks>
        /// Although we incorporate this as a spatial attribute, it is
        /// completely independent of spatial length concepts such as
        /// patient millimeters.  It dictates the number of columns generated
        /// in a single multiplanar reformat (MPR) of the underlying image data.
        /// </remarks>
        public float XExtent
        {
            get { return xExtent; }
            set { xExtent = value; }
        }

        /// <summary>
        /// Lower bound of the frame in the Y direction (for each slab thickness).
        /// </summary>
        public float YLower
        {
            get { return yLower; }
            set { yLower = value; }
        }

        /// <summary>
        /// Upper bound of the frame in the Y direction (for each slab thickness).
        /// </summary>
        public float YUpper
        {
            get { return yUpper; }
            set { yUpper = value; }
        }

        /// <summary>
        /// Z value of the front clipping plane (aka slab lower bound).
        /// </summary>
        public float SlabLower
        {
            get { return slabLower; }
            set { slabLower = value; }
        }

        /// <summary>
        /// Z value of the back clipping plane (aka slab upper bound).
        /// </summary>
        public float SlabUpper
        {
            get { return slabUpper; }
            set { slabUpper = value; }
        }

        private Geom.Point3F[] centerline;
        private Geom.Point3F linearDirection;
        private float xExtent;
        private float yLower;
        private float yUpper;
        private float slabLower;
        private float slabUpper;
    }
}
