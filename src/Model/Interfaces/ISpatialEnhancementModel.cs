/*
 * Extends the filter model with gain, offset, convolution factor, kernel size and filter type, so
 * it fits any IFilterModel slot.
 */
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
    public interface ISpatialEnhancementModel : IFilterModel
    {
        float Gain { get; set; }
        float Offset { get; set; }
        float ConvolutionFactor { get; set; }
        Size KernelSize { get; set; }
        FilterType FilterType { get; set;}
    }
}
