using System;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// View geometry in the form of a frame.
    /// </summary>
    public struct FrameGeometry : Interfaces.IViewGeometry
    {
        /// <summary>
        /// Type of the frame.
        /// </summary>
        public string FrameType
        {
            // A free-form string with no validation. It is null in a default-constructed value.
            get { return frameType; }
            set { frameType = value; }
        }

        /// <summary>
        /// Position of the frame origin.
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
        /// Spatial extents of the frame.
        /// </summary>
        public System.Drawing.SizeF Extent
        {
            get { return extent; }
            set { extent = value; }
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

        private string frameType;
        private Geom.Point3F origin;
        private Geom.Point3F axisX;
        private Geom.Point3F axisY;
        private System.Drawing.SizeF extent;
        private float slabLower;
        private float slabUpper;
    }
}
