using System;                                         
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    /// <summary>
    /// Asynchronously redraws a control, by providing a periode-collapsing mechanism.
    /// </summary>
    public class Invalidater : IDisposable
    {
        public bool InvalidateChildren { get; set; }

        /// <summary>
        /// A strong reference keeps the target alive while a repaint is pending.
        /// </summary>
        private readonly Control target; //must not be weak            
        /// <summary>
        /// Created on the first Invalidate call; each Start within the period folds into one
        /// repaint.
        /// </summary>
        private CollapseHandler invalidater;

        private Rectangle dirtyRect = Rectangle.Empty;
        private readonly Object rectLock = new Object();

        public Invalidater(Control aTarget)
        {
            this.target = aTarget;
        }

        /// <overloads>
        /// <summary>Invalidates the target.</summary>
        /// </overloads>
        /// <summary>Invalidates the target.</summary>
        /// <remarks>This operation does not block.</remarks>
        /// <param name="collapsePeriod">The collapse periode.</param>
        /// <seealso cref="Control.Invalidate()"></seealso>
        public void Invalidate(int collapsePeriod)
        {
            // The client rectangle is in the target's own coordinates, as Control.Invalidate expects.
            Invalidate(this.target.ClientRectangle, collapsePeriod);
        }

        /// <summary>
        /// Invalidates a rectangle in the target.
        /// </summary>
        /// <remarks>This operation does not block.</remarks>
        /// <param name="rect">The dirty rectangle.</param>
        /// <param name="collapsePeriod">The collapse periode.</param>
        /// <seealso cref="Control.Invalidate(System.Drawing.Rectangle)"/>
        public void Invalidate(Rectangle rect, int collapsePeriod)
        {
            if (this.invalidater == null)
            {
                this.invalidater = new CollapseHandler(AsyncInvalidate);
            }
            lock (this.rectLock)
            {
                //partial re-paint may produce more repaints than expected
                this.dirtyRect = (this.dirtyRect.IsEmpty) ? rect : Rectangle.Union(this.dirtyRect, rect);
            }
            this.invalidater.Start(collapsePeriod);
        }

        private void AsyncInvalidate(Object state)
        {
            MethodInvoker invalidate = null;
            // Without a handle BeginInvoke would fail, so the request is dropped; the dirty
            // rectangle is kept for the next request.
            if (!this.target.IsHandleCreated || this.target.Disposing || this.target.IsDisposed)
            {
                return;
            }
            try
            {
                // Runs on the UI thread. The rectangle is taken and cleared under the lock, so
                // each region is repainted once.
                this.target.BeginInvoke(invalidate ?? (invalidate = delegate
                {
                    if (this.target.Disposing || this.target.IsDisposed)
                    {
                        return;
                    }
                    Rectangle rect;
                    lock (this.rectLock)
                    {
                        rect = this.dirtyRect;
                        this.dirtyRect = Rectangle.Empty;
                    }
                    
                    if (!rect.IsEmpty)
                    {            
                        this.target.Invalidate(rect, InvalidateChildren);
                    }
                }));
            }
            catch (ObjectDisposedException)
            {
                // dispose may occur in the other thread during invoke
            }
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        public void Dispose()
        {
            // Stops pending collapses; the target control is not disposed here.
            if (this.invalidater != null)
            {
                this.invalidater.Dispose();
            }
        }
    }                  
}
