using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// DivergingLightSource describes a 3d point source whose light radiates in all directions.
    /// </summary>
    public class DivergingLightSource : LightSource
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public DivergingLightSource(Color color, double intensity, Geom.Point3F origin)
            : base(color, intensity)
        {
            // Always overwrites the Undefined default set by the field initializer.
            this.origin = origin;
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
        #endregion

        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// Origin.
        /// </summary>
        private Geom.Point3F origin = Geom.Point3F.Undefined;
        #endregion
        #endregion
    }
}
