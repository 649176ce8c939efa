/*
 * Serves as the base for the layout managers: it binds to a target control, runs the subclass's
 * DoLayout whenever that control raises Layout, and holds the shared GapX and GapY padding.
 * Setting Target rewires the event subscription, and Dispose removes it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    public abstract class LayoutManager : ILayoutManager, IDisposable
    {
        private Control target;

        /// <summary>
        /// Target - target control
        /// </summary>
        public Control Target 
        { 
            get
            {
                return target;
            }
            set
            {
                // The old target is unsubscribed first, so a replaced control no longer drives
                // this manager's layout.
                if (target != null)
                {
                    target.Layout -= HandleLayout;
                }

                // deafult property for surface!
                target = value;
                if (target != null)
                {
                    // Resets Anchor and Dock so the parent's anchoring and docking do not also
                    // resize the target.
                    target.Anchor = AnchorStyles.None;
                    target.Dock = DockStyle.None;
                    target.Layout += HandleLayout;
                }
            }
        }

        public int GapX { get; set; }

        public int GapY { get; set; }

        /// <summary>
        /// Returns Size.Empty unless a subclass overrides it.
        /// </summary>
        public virtual System.Drawing.Size PreferredSize 
        { 
            get 
            { 
                return Size.Empty; 
            } 
        }

        /// <summary>
        /// The list of free rectangle space within target bounds, excluding the control bounds
        /// If something wrong, return null
        /// </summary>
        public IList<Rectangle> GapList
        {
            get
            {
                try
                {
                    // Starts from the target's whole area at the origin and removes each child's
                    // bounds, then returns the RectangleList itself as the list. Any exception is
                    // logged and yields null.
                    Rectangle bounds = new Rectangle(Point.Empty, Target.Size);
                    RectangleList myList = new RectangleList();
                    myList.Add(bounds);
                    Control.ControlCollection coll = Target.Controls;
                    foreach(Control control in coll)
                    {
                        myList.ExcludeRect(control.Bounds);
                    }
                    return myList;
                }
                catch (Exception ex)
                {
                    JLog.Error = ex;
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Dispose management
        /// </summary>
        public void Dispose()
        {
            // Setting Target to null goes through the setter, which detaches the Layout handler.
            Target = null;
        }

        /// <param name="sender">object</param>
        /// <param name="e">LayoutEventArgs</param>
        protected void HandleLayout(object sender, LayoutEventArgs e)
        {
            // A Layout event raised off the control's thread is marshalled with Invoke, which
            // blocks until DoLayout has run on the control's thread.
            if (Target.InvokeRequired)
            { // In case layout is triggered in different thread
                Target.Invoke(new MethodInvoker(DoLayout));
            }
            else
            {
                DoLayout();
            }
        }

        public abstract void DoLayout();
    }
}
