/*
 * Extends the image model with an indexer that returns IntPtr values, a count, a settable
 * capacity, an untyped data object and a signed-pixel flag.
 */
using System;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Display;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
    public interface IVolumeModel
        : IImageModel, IModel, IUID, INotifier, IActivate, IName
    {
        /// <summary>
        /// Yields raw IntPtr addresses, not managed arrays.
        /// </summary>
        IntPtr this[int index] { get; }
        int Count { get; }
        int Capacity { get; set; }
        object Data { get; set; }
        bool SignedPixels { get; set; }
    }
}
