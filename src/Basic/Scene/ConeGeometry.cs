using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// View geometry in the form of a cone.
    /// </summary>
    public struct ConeGeometry : Interfaces.IViewGeometry
    {
        /// <summary>
        /// Position of the cone origin.
        /// </summary>
        public Geom.Point3F Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        /// <summary>
        /// Direction of the x-axis.
        /// </summary>
        public Geom.Point3F AxisX
        {
            get { return axisX; }
            set { axisX = value; }
        }

        /// <summary>
        /// Direction of the y-axis.
        /// </summary>
        public Geom.Point3F AxisY
        {
            get { return axisY; }
            set { axisY = value; }
        }

        /// <summary>
        /// Direction of the z-axis.
        /// </summary>
        public Geom.Point3F AxisZ
        {
            // Recomputed from AxisX and AxisY on each read and never stored. Its length and
            // handedness follow the two stored axes.
            get { return Geom.Point3F.CrossProduct(this.axisX, this.AxisY); }
        }

        /// <summary>
        /// Distance from the viewer to the origin (controls the field of view).
        /// </summary>
        public float ViewDistance
        {
            get { return viewDistance; }
            set { viewDistance = value; }
        }

        /// <summary>
        /// Readonly. Position of viewer.
        /// </summary>
        public Geom.Point3F ViewerPosition
        {
            get
            {
                // The viewer stands ViewDistance behind the origin along -AxisZ. A negative
                // distance puts it in front.
                Geom.Point3F offset = AxisZ * -ViewDistance;
                Geom.Point3F viewerPosition = Origin + offset;
                return viewerPosition;
            }
        }
        
        /// <summary>
        /// x and y angular extents of the field of view.
        /// </summary>
        public System.Drawing.SizeF FieldOfView
        {
            get { return fieldOfView; }
            set { fieldOfView = value; }
        }

        /// <summary>
        /// Readonly.  x and y spatial extents of the field of view.
        /// </summary>
        public System.Drawing.SizeF Extent
        {
            get
            {
                // The full width is 2*|d|*tan(fov/2), with fov in radians as Math.Tan expects. For
                // d = 100 and fov = 0.5, that gives about 51.1.
                return new System.Drawing.SizeF(2.0f * (float)(Math.Abs(this.viewDistance) * Math.Tan((double)(this.fieldOfView.Width / 2.0f))),
                                 2.0f * (float)(Math.Abs(this.viewDistance) * Math.Tan((double)(this.fieldOfView.Height / 2.0f))));
            }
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

        private Geom.Point3F origin;
        private Geom.Point3F axisX;
        private Geom.Point3F axisY;
        private System.Drawing.SizeF fieldOfView;
        private float viewDistance;
        private float slabLower;
        private float slabUpper;
    }
}
