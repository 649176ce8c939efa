namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// CutPlane describes a clipping plane.
    /// </summary>
    public class CutPlane : Cut
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public CutPlane(Geom.Point3F origin, Geom.Point3F normal, object visual)
        {
            this.origin = origin;
            this.normal = normal;
            this.visual = visual;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets/sets the origin.
        /// </summary>
        public Geom.Point3F Origin
        {
            get { return origin; }
            set { origin = value; }
        }
        
        /// <summary>
        /// Gets/sets the normal.
        /// </summary>
        public Geom.Point3F Normal
        {
            get { return normal; }
            set { normal = value; }
        }

        /// <summary>
        /// Gets/sets the visual.
        /// </summary>
        public object Visual
        {
            // Any object is accepted. Nothing in this class reads it.
            get { return visual; }
            set { visual = value; }
        }
        #endregion

        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// Origin.
        /// </summary>
        private Geom.Point3F origin;

        /// <summary>
        /// Normal.
        /// </summary>
        private Geom.Point3F normal;

        /// <summary>
        /// Visual (usually a Shape).
        /// </summary>
        private object visual;
        #endregion
        #endregion
    }
}
