/*
 * Keeps per-view graphic display flags on top of the plugin manager for the view's layered pane.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.View
{
    internal class ViewAreaPropertyManager : GfxPluginManager
    {
        /// <summary>
        /// Static, so at most one manager across all views reports Dragged. Setting false clears
        /// the field even when another manager holds it.
        /// </summary>
        private static object dragged;

        public bool Dragged
        {
            get { return object.ReferenceEquals(this, dragged); }
            set { dragged = value ? this : null; }
        }

        public bool ContrastedGraphics
        {
            get;
            set;
        }

        public bool OutlinedGraphics
        {
            get;
            set;
        }

        public bool SmoothenedGraphics
        {
            get;
            set;
        }

        public ViewAreaPropertyManager(LayeredPane target) : base(target)
        {
        }
    }
}
