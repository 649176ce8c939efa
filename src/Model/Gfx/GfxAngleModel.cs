/*
 * Shows the angle at the middle of three points, drawn as an open polyline with triangle end
 * markers, plus a child text label. Point moves go through the triangle base Constrain, which may
 * push the vertex's neighbours apart. The label is then refreshed from the final points.
 */
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Angle Model.
    /// </summary>
    public class GfxAngleModel : GfxTriangleModel
    {
        //----------------------------------------
        #region Fields

        private GfxStringModel angleString;

        #endregion Fields

        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxAngleModel"/> class.
        /// </summary>
        public GfxAngleModel()
            : base()
        {
            // The label sits at a fixed point in normalized child coordinates and stays selectable
            // so it can be picked by itself.
            angleString = new GfxStringModel(new PointF(1.1f, 0.1f));
            angleString.Text = "0";
            angleString.Selectable = true;
            AddChild(angleString);

            // Overrides the Closed = true set by the triangle constructor.
            Closed = false;
            BeginPointStyle = Marker.Triangle;
            EndPointStyle = Marker.Triangle;
        }

        #endregion Constructors/Destructor

        //----------------------------------------
        #region Properties

        private float Angle
        {
            get
            {
                float result;
                if (Created)
                {
                    // Both vectors start at this[1], so the result is the angle at that vertex;
                    // for example, points (1,0), (0,0), (0,1) give vectors (1,0) and (0,1).
                    float x = this[1].X;
                    LineF line1 = new LineF(x, this[1].Y, this[0].X, this[0].Y);
                    LineF line2 = new LineF(x, this[1].Y, this[2].X, this[2].Y);
                    PointF vector1 = PointF.Subtract(line1.P2, new SizeF(line1.P1));
                    PointF vector2 = PointF.Subtract(line2.P2, new SizeF(line2.P1));
                    result = (new Angle(vector1, vector2)).Degrees;
                }
                else
                {
                    result = 0;
                }

                return result;
            }
        }

        #endregion Properties

        //----------------------------------------
        #region Protected Methods

        /// <summary>
        /// Constrains the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        protected internal override void Constrain(int index)
        {
            if (!Created)
            {
                return;
            }

            // The base call comes first because it can move points, so reading Angle after it
            // keeps the label in step with the stored points.
            base.Constrain(index);
            if (angleString != null)
            {
                angleString.Text = string.Format("{0:F2}", Angle);
            }
        }

        #endregion Protected Methods
    }
}
