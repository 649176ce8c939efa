/*
 * Defines a scene model for rendering. It holds a data object, view geometry, visuals, lights and
 * an ambient light, display size and background, and depth-cue settings, and exposes a read-only
 * render policy, result grid and image plane.
 */
using System.Drawing;
using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
    /// <summary>
    /// Values follow declaration order: Quick is 0 and so the default, Progressive is 1, Perfect is
    /// 2.
    /// </summary>
    public enum RenderPolicy : int
    {
        Quick,
        Progressive,
        Perfect
    }

    public interface ISceneModel : IModel, INotifier, IConsolidate, IActivate, IName
    {
        IDataObject DataObject { get; set; }
        IViewGeometry ViewGeometry { get; set; }
        void AddVisual(IVisual visual);
        /// <summary>
        /// Non-generic IList, so items come back as object and need a cast; AddVisual and AddLight
        /// accept the typed values.
        /// </summary>
        IList Visuals { get; }
        void AddLight(LightSource lightSource);
        IList Lights { get; }
        LightSource AmbientLight { get; set; }
        int DisplayRows { get; set; }
        int DisplayColumns { get; set; }
        double DisplayBackgroundValue { get; set; }
        Color DisplayBackgroundColor { get; set; }
        /// <summary>
        /// Only a getter is declared, so callers cannot change the policy through this interface.
        /// </summary>
        RenderPolicy RenderPolicy { get; }
        double DepthCueBegin { get; set; }
        double DepthCueLambda { get; set; }
        DepthCueFunction DepthCueFunction { get; set; }
        IGrid SceneResultGrid { get; }
        IImagePlane ImagePlane { get; }
    }
}
