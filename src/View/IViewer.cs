/*
 * Declares cache modes and small interfaces for scene frame rate and gamma correction. IViewer
 * combines naming and gamma correction with a render context, back colour, a plugin check and
 * screen-update notification.
 */
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
    /// <summary>
    /// None is 0, so it is the default CacheMode.
    /// </summary>
    public enum CacheMode : int
    {
        None,
        RetainControl,
        RetainActiveImage
    }

    public interface ISceneFrameRate
    {
        Basic.SceneFrameRate SceneFrameRate { get; set; }
    }

    public interface IGammaCorrection
    {
        GammaCorrection GammaCorrection { get; set; }
    }

    public interface IViewer : IName, IGammaCorrection
    {
        string RenderContext { get; set; }
        bool HasGfxPlugins { get; }
        Color BackColor { get; set; }
        /// <summary>
        /// Takes a Windows Forms Control as the child being reported.
        /// </summary>
        void NotifyScreenUpdate(Control child);
    }
}
