/*
 * A full-area layer: a rectangle covering normalized (0,0) to (1,1) that holds an optional
 * OverlayBitMap. The layer owns the bitmap: it disposes a replaced bitmap and its own bitmap on
 * dispose, and gives a deep clone its own copy. The layer counts as visible only when it has a
 * bitmap or children. It is never a hit target and accepts no parent other than null.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// Generic Layer graphics subclass
    /// </summary>
    public class GfxLayerModel : GfxRectangleModel, IGfxLayerModel
    {
        /// <summary>
        /// Owned by this layer; disposed when replaced through BackBitMap or when the layer is
        /// disposed.
        /// </summary>
        private OverlayBitMap bitmap;

        ///<summary>
        /// throws exception; this graphics cannot have a parent
        ///</summary>
        public override object Parent
        {
            set
            {
                // Only null is accepted; any other parent throws.
                if (value != null)
                    throw new System.ArgumentException("GfxLayers do not have a parent");
            }
        }

        public virtual OverlayBitMap BackBitMap
        {
            get
            {
                return bitmap;
            }
            set
            {                
                // Assigning the current instance again does nothing, so the bitmap is not disposed
                // while still in use.
                if (!ReferenceEquals(bitmap, value))
                {
                    if (bitmap != null)
                    {
                        bitmap.Dispose();
                    }
                    bitmap = value;
                    NotifyChange();
                }
            }
        }

        public override bool Visible
        {
            get
            {
                // A layer with neither bitmap nor children is hidden even when the base reports it
                // visible.
                return base.Visible && (bitmap != null || this.ChildCount > 0);
            }
        }
        
        ///<summary>
        /// normalized coordinates
        ///</summary>
        public GfxLayerModel()
            : base()
        {
            // default layer coordinates (normalized)
            Coords = new PointF[] {        
                new PointF(0.0f, 0.0f), 
                new PointF(1.0f, 0.0f), 
                new PointF(1.0f, 1.0f), 
                new PointF(0.0f, 1.0f) };

            // layer default for selection is false
            Selected = false;
        }

        public override bool IsTarget(PointF point, SizeF tolerance)
        {
            // Layers are never picked, whatever the point and tolerance.
            return false;
        }

        ///<summary>
        /// performs a deep clone
        ///</summary>
        public override object DeepClone()
        {
            GfxLayerModel clone = (GfxLayerModel)base.DeepClone();
            if (bitmap != null)
            {
                // The clone gets its own bitmap copy because each layer disposes its own bitmap.
                clone.bitmap = (OverlayBitMap)this.BackBitMap.Clone();
            }
            return clone;
        }

        /// <summary>
        /// disposes the graphics
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Going through the setter disposes the current bitmap and notifies the change.
            BackBitMap = null;
            base.Dispose(disposing);
        }
    }
}
