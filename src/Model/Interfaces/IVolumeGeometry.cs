/*
 * Describes a volume by an origin, three axes and an extent, all given as settable Point3F values.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
    public interface IVolumeGeometry
    {
        Point3F Origin { get; set; }
        Point3F AxisX { get; set; }
        Point3F AxisY { get; set; }
        Point3F AxisZ { get; set; }
        Point3F Extent { get; set; }
    }
}
