/*
 * Holds a 3D figure as an array of Point3F coordinates and projects it onto an image plane as one
 * or more 2D models in normalized plane coordinates. Points enter through the constructors, the
 * Coords setter, the indexer or AddCoord, and the indexer path runs Constrain and NotifyChange for
 * each stored point. ProjectNormalizedOn turns points into plane coordinates with the plane's
 * WorldToPlane matrix, divides X and Y by the plane size in mm, and builds the 2D model type a
 * subclass names in ProjectionType. The static Mode3D is shared by every instance and decides
 * whether a two-point figure is split where it crosses the plane and whether plane crossings are
 * added as point models.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Scene;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// base class for all 3D model classes
    /// </summary>
    public abstract class GfxGeneric3DModel : GfxGenericModel, IGfxGeneric3DModel
    {
        /// <summary>
        /// these values are somewhat arbitrary. You need to experiment with the slice thickenss
        /// </summary>
        private const double SliceSup = 0.8;
        /// <summary>
        /// these values are somewhat arbitrary. You need to experiment with the slice thickenss
        /// </summary>
        private const double SliceInf = -0.8;
        /// <summary>
        /// None gives only the plain projection; the Split modes act only on figures with exactly
        /// two points, where SplitLineDot dots the part with the lower plane-frame Z and
        /// SplitLineAlpha draws the higher part at a third of its alpha; ShowIntersections adds a
        /// projected point at each segment crossing of a non-Bezier figure.
        /// </summary>
        public enum ProjectionMode
        {
            None = 0,
            SplitLineAlpha = 1,
            SplitLineDot = 2,
            ShowIntersections = 3,
        }

        /// <summary>
        /// Static, so a change affects every later projection of every 3D model, not just one
        /// instance.
        /// </summary>
        public static ProjectionMode Mode3D
        {
            get { return projectionMode; }
            set { projectionMode = value; }
        }
        private static ProjectionMode projectionMode = ProjectionMode.None;

        /// <summary>
        /// Null until points are given; holds undefined points as placeholders for coordinates not
        /// yet set.
        /// </summary>
        private Point3F[] coords;

        /// <summary>
        /// Number of leading coordinates already found defined, so Created can resume its scan
        /// where it stopped; reset to 0 whenever the whole array is replaced.
        /// </summary>
        private int validCoords;

        /// <summary>
        /// When this is a ConeGeometry, ProjectNormalizedOn projects each point along a ray from
        /// the viewer position instead of straight through the matrix.
        /// </summary>
        private IViewGeometry viewGeometry;
        public IViewGeometry ViewGeometry
        {
            get { return viewGeometry; }
            set { viewGeometry = value; }
        }

        ///<summary>
        /// coordinate count
        ///</summary>
        public override int CoordinateCount
        {
            get
            {
                // Undefined placeholder slots are counted too, so this is the array length, not
                // the number of set points.
                if (coords == null) return 0;
                return coords.Length;
            }
        }
        ///<summary>
        /// the coordinates defining the graphics
        ///</summary>
        public virtual Point3F[] Coords
        {
            get
            {
                if (coords == null)
                    return null;
                // Returns a copy, so changing the returned array's elements leaves the model
                // unchanged.
                return (Point3F[])coords.Clone();
            }
            set{
                // Stores the given array itself, so later writes by the caller into that array
                // reach the model without a NotifyChange.
                coords = value;
                validCoords = 0;
                NotifyChange();
            }
        }
        public override bool Created
        {
            get
            {
                if (coords == null)
                    return false;
                // True only when every point is defined; each defined point moves validCoords
                // forward, so with [A, Undefined, C] the scan stops at index 1 and a later call
                // restarts there instead of at 0.
                while (validCoords < coords.Length)
                {
                    if (!coords[validCoords].IsDefined)
                        return false;
                    validCoords++;
                }
                return true;
            }
        }
        /// <summary>
        /// get the i-th coordinate
        /// </summary>
        public Point3F this[int index]
        {
            // Reads the stored array directly; an index outside the array throws.
            get { return coords[index]; }
            set { SetCoordAt(index, value); }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        protected GfxGeneric3DModel()
        {}
        /// <summary>
        /// default constructor for a specified number of (initially undefined) coordinates
        /// </summary>
        /// <param name="nrOfCoords"></param>
        protected GfxGeneric3DModel(int nrOfCoords)
            : this()
        {
            // Every slot starts undefined, so Created stays false until each index has been set.
            this.coords = new Point3F[nrOfCoords];
            for (int i = 0; i < nrOfCoords; i++)
            {
                this.coords[i] = Point3F.Undefined;
            }
        }

        /// <summary>
        /// constructor from graphics template
        /// </summary>
        /// <param name="template"></param>
        protected GfxGeneric3DModel(IGfxGeneric3DModel template)
            : base(template)
        {
            // Takes whatever the template's Coords returns; for a GfxGeneric3DModel template that
            // is a copy. Resetting validCoords makes Created rescan from the start.
            this.coords = template.Coords;
            this.validCoords = 0;
        }

        /// <summary>
        /// sets a new coordinate in the figure
        /// </summary>
        private void SetCoordAt(int index, Point3F coord)
        {
            // Out-of-range indexes throw ArgumentException. While any point is undefined, any
            // value is stored, duplicates included; once the figure is complete, a point within
            // COORD_PRECISION of any stored point, including the one at index itself, is dropped
            // without a notification.
            if (index >= 0 && index < this.coords.Length)
            {
                if (!Created)
                {
                    this.coords[index] = coord;
                    // Constrain lets a subclass adjust the figure after each stored point.
                    this.Constrain(index);
                }
                else
                {
                    if (this.Contains(coord))
                        return;
                    this.coords[index] = coord;
                    this.Constrain(index);
                }
                NotifyChange();
            }
            else
            {
                throw new ArgumentException("index out of bounds:" + index);
            }
        }
        public virtual void AddCoord(Point3F coord)
        {
            int index;
            // A figure without an array gets one undefined slot, so the indexer sees an incomplete
            // figure and stores the point.
            if (this.coords == null)
            {
                this.coords = new Point3F[1] { Point3F.Undefined };
                index = 0;
            }
            else
            {
                if (this.Contains(coord))
                    return;
                index = this.coords.Length;
                // Grows the array by one slot and then fills that last slot through the indexer,
                // so the point still goes through SetCoordAt's Constrain and NotifyChange.
                this.coords = (Point3F[])ArrayFactory.Resize(this.coords, index + 1);
            }
            this[index] = coord;
        }
        /// <summary>
        /// Linear scan with tolerance COORD_PRECISION; requires a non-null coordinate array.
        /// </summary>
        private bool Contains(Point3F coord)
        {
            for (int i = 0; i < this.coords.Length; i++)
            {
                if (coord.Equals(this.coords[i], COORD_PRECISION))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Move the current figure by some distance in the plane. This is a model-to-model translation,
        /// it can take place regardless of whether or not the model is bound to an image.
        /// </summary>
        /// <param name="dX"></param>
        /// <param name="dY"></param>
        /// <param name="dZ"></param>
        public virtual void Translate(float dX, float dY, float dZ)
        {
            // Shifts the stored points in place. The same offset for all points keeps their
            // spacing, so there is no duplicate check and no Constrain call.
            Point3F[] pts = this.coords;
            int len = pts.Length;
            for (int i = 0; i < len; i++)
            {
                Point3F coord = pts[i];
                pts[i] = new Point3F(coord.X + dX, coord.Y + dY, coord.Z + dZ);
            }
            NotifyChange();
        }

        /// <summary>
        /// moves a specific coord only
        /// </summary>
        /// <param name="index"></param>
        /// <param name="dX"></param>
        /// <param name="dY"></param>
        /// <param name="dZ"></param>
        protected internal virtual bool TranslateCoordAt(int index, float dX, float dY, float dZ)
        {
            // Returns false and leaves the figure unchanged when the moved point would land within
            // COORD_PRECISION of another point; it calls neither Constrain nor NotifyChange.
            Point3F point = this.coords[index];
            int len = this.coords.Length;

            Point3F newPt = new Point3F(point.X + dX, point.Y + dY, point.Z + dZ);
            for (int i = 0; i < len; i++)
            {
                Point3F otherPt = this.coords[i];
                if (i != index)
                {
                    if (otherPt.Equals(newPt, COORD_PRECISION))
                        return false;
                }
            }

            this.coords[index] = newPt;
            return true;
        }

        /// <summary>
        /// Subclasses name the 2D model type for the plain projection here; the base throws, so
        /// ProjectNormalizedOn fails on that path for a subclass that does not override it.
        /// </summary>
        protected virtual Type ProjectionType
        {
            get
            {
                throw new NotImplementedException("No projection type for:" + GetType().Name);
            }
        }

        /// <summary>
        /// Expects a line already in plane coordinates in mm; Z is dropped and X and Y are divided
        /// by the plane size, giving a GfxLineModel with this model's properties.
        /// </summary>
        private GfxGeneric2DModel ProjectLine(Line3F lineInPlaneMM, IImagePlane projectionPlane)
        {
            ImagePlane anImagePlane = new ImagePlane(projectionPlane);
            SizeF matchPlaneSizeInMM = anImagePlane.SizeInMM;

            PointF[] projectedCoords = new PointF[2];
            projectedCoords[0] = Normalize(lineInPlaneMM.P1.X, lineInPlaneMM.P1.Y, matchPlaneSizeInMM);
            projectedCoords[1] = Normalize(lineInPlaneMM.P2.X, lineInPlaneMM.P2.Y, matchPlaneSizeInMM);

            var model2d = new GfxLineModel();
            model2d.InitPropertiesFrom(this);

            model2d.Coords = projectedCoords;
            model2d.ImageRelative = false;
            return model2d;
        }
        /// <summary>
        /// Project the model on the given image plane
        /// </summary>
        /// <returns>an array of 2D model</returns>
        public IGfxGeneric2DModel[] ProjectNormalizedOn(IImagePlane projectionPlane)
        {            
            var all2dModels = new List<IGfxGeneric2DModel>();

            ImagePlane anImagePlane = new ImagePlane(projectionPlane);
            // An undefined plane yields null rather than an empty array.
            if (!anImagePlane.IsDefined)
                return null;
            Matrix3D transformMatrix = anImagePlane.WorldToPlane;
            Point3F[] coords3d = this.Coords;
            
            if (projectionMode == ProjectionMode.SplitLineAlpha || projectionMode == ProjectionMode.SplitLineDot)
            {
                if (coords3d.Length == 2)
                {
                    // Gives the two end points, with the crossing point inserted between them when
                    // the plane's Intersect returns a defined point.
                    coords3d = AddIntersections(projectionPlane, this.Coords);
                    // In alpha mode the colour keeps its RGB with a third of the alpha, for
                    // example A = 255 becomes 85; in dot mode col1 is the model's own colour.
                    var col1 = (projectionMode == ProjectionMode.SplitLineAlpha) ? Color.FromArgb(this.Color.A / 3, this.Color) : this.Color;
                    var style1 = projectionMode == ProjectionMode.SplitLineDot ? DashStyle.Dot : this.LineStyle;

                    //split line in two parts
                    if (coords3d.Length == 3)
                    {                        
                        // Transforming both parts to plane coordinates makes Z their offset from
                        // the plane, which decides which side each part lies on.
                        var line1 = new Line3F(coords3d[0], coords3d[1]) * transformMatrix;
                        var line2 = new Line3F(coords3d[1], coords3d[2]) * transformMatrix;

                        // The part with the lower center Z gets style1 and the other gets col1.
                        // The ends meeting at the crossing get no marker, so no marker is drawn at
                        // the split. In both branches the lower part is added first.
                        if (line1.Center.Z < line2.Center.Z)
                        {
                            GfxGeneric2DModel model1 = ProjectLine(line1, projectionPlane);
                            model1.LineStyle = style1;
                            model1.EndPointStyle = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.Marker.None;
                            all2dModels.Add(model1);

                            GfxGeneric2DModel model2 = ProjectLine(line2, projectionPlane);
                            model2.BeginPointStyle = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.Marker.None;
                            model2.Color = col1;
                            all2dModels.Add(model2);                            
                        }
                        else
                        {
                            GfxGeneric2DModel model2 = ProjectLine(line2, projectionPlane);
                            model2.BeginPointStyle = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.Marker.None;
                            model2.LineStyle = style1;
                            all2dModels.Add(model2);                            
                            
                            GfxGeneric2DModel model1 = ProjectLine(line1, projectionPlane);
                            model1.Color = col1;
                            model1.EndPointStyle = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants.Marker.None;
                            all2dModels.Add(model1);
                        }
                    }
                    else
                    {
                        // Without a crossing the whole line lies on one side: a negative center Z
                        // gets style1, otherwise col1, so in alpha mode a line wholly above the
                        // plane is drawn faded.
                        var line1 = new Line3F(coords3d[0], coords3d[1]) * transformMatrix;
                        if (line1.Center.Z < 0)
                        {
                            var model1 = ProjectLine(line1, projectionPlane);
                            model1.LineStyle = style1;
                            all2dModels.Add(model1);
                        }
                        else
                        {
                            var model1 = ProjectLine(line1, projectionPlane);
                            model1.Color = col1;
                            all2dModels.Add(model1);
                        }
                    }
                    // Split modes end here, so a two-point figure gets neither the plain
                    // projection nor ShowIntersections points.
                    return all2dModels.ToArray();
                }
            }
            
            if (!Shape.IsBezier && projectionMode == ProjectionMode.ShowIntersections)
            {
                // Each crossing becomes a one-point GfxPoint3DModel projected on the same plane.
                // One point has no segment, so that nested call adds no crossings of its own.
                var coords = GetIntersections(projectionPlane, this.Coords);

                foreach (Point3F coord in coords)
                {
                    var g = new GfxPoint3DModel();
                    g.InitPropertiesFrom(this);
                    g.Coords = new Point3F[] { coord };
                    var gfx = g.ProjectNormalizedOn(projectionPlane);
                    all2dModels.Add(gfx[0]);
                }
            }

            // Normalizing divides mm by the plane size: x = 50 mm on a 200 mm wide plane gives
            // 0.25.
            SizeF matchPlaneSizeInMM = anImagePlane.SizeInMM; //convert MM to normalized scale
            PointF[] projectedCoords = new PointF[coords3d.Length];
            Point3F projection = Point3F.Empty;
            if (viewGeometry is ConeGeometry)
            {                            
                for (int i = 0; i < coords3d.Length; i++)
                {
                    var geom = (ConeGeometry)viewGeometry;
                    // Perspective case: the point is replaced by where the viewer's ray through it
                    // meets the plane, but its own plane-frame Z is kept so SetPointMarker still
                    // sees the real depth.
                    Line3F ray = new Line3F(geom.ViewerPosition, coords3d[i]);
                    Point3F intersection = anImagePlane.Intersect(ray, false);
                    projection = intersection * transformMatrix;
                    projection.Z = (coords3d[i] * transformMatrix).Z;
                    projectedCoords[i] = Normalize(projection.X, projection.Y, matchPlaneSizeInMM);
                }
            }
            else
            {
                for (int i = 0; i < coords3d.Length; i++)
                {
                    // Orthogonal case: the matrix alone maps the point, and its Z is not used in
                    // the 2D coordinates.
                    projection = coords3d[i] * transformMatrix;
                    projectedCoords[i] = Normalize(projection.X, projection.Y, matchPlaneSizeInMM);
                }
            }
                       
            // ProjectionType must name a GfxGeneric2DModel subtype, because the result of the
            // as-cast is used without a null check.
            var model2d = Utils.CreateInstance(this.ProjectionType) as GfxGeneric2DModel;
            model2d.InitPropertiesFrom(this);
            model2d.Coords = projectedCoords;
            model2d.ImageRelative = false;
            if (coords3d.Length == 1)
            {
                // For a single point, projection holds that point's plane-frame Z, which picks the
                // marker.
                SetPointMarker(projection, model2d);
            }
            // The main model goes last, after any ShowIntersections point models.
            all2dModels.Add(model2d);            
            return all2dModels.ToArray();
        }

        private void SetPointMarker(Point3F point3d, IGfxGeneric2DModel model2d)
        {
            // Plane-frame Z picks the marker. Z = -1.5 is below SliceInf and gives Cross with a
            // line width 2 wider. Z = 0.3 lies within the slice and gives Cross. Z = 2 gives Dot.
            // GfxString3DModel instances keep their marker.
            if (!(this is GfxString3DModel))
            {
                float zValue = point3d.Z;                
                if (zValue < SliceInf)
                {
                    model2d.ControlMarker = Marker.Cross;
                    model2d.LineWidth += 2;                    
                }
                else if (zValue < SliceSup)
                {
                    model2d.ControlMarker = Marker.Cross;
                }
                else
                {
                    model2d.ControlMarker = Marker.Dot;
                }
            }
        }


        /// <summary>
        /// Keeps every input point in order and inserts a defined crossing after the first point of
        /// each consecutive pair, so two points whose segment meets the plane give three.
        /// </summary>
        private static Point3F[] AddIntersections(IImagePlane projectionPlane, Point3F[] points)
        {
            var array = new List<Point3F>();

            ImagePlane plane = new ImagePlane(projectionPlane);
            for (int i = 0; i < points.Length; i++)
            {
                array.Add(points[i]);

                if (i + 1 < points.Length)
                {
                    var ray = new Line3F(points[i], points[i + 1]);
                    Point3F intersection = plane.Intersect(ray, true);
                    if (intersection.IsDefined)
                    {
                        array.Add(intersection);
                    }
                }
            }
            return array.ToArray();
        }

        /// <summary>
        /// Same pairwise scan as AddIntersections but returns only the crossings, so a single point
        /// or no crossing gives an empty array.
        /// </summary>
        private static Point3F[] GetIntersections(IImagePlane projectionPlane, Point3F[] points)
        {
            var array = new List<Point3F>();

            ImagePlane plane = new ImagePlane(projectionPlane);
            for (int i = 0; i < points.Length; i++)
            {
                if (i + 1 < points.Length)
                {
                    var ray = new Line3F(points[i], points[i + 1]);
                    Point3F intersection = plane.Intersect(ray, true);
                    if (intersection.IsDefined)
                    {
                        array.Add(intersection);
                    }
                }
            }
            return array.ToArray();
        }

        private static PointF Normalize(float x, float y, SizeF size)
        {
            return new PointF(x / size.Width, y / size.Height);
        }

        public override void AddChild(IGfxGenericModel child)
        {
            // Always throws; a 3D model never has children.
            throw new ArgumentException("3D graphics cannot have children");
        }

        public override object DeepClone()
        {
            GfxGeneric3DModel clone = (GfxGeneric3DModel)base.DeepClone();
            // The Coords getter returns a copy, so the clone's points can change without affecting
            // this model's.
            clone.coords = Coords;
            return clone;
        }
        public override string ToString()
        {
            return ObjectInfo.ToString(this);
        }
    }
}
