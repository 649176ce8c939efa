using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    /// <summary>
    /// Layout vertically from top, from left to right
    /// </summary>
    public class StackLayout : LayoutManager
    {
        /// <summary>
        /// TOP - the components are aligned top
        /// </summary>
        public const int TOP = 0;

        /// <summary>
        /// CENTER - the components are aligned center
        /// </summary>
        public const int CENTER = 1;

        /// <summary>
        /// BOTTOM - the components are aligned bottom
        /// </summary>
        public const int BOTTOM = 2;

        /// <summary>
        /// One of TOP, CENTER or BOTTOM; any other value places each column from the top.
        /// </summary>
        private readonly int alignment;

        /// <summary>
        /// Initializes a new instance of the StackLayout class
        /// </summary>
        /// <param name="aTarget">Control</param>
        public StackLayout(Control aTarget)
            : this(aTarget, TOP, 0, 0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the StackLayout class
        /// </summary>
        /// <param name="aTarget">Control</param>
        /// <param name="align">align</param>
        public StackLayout( Control aTarget, int align)
            : this(aTarget, align, 0, 0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the StackLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        /// <param name="align">align</param>
        /// <param name="aGapX">horizontal padding</param>
        /// <param name="aGapY">vertical padding</param>
        public StackLayout(Control aTarget, int align, int aGapX, int aGapY)
        {
            Target = aTarget;
            GapX = aGapX;
            GapY = aGapY;
            alignment = align;
        }

        public override Size PreferredSize
        {
            get
            {
                // All children stacked in one column: heights are summed, with one gap added
                // between each pair of neighbours.
                Size result = new Size(2 * GapX, 2 * GapY);
                Control.ControlCollection collection = Target.Controls;
                foreach (Control control in collection)
                {
                    if (control is Label)
                    {
                        result.Height += ((Label)control).PreferredHeight;
                        result.Width = Math.Max(result.Width, ((Label)control).PreferredWidth + 2 * GapX);
                    }
                    else
                    {
                        result.Height += control.Height;
                        result.Width = Math.Max(result.Width, control.Width + 2 * GapX);
                    }
                }
                if (collection.Count > 1)
                {
                    result.Height += GapY * (collection.Count - 1);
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

            Target.SuspendLayout();

            Control.ControlCollection collection = Target.Controls;

            // Usable column height inside the top and bottom margins.
            int height = size.Height - GapY * 2;

            int x = GapX;
            int colHeight = 0;
            int colWidth = 0;
            int colStart = 0;
            int controlIndex = 0;

            foreach (Control control in collection)
            {
                System.Drawing.Size CSize = control.Size;
                // The first control of a column is always accepted, even when it is taller than
                // the column.
                if (colHeight == 0 || colHeight + CSize.Height <= height)
                {
                    if (colHeight > 0)
                    {
                        colHeight += GapY; // add GAP for all controls except the first one
                    }
                    colHeight += CSize.Height;
                    colWidth = Math.Max(colWidth, CSize.Width);
                }
                else
                {
                    // When a control does not fit, the finished column is placed and the next
                    // column starts one gap to its right.
                    MoveComponents(x, GapY, colWidth, height - colHeight, colStart, controlIndex - 1);
                    colHeight = CSize.Height;
                    x += GapX + colWidth;
                    colWidth = CSize.Width;
                    colStart = controlIndex;
                }
                controlIndex++;
            }

            // The last column is never closed inside the loop, so it is placed here.
            MoveComponents(x, GapY, colWidth, height - colHeight, colStart, collection.Count - 1);
            Target.ResumeLayout(false);
        }

        private void MoveComponents(int x, int y, int columnWidth, int emptyHeight, int ctrlIndex, int lastIndex)
        {
            switch (alignment)
            {
                case CENTER:
                    // Half of the leftover height centers the column vertically; with 60 left over
                    // it moves down 30.
                    y += emptyHeight / 2;
                    break;
                case BOTTOM:
                    y += emptyHeight;
                    break;
            }
            for (int i = ctrlIndex; i <= lastIndex; i++)
            {
                Control c = Target.Controls[i];
                c.Location = new System.Drawing.Point(x, y);
                // Every control in a column is stretched to the width of the widest one.
                c.Width = columnWidth;
                y += GapY + c.Height;
            }
        }
    }
}
