/*
 * Keeps a list of integer rectangles with no overlapping areas, forming a pixel-region union that
 * can be grown and cut. AddRectWithoutOverlap clips a new rectangle against the stored ones,
 * splitting it into up to four pieces and recursing on each. It also joins the rectangle with a
 * stored one that shares a full edge. ExcludeRect replaces every stored rectangle that meets the
 * cut area with its remnants. The NonOverlap helpers work with inclusive last-row and last-column
 * indices, so each size is end minus start plus one.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    /// <summary>
    /// Items put in through the inherited Add or Insert are not clipped or merged.
    /// </summary>
    public class RectangleList : List<Rectangle>
    {
        /// <summary>
        /// Adds whatever part of addedRect the list does not already cover. The first stored
        /// rectangle that overlaps or borders addedRect ends the scan, and recursive calls that
        /// rescan the whole list do the rest. Empty input returns at once.
        /// </summary>
        public void AddRectWithoutOverlap(Rectangle addedRect)
        {
            if (IsEmpty(addedRect)) return;
            if (Count > 0)
            {
                for (int i = 0; i < Count; i++)
                {
                    Rectangle rect = this[i];
                    if (IsEmpty(rect)) continue;
                    // Rectangles that merely share an edge intersect with zero width or height,
                    // which IntersectionArea maps to empty, so they go to the merge branch.
                    if (!IsEmpty(IntersectionArea(rect, addedRect))) //if areas intersect
                    {
                        if (rect.X <= addedRect.X && rect.Right >= addedRect.Right &&
                            rect.Y <= addedRect.Y && rect.Bottom >= addedRect.Bottom)
                        { //added rect doesn't add area
                            return;
                        }
                        if (rect.X >= addedRect.X && rect.Right <= addedRect.Right &&
                            rect.Y >= addedRect.Y && rect.Bottom <= addedRect.Bottom)
                        { //added rect includes old rect
                            // The stored rectangle is removed and the add restarts against the
                            // remaining items. A joined rectangle from the merge branches ends up
                            // here, which is how its stored neighbour gets replaced.
                            RemoveAt(i);
                            AddRectWithoutOverlap(addedRect);
                            return;
                        }
                        // above and below span addedRect's full width, while left and right cover
                        // only rows shared with rect, so the pieces are disjoint. Example: rect
                        // (0,0,10,10) and addedRect (5,5,10,10) give below (5,10,10,5) and right
                        // (10,5,5,5).
                        Rectangle above = NonOverlapAbove(rect, addedRect);
                        Rectangle below = NonOverlapBelow(rect, addedRect);
                        Rectangle left = NonOverlapLeft(rect, addedRect);
                        Rectangle right = NonOverlapRight(rect, addedRect);

                        if (!IsEmpty(above)) AddRectWithoutOverlap(above);
                        if (!IsEmpty(below)) AddRectWithoutOverlap(below);
                        if (!IsEmpty(left)) AddRectWithoutOverlap(left);
                        if (!IsEmpty(right)) AddRectWithoutOverlap(right);
                        return;
                    }
                    else
                    {
                        // Same top and bottom: rectangles touching side to side become one wider
                        // rectangle, e.g. (0,0,10,5) and (10,0,4,5) give (0,0,14,5).
                        if (rect.Y == addedRect.Y && rect.Bottom == addedRect.Bottom)
                        { // same Height
                            if (rect.Right == addedRect.X)
                            {
                                Rectangle newRect = new Rectangle(rect.X, addedRect.Y, addedRect.Width + rect.Width, addedRect.Height);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                            else if (rect.X == addedRect.Right)
                            {                                          
                                Rectangle newRect = new Rectangle(addedRect.X, addedRect.Y, rect.Right - addedRect.X, addedRect.Height);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                        }
                        else if (rect.X == addedRect.X && rect.Right == addedRect.Right)
                        { // same Width
                            if (rect.Bottom == addedRect.Y)
                            {
                                Rectangle newRect = new Rectangle(addedRect.X, rect.Y, addedRect.Width, rect.Height + addedRect.Height);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                            else if (rect.Y == addedRect.Bottom)
                            {
                                Rectangle newRect = new Rectangle(addedRect.X, addedRect.Y, addedRect.Width, rect.Bottom - addedRect.Y);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                        }
                    }
                }
            }
            // Reached when nothing stored overlaps addedRect or shares a full edge with it.
            Add(addedRect);
        }

        /// <summary>
        /// Cuts excludedRect out of the union, working in place as a queue. The loop runs once per
        /// item present at the start; each pass takes the head and appends either the untouched
        /// rectangle or its remnants at the tail. An empty list skips the loop.
        /// </summary>
        public void ExcludeRect(Rectangle excludedRect)
        {
            if (IsEmpty(excludedRect)) return;
            int index = 0;
            int count = Count;
            while (index++ < count)
            {
                Rectangle rect = this[0];
                RemoveAt(0);
                if (!IsEmpty(IntersectionArea(rect, excludedRect)))// if areas intersect
                {
                    // The stored rect is cut around excludedRect, the reverse argument order of
                    // AddRectWithoutOverlap.
                    Rectangle above = NonOverlapAbove(excludedRect, rect);
                    if (!IsEmpty(above)) AddRectWithoutOverlap(above);
                    Rectangle below = NonOverlapBelow(excludedRect, rect);
                    if (!IsEmpty(below)) AddRectWithoutOverlap(below);
                    Rectangle left = NonOverlapLeft(excludedRect, rect);
                    if (!IsEmpty(left)) AddRectWithoutOverlap(left);
                    Rectangle right = NonOverlapRight(excludedRect, rect);
                    if (!IsEmpty(right)) AddRectWithoutOverlap(right);
                }
                else
                    Add(rect);
            }
        }

        /// <summary>
        /// True at the first item that IntersectsWith reports as meeting rect; false for an empty
        /// list.
        /// </summary>
        public bool Overlaps(Rectangle rect)
        {
            foreach (Rectangle r in this)
                if (r.IntersectsWith(rect)) return true;
            return false;
        }

        /// <summary>
        /// Intersect changes only the local struct copy. A side of zero or less turns the result
        /// into Rectangle.Empty.
        /// </summary>
        private static Rectangle IntersectionArea(Rectangle rect1, Rectangle rect2)
        {
            rect1.Intersect(rect2);
            if (rect1.Width <= 0 || rect1.Height <= 0) rect1 = Rectangle.Empty;
            return rect1;
        }
        /// <summary>
        /// newBottom is the strip's last row, inclusive. Example: area (0,0,10,10) with
        /// intersection.Y 4 gives newBottom 3 and height 3 - 0 + 1 = 4, which covers rows 0 to 3.
        /// </summary>
        private static Rectangle NonOverlapAbove(Rectangle intersection, Rectangle area)
        {
            if (intersection.Y <= area.Y) return Rectangle.Empty;
            int newBottom = Math.Min(intersection.Y - 1, area.Bottom - 1);
            if (newBottom < area.Y) return Rectangle.Empty;
            Rectangle result = new Rectangle(area.X, area.Y, area.Width, newBottom - area.Y + 1);
            return result;
        }

        /// <summary>
        /// Full-width strip from intersection.Bottom down to area's last row, with newTop clamped
        /// to area.Y.
        /// </summary>
        private static Rectangle NonOverlapBelow(Rectangle intersection, Rectangle area)
        {
            if (intersection.Bottom >= area.Bottom) return Rectangle.Empty;

            int newTop = Math.Max(intersection.Bottom, area.Y);
            int newBottom = area.Y + area.Height - 1;
            if (newBottom < newTop) return Rectangle.Empty;

            Rectangle result = new Rectangle(area.X, newTop, area.Width, newBottom - newTop + 1);
            return result;
        }

        /// <summary>
        /// Part of area left of intersection.X, kept to the rows both share so it doesn't repeat
        /// the above and below strips.
        /// </summary>
        private static Rectangle NonOverlapLeft(Rectangle intersection, Rectangle area)
        {
            if (intersection.X <= area.X) return Rectangle.Empty;

            int newTop = Math.Max(intersection.Y, area.Y);
            int newRight = Math.Min(intersection.X - 1, area.Right - 1);
            int newBottom = Math.Min(intersection.Bottom - 1, area.Bottom - 1);

            if (newBottom < newTop || newRight < area.X) return Rectangle.Empty;

            Rectangle result = new Rectangle(area.X, newTop, newRight - area.X + 1, newBottom - newTop + 1);
            return result;
        }
        /// <summary>
        /// Part of area right of intersection.Right over the shared rows; newRight is area's last
        /// column.
        /// </summary>
        private static Rectangle NonOverlapRight(Rectangle intersection, Rectangle area)
        {
            if (intersection.Right >= area.Right) return Rectangle.Empty;

            int newLeft = Math.Max(intersection.Right, area.X);
            int newTop = Math.Max(intersection.Y, area.Y);

            int newRight = area.Right - 1;
            int newBottom = Math.Min(intersection.Bottom - 1, area.Bottom - 1);

            if (newBottom < newTop || newRight < newLeft) return Rectangle.Empty;

            Rectangle result = new Rectangle(newLeft, newTop, newRight - newLeft + 1, newBottom - newTop + 1);
            return result;
        }

        /// <summary>
        /// Either side equal to zero makes the rectangle empty.
        /// </summary>
        private static bool IsEmpty(Rectangle rect)
        {
            return rect.Width == 0 || rect.Height == 0;
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Rectangle rectangle in this)
            {
                sb.Append(rectangle);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
