using System;
using System.Drawing;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Layout
{
    /// <summary>
    /// This layout manager position the container one by one, move using GapX and GapY if necessary.
    /// </summary>
    public class RelativeLayout : LayoutManager
    {
        /// <summary>
        /// ABOVE - the component with the tag of "ABOVE" is positioned above the prior component
        /// </summary>
        public const string ABOVE = "A";

        /// <summary>
        /// UNDER - the component with the tag of "UNDER" is positioned under the prior component
        /// </summary>
        public const string UNDER = "U";

        /// <summary>
        /// LEFT - the component with the tag of "LEFT" is positioned on the immediate left of the prior component
        /// </summary>
        public const string LEFT = "L";

        /// <summary>
        /// RIGHT - the component with the tag of "RIGHT" is positioned on the immediate right of the prior component
        /// </summary>
        public const string RIGHT = "R";

        /// <summary>
        /// ABOVE_RIGHT - the component with the tag of "ABOVE_RIGHT" is positioned on the upper right corner of the prior component
        /// </summary>
        public const string ABOVE_RIGHT = "AR";

        /// <summary>
        /// ABOVE_LEFT - the component with the tag of "ABOVE_LEFT" is positioned on the upper left corner of the prior component
        /// </summary>
        public const string ABOVE_LEFT = "AL";

        /// <summary>
        /// UNDER_LEFT - the component with the tag of "UNDER_LEFT" is positioned on the lower left corner of the prior component
        /// </summary>
        public const string UNDER_LEFT = "UL";

        /// <summary>
        /// UNDER_RIGHT - the component with the tag of "UNDER_RIGHT" is positioned on the lower right corner of the prior component
        /// </summary>
        public const string UNDER_RIGHT = "UR";

        /// <summary>
        /// LEFT_BOTTOM - the component with the tag of "LEFT_BOTTOM" is positioned on the immediate left and trails off with the prior component on the bottom
        /// </summary>
        public const string LEFT_BOTTOM = "LB";

        /// <summary>
        /// RIGHT_BOTTOM - the component with the tag of "RIGHT_BOTTOM" is positioned on the immediate right and trails off with the prior component on the bottom
        /// </summary>
        public const string RIGHT_BOTTOM = "RB";

        /// <summary>
        /// LEFT_TOP - the component with the tag of "LEFT_TOP" is positioned on the immediate left and trails off with the prior component on the top
        /// </summary>
        public const string LEFT_TOP = "LT";

        /// <summary>
        /// RIGHT_TOP - the component with the tag of "RIGHT_TOP" is positioned on the immediate right and trails off with the prior component on the top
        /// </summary>
        public const string RIGHT_TOP = "RT";

        /// <summary>
        /// UPPER_LEFT_CORNER - the component with the tag of "UPPER_LEFT_CORNER" is positioned corner by corner with the prior component on its upper left side
        /// </summary>
        public const string UPPER_LEFT_CORNER = "ULC";

        /// <summary>
        /// UPPER_RIGHT_CORNER - the component with the tag of "UPPER_RIGHT_CORNER" is positioned corner by corner with the prior component on its upper right side
        /// </summary>
        public const string UPPER_RIGHT_CORNER = "URC";

        /// <summary>
        /// LOWER_RIGHT_CORNER - the component with the tag of "LOWER_RIGHT_CORNER" is positioned corner by corner with the prior component on its lower right side.
        /// </summary>
        public const string LOWER_RIGHT_CORNER = "LRC";

        /// <summary>
        /// LOWER_LEFT_CORNER - the component with the tag of "LOWER_LEFT_CORNER" is positioned corner by corner with the prior component on its lower left side
        /// </summary>
        public const string LOWER_LEFT_CORNER = "LLC";

        /// <summary>
        /// PARENT_TOP - the component with the tag of "PARENT_TOP" is positioned inside the parent at the topmost position, 
        /// centered horizontally
        /// </summary>
        public const string PARENT_TOP = "PT";

        /// <summary>
        /// PARENT_BOTTOM - the component with the tag of "PARENT_BOTTOM" is positioned inside the parent at the bottommost position, 
        /// centered horizontally
        /// </summary>
        public const string PARENT_BOTTOM = "PB";

        /// <summary>
        /// PARENT_RIGHT - the component with the tag of "PARENT_RIGHT" is positioned inside the parent at the rightmost position, 
        /// centered vertically
        /// </summary>
        public const string PARENT_RIGHT = "PR";

        /// <summary>
        /// PARENT_LEFT - the component with the tag of "PARENT_LEFT" is positioned inside the parent at the leftmost position, 
        /// centered vertically
        /// </summary>
        public const string PARENT_LEFT = "PL";

        /// <summary>
        /// PARENT_CENTER - the component with the tag of "PARENT_CENTER" is positioned inside the parent in the center horizontally and vertically
        /// </summary>
        public const string PARENT_CENTER = "PC";

        /// <summary>
        /// PARENT_UPPER_LEFT - the component with the tag of "PARENT_UPPER_LEFT" is positioned inside the parent in the upper left corner
        /// </summary>
        public const string PARENT_UPPER_LEFT = "PUL";

        /// <summary>
        /// PARENT_UPPER_RIGHT - the component with the tag of "PARENT_UPPER_RIGHT" is positioned inside the parent in the upper right corner
        /// </summary>
        public const string PARENT_UPPER_RIGHT = "PUR";

        /// <summary>
        /// PARENT_LOWER_RIGHT - the component with the tag of "PARENT_LOWER_RIGHT" is positioned inside the parent in the lower right corner
        /// </summary>
        public const string PARENT_LOWER_RIGHT = "PLR";

        /// <summary>
        /// PARENT_LOWER_LEFT - the component with the tag of "PARENT_LOWER_LEFT" is positioned inside the parent in the lower left corner
        /// </summary>
        public const string PARENT_LOWER_LEFT = "PLL";

        /// <summary>
        /// Initializes a new instance of the RelativeLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        public RelativeLayout(Control aTarget)
            : this(aTarget, 0, 0)
        {
        }
        /// <summary>
        /// Initializes a new instance of the RelativeLayout class
        /// </summary>
        /// <param name="aTarget">target</param>
        /// <param name="aXGap">horizontal padding</param>
        /// <param name="aYGap">vertical padding</param>
        public RelativeLayout(Control aTarget, int aXGap, int aYGap)
        {
            // Children are placed in collection order, each relative to the one placed before it.
            Target = aTarget;
            GapX = aXGap;
            GapY = aYGap;
        }

        public override void DoLayout()
        {
            Size parentSize = Target.ClientSize;
            if (parentSize.Width <= 0 || parentSize.Height <= 0)
            {
                return;
            }

            Target.SuspendLayout();
            
            Control.ControlCollection coll = Target.Controls;

            Control lastComponent = null;

            for (int i = 0; i < coll.Count; i++)
            {
                Control component = coll[i];

                string constraint = component.Tag as string; 
                if (constraint == null)
                {
                    // An untagged first child goes to the upper left of the parent, and an
                    // untagged later child goes to the right of the previous one.
                    if (lastComponent == null)
                    {
                        constraint = PARENT_UPPER_LEFT; // first component
                    }
                    else
                    {
                        constraint = RIGHT;
                    }
                }

                Size componentSize = component.Size;
                if (componentSize.Width <= 0 || componentSize.Height <= 0)
                {
                    componentSize = component.Size;
                }
                
                Rectangle lastBounds;
                // PARENT_* constraints, and the very first child, are measured against the client
                // area at origin 0,0 instead of the previous child.
                if (lastComponent == null || constraint.Equals(PARENT_TOP) ||
                    constraint.Equals(PARENT_BOTTOM) || constraint.Equals(PARENT_RIGHT) ||
                    constraint.Equals(PARENT_LEFT)||
                    constraint.Equals(PARENT_CENTER) ||
                    constraint.Equals(PARENT_UPPER_LEFT) ||
                    constraint.Equals(PARENT_UPPER_RIGHT) ||
                    constraint.Equals(PARENT_LOWER_RIGHT) ||
                    constraint.Equals(PARENT_LOWER_LEFT))
                {
                    lastBounds = Target.ClientRectangle;
                    lastBounds.X = 0;
                    lastBounds.Y = 0;
                }
                else
                {
                    lastBounds = lastComponent.Bounds;
                }
                // This child becomes the reference for the next one whatever its constraint.
                lastComponent = component;
                Rectangle compBounds = Rectangle.Empty;
                // Each branch keeps the child's own size and places it against the reference
                // rectangle with the gaps.
                if (constraint.Equals(ABOVE))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width/2 - componentSize.Width/2, lastBounds.Y - GapY - componentSize.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(UNDER))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width/2 - componentSize.Width/2, lastBounds.Y + GapY + lastBounds.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(LEFT))
                {
                    compBounds = new Rectangle(lastBounds.X - GapX - componentSize.Width, lastBounds.Y + lastBounds.Height/2 - componentSize.Height/2, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(RIGHT))
                {
                    compBounds = new Rectangle(lastBounds.X + GapX + lastBounds.Width, lastBounds.Y + lastBounds.Height/2 - componentSize.Height/2, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(ABOVE_RIGHT))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width - componentSize.Width, lastBounds.Y - GapY - componentSize.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(UNDER_RIGHT))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width - componentSize.Width, lastBounds.Y + GapY + lastBounds.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(LEFT_BOTTOM))
                {
                    compBounds = new Rectangle(lastBounds.X - GapX - componentSize.Width, lastBounds.Y + lastBounds.Height - componentSize.Height - GapY, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(RIGHT_BOTTOM))
                {
                    compBounds = new Rectangle(lastBounds.X + GapX + lastBounds.Width, lastBounds.Y + lastBounds.Height - componentSize.Height - GapY, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(UPPER_LEFT_CORNER))
                {
                    compBounds = new Rectangle(lastBounds.X - GapX - componentSize.Width, lastBounds.Y - GapY - componentSize.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(UPPER_RIGHT_CORNER))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width + GapX, lastBounds.Y - GapY - componentSize.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(LOWER_RIGHT_CORNER))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width + GapX, lastBounds.Y + GapY + lastBounds.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(LOWER_LEFT_CORNER))
                {
                    compBounds = new Rectangle(lastBounds.X  - componentSize.Width - GapX, lastBounds.Y + GapY + lastBounds.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_UPPER_LEFT))
                {
                    compBounds = new Rectangle(lastBounds.X + GapX, lastBounds.Y + GapY, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_UPPER_RIGHT))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width - componentSize.Width - GapX , lastBounds.Y + GapY, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_LOWER_RIGHT))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width - componentSize.Width - GapX , lastBounds.Y + lastBounds.Height - componentSize.Height - GapY , componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_LOWER_LEFT))
                {
                    compBounds = new Rectangle(lastBounds.X + GapX , lastBounds.Y + lastBounds.Height - componentSize.Height - GapY , componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(ABOVE_LEFT))
                {
                    compBounds = new Rectangle(lastBounds.X , lastBounds.Y - GapY - componentSize.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(UNDER_LEFT))
                {
                    compBounds = new Rectangle(lastBounds.X , lastBounds.Y + GapY + lastBounds.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(LEFT_TOP))
                {
                    compBounds = new Rectangle(lastBounds.X - GapX - componentSize.Width, lastBounds.Y + GapY, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(RIGHT_TOP))
                {
                    compBounds = new Rectangle(lastBounds.X + GapX + lastBounds.Width, lastBounds.Y + GapY, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_TOP))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width/2 - componentSize.Width/2, lastBounds.Y + GapY , componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_BOTTOM))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width/2 - componentSize.Width/2, lastBounds.Y - GapY + lastBounds.Height - componentSize.Height, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_LEFT))
                {
                    compBounds = new Rectangle(lastBounds.X + GapX, lastBounds.Y + lastBounds.Height/2 - componentSize.Height/2, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_CENTER))
                {
                    compBounds = new Rectangle(lastBounds.X + lastBounds.Width/2 - componentSize.Width/2, lastBounds.Y + lastBounds.Height/2 - componentSize.Height/2, componentSize.Width, componentSize.Height);
                }
                else if (constraint.Equals(PARENT_RIGHT))
                {
                    compBounds = new Rectangle(lastBounds.X - GapX + lastBounds.Width - componentSize.Width, lastBounds.Y + lastBounds.Height/2 - componentSize.Height/2, componentSize.Width, componentSize.Height);
                }
                // An unknown constraint matches no branch and leaves an empty rectangle; it is
                // logged and still applied.
                if(compBounds.Size.IsEmpty)
                {
                    JLog.Error = "compBounds is empty";
                }
                component.Bounds = compBounds;
            }
            Target.ResumeLayout(false);
        }
    }
}
