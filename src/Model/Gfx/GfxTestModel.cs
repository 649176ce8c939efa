/*
 * Builds a composite test figure on a rectangle model whose own four corners start as NaN points.
 * The default constructor adds a text box, a diamond-shaped rectangle, an ellipse on the same four
 * points, two crossing lines, an arrow and a string as direct children. Two distance measures are
 * attached to the inner rectangle instead, so the tree is two levels deep. The second constructor
 * runs the default one first and then sets the outer corners from two opposite points.
 */
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
	/// <summary>
	/// Summary description for TestModel.
	/// </summary>
	public class GfxTestModel : GfxRectangleModel
	{
		#region constructors
		public GfxTestModel():base()
		{
			// Four NaN points keep the outer corners undefined until the second constructor or a
			// caller sets them.
			Coords = Util2D.CreateNaNPointF(4);
			Scale = new SizeF(1,1);
    			
            // A strip from (0.1, 0.9) to (0.9, 1.0). This is the only child marked image relative.
            GfxTextBoxModel text = new GfxTextBoxModel(new PointF(0.1f, 0.9f), new PointF(0.9f, 1f));
            text.ImageRelative = true;
            text.Text = "Test Composite Graphics";
            AddChild(text);

            GfxRectangleModel rectangle = new GfxRectangleModel();
            // The points are the midpoints of the unit square's edges, so this rectangle is a
            // diamond rotated 45 degrees.
            rectangle[0] = new PointF(0.5f, 0.0f);
			rectangle[1] = new PointF(1.0f, 0.5f);
			rectangle[2] = new PointF(0.5f, 1.0f);
			rectangle[3] = new PointF(0.0f, 0.5f);
            rectangle.Color = MIPColors.GFX[0];
            AddChild(rectangle);

            GfxEllipseModel ellipse = new GfxEllipseModel();
            // Reuses the same four points as the diamond rectangle.
            ellipse[0] = new PointF(0.5f, 0.0f);
			ellipse[1] = new PointF(1.0f, 0.5f);
			ellipse[2] = new PointF(0.5f, 1.0f);
			ellipse[3] = new PointF(0.0f, 0.5f);
            ellipse.Color = Color.Red;
            AddChild(ellipse);

            GfxLineModel line;
            // One variable serves both lines. Each instance is added before the variable is
            // reassigned, so both stay in the tree.
            line = new GfxLineModel(new PointF(0.1f, 0.1f), new PointF(0.9f, 0.9f));
            line.Color = MIPColors.GFX[0];
            AddChild(line);
            
            line = new GfxLineModel(new PointF(0.1f, 0.9f), new PointF(0.9f, 0.1f));
            line.Color = MIPColors.GFX[0];
            AddChild(line);

            GfxArrowModel arrow = new GfxArrowModel(new PointF(0.60f, 0.50f), new PointF(0.90f, 0.70f));
            arrow.Color = MIPColors.GFX[1];
            AddChild(arrow);

            GfxDistanceModel distance = new GfxDistanceModel(new PointF(0.3f, 0.3f), new PointF(0.7f, 0.7f));
            distance.Color = MIPColors.GFX[2];
            // This is a child of the inner rectangle, not of the test model. A path from the root
            // to it therefore passes through the rectangle.
            rectangle.AddChild(distance);

            distance = new GfxDistanceModel(new PointF(0.7f, 0.3f), new PointF(0.3f, 0.7f));
            distance.Color = MIPColors.GFX[2];
            rectangle.AddChild(distance);

            // The anchor (-0.1, -0.1) lies outside the unit range, above and to the left of the
            // other children.
            GfxStringModel stringModel = new GfxStringModel(new PointF( -0.1f, -0.1f));
            stringModel.Text = "Just some stupid text";
            stringModel.Color = MIPColors.GFX[3];
            AddChild(stringModel);
		}


        public GfxTestModel(PointF topLeft, PointF bottumRight)
            : this()
        {
            // Same clockwise corner order as the smile model. It replaces the NaN corners set by
            // the default constructor.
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
