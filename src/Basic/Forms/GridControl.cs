/*
 * Arranges child controls in a grid through a GridLayout and paints only the gaps between the
 * cells itself. Rows, Columns, Gap and SetLayout forward to the layout manager and, only while the
 * control is on screen, trigger a layout pass and a repaint. OnPaint fills the gap rectangles that
 * meet the clip with the back colour, frames selected ISelect children with a pen as wide as the
 * gap, and then lets each IPrint sibling inside a LayeredPane parent draw into those gaps.
 * Background painting and back-colour change handling are left empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Forms
{
    /// <summary>
    /// A grid-based control containing children.
    /// </summary>
    public class GridControl : BasicControl
    {
        /// <summary>
        /// Owned by this control: created in the constructor, disposed and set to null in Dispose;
        /// the grid properties and OnPaint all read through it.
        /// </summary>
        private GridLayout layoutManager;
        private Color selectionColor = Color.Empty;
        /// <summary>
        /// Lazily built by SelectionPen and cached; cleared whenever the colour or the gap changes
        /// so the next paint rebuilds it.
        /// </summary>
        private Pen selectionPen = null;

        /// <summary>
        /// Gets or sets the number of Rows.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If value is less than zero.</exception>
        public int Rows
        {
            get
            {
                return this.layoutManager.Rows;
            }
            set
            {
                // An unchanged value returns early, so no layout pass or repaint happens.
                if (this.Rows != value)
                {
                    this.layoutManager.Rows = value;
                    // Off screen only the layout manager is updated; no layout pass or repaint is
                    // triggered.
                    if (this.IsOnScreen())
                    {
                        PerformLayout();
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of Columns.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If value is less than zero.</exception>
        public int Columns
        {
            get
            {
                return this.layoutManager.Columns;
            }
            set
            {
                if (this.Columns != value)
                {
                    this.layoutManager.Columns = value;
                    if (this.IsOnScreen())
                    {
                        PerformLayout();
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the gap.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If value is less than zero.</exception>
        public int Gap
        {
            get
            {
                // Reads GapX only; the setter always assigns the same value to GapX and GapY.
                return this.layoutManager.GapX;
            }
            set
            {
                if (this.layoutManager.GapX != value || this.layoutManager.GapY != value)
                {
                    this.layoutManager.GapX = value;
                    this.layoutManager.GapY = value;
                    // The pen width equals the gap, so a new gap drops the cached pen.
                    this.selectionPen = null;
                    if (this.IsOnScreen())
                    {
                        PerformLayout();
                        Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the color of the selection.
        /// </summary>
        public Color SelectionColor
        {
            get
            {
                return this.selectionColor;
            }
            set
            {
                if (!this.selectionColor.Equals(value))
                {
                    this.selectionColor = value;
                    this.selectionPen = null;
                    // Repaints regardless of IsOnScreen, because only painting depends on the
                    // colour.
                    Invalidate();
                }
            }
        }

        private Pen SelectionPen
        {
            get
            {
                // Example: Gap 0 yields no pen, so no selection frame is drawn; a colour with
                // alpha 0, including the default Color.Empty, also yields null. With Gap 4 and an
                // opaque colour, a 4-pixel pen is created once and reused until cleared.
                if ((this.selectionPen == null) && (this.Gap > 0))
                {
                    if (this.SelectionColor.A > 0)
                    {
                        this.selectionPen = DrawUtil.CreatePen(this.SelectionColor, this.Gap);
                    }
                }
                return this.selectionPen;
            }
        }

        public bool DoubleBufferred
        {
            get
            {
                return GetStyle(ControlStyles.OptimizedDoubleBuffer);
            }
            set
            {
                SetStyle(ControlStyles.OptimizedDoubleBuffer, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridControl"/> class.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <param name="columns">The columns.</param>
        /// <param name="gap">The gap.</param>
        /// <exception cref="ArgumentOutOfRangeException">If any of the params is less than zero.</exception>
        /// <exception cref="ArgumentOutOfRangeException">If rows=0 and columns=0.</exception>
        public GridControl(int rows, int columns, int gap)
        {
            // The single gap argument is used for both the horizontal and vertical gap.
            this.layoutManager = new GridLayout(this, rows, columns, gap, gap);
            // ReSharper disable VirtualMemberCallInConstructor
            InitControl();
            // ReSharper restore VirtualMemberCallInConstructor
        }

        /// <summary>
        /// Sets the grid-layout of this instance.
        /// </summary>
        /// <param name="rows">The rows.</param>
        /// <param name="columns">The columns.</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public void SetLayout(int rows, int columns)
        {
            // Setting both values before one layout pass avoids the two passes that separate Rows
            // and Columns assignments would cause.
            if (this.Rows != rows || this.Columns != columns)
            {
                this.layoutManager.Rows = rows;
                this.layoutManager.Columns = columns;
                if (this.IsOnScreen())
                {
                    PerformLayout();
                    Invalidate();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Skips releasing the layout manager when the control is already disposed, so a second
            // Dispose does not touch the null field.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    if (this.layoutManager != null)
                    {
                        this.layoutManager.Dispose();
                        this.layoutManager = null;
                    }
                }
            }
            base.Dispose(disposing);
        }

        private void InitControl()
        {
            SuspendLayout();
            // UserPaint with AllPaintingInWmPaint routes all painting through OnPaint, and
            // ResizeRedraw repaints the gaps whenever the size changes.
            SetStyle(ControlStyles.UserPaint
                     | ControlStyles.Opaque
                     | ControlStyles.ResizeRedraw
                     | ControlStyles.AllPaintingInWmPaint,
                     true);
            Name = "GridControl";

            BackColor = MIPColors.IMAGE_BACKGROUND;

            ResumeLayout(false);
        }

        /// <summary>
        /// Printing draws nothing for the grid itself.
        /// </summary>
        public override void Print(RenderEventArgs ev, Color background)
        {
        }

        protected override void OnPaint(PaintEventArgs ev)
        {
            Rectangle clip = ev.ClipRectangle;
            if (clip.Size.IsEmpty)
            {
                return;
            }

            Graphics g = ev.Graphics;

            IList<Rectangle> gapList = this.layoutManager.GapList;
            IList<Rectangle> dirtyGaps = new List<Rectangle>();
            // Only gaps meeting the clip are repainted. If none do, OnPaint returns before drawing
            // anything, including selection frames.
            foreach (Rectangle gap in gapList)
            {
                if (ev.ClipRectangle.IntersectsWith(gap))
                {
                    dirtyGaps.Add(gap);
                }

            }
            if (dirtyGaps.Count == 0)
            {
                return;
            }
            // Off the UI thread the error is logged and nothing is drawn.
            if(this.InvokeRequired)
            {
               JLog.Error = "OnPaint not called from UI-Thread";
                return;
            }
            {
                // Gaps are cleared first so the selection frames and sibling layers drawn next
                // appear on top.
                Brush brush = DrawUtil.CreateBrush(this.BackColor);
                foreach (Rectangle dirtyGap in dirtyGaps)
                {
                    g.FillRectangle(brush, dirtyGap);
                }

                foreach (Control child in Controls)
                {
                    var select = child as ISelect;
                    if (select != null)
                    {
                        if (select.Selected)
                        {
                            Pen pen = SelectionPen;
                            if (pen != null)
                            {
                                var bounds = child.Bounds;
                                // Example: child bounds (10, 10, 100, 80) with Gap 4 give the
                                // rectangle (8, 8, 104, 84); the 4-pixel pen centred on x = 8
                                // covers x 6 to 10, i.e. the gap strip left of the child.
                                var bounds2 = new RectangleF(
                                    bounds.X - this.Gap / 2f,
                                    bounds.Y - this.Gap / 2f,
                                    bounds.Width + this.Gap,
                                    bounds.Height + this.Gap);

                                g.DrawRectangle(pen, bounds2.X, bounds2.Y, bounds2.Width, bounds2.Height);
                            }
                        }
                    }
                }


                {
                    // Sibling layers are only consulted when the parent is a LayeredPane, and they
                    // are visited from the last index to the first.
                    var parent = this.Parent as LayeredPane;
                    if (parent != null)
                    {
                        ControlCollection siblings = parent.Controls;
                        for (int i = siblings.Count - 1; i >= 0; i--)
                        {
                            Control layer = siblings[i];
                            if (!ReferenceEquals(layer, this))
                            {
                                var printer = layer as IPrint;
                                if (printer != null)
                                {
                                    //paint areas of grid
                                    Region old = g.Clip;
                                    // One event copy is reused for all gaps; only its
                                    // ClipRectangle changes per gap.
                                    var ev2 = new RenderEventArgs(ev);
                                    foreach (Rectangle dirtyGap in dirtyGaps)
                                    {
                                        //few plugins support clipping.
                                        g.Clip = new Region(dirtyGap);
                                        // Setting the Graphics clip as well confines drawing to
                                        // this gap even for layers that ignore ClipRectangle.
                                        ev2.ClipRectangle = dirtyGap;
                                        printer.Print(ev2, Color.Empty);
                                    }

                                    // Restores the caller's clip so later painting is not confined
                                    // to the last gap.
                                    g.Clip = old;
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void OnBackColorChanged(EventArgs ev)
        {
            // do not call base, because this would invalidate this control
            // since the control supports transparency of its child controls
            // its BackColor is irrelevant (otherwise this control would hide its children)
        }

        protected override void OnPaintBackground(PaintEventArgs ev)
        {
            // do not call base, because this would clear the background
            // since the control supports transparency of its child controls
            // its background is irrelevant (otherwise this control would hide its children)
        }

        /// <summary>
        /// Finds the nearest GridControl above the given control, maps the control's origin into
        /// grid coordinates and takes the grid's direct child at that point, so a control nested
        /// deep inside a cell resolves to that cell's index. Returns -1 when there is no grid
        /// ancestor or no child at that point.
        /// </summary>
        public static int GetChildIndex(Control child)
        {
            int result = -1;
            var grid = FormUtil.FindParent(child, typeof(GridControl)) as GridControl;
            if (grid != null)
            {
                Point locInGrid = FormUtil.PointToParent(Point.Empty, child, grid);
                Control gridChild = FormUtil.GetChildAtPoint(grid, locInGrid);
                if (gridChild != null)
                {
                    result = FormUtil.GetChildIndex(grid, gridChild);
                }
            }
            return result;
        }
    }
}
