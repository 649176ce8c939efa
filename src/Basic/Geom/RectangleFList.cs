/*
 * Keeps a list of float rectangles whose areas do not overlap, so the list describes a union of
 * regions that can be grown and cut. AddRectWithoutOverlap clips an incoming rectangle against the
 * stored ones. It splits the rectangle into up to four strips around an overlap and recurses on
 * each, or joins it with a stored neighbour that shares a full edge. ExcludeRect cuts an area out
 * by rebuilding the list from the remnants of every stored rectangle. Both paths take their strips
 * from the private NonOverlap helpers.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom
{
    /// <summary>
    /// Derives from List&lt;RectangleF&gt;, so items put in through the inherited Add or Insert are
    /// not clipped or merged.
    /// </summary>
    public class RectangleFList : List<RectangleF>
    {
        /// <summary>
        /// Adds whatever part of addedRect the list does not already cover. The scan stops at the
        /// first stored rectangle that overlaps or borders addedRect, and recursive calls do the
        /// remaining work, each rescanning the whole list. Empty input is ignored.
        /// </summary>
        public void AddRectWithoutOverlap(RectangleF addedRect)
        {
            if (IsEmpty(addedRect)) return;
            if (Count > 0)
            {
                for (int i = 0; i < Count; i++)
                {
                    RectangleF rect = this[i];
                    if (IsEmpty(rect)) continue;
                    // IntersectionArea maps an overlap of zero width or height to empty.
                    // Rectangles that only touch along an edge therefore go to the merge branch
                    // instead of being split.
                    if (!IsEmpty(IntersectionArea(rect, addedRect))) //if areas intersect
                    {
                        // Containment is tested on all four edges with the sign of Compare.Floats.
                        // Edges it reports as equal count as contained.
                        if (Compare.Floats(rect.X, addedRect.X) <= 0 && Compare.Floats(rect.Right, addedRect.Right) >= 0 &&
                            Compare.Floats(rect.Y, addedRect.Y) <= 0 && Compare.Floats(rect.Bottom, addedRect.Bottom) >= 0)
                        { //added rect doesn't add area
                            return;
                        }
                        if (Compare.Floats(rect.X, addedRect.X) >= 0 && Compare.Floats(rect.Right, addedRect.Right) <= 0 &&
                            Compare.Floats(rect.Y, addedRect.Y) >= 0 && Compare.Floats(rect.Bottom, addedRect.Bottom) <= 0)
                        { //added rect includes old rect
                            // The stored rectangle lies inside addedRect, so it is dropped and the
                            // add restarts, because addedRect may still meet other items. The
                            // merge branches rely on this path: their joined rectangle contains
                            // the stored neighbour, which gets removed here.
                            RemoveAt(i);
                            AddRectWithoutOverlap(addedRect);
                            return;
                        }
                        // above and below span addedRect's full width, while left and right cover
                        // only the rows shared with rect, so the pieces never overlap each other.
                        // Example: rect (0,0,10,10) and addedRect (5,5,10,10) give below
                        // (5,10,10,5) and right (10,5,5,5), which is 75 of 100 units.
                        RectangleF above = NonOverlapAbove(rect, addedRect);
                        RectangleF below = NonOverlapBelow(rect, addedRect);
                        RectangleF left = NonOverlapLeft(rect, addedRect);
                        RectangleF right = NonOverlapRight(rect, addedRect);

                        // Each piece goes through the full check again, against every stored
                        // rectangle and not only those after index i.
                        if (!IsEmpty(above)) AddRectWithoutOverlap(above);
                        if (!IsEmpty(below)) AddRectWithoutOverlap(below);
                        if (!IsEmpty(left)) AddRectWithoutOverlap(left);
                        if (!IsEmpty(right)) AddRectWithoutOverlap(right);
                        return;
                    }
                    else
                    {
                        // No overlap, but the same top and bottom: rectangles touching side by
                        // side become one wider rectangle.
                        if (Compare.Equals(rect.Y, addedRect.Y) && Compare.Equals(rect.Bottom, addedRect.Bottom))
                        { // same Height
                            if (Compare.Equals(rect.Right, addedRect.X))
                            {
                                // Example: rect (0,0,10,5) and addedRect (10,0,4,5) become
                                // (0,0,14,5), which then replaces rect through the containment
                                // branch.
                                RectangleF newRect = new RectangleF(rect.X, addedRect.Y, addedRect.Width + rect.Width, addedRect.Height);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                            else if (Compare.Equals(rect.X, addedRect.Right))
                            {
                                RectangleF newRect = new RectangleF(addedRect.X, addedRect.Y, rect.Right - addedRect.X, addedRect.Height);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                        }
                        else if (Compare.Equals(rect.X, addedRect.X) && Compare.Equals(rect.Right, addedRect.Right))
                        { // same Width
                            if (Compare.Equals(rect.Bottom, addedRect.Y))
                            {
                                RectangleF newRect = new RectangleF(addedRect.X, rect.Y, addedRect.Width, rect.Height + addedRect.Height);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                            else if (Compare.Equals(rect.Y, addedRect.Bottom))
                            {
                                RectangleF newRect = new RectangleF(addedRect.X, addedRect.Y, addedRect.Width, rect.Bottom - addedRect.Y);
                                AddRectWithoutOverlap(newRect);
                                return;
                            }
                        }
                    }
                }
            }
            // Reached when the list is empty or when nothing stored overlaps addedRect or shares a
            // full edge with it.
            Add(addedRect);
        }

        /// <summary>
        /// Removes excludedRect's area from the union. Rectangles that miss it are kept unchanged.
        /// Each one it overlaps is replaced by up to four remnants, added through
        /// AddRectWithoutOverlap so they can join neighbours. Empty input or an empty list changes
        /// nothing.
        /// </summary>
        public void ExcludeRect(RectangleF excludedRect)
        {
            if (IsEmpty(excludedRect)) return;
            if (Count == 0) return;
            int index = 0;
            // Goes through a copy of the original items once, after emptying the list: each item's
            // remnants are appended, so merges only involve pieces that are already processed.
            RectangleF[] items = ToArray();
            Clear();
            while (index < items.Length)
            {
                RectangleF rect = items[index++];
                if (!IsEmpty(IntersectionArea(rect, excludedRect)))// if areas intersect
                {
                    // The argument order is the reverse of AddRectWithoutOverlap: here the stored
                    // rect is cut around excludedRect.
                    RectangleF above = NonOverlapAbove(excludedRect, rect);
                    if (!IsEmpty(above)) AddRectWithoutOverlap(above);
                    RectangleF below = NonOverlapBelow(excludedRect, rect);
                    if (!IsEmpty(below)) AddRectWithoutOverlap(below);
                    RectangleF left = NonOverlapLeft(excludedRect, rect);
                    if (!IsEmpty(left)) AddRectWithoutOverlap(left);
                    RectangleF right = NonOverlapRight(excludedRect, rect);
                    if (!IsEmpty(right)) AddRectWithoutOverlap(right);
                }
                else
                    Add(rect);
            }
        }

        /// <summary>
        /// Returns true at the first item that IntersectsWith reports as meeting rect; an empty
        /// list gives false.
        /// </summary>
        public bool Overlaps(RectangleF rect)
        {
            foreach (RectangleF r in this)
                if (r.IntersectsWith(rect)) return true;
            return false;
        }

        /// <summary>
        /// RectangleF is a struct, so Intersect changes only the local copy. Any result with a side
        /// of zero or less becomes empty.
        /// </summary>
        private static RectangleF IntersectionArea(RectangleF rect1, RectangleF rect2)
        {
            rect1.Intersect(rect2);
            if (rect1.Width <= 0 || rect1.Height <= 0) rect1 = Rectangle.Empty;
            return rect1;
        }
        /// <summary>
        /// Full-width strip of area above intersection.Y. Example: area (0,0,10,10) with
        /// intersection.Y 4 gives (0,0,10,4).
        /// </summary>
        private static RectangleF NonOverlapAbove(RectangleF intersection, RectangleF area)
        {
            if (Compare.Floats(intersection.Y, area.Y) <= 0) return RectangleF.Empty;
            
            float newBottom = Math.Min(intersection.Y, area.Bottom);
            if (Compare.Floats(newBottom, area.Y) < 0) return RectangleF.Empty;

            RectangleF result = new RectangleF(area.X, area.Y, area.Width, newBottom - area.Y);
            return result;
        }

        /// <summary>
        /// Full-width strip of area below intersection.Bottom. newTop is clamped to area.Y.
        /// </summary>
        private static RectangleF NonOverlapBelow(RectangleF intersection, RectangleF area)
        {
            if (Compare.Floats(intersection.Bottom, area.Bottom) >= 0) return RectangleF.Empty;

            float newTop = Math.Max(intersection.Bottom, area.Y);
            float newBottom = area.Y + area.Height;
            if (Compare.Floats(newBottom, newTop) < 0) return RectangleF.Empty;

            RectangleF result = new RectangleF(area.X, newTop, area.Width, newBottom - newTop);
            return result;
        }

        /// <summary>
        /// Part of area left of intersection.X, limited to the rows both share so it doesn't repeat
        /// the above and below strips. NonOverlapRight mirrors this on the right.
        /// </summary>
        private static RectangleF NonOverlapLeft(RectangleF intersection, RectangleF area)
        {
            if (Compare.Floats(intersection.X, area.X) <= 0) return RectangleF.Empty;

            float newTop = Math.Max(intersection.Y, area.Y);
            float newRight = Math.Min(intersection.X, area.Right);
            float newBottom = Math.Min(intersection.Bottom, area.Bottom);

            if (Compare.Floats(newBottom, newTop) < 0 || Compare.Floats(newRight, area.X) < 0) return RectangleF.Empty;

            RectangleF result = new RectangleF(area.X, newTop, newRight - area.X, newBottom - newTop);
            return result;
        }
        private static RectangleF NonOverlapRight(RectangleF intersection, RectangleF area)
        {
            if (Compare.Floats(intersection.Right, area.Right) >= 0) return RectangleF.Empty;

            float newLeft = Math.Max(intersection.Right, area.X);
            float newTop = Math.Max(intersection.Y, area.Y);

            float newRight = area.Right;
            float newBottom = Math.Min(intersection.Bottom, area.Bottom);

            if (Compare.Floats(newBottom, newTop) < 0 || Compare.Floats(newRight, newLeft) < 0) return RectangleF.Empty;

            RectangleF result = new RectangleF(newLeft, newTop, newRight - newLeft, newBottom - newTop);
            return result;
        }

        /// <summary>
        /// Either side equal to zero under Compare.Equals makes the rectangle empty.
        /// </summary>
        private static bool IsEmpty(RectangleF rect)
        {
            return Compare.Equals(rect.Width, 0f) || Compare.Equals(rect.Height, 0f);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (RectangleF rectangle in this)
            {
                sb.Append(rectangle);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
