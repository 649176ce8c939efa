/*
 * Lays out children on a grid whose extent is the furthest X + Width and Y + Height among their
 * MatrixConstraint tags, scaling grid cells so the grid fills the client area. Every child must
 * carry a MatrixConstraint in Tag. Both PreferredSize and DoLayout throw on any other Tag,
 * including null.
 */
using System.Windows.Forms;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    public class MatrixLayout : LayoutManager
    {
        /// <summary>
        /// Initializes a new instance of the MatrixLayout class
        /// </summary>
        /// <param name="aTarget">Control</param>
        public MatrixLayout(Control aTarget) 
            : this(aTarget, 0, 0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the MatrixLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        /// <param name="aXGap">x interval </param>
        /// <param name="aYGap">y interval</param>
        public MatrixLayout(Control aTarget, int aXGap, int aYGap)
        {
            Target = aTarget;
            GapX = aXGap;
            GapY = aYGap;
        }

        /// <summary>
        /// Finds the largest pixels-per-cell ratio among the children, using preferred size for
        /// Labels, then multiplies it by the grid extent. Example: a 100 wide child spanning 2
        /// cells and a 30 wide child spanning 1 give max(50, 30) = 50 per cell; with an extent of 3
        /// cells the width is 150 + 2*GapX.
        /// </summary>
        public override System.Drawing.Size PreferredSize
        {
            get 
            { 
                System.Drawing.Size size = System.Drawing.Size.Empty; 
                System.Drawing.SizeF componentPreferredSize = System.Drawing.SizeF.Empty;
                
                Control.ControlCollection coll = Target.Controls;
                foreach(Control control in coll)
                {
                    object obj = control.Tag;
                    if (!(obj is MatrixConstraint))
                    {
                        throw new System.Exception("Unknown constraint:" + Utils.Id(obj));
                    }

                    MatrixConstraint theConstraint = (MatrixConstraint) obj;
                    size.Width      = System.Math.Max(size.Width, theConstraint.X + theConstraint.Width);
                    size.Height     = System.Math.Max(size.Height, theConstraint.Y + theConstraint.Height);
                    if (control is Label)
                    {
                        componentPreferredSize = new System.Drawing.SizeF(
                            System.Math.Max(componentPreferredSize.Width, (float) ((Label)control).PreferredWidth / (float)theConstraint.Width),
                            System.Math.Max(componentPreferredSize.Height, (float) ((Label)control).PreferredHeight / (float)theConstraint.Height));
                    }
                    else
                    {
                        componentPreferredSize = new System.Drawing.SizeF(
                            System.Math.Max(componentPreferredSize.Width, ((float) control.Width / (float) theConstraint.Width)),
                            System.Math.Max(componentPreferredSize.Height, ((float) control.Height / (float) theConstraint.Height)));
                    }
                }
                // The scaled products are truncated to int before the gaps are added.
                System.Drawing.Size result = new System.Drawing.Size(2 * GapX + (int) (componentPreferredSize.Width * size.Width), 2 * GapY + (int) (componentPreferredSize.Height * size.Height));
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
            Control.ControlCollection coll = Target.Controls;
            System.Drawing.Size realSize = System.Drawing.Size.Empty;
            
            // The first pass only checks tags and finds the extent, so a bad tag throws before any
            // child is moved.
            foreach(Control control in coll)
            {
                object obj = control.Tag;
                if (!(obj is MatrixConstraint))
                {
                    throw new System.Exception("Unknown constraint:" + Utils.Id(obj));
                }
                MatrixConstraint theConstraint = (MatrixConstraint) obj;
                realSize.Width = System.Math.Max(realSize.Width, theConstraint.X + theConstraint.Width);
                realSize.Height = System.Math.Max(realSize.Height, theConstraint.Y + theConstraint.Height);
            }

            // These are the scale factors in pixels per cell. With no children the extent stays
            // zero and the floats become infinite, but the next loop then has nothing to place.
            System.Drawing.PointF point = new System.Drawing.PointF((float) (size.Width) / (float) realSize.Width, (float) (size.Height) / (float) realSize.Height);

            foreach(Control control in coll)
            {
                MatrixConstraint theConstraint = ((MatrixConstraint) control.Tag);
                // Each cell is inset by half a gap on each side, so neighbours end up a full gap
                // apart. Example: client 300x200, extent 3x2, GapX = GapY = 10 and constraint (1,
                // 0, 2, 1) give a scale of 100x100 and bounds (105, 5, 190, 90).
                control.Bounds = new System.Drawing.Rectangle(
                    (int) (theConstraint.X * point.X) + (GapX/2), (int) (theConstraint.Y * point.Y) + (GapY/2),
                    (int) (theConstraint.Width * point.X) - GapX, (int) (theConstraint.Height * point.Y) - GapY);
            }
            Target.ResumeLayout(false);
        }
    }
}
