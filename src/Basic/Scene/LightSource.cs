using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// LightSource is the base class for directional and point light sources.
    /// </summary>
    public class LightSource
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public LightSource(Color color, double intensity)
        {
            this.color = color;
            this.intensity = intensity;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Color of the light source.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Intensity of the light source.  Can be is in the range I=[0, 1].
        /// </summary>
        public double Intensity
        {
            get { return intensity; }
            set
            {
                // A NaN fails both comparisons and is stored as is.
                if (value < 0)
                    intensity = 0;
                else if (value > 1.0)
                    intensity = 1;
                else
                    intensity = value;
            }
        }
        #endregion

        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// Color.
        /// </summary>
        private Color color;

        /// <summary>
        /// Intensity.
        /// </summary>
        private double intensity;
        #endregion
        #endregion
    }
}
