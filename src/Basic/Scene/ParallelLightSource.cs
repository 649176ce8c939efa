using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// ParallelLightSource describes a 3d photo source whose light is directed as a directional vector.
    /// </summary>
    public class ParallelLightSource : LightSource
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public ParallelLightSource(Color color, double intensity, Geom.Point3F direction)
            : base(color, intensity)
        {
            this.direction = direction;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets/sets the direction of the light source.
        /// </summary>
        public Geom.Point3F Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        #endregion

        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// Direction.
        /// </summary>
        private Geom.Point3F direction = Geom.Point3F.Undefined;
        #endregion
        #endregion
    }
}
