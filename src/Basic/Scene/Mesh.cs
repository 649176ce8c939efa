using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// Concrete class that contains a collection of polyhedral mesh triangle arrays, or a set of child meshes.
    /// </summary>
    public class Mesh
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor.
        /// </summary>
        public Mesh(string id, Color color, Illumination illumination, string drawStyle, MeshSection[] sections)
        {
            this.color = color;
            this.drawStyle = drawStyle;
            this.sections = sections;
            this.childMeshes = null;
            this.id = id;
            this.illumination = illumination;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public Mesh(string id, Mesh[] childMeshes)
        {
            this.childMeshes = childMeshes;
            this.sections = null;
            this.id = id;
        }
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Id
        {
            get { return id; }
        }
        /// <summary>
        /// Gets the draw style.
        /// </summary>
        public string DrawStyle
        {
            get { return drawStyle; }
        }
        /// <summary>
        /// Gets the color.
        /// </summary>
        public Color Color
        {
            get { return this.color; }
        }
        /// <summary>
        /// Gets the illumination.
        /// </summary>
        public Illumination Illumination
        {
            get { return this.illumination; }
        }
        /// <summary>
        /// Gets the sections of this mesh.
        /// </summary>
        public MeshSection[] Sections
        {
            get { return this.sections; }
        }
        /// <summary>
        /// Gets the child meshes.
        /// </summary>
        public Mesh[] ChildMeshes
        {
            get { return this.childMeshes; }
        }
        #endregion

        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// Color.
        /// </summary>
        private Color color;

        /// <summary>
        /// Identifier of this Mesh.
        /// </summary>
        private string id;

        /// <summary>
        /// Illumination properties.
        /// </summary>
        private Illumination illumination;

        /// <summary>
        /// Polyhedral mesh triangle array data.
        /// </summary>
        private MeshSection[] sections;

        /// <summary>
        /// Child meshes of this Mesh.
        /// </summary>
        private Mesh[] childMeshes;

        /// <summary>
        /// Draw style; wire, shaded, etc.
        /// </summary>
        private string drawStyle;

        #endregion
        #endregion
    }
}
