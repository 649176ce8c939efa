/*
 * Defines one renderable visual: its rendering type, threshold, opacity and intensity maps, colour
 * settings, illumination, volume mask, mesh, cut, overlay flag and interpolation mode. It also
 * declares the enums for visual type and interpolation mode.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Function;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{

    /// <summary>
    /// Values count from 0 in declaration order, so None is 8. Inserting a member renumbers every
    /// member after it.
    /// </summary>
    public enum VisualType : int
    {
        AverageIntensityProjection,
        MaximumIntensityProjection,
        MinimumIntensityProjection,
        IsoSurface,
        ShadedOpacityBlend,
        OpacityBlend,
        Model,
        SummedIntensity,
        None
    }

    /// <summary>
    /// TriLinear is 0, so it is the value an unset InterpolationMode holds.
    /// </summary>
    public enum InterpolationMode : int
    {
        TriLinear,
        NearestNeighbor
    }

    public interface IVisual
    {
        VisualType Type { get; set; }
        double Threshold { get; set; }
        SampledFunction OpacityMap { get; set; }
        SampledFunction IntensityMap { get; set; }
        ColorScale ColorMap { get; set; }
        Color Color { get; set; }
        Illumination Illumination { get; set; }
        double Opacity { get; set; }
        VolumeMask VolumeMask { get; set; }
        Mesh Mesh { get; set; }
        Cut Cut { get; set; }
        bool Overlaid { get; set; }
        InterpolationMode InterpolationMode { get; set; }
    }
}
