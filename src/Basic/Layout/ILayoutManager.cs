using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    /// <summary>
    /// Summary description for ILayoutManager.
    /// </summary>
    public interface ILayoutManager : IDisposable
    {
        /// <summary>
        /// Setting Target decides which control's visible children DoLayout arranges.
        /// </summary>
        Control Target { set; get; }
        /// <summary>
        /// GapX and GapY are the spacing between children in pixels, used by DoLayout and
        /// PreferredSize.
        /// </summary>
        int GapX { set; get; }
        int GapY { set; get; }

        /// <summary>
        /// Computes the ideal size based on the visible children size and their layout specifications.
        /// </summary>
        Size PreferredSize { get; }
        /// <summary>
        /// Laies out the visible children of the target control.
        /// </summary>
        void DoLayout();
        /// <summary>
        /// Returns the list of unoccupied rectangles 
        /// </summary>
        IList<Rectangle> GapList { get; }
    }
}
