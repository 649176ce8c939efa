/*
 * Arranges a target control's children in five regions named by each child's Tag string: north and
 * south bands across the top and bottom, east and west columns between them, and a center that
 * takes the remaining space. PreferredSize and DoLayout scan the children the same way and use
 * only the last child found for each region. GapX and GapY separate the regions from each other
 * and from the client edges.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    /// <summary>
    /// Tags are matched by string equality against the constants below. Any other string is logged
    /// through JLog, and that child is left where it is.
    /// </summary>
    public class BorderLayout : LayoutManager
    {
        /// <summary>
        /// NORTH - edge note above title bar
        /// </summary>
        public const string NORTH = "NORTH";

        /// <summary>
        /// SOUTH - edge note under titlebar
        /// </summary>
        public const string SOUTH = "SOUTH";

        /// <summary>
        /// WEST - edge note in left
        /// </summary>
        public const string WEST = "WEST";

        /// <summary>
        /// EAST - edge note in right
        /// </summary>
        public const string EAST = "EAST";

        /// <summary>
        /// CENTER - edge note middle
        /// </summary>
        public const string CENTER = "CENTER";

        /// <summary>
        /// Initializes a new instance of the BorderLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        public BorderLayout(Control aTarget) 
            : this(aTarget, 0, 0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the BorderLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        /// <param name="aGapX">horizontal padding</param>
        /// <param name="aGapY">vertical padding</param>
        public BorderLayout(Control aTarget, int aGapX, int aGapY)
        {
            Target = aTarget;
            GapX = aGapX;
            GapY = aGapY;
        }

        /// <summary>
        /// Sums the children's current sizes, not their preferred sizes. Example with GapX = GapY =
        /// 5, center 100x50, east 20x60 and north 80x10: width = 5 + 100 + 20 + 2*5 = 135. Height =
        /// max(50, 60) + (2 + 1)*5 = 75, and north adds 10 for 85; its 80 + 10 stays under 135.
        /// </summary>
        public override Size PreferredSize
        {
            get
            {
                // Each center, north or south child adds one GapY, and each east or west child
                // adds one GapX. The height total later uses one GapY more than this count.
                int gapHeightCount = 0;
                int gapWidthCount = 0;
                Control centerControl = null;
                Control northControl = null;
                Control southControl = null;
                Control eastControl = null;
                Control westControl = null;
                Control.ControlCollection collection = Target.Controls;
                foreach (Control control in collection)
                {
                    // A Tag that is not a string yields null here, so that child is skipped
                    // without logging.
                    string constraint = control.Tag as string;
                    if (constraint != null)
                    {
                        // When two children share a region, the later one in the collection
                        // replaces the earlier one.
                        if (CENTER.Equals(constraint))
                        {
                            gapHeightCount++;
                            centerControl = control;
                        }
                        else if (NORTH.Equals(constraint))
                        {
                            gapHeightCount++;
                            northControl = control;
                        }
                        else if (SOUTH.Equals(constraint))
                        {
                            gapHeightCount++;
                            southControl = control;
                        }
                        else if (EAST.Equals(constraint))
                        {
                            gapWidthCount++;
                            eastControl = control;
                        }
                        else if (WEST.Equals(constraint))
                        {
                            gapWidthCount++;
                            westControl = control;
                        }
                        else
                        {
                            JLog.Error = "unknow constraint: " + constraint;
                        }
                    }
                }

                Size result = new Size(0, (gapHeightCount + 1) * GapY);
                // One gap for each side control, e.g. east plus west gives two GapX, each
                // between a side control and the center.
                int width = gapWidthCount * GapX;
                // The middle band is as tall as the tallest of center, east and west, and as wide
                // as their widths summed.
                int height = 0;
                if (centerControl != null)
                {
                    height += centerControl.Height;
                    width += centerControl.Width;
                }
                if (eastControl != null)
                {
                    height = Math.Max(height, eastControl.Height);
                    width += eastControl.Width;
                }
                if (westControl != null)
                {
                    height = Math.Max(height, westControl.Height);
                    width += westControl.Width;
                }
                // With no center, east or west child and no side gaps, the width falls back to a
                // single GapX.
                if (width > 0)
                {
                    result.Width = width + 2 * GapX;
                }
                else
                {
                    result.Width = GapX;
                }
                result.Height = height + (gapHeightCount + 1) * GapY;
                if (northControl != null)
                {
                    result.Width = Math.Max(result.Width, northControl.Width + 2 * GapX);
                    result.Height += northControl.Height;
                }
                if (southControl != null)
                {
                    result.Width = Math.Max(result.Width, southControl.Width + 2 * GapX);
                    result.Height += southControl.Height;
                }
                return result;
            }
        }

        /// <summary>
        /// Places north and south first so they span the full width, then east and west in the
        /// height left between them, then the center in the rectangle that remains. Returns without
        /// changes while the client area has no width or height.
        /// </summary>
        public override void DoLayout()
        {
            Size size = Target.ClientSize;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            Control.ControlCollection collection = Target.Controls;
            foreach (Control c in collection)
            {
                c.SuspendLayout();
            }
            Control centerControl = null;
            Control northControl = null;
            Control southControl = null;
            Control eastControl = null;
            Control westControl = null;
            foreach (Control control in collection)
            {
                string constraint = control.Tag as string;
                if (constraint != null)
                {
                    if (CENTER.Equals(constraint))
                    {
                        centerControl = control;
                    }
                    else if (NORTH.Equals(constraint))
                    {
                        northControl = control;
                    }
                    else if (SOUTH.Equals(constraint))
                    {
                        southControl = control;
                    }
                    else if (EAST.Equals(constraint))
                    {
                        eastControl = control;
                    }
                    else if (WEST.Equals(constraint))
                    {
                        westControl = control;
                    }
                    else
                    {
                        JLog.Error = "unknow constraint: " + constraint;
                    }
                }
            }

            // top, bottom, left and right bound the free rectangle. Each placed region shrinks it
            // by its own size plus one gap.
            int top = GapY;
            int bottom = size.Height - GapY;
            int left = GapX;
            int right = size.Width - GapX;

            // Bounds are assigned only when they differ from the current ones. Example with a
            // 200x100 client, GapX = GapY = 5 and a north child 10 high: the bounds are (5, 5,
            // 190, 10), and top moves to 20.
            if (northControl != null)
            {
                Rectangle bounds = new Rectangle(left, top, right - left, northControl.Height);
                Rectangle oldBounds = northControl.Bounds;
                if (!oldBounds.Equals(bounds))
                {
                    northControl.Bounds = bounds;
                }
                top += northControl.Height + GapY;
            }

            // Continuing the example, a south child 15 high gets (5, 80, 190, 15), and bottom
            // moves from 95 to 75.
            if (southControl != null)
            {
                Rectangle bounds = new Rectangle(left, bottom - southControl.Height, right - left, southControl.Height);
                Rectangle oldBounds = southControl.Bounds;
                if (!oldBounds.Equals(bounds))
                {
                    southControl.Bounds = bounds;
                }
                bottom -= southControl.Height + GapY;
            }

            // East keeps its width and fills the height between north and south. A 30 wide east
            // child gets (165, 20, 30, 55), and right moves from 195 to 160.
            if (eastControl != null)
            {
                Rectangle bounds = new Rectangle(right - eastControl.Width, top, eastControl.Width, bottom - top);
                Rectangle oldBounds = eastControl.Bounds;
                if (!oldBounds.Equals(bounds))
                {
                    eastControl.Bounds = bounds;
                }
                right -= eastControl.Width + GapX;
            }

            // West is assigned without the equality check. A 20 wide west child gets (5, 20, 20,
            // 55), and left becomes 30.
            if (westControl != null)
            {
                westControl.Bounds = new Rectangle(left, top, westControl.Width, bottom - top);
                left += westControl.Width + GapX;
            }

            // Center fills the rest, here (30, 20, 130, 55), so a missing side region simply
            // widens it.
            if (centerControl != null)
            {
                Rectangle bounds = new Rectangle(left, top, right - left, bottom - top);
                if (!centerControl.Bounds.Equals(bounds))
                {
                    centerControl.Bounds = bounds;
                }
            }
            foreach (Control c in collection)
            {
                c.ResumeLayout();
            }
        }
    }
}
