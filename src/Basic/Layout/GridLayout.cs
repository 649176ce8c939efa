using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    /// <summary>
    /// Rows and Columns of this layout are all a same size
    /// The container is divided into a Width/Colunmns * Height/Rows grids
    /// </summary>
    public class GridLayout : LayoutManager
    {
        /// <summary>
        /// Initializes a new instance of the GridLayout class
        /// there contraint, Width and Height need to be set
        /// </summary>
        /// <param name="aTarget">target</param>
        /// <param name="aRows">rows</param>
        /// <param name="aColumns">Columns</param>
        public GridLayout(Control aTarget, int aRows, int aColumns) : this(aTarget, aRows, aColumns, 0, 0)
        {
        }

        /// <summary>
        /// Both start at 1 and the setters keep them at least 1, so dividing by rows or cols never
        /// divides by zero.
        /// </summary>
        private int rows = 1;
        private int cols = 1;
        /// <summary>
        /// Initializes a new instance of the GridLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        /// <param name="aRows">rows</param>
        /// <param name="aColumns">Columns</param>
        /// <param name="aGapX">horizontal padding</param>
        /// <param name="aGapY">vertical padding</param>
        public GridLayout(Control aTarget, int aRows, int aColumns, int aGapX, int aGapY)
        {
            Target = aTarget;
            Rows = aRows;
            Columns = aColumns;
            GapX = aGapX;
            GapY = aGapY;
        }

        /// <summary>
        /// Gets or sets Rows - if value sets is valid, sets Rows
        /// </summary>
        public int Rows
        {
            get
            {
                return rows;
            }

            set
            {
                rows = (value > 0) ? value : 1;
            }
        }

        /// <summary>
        /// Gets or sets Columns, if value sets is valid, sets Columns
        /// </summary>
        public int Columns
        {
            get
            {
                return cols;
            }
            set
            {
                cols = (value > 0) ? value : 1;
            }
        }

        public override Size PreferredSize
        {
            get
            {
                Control.ControlCollection collection = Target.Controls;
                Size size = Size.Empty;
                // get the preferredsize of the biggest columns
                foreach(Control c in collection)
                {
                    if (c is Label)
                    {
                        size.Width = Math.Max(size.Width, ((Label) c).PreferredWidth);
                        size.Height = Math.Max(size.Height, ((Label) c).PreferredHeight);
                    } 
                    else 
                    {
                        size.Width = Math.Max(size.Width, c.Width);
                        size.Height = Math.Max(size.Height, c.Height);
                    }
                }

                int actualRows = ActualRows;
                // Every cell takes the size of the largest child, with a gap before the first cell
                // and after each cell.
                Size result = new Size(GapX * (cols + 1) + cols * size.Width, GapY * (actualRows + 1) + actualRows * size.Height);
                return result;
            }
        }

        public override void DoLayout()
        {
            Size parentSize = Target.ClientSize;
            if (parentSize.Width <= 0 || parentSize.Height <= 0)
            {
                return;
            }
            
            Control.ControlCollection collection = Target.Controls;
            foreach (Control c in collection)
            {
                c.SuspendLayout();
            }

            int actualRows = ActualRows;
            // All columns share one width; e.g. width 400, 3 columns, GapX 10 gives (400-40)/3 =
            // 120.
            int columnWidth = (parentSize.Width - (cols + 1) * GapX) / cols;
            int rowHeight = (parentSize.Height - (actualRows + 1) * GapY) / actualRows;
            Size size = new Size(columnWidth, rowHeight);

            // The pixels lost to integer division are split evenly on both sides to center the
            // grid.
            int offsetX = (parentSize.Width - (cols * (columnWidth + GapX) + GapX)) / 2;
            int offsetY = (parentSize.Height - (actualRows * (rowHeight + GapY) + GapY)) / 2;

            int currentRow = 0;
            int currentCol = 0;

            Point p; Rectangle r;

            // Children fill the grid row by row, left to right, and every child is stretched to
            // the cell size.
            foreach(Control c in collection)
            {
                p = new Point(((columnWidth + GapX) * currentCol) + GapX + offsetX, (rowHeight + GapY) * currentRow + GapY + offsetY);
                r = new Rectangle(p, size);
                
                if (!c.Bounds.Equals(r))
                {
                    c.Bounds = r;
                }

                if (currentCol == cols - 1)
                {
                    currentRow++;
                    currentCol = 0;
                }
                else
                {
                    currentCol++;
                }
            }

            foreach (Control c in collection)
            {
                c.ResumeLayout();
            }
        }

        /// <summary>
        /// Adds rows when there are more children than rows*cols; e.g. 2x3 with 8 children gives 2
        /// extra children, so 3 rows.
        /// </summary>
        public int ActualRows
        {
            get
            {
                int result = rows;
                Control.ControlCollection collection = Target.Controls;
                int count = collection.Count;
                int left = count - rows * cols;
                if (left > 0)
                {
                    int r = left / cols;
                    int w = left % cols;
                    result += r + ((w > 0) ? 1 : 0);
                }
                return result;
            }
        }
    }
}
