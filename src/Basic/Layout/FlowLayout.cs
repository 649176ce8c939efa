/*
 * Places the target's children left to right in rows, wrapping when the next child would pass the
 * right gap. Each row is aligned according to the alignment fixed at construction. DoLayout
 * measures the rows and hands each finished one to MoveComponents, while PreferredSize measures
 * all children as a single row.
 */
using System;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    /// <summary>
    /// Layout horizontally from left, from top to bottom
    /// </summary>
    public class FlowLayout : LayoutManager
    {
        /// <summary>
        /// TOP_LEFT - controls were aligned top left corner
        /// </summary>
        public const int TOP_LEFT = 0;

        /// <summary>
        /// TOP_CENTER - controls were aligned top center
        /// </summary>
        public const int TOP_CENTER = 1;

        /// <summary>
        /// TOP_RIGHT - controls were aligned top right corner
        /// </summary>
        public const int TOP_RIGHT = 2;

        /// <summary>
        /// CENTER - controls were aligned in center
        /// </summary>
        public const int CENTER = 3;

        /// <summary>
        /// Holds one of the four constants above. Any other value gets no offset in MoveComponents,
        /// the same as TOP_LEFT.
        /// </summary>
        private readonly int alignment;

        /// <summary>
        /// Initializes a new instance of the FlowLayout class
        /// </summary>
        /// <param name="aTarget">Control</param>
        public FlowLayout(Control aTarget)
            : this(aTarget, TOP_CENTER)
        {
        }
        /// <summary>
        /// Initializes a new instance of the FlowLayout class
        /// </summary>
        /// <param name="aTarget">Control</param>
        /// <param name="align">int</param>
        public FlowLayout(Control aTarget, int align)
            : this(aTarget, align, 0, 0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the FlowLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        /// <param name="align">alignment</param>
        /// <param name="aGapX">horizontal padding</param>
        /// <param name="aGapY">vertical padding</param>
        public FlowLayout(Control aTarget, int align, int aGapX, int aGapY)
        {
            Target = aTarget;
            GapX = aGapX;
            GapY = aGapY;
            alignment = align;
        }

        /// <summary>
        /// Width is GapX plus, for each child, its width and one GapX; height is the tallest child
        /// plus 2*GapY. Labels count by PreferredWidth and PreferredHeight. Example with GapX = 4
        /// and widths 50 and 30: 4 + 54 + 34 = 92.
        /// </summary>
        public override System.Drawing.Size PreferredSize
        {
            get 
            { 
                System.Drawing.Size result;

                Control.ControlCollection collection = Target.Controls;
                if (collection.Count > 0)
                {
                    result = new System.Drawing.Size(GapX, 2 * GapY);
                    foreach (Control control in collection)
                    {
                        if (control is Label)
                        {
                            result.Width += ((Label) control).PreferredWidth + GapX;
                            result.Height = Math.Max(result.Height, ((Label) control).PreferredHeight + 2 * GapY);
                        }
                        else
                        {
                            result.Width += control.Width + GapX;
                            result.Height = Math.Max(result.Height, control.Height + 2 * GapY);
                        }
                    }
                }
                else
                {
                    result = new System.Drawing.Size(2 * GapX, 2 * GapY);
                }
                return result;
            }
        }

        public override void DoLayout()
        {
            System.Drawing.Size size = Target.ClientSize;
            if (size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            // Suspends the target's layout while children move. ResumeLayout(false) at the end
            // resumes it without running a pending layout pass.
            Target.SuspendLayout();

            Control.ControlCollection collection = Target.Controls;

            // This is the row width available between the left and right gaps; for example, a 120
            // wide client with GapX = 10 leaves 100.
            int width = size.Width - GapX * 2;

            int rowWidth = 0;
            int y = GapY; 
            int rowHeight = 0;
            int rowStart = 0;
            int controlIndex = 0;

            foreach (Control control in collection)
            {
                System.Drawing.Size ctrlSize = control.Size;
                // The first child of a row is always accepted, even when it is wider than the
                // available width, so every row holds at least one child.
                if (rowWidth == 0 || rowWidth + ctrlSize.Width <= width)
                {
                    if (rowWidth > 0)
                    {
                        rowWidth += GapX; // add GAP for all controls except the first one
                    }
                    rowWidth += ctrlSize.Width;
                    rowHeight = Math.Max(rowHeight, ctrlSize.Height);
                }
                else
                {
                    // A child that does not fit closes the current row, from rowStart to the
                    // previous index. It then starts the next row, GapY below the tallest child of
                    // the row just closed.
                    MoveComponents(GapX, y, width - rowWidth, rowHeight, rowStart, controlIndex - 1);
                    rowWidth = ctrlSize.Width;
                    y += GapY + rowHeight;
                    rowHeight = ctrlSize.Height;
                    rowStart = controlIndex;
                }
                controlIndex++;
            }

            // Flushes the last row. With no children, lastIndex is -1 and nothing moves.
            MoveComponents(GapX, y, width - rowWidth, rowHeight, rowStart, collection.Count - 1);
            Target.ResumeLayout(false);
        }
        
        /// <summary>
        /// emptyWidth is the unused part of the row. Example: available width 100, children 30 and
        /// 40 with GapX 10 give rowWidth 80 and emptyWidth 20, so TOP_CENTER starts at GapX + 10
        /// and TOP_RIGHT at GapX + 20.
        /// </summary>
        private void MoveComponents(int x, int y, int emptyWidth, int rowHeight, int ctrlIndex, int lastIndex)
        {
            switch (alignment)
            {
                case TOP_CENTER:
                    x += (emptyWidth / 2);
                    break;
                case TOP_RIGHT:
                    x += emptyWidth;
                    break;
                case CENTER:
                    x += (emptyWidth / 2);
                    // CENTER puts the row's middle on the middle of the client height, computed
                    // from that row alone.
                    y += Target.ClientSize.Height / 2 - rowHeight / 2;
                    break;
            }
            for (int i = ctrlIndex; i <= lastIndex; i++)
            {
                // Fetches children by index, so the collection order must match the foreach order
                // used in DoLayout.
                Control c = Target.Controls [i];
                c.Location = new System.Drawing.Point(x, y + (rowHeight - c.Height) / 2);
                x += GapX + c.Width;
            }
        }
    }
}
