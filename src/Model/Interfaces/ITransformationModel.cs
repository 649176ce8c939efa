/*
 * Defines how a source grid maps onto a destination grid through zoom, scale mode, center, fit
 * size, orientation, interpolation and calibrated pixel size. The mirror and rotate methods change
 * the model by command instead of through a property value.
 */
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
    /// <summary>
    /// Values follow declaration order: ScaleToFit is 0 and the default, Magnify 1, TrueSize 2,
    /// Stretch 3.
    /// </summary>
    public enum TransformationMode : int
    {
        ScaleToFit,
        Magnify,
        TrueSize,
        Stretch
    }

    public interface ITransformationModel : IModel, INotifier, IConsolidate, IActivate, IName
    {
        float ZoomFactor { get; set; }
        TransformationMode ScaleMode { get; set; }
        PointF Center { get; set; }
        SizeF FitSize { get; set; }
        Orientation Orientation { get; set; }
        InterpolationMethod InterpolationMethod { get; set; }
        float CalibratedSrcPixelWidth { get; set; }
        float CalibratedSrcPixelSizeRatio { get; set; }
        bool Tilted { get; }
        void MirrorHorizontal();
        void MirrorVertical();
        void RotateClockwise();
        void RotateCounterClockwise();
        /// <summary>
        /// Both methods take a source and a destination grid, so their result depends on the pair
        /// passed in as well as on the model's settings.
        /// </summary>
        RectangleF GetWindowFor(IGrid src, IGrid dst);
        Matrix2D GetTransformationMatrix(IGrid src, IGrid dst);
     }
}
