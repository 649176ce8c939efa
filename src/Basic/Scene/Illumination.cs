namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// Describes the illumination patches attached to a shape.
    /// </summary>
    public class Illumination
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public Illumination(double ambient, double diffuse, double specular, double specularPower, double opacity)
        {
            this.ambient = ambient;
            this.diffuse = diffuse;
            this.specular = specular;
            this.specularPower = specularPower;
            this.opacity = opacity;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets/sets the ambient illumination coefficient.
        /// </summary>
        public double Ambient
        {
            get { return ambient; }
            set { ambient = value; }
        }
        /// <summary>
        /// Gets/sets the diffuse illumination coefficient.
        /// </summary>
        public double Diffuse
        {
            get { return diffuse; }
            set { diffuse = value; }
        }
        /// <summary>
        /// Gets/sets the specular illumination coefficient.
        /// </summary>
        public double Specular
        {
            get { return specular; }
            set { specular = value; }
        }
        /// <summary>
        /// Gets/sets the focus of the specular illumination.
        /// </summary>
        public double SpecularPower
        {
            get { return specularPower; }
            set { specularPower = value; }
        }
        /// <summary>
        /// Gets/sets the opacity coefficient.
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }
        #endregion

        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// Ambient.
        /// </summary>
        private double ambient;

        /// <summary>
        /// Diffuse.
        /// </summary>
        private double diffuse;

        /// <summary>
        /// Specular.
        /// </summary>
        private double specular;

        /// <summary>
        /// SpecularPower.
        /// </summary>
        private double specularPower;

        /// <summary>
        /// Opacity.
        /// </summary>
        private double opacity;
        #endregion
        #endregion
    }
}
