using System;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene
{
    /// <summary>
    /// Polyhedral mesh triangle array.
    /// </summary>
    public class MeshSection
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="vertexData">Vertex data.</param>
        /// <param name="indexData">Index data.</param>
        /// <param name="vertexConnectivity">Vertex connection type (e.g. triangle strip, triangle list, ...).</param>
        /// <param name="vertexFormat">Vertex format (e.g. VNX, VNXTX).</param>
        /// <param name="vertexSize">Vertex size in bytes (e.g. 36F).</param>
        /// <param name="indexSize">Index size (i.e. sizeof(int) or sizeof(short)).</param>
        public MeshSection(string id, IPrimitiveArray vertexData, IPrimitiveArray indexData, string vertexConnectivity, string vertexFormat, int vertexSize, int indexSize)
        {
            this.id = id;
            this.vertexData = vertexData;
            this.indexData = indexData;
            this.vertexConnectivity = vertexConnectivity;
            this.vertexFormat = vertexFormat;
            this.vertexSize = vertexSize;
            this.indexSize = indexSize;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the vertexData array.
        /// </summary>
        public IPrimitiveArray VertexData
        {
            get { return this.vertexData; }
        }

        /// <summary>
        /// Gets the indexData array.
        /// </summary>
        public IPrimitiveArray IndexData
        {
            get { return this.indexData; }
        }

        /// <summary>
        /// Gets the VertexConnectivity.
        /// </summary>
        public string VertexConnectivity
        {
            get { return this.vertexConnectivity; }
        }

        /// <summary>
        /// Gets the VertexFormat.
        /// </summary>
        public string VertexFormat
        {
            get { return this.vertexFormat; }
        }

        /// <summary>
        /// Gets the VertexSize.
        /// </summary>
        public int VertexSize
        {
            get { return this.vertexSize; }
        }

        /// <summary>
        /// Gets the IndexSize.
        /// </summary>
        public int IndexSize
        {
            get { return this.indexSize; }
        }

        #region PRIVATE
        #region PRIVATE FIELDS
        /// <summary>
        /// Identifier of this MeshSection.
        /// </summary>
        private string id;

        /// <summary>
        /// Vertex data.
        /// </summary>
        private IPrimitiveArray vertexData;

        /// <summary>
        /// Index data.
        /// </summary>
        private IPrimitiveArray indexData;

        /// <summary>
        /// VertexConnectivity.
        /// </summary>
        private string vertexConnectivity;

        /// <summary>
        /// VertexFormat.
        /// </summary>
        private string vertexFormat;

        /// <summary>
        /// VertexSize in bytes.
        /// </summary>
        private int vertexSize;

        /// <summary>
        /// IndexSize in bytes (i.e. sizeof(int) or sizeof(short).
        /// </summary>
        private int indexSize;
        #endregion
        #endregion
    }
}
