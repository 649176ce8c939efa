using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
    /// <summary>
    /// A Gfx Distance Model.
    /// </summary>
    public class GfxDistanceModel : GfxLineModel
    {
        //----------------------------------------
        #region Fields

        private GfxStringModel gfxString;

        #endregion Fields

        //----------------------------------------
        #region Constructors/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxDistanceModel"/> class.
        /// </summary>
        public GfxDistanceModel()
            : base()
        {
            // left tick
            GfxLineModel leftTick = new GfxLineModel(new PointF(0, -2.5f), new PointF(0, 2.5f));
            // The ticks sit at normalized x=0 and x=1, the two ends of the measured line, and
            // extend ±2.5 across it.
            AddChild(leftTick);

            // right tick
            GfxLineModel rightTick = new GfxLineModel(new PointF(1, -2.5f), new PointF(1, 2.5f));
            AddChild(rightTick);

            // text
            gfxString = new GfxStringModel(new PointF(0.5f, 0));
            gfxString.Text = "";
            AddChild(gfxString);            
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GfxDistanceModel"/> class.
        /// </summary>
        /// <param name="begin">The begin.</param>
        /// <param name="end">The end.</param>
        public GfxDistanceModel(PointF begin, PointF end)
            : this()
        {
            Coords = new PointF[] { begin, end };
        }        

        #endregion Constructors/Destructor        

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

            base.Constrain(index);

            // Null during base construction, when Constrain can run before the label exists.
            if (gfxString != null)
            {
                // A scale inherited from the parent counts as well; an empty scale means there is
                // no calibration.
                SizeF scale = Scale;
                if(!scale.IsEmpty)
                {
                    // distance is calculated in physical dimensions (non normalized space)
                    float tempDistX = scale.Width * (this[0].X - this[1].X);
                    // Each axis is scaled separately, because pixels need not be square; for
                    // example scale (0.5,0.5) with a difference of (6,8) gives (3,4) and a length
                    // of 5.00.
                    float tempDistY = scale.Height * (this[0].Y - this[1].Y);

                    float length = (float)Math.Sqrt(tempDistX * tempDistX + tempDistY * tempDistY);
                    gfxString.Text = String.Format("{0:F2}", length);
                }
                else
                {
                    gfxString.Text = "uncalibrated";
                }
            }
        }

        #endregion Protected Methods
    }
}
