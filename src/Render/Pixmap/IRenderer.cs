/*
 * Defines a pixmap renderer that is itself a pixmap, grid and composable node. It has input and
 * output pixmaps, a region of interest and output window, caching, input and output image types, a
 * matrix setter, a validity flag and a node id.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
    public interface IRenderer : IPixMap, IAccess, IGrid, IConsolidate, ICompose
    {
        IPixMap In { get; set; }
        IPixMap Out { get; set; }
        RectangleF ROI { get; set; }
        RectangleF WindowOut { get; set; }
        bool CacheEnabled { get; set; }
        ImageType ImageTypeIn { get; set; }
        ImageType ImageTypeOut { get; set; }
        Matrix2D SetMatrix(Matrix2D matrix);
        bool Valid { get; set; }
        RectangleF ImageDataRect { get; }
        /// <summary>
        /// Takes an untyped parameter object and reports acceptance as a bool.
        /// </summary>
        bool SetParameter(object parm);
        Guid NodeId { get; }
    }
}
