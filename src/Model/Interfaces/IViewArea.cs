/*
 * Defines a view area that is itself a grid and is both printable and disposable. It returns a
 * matrix, projection plane, image model and presentation model for each cluster name.
 */
using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
    public interface IViewArea : IDisposable, IPrint, IGrid
    {
        bool Dragged { get; set; }
        bool PictorialMode { get; set; }
        bool ContrastedGraphics { get; set; }
        bool OutlinedGraphics { get; set; }
        bool SmoothenedGraphics { get; set; }
        /// <summary>
        /// Each lookup takes a cluster name, and Clusters returns those names as a string array.
        /// </summary>
        Matrix2D GetMatrix(string cluster);
        IImagePlane GetProjectionPlane(string cluster);
        IImageModel GetImageModel(string cluster);
        IPresentationModel GetPresentationModel(string cluster);
        string [] Clusters { get; }
        void Clear();
        /// <summary>
        /// Plugins are passed as Type objects, not as instances.
        /// </summary>
        void SetGfxPlugins(Type[] plugins);
        void Init(IImageModel image, IPresentationModel presentation);
        /// <summary>
        /// Images, presentations and cluster names come as three separate arrays, and nothing in
        /// the signature ties their lengths together.
        /// </summary>
        void Init(IImageModel[] images, IPresentationModel[] presentations, string[] clusters);
    }
}
