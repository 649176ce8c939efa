/*
 * Holds the point list of a 2D graphic model and derives creation state, a local frame, scale and
 * hit testing from it. Slots start as NaN, and the model counts as created once every slot holds a
 * real point. Edits through the indexer or AddCoord go to SetCoordAt, which rejects duplicates
 * once created and then calls the subclass Constrain hook and NotifyChange. Children hold
 * normalized coordinates mapped through Transformation, which GetTarget inverts for picking.
 */
#region using ...

using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

#endregion using ...

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Generic 2DModel.
    /// </summary>
    public abstract class GfxGeneric2DModel : GfxGenericModel, IGfxGeneric2DModel
    {
        //----------------------------------------
        #region Private Fields

        private PointF[] coords;
        /// <summary>
        /// Number of leading entries of coords already known to be real points; Created resumes its
        /// scan here, and each assignment of a new array resets it to 0.
        /// </summary>
        private int validCoords;
        private bool imageRelative = true;
        /// <summary>
        /// An empty size (both dimensions 0), the default, means no own calibration, so the Scale
        /// getter derives one from the parent.
        /// </summary>
        private SizeF scale;

        #endregion Private Fields

        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxGeneric2DModel"/> class.
        /// </summary>
        protected GfxGeneric2DModel() : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxGeneric2DModel"/> class.
        /// </summary>
        /// <param name="nrOfCoords">The nr of coordinates.</param>
        protected GfxGeneric2DModel(int nrOfCoords) : this()
        {
            // Every slot starts as NaN, so Created stays false until each one has been set.
            coords = Util2D.CreateNaNPointF(nrOfCoords);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxGeneric2DModel"/> class.
        /// </summary>
        /// <param name="template">The template.</param>
        protected GfxGeneric2DModel(IGfxGeneric2DModel template) : base(template)
        {
            // Read through the template's Coords property, which for a GfxGeneric2DModel is a
            // copy, so the two models do not share one array.
            this.coords = template.Coords;
            this.validCoords = 0;
            // This is the template's effective scale, which may have come from its parent, and it
            // becomes this model's own fixed scale.
            this.scale = template.Scale;
            this.imageRelative = template.ImageRelative;
        }

        #endregion Constructors/Destructor

        //----------------------------------------
        #region Properties

        /// <summary>
        /// Gets the nr of coordinates.
        /// </summary>
        /// <value>The nr of coordinates.</value>
        public override int CoordinateCount
        {
            get
            {
                if (this.coords == null)
                {
                    return 0;
                }

                // NaN slots count too, so this is the slot count rather than the number of placed
                // points.
                return this.coords.Length;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [image relative].
        /// </summary>
        /// <value><c>true</c> if [image relative]; otherwise, <c>false</c>.</value>
        public virtual bool ImageRelative
        {
            get
            {
                return this.imageRelative;
            }

            set
            {
                if (this.imageRelative != value)
                {
                    this.imageRelative = value;

                    //propagate to children
                    if (Children != null)
                    {
                        // Every child must implement IGfxGeneric2DModel, because the foreach casts
                        // each element and any other child would throw InvalidCastException.
                        foreach (IGfxGeneric2DModel child in Children)
                        {
                            child.ImageRelative = value;
                        }
                    }

                    NotifyChange(null);
                }
            }
        }

        /// <summary>
        /// Gets the Scale of this Model.
        /// </summary>
        /// <value>The scale.</value>
        public virtual SizeF Scale
        {
            get
            {
                // An own non-empty scale wins. Otherwise the scale comes from the parent chain,
                // and the parent must implement IGfxGeneric2DModel or the cast yields null.
                if (this.scale.IsEmpty && Parent != null)
                {
                    SizeF parentScale = (Parent as IGfxGeneric2DModel).Scale;
                    if (!parentScale.IsEmpty)
                    {
                        // The parent's scale is combined with this model's Transformation. An
                        // empty parent scale is returned unchanged, and GfxDistanceModel shows
                        // "uncalibrated" for it.
                        Matrix2D transformation = Transformation;
                        parentScale = parentScale*transformation;
                    }

                    return parentScale;
                }

                return this.scale;
            }

            set
            {
                this.scale = value;

                // Constrain(-1) lets subclasses recompute derived values, such as the distance
                // label, without moving any point; the triangle constraint ignores negative
                // indices.
                Constrain(-1);
                NotifyChange(null);
            }
        }

        /// <summary>
        /// Gets or sets the coordinates.
        /// </summary>
        /// <value>The coords.</value>
        public virtual PointF[] Coords
        {
            get
            {
                PointF[] result = null;
                if (this.coords != null)
                {
                    // A copy is returned, so changing the array has no effect until it is assigned
                    // back through the setter.
                    result = (PointF[])coords.Clone();
                }

                return result;
            }

            set
            {
                // The caller's array itself is stored, not a copy; Constrain is not called here.
                this.coords = value;
                this.validCoords = 0;
                NotifyChange(null);
            }
        }

        /// <summary>
        /// Test if this model has been created
        /// </summary>
        /// <value><c>true</c> if created; otherwise, <c>false</c>.</value>
        public override bool Created
        {
            get
            {
                if (coords == null)
                {
                    return false;
                }

                // For example, with [A, B, NaN] the scan stops at index 2, leaving validCoords at
                // 2 and returning false. Once the third point is set, the next call checks only
                // index 2. A zero-length array counts as created.
                while (validCoords < coords.Length)
                {
                    if (Util2D.IsNaN(coords[validCoords]))
                    {
                        return false;
                    }

                    validCoords++;
                }

                return true;
            }
        }

        /// <summary>
        /// Transformation i.e. Location and Rotation
        /// Gets the transformation.
        /// </summary>
        /// <value>The transformation.</value>
        public virtual Matrix2D Transformation
        {
            get
            {
                Matrix2D transformation;

                // At least two points are needed, because the frame's direction runs from
                // coords[0] to coords[1]; otherwise the default Matrix2D is returned.
                if (coords != null && coords.Length > 1)
                {
                    PointF origin = coords[0];
                    PointF firstPoint = coords[1];
                    float dX = firstPoint.X - origin.X;
                    float dY = firstPoint.Y - origin.Y;
                    float dist = (float)Math.Sqrt(dX * dX + dY * dY);
                    // If the two points coincide, both sine and cosine are taken as 1 instead of
                    // dividing by zero.
                    float sinA = dist != 0 ? dY / dist : 1;
                    float cosA = dist != 0 ? dX / dist : 1;

                    Matrix2D transform1 = new Matrix2D(cosA, sinA, 0, -sinA, cosA, 0);

                    // Every point is run through that rotation, and the bounding box of the
                    // results gives the frame's width and height.
                    PointF[] c = new PointF[coords.Length];
                    for (int j = 0; j < coords.Length; j++)
                    {
                        PointF p = coords[j];
                        PointF transformed = p*transform1;
                        c[j] = transformed;
                    }

                    RectangleF boundingRect = GetBoundingRect(c);
                    // The offset is the rotated first point, not the box corner. For example, with
                    // points (0,0) and (10,0), cos is 1 and sin is 0, and transform2 uses width 10
                    // and offset (0,0).
                    PointF topLeft = c[0];
                    float width = boundingRect.Width;
                    float height = boundingRect.Height;
                    Matrix2D transform2 = new Matrix2D(width, 0, topLeft.X, 0, height, topLeft.Y);

                    // The result combines the inverse rotation with transform2; GetTarget inverts
                    // it to map picks into child coordinates, and Scale multiplies it into an
                    // inherited scale.
                    transform1 = transform1.CreateInverse();
                    transform1 *= transform2;

                    transformation = transform1;
                }
                else
                {
                    transformation = new Matrix2D();
                }

                return transformation;
            }
        }

        /// <summary>
        /// Gets or sets the PointF with the specified index.
        /// </summary>
        /// <value>The index of the.</value>
        public PointF this[int index]
        {
            get
            {
                return coords[index];
            }

            set
            {
                SetCoordAt(index, value);
            }
        }

        #endregion Properties

        //----------------------------------------
        #region Public Methods

        /// <summary>
        /// Sets the coordinate at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="coord">The coord.</param>
        private void SetCoordAt(int index, PointF coord)
        {
            // coords must not be null here; an index outside the array throws ArgumentException.
            if (index >= 0 && index < coords.Length)
            {
                if (Created)
                {
                    // Once the model is created, a point within COORD_PRECISION of any stored
                    // point, including the one at this index, is dropped with no Constrain and no
                    // notification. While NaN slots are still being filled, duplicates are
                    // accepted.
                    if (Contains(coord))
                    {
                        return;
                    }

                    this.coords[index] = coord;
                    // Constrain runs after the store so the subclass sees the new point and may
                    // adjust the others.
                    Constrain(index);
                }
                else
                {
                    this.coords[index] = coord;
                    Constrain(index);
                }

                NotifyChange(null);
            }
            else
            {
                throw new ArgumentException("index out of bounds:" + index);
            }
        }

        /// <summary>
        /// Adds the specified coordinate.
        /// </summary>
        /// <param name="coord">The coord.</param>
        public virtual void AddCoord(PointF coord)
        {
            int i;
            if (coords == null)
            {
                coords = Util2D.CreateNaNPointF(1);
                i = 0;
            }
            else
            {
                if (Contains(coord))
                {
                    return;
                }

                i = coords.Length;
                coords = (PointF[])(ArrayFactory.Resize(coords, i + 1));
            }

            // Writing through the indexer gives the new point the same duplicate check, Constrain
            // and NotifyChange as any other edit.
            this[i] = coord;
        }

        private bool Contains(PointF coord)
        {
            for (int i = 0; i < coords.Length; i++)
            {
                if (Compare.Equals(coord, coords[i], COORD_PRECISION))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Translates the relative to screen coords.
        /// </summary>
        /// <param name="dX">The d X.</param>
        /// <param name="dY">The d Y.</param>
        public virtual void Translate(float dX, float dY)
        {
            // Every point shifts by the same offset without duplicate checks or Constrain;
            // children are not touched because they are mapped through Transformation, which is
            // rebuilt from these points.
            for (int i = coords.Length, j = 0; j < i; j++)
            {
                PointF c = coords[j];
                coords[j] = new PointF(c.X + dX, c.Y + dY);
            }

            NotifyChange(null);
        }

        /// <summary>
        /// Gets the nearest coord index.
        /// </summary>
        /// <param name="to">To.</param>
        /// <returns></returns>
        public virtual int GetNearestCoordIndex(PointF to)
        {
            float dX = coords[0].X - to.X;
            float dY = coords[0].Y - to.Y;
            // Squared distances keep the ordering, so no square root is taken, and strict < keeps
            // the lowest index on ties. For example, points (0,0), (4,0), (0,3) with to = (3,1)
            // give 10, 2 and 13, so the result is index 1.
            float minDist = dX * dX + dY * dY;
            int index = 0;
            for (int i = 1; i < coords.Length; i++)
            {
                dX = coords[i].X - to.X;
                dY = coords[i].Y - to.Y;
                float dist = dX * dX + dY * dY;
                if (dist < minDist)
                {
                    minDist = dist;
                    index = i;
                }
            }

            return index;
        }

        /// <summary>
        /// distance relative to size
        /// 0 means exact on the segment
        /// 1 means size away from the segment
        /// >1 means further away
        /// </summary>
        /// <param name="pick">The pick.</param>
        /// <returns></returns>
        public virtual float GetPickAccuracy(PointF pick)
        {
            // Stays 1 when no segment lies within GetNearestLineSegment's 1000 cutoff.
            float result = 1;
            LineF segment = GetNearestLineSegment(pick);
            if (segment.IsDefined)
            {
                int index = GetNearestCoordIndex(pick);
                PointF nearestCoord = coords[index];
                PointF projectionPoint = Util2D.GetProjectionPoint(segment, pick);
                float dX = nearestCoord.X - projectionPoint.X;
                float dY = nearestCoord.Y - projectionPoint.Y;
                float distFromProjected = (float)Math.Sqrt(dX * dX + dY * dY);
                // Either way, the result is the distance from the nearest vertex of all points to
                // the projected pick, divided by the segment length. For example, on (0,0)-(10,0)
                // with nearest vertex (0,0), a projection at (3,0) gives 0.3.
                float size = segment.Size;
                // When the nearest vertex is further from the projection than the segment is long,
                // the ratio is above 1.
                if (size < distFromProjected)
                {
                    result = distFromProjected / size;
                }
                else
                {
                    result = distFromProjected / size;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the target.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns></returns>
        public override object GetTarget(PointF point, SizeF tolerance)
        {
            int n = ChildCount;
            if (n > 0)
            {
                // Children hold normalized coordinates, so the pick point and tolerance are moved
                // into that space with the inverse of Transformation before the children are
                // asked.
                Matrix2D transformation = Transformation;
                Matrix2D inverse = transformation.CreateInverse();
                PointF transformedPoint = point*inverse;
                SizeF transformedTolerance = tolerance*inverse;

                // Children are tried from last to first, so a later child wins where children
                // overlap, and any child hit is returned before this model is tested.
                for (int i = n - 1; i >= 0; i--)
                {
                    IGfxGenericModel child = Children[i];
                    object target = child.GetTarget(transformedPoint, transformedTolerance);
                    if (target != null)
                    {
                        return target;
                    }
                }
            }

            if (IsTarget(point, tolerance))
            {
                return this;
            }

            return null; //no child is a target and neither is this
        }

        /// <summary>
        /// Determines whether [is target] [the specified point].
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="tolerance">The tolerance.</param>
        /// <returns>
        /// 	<c>true</c> if [is target] [the specified point]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsTarget(PointF point, SizeF tolerance)
        {
            // An unselectable model is never a target itself, though GetTarget may still return
            // one of its children.
            if (!Selectable)
            {
                return false;
            }

            if (coords != null)
            {
                int index = GetNearestCoordIndex(point);
                PointF nearestCoord = coords[index];
                // Vertex hit: each axis must lie within its own tolerance, which is a box test
                // rather than a radius.
                if (Compare.Equals(point.X, nearestCoord.X, tolerance.Width) && Compare.Equals(point.Y, nearestCoord.Y, tolerance.Height))
                {
                    return true;
                }

                LineF segment = GetNearestLineSegment(point);
                if (segment.IsDefined)
                {
                    float pickAccuracy = segment.GetDistanceSegment(point);
                    // Edge hit: the distance to the nearest segment, including the one closing
                    // last to first, must be under the smaller tolerance dimension.
                    if (pickAccuracy < Math.Min(tolerance.Width, tolerance.Height))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion Public Methods

        //----------------------------------------
        #region Protected Methods

        /// <summary>
        /// Translates the index of the coord at.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="dX">The d X.</param>
        /// <param name="dY">The d Y.</param>
        /// <returns></returns>
        protected internal virtual bool TranslateCoordAt(int index, float dX, float dY)
        {
            PointF point = coords[index];
            int n = coords.Length;
            PointF newCoord = new PointF(point.X + dX, point.Y + dY);
            // The move is refused, returning false with the point left in place, if it would land
            // within COORD_PRECISION of another point. No Constrain or notification runs here.
            for (int i = 0; i < n; i++)
            {
                PointF c = coords[i];
                if (i != index && Compare.Equals(c, newCoord, COORD_PRECISION))
                {
                    return false;
                }
            }

            coords[index] = newCoord;
            return true;
        }

        /// <summary>
        /// Gets the bounding rect.
        /// </summary>
        /// <param name="normalizedCoords">The normalized coords.</param>
        /// <returns></returns>
        protected internal virtual RectangleF GetBoundingRect(PointF[] normalizedCoords)
        {
            float minWidth = MIN_BOUNDING_DIMENSION;
            RectangleF boundingRect = RectangleF.Empty;
            if (normalizedCoords != null && normalizedCoords.Length > 0)
            {
                //start with one point
                PointF firstPoint = normalizedCoords[0];
                float minX = firstPoint.X;
                float minY = firstPoint.Y;
                float maxX = firstPoint.X;
                float maxY = firstPoint.Y;

                for (int i = 1; i < normalizedCoords.Length; i++)
                {
                    //get each point
                    PointF nextPoint = normalizedCoords[i];
                    minX = Math.Min(minX, nextPoint.X);
                    minY = Math.Min(minY, nextPoint.Y);
                    maxX = Math.Max(maxX, nextPoint.X);
                    maxY = Math.Max(maxY, nextPoint.Y);
                }

                boundingRect = new RectangleF(minX, minY, (maxX - minX), (maxY - minY));
                // A box thinner than MIN_BOUNDING_DIMENSION is widened to that size around its
                // original centre, with X moved left by half the missing width; the height gets
                // the same treatment.
                if (boundingRect.Width < minWidth)
                {
                    boundingRect.X -= (minWidth - boundingRect.Width) / 2;
                    boundingRect.Width = minWidth;
                }

                if (boundingRect.Height < minWidth)
                {
                    boundingRect.Y -= (minWidth - boundingRect.Height) / 2;
                    boundingRect.Height = minWidth;
                }
            }

            return boundingRect;
        }

        #endregion Protected Methods

        //----------------------------------------
        #region Private Methods

        private LineF GetNearestLineSegment(PointF point)
        {
            LineF result = LineF.Undefined;
            // Only segments closer than 1000 are considered; if none is, LineF.Undefined is
            // returned.
            float accuracy = 1000;
            if (coords != null)
            {
                // i runs to Length inclusive and the modulo wraps back to coords[0], so the
                // closing edge is always tested; with two points, the line is tested once each
                // way.
                for (int i = 1; i <= coords.Length; i++)
                {
                    PointF p1 = coords[i - 1];
                    PointF p2 = coords[i % coords.Length];
                    LineF segment = new LineF(p1, p2);
                    float newAccuracy = segment.GetDistanceSegment(point);
                    if (newAccuracy < accuracy)
                    {
                        accuracy = newAccuracy;
                        result = segment;
                    }
                }
            }

            return result;
        }

        #endregion Private Methods

        //----------------------------------------
        #region Overrides

        public override object DeepClone()
        {
            GfxGeneric2DModel cloned = (GfxGeneric2DModel)base.DeepClone();
            // Gives the clone its own array, so editing one model's points does not move the
            // other's.
            cloned.coords = this.Coords;  //Coords is a clone operation
            return cloned;
        }

        public override string ToString()
        {
            return ObjectInfo.ToString(this);
        }

        #endregion Overrides
    }
}
