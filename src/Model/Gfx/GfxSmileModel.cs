/*
 * Builds a fixed composite figure on an ellipse model. The default constructor attaches six child
 * shapes: two small ellipses, an arrow, a distance measure, a text string and an angle. Their
 * coordinates lie mostly within the 0 to 1 range, and the object is marked image relative only
 * after every child is added. The second constructor runs the default one first and then replaces
 * the parent's own corners with a rectangle spanned by two opposite points, leaving the children
 * as built.
 */
using System;
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;


namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
	/// <summary>
	/// Summary description for Smile.
	/// </summary>
	public class GfxSmileModel : GfxEllipseModel
	{
		#region constructors
		public GfxSmileModel()
		{
			try
			{
                Scale = new SizeF(1,1);
    			
                // The four points sit 0.05 either side of (0.25, 0.30) on each axis, outlining a
                // small ellipse centred there.
                GfxEllipseModel Eye1 = new GfxEllipseModel(
                    new PointF(0.2f, 0.30f), 
                    new PointF(0.3f, 0.30f),
                    new PointF(0.25f, 0.25f),
                    new PointF(0.25f, 0.35f));
                Eye1.Color = MIPColors.GFX[0];
                AddChild(Eye1);

                // Mirrors the first eye about x = 0.5, so it is centred on (0.75, 0.30).
                GfxEllipseModel Eye2 = new GfxEllipseModel(
                    new PointF(0.7f, 0.30f), 
                    new PointF(0.8f, 0.30f),
                    new PointF(0.75f, 0.25f),
                    new PointF(0.75f, 0.35f));
                Eye2.Color = MIPColors.GFX[0];
                AddChild(Eye2);

                // Runs vertically along the centre line x = 0.5, from y 0.65 up to y 0.30.
                GfxArrowModel Nose = new GfxArrowModel(new PointF(0.50f, 0.65f), new PointF(0.50f, 0.30f));
                Nose.Color = MIPColors.GFX[1];
                AddChild(Nose);

                GfxDistanceModel distance = new GfxDistanceModel(new PointF(0.4f, 0.8f), new PointF(0.6f, 0.8f));
                distance.Color = MIPColors.GFX[2];
                AddChild(distance);

                // The anchor y of 1.1 lies below the 0 to 1 range used by the other children.
                GfxStringModel stringModel = new GfxStringModel(new PointF(0.3f, 1.1f));
                stringModel.Text = "Hello";
                stringModel.Color = MIPColors.GFX[3];
                AddChild(stringModel);

                GfxAngleModel angle = new GfxAngleModel();
                // The angle is built empty, and its three points are then set one at a time
                // through the indexer.
                angle[0] = new PointF(0,0.3f);
				angle[1] = new PointF(0.5f,0.0f);
				angle[2] = new PointF(1.0f,0.3f);
                angle.Color = MIPColors.GFX[2];
                AddChild(angle);

				// This is reached only if every child above was created and added without an
				// exception.
				ImageRelative = true;
			}
			#region catch
			catch(Exception e)
			{
                // A failure is logged and not rethrown, so the object can be left holding only the
                // children added before the error.
                JLog.Error = e;
			}
			#endregion
		}


        public GfxSmileModel(PointF topLeft, PointF bottumRight)
            : this()
        {
            // Corners go clockwise from topLeft. For example, (0,0) and (2,1) give (0,0), (2,0),
            // (2,1), (0,1).
            Coords = new PointF[] 
            { 
               topLeft,
               new PointF(bottumRight.X, topLeft.Y),
               bottumRight, 
               new PointF(topLeft.X, bottumRight.Y)
           };
        }

		#endregion
	}
}
