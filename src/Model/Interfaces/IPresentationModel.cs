/*
 * Declares a presentation model that holds one settable sub-model for each of graphics, shutters,
 * transformation, LUT, modality LUT, filter, mixing, scene and blending. It also inherits the
 * notify, consolidate, activate, name and UID contracts.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
    public interface IPresentationModel
        : IModel, INotifier, IConsolidate, IActivate, IName, IUID
    {
        IGfxModel Gfx { get; set; }
        IGfxModel Shutters { get; set; }
        ITransformationModel Transformation { get; set; }
        ILutModel Lut { get; set; }
        IModalityLutModel ModalityLut { get; set; }
        IFilterModel Filter { get; set; }
        IMixingModel Mixing { get; set; }
        ISceneModel Scene { get; set; }
        IBlendModel Blending { get; set; }
        /// <summary>
        /// Typed as object, so nothing constrains what is stored here, and readers must cast it
        /// back themselves.
        /// </summary>
        object PipelineCookie { get; set; }
    }
}
