/*
 * Provides static helpers that compose 2D transformations along the model tree. There are two path
 * builders. One searches down from a given ancestor; the other follows Parent links up to the
 * root. Both transformation methods start from a new Matrix2D and multiply in the Transformation
 * of each node on the path, from the last entry down to index 1. Index 0 is the child, so the
 * child's own transformation is never included. A child that is not 2D, or has no path, gets the
 * matrix unchanged. GetRootCoords applies only the immediate parent's transformation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    public static class GfxUtil
    {
        public static Matrix2D GetChildToAncestorTransformation(IGfxGenericModel child, IGfxGeneric2DModel ancestor)
        {
            Matrix2D matrix = new Matrix2D();

            if (child is IGfxGeneric2DModel)
            {
                IList<IGfxGenericModel> path = new List<IGfxGenericModel>();

                // For a tree A → B → C with child C and ancestor A, the path is [C, B]. Only B is
                // multiplied in, because A, the ancestor, is never added.
                if (GetPath(path, child, ancestor))
                {
                    for (int i = path.Count - 1; i >= 1; i--)
                    {
                        IGfxGeneric2DModel gfx = (IGfxGeneric2DModel)path[i];

                        Matrix2D m = gfx.Transformation;

                        matrix *= m;
                    }
                }
            }

            return matrix;
        }

        public static Matrix2D GetChildToRootTransformation(IGfxGenericModel child)
        {
            Matrix2D matrix = new Matrix2D();

            if (child is IGfxGeneric2DModel)
            {

                IList<IGfxGenericModel> path = new List<IGfxGenericModel>();

                // For C → B → A, the path is [C, B, A], so A is multiplied in first, then B.
                // Unlike the ancestor variant, this includes the root.
                if (GfxUtil.GetPath(path, child))
                {
                    for (int i = path.Count - 1; i >= 1; i--)
                    {
                        // Every node on the path must be a 2D model, or this cast throws.
                        IGfxGeneric2DModel gfx = (IGfxGeneric2DModel)path[i];

                        Matrix2D m = gfx.Transformation;

                        matrix *= m;
                    }
                }
            }
            return matrix;
        }

        public static bool GetPath(IList<IGfxGenericModel> path, IGfxGenericModel child, IGfxGeneric2DModel  ancestor)
        {
            // Reaching the ancestor itself ends the recursion without adding it. When the child is
            // the ancestor, the path stays empty.
            if (child.Equals(ancestor))
            {
                return true;
            }

            if (ancestor.Children != null)
            {
                // Each child is cast to the 2D interface by the foreach, so a non-2D child throws.
                // A match is added after the recursive call returns, which builds the path deepest
                // node first.
                foreach (IGfxGeneric2DModel gfx2d in ancestor.Children)
                {
                    if (GfxUtil.GetPath(path, child, gfx2d))
                    {
                        path.Add(gfx2d);
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool GetPath(IList<IGfxGenericModel>path, IGfxGenericModel child)
        {
            // The caller's list is appended to, not cleared. The walk ends at the first node whose
            // Parent is null.
            for (IGfxGenericModel gfx = child; gfx != null; gfx = (IGfxGenericModel)gfx.Parent)
            {
                path.Add(gfx);
            }
            // This is false only for a null child, which leaves the path untouched.
            return child != null;
        }

        public static PointF[] GetRootCoords(IGfxGeneric2DModel gfx)
        {
            Matrix2D m = new Matrix2D();

            object parent = gfx.Parent;

            // Only the direct parent counts. With no parent, or a parent that is not 2D, m stays
            // as constructed.
            if (parent != null)
            {
                if (parent is IGfxGeneric2DModel)
                {
                    Matrix2D mat = ((IGfxGeneric2DModel)parent).Transformation;
                    m *= mat;
                }
            }

            PointF[] coords = gfx.Coords;


            if (coords != null)
            {
                int nrOfCoords = coords.Length;

                PointF[] points = new PointF[nrOfCoords];

                for (int i = 0; i < nrOfCoords; i++)
                {
                    // Results go into a new array; gfx.Coords itself is not written.
                    points[i] = coords[i] * m;
                }
                return points;
            }

            // Null coordinates give null, not an empty array.
            return null;
        }
    }
}
