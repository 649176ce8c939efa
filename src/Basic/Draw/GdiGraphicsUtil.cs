/*
 * Static GDI+ helpers that wrap System.Drawing.Graphics calls for arcs, ellipses, lines, curves,
 * rectangles, markers and text. Line-like primitives take begin and end marker styles. These are
 * either drawn as shapes by DrawLineMarker, which sizes them from the pen width and orients them
 * using the neighbouring point, or turned into pen line caps by SetLineCap on a cloned pen.
 * DrawLineMarker hands direction-free markers to DrawMarker, and DrawRoundedCorner builds its
 * curve from short DrawLine segments. Several methods change the Graphics transform for a moment
 * and put it back, and several catch drawing exceptions and log them instead of rethrowing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Constants = Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
	public class GdiGraphicsUtil
	{
		/// <summary>
		/// Floor for marker size in both DrawLineMarker and DrawMarker, so markers stay visible
		/// with thin pens.
		/// </summary>
		protected const int MIN_MARKER_SIZE = 5;
		/// <summary>
		/// When true, DrawLine with marker styles uses pen line caps set by SetLineCap instead of
		/// shapes from DrawLineMarker; the shown code only reads it.
		/// </summary>
		private static bool useGdiMarkers = false;

		/// <summary>
		/// Protected, so the class is used through its static members or a subclass rather than
		/// instantiated directly.
		/// </summary>
		protected GdiGraphicsUtil()
		{
		}

		#region bulk primitives

		public static void Clear(Graphics g, Color color)
		{
			g.Clear(color);
		}

		public static void DrawArc(Graphics g, Pen pen, float left, float top, float width, float height, float startAngle, float deltaAngle)
		{
			// The sweep is negated because GDI+ sweeps positive angles clockwise on a y-down
			// surface, so a positive deltaAngle here turns counterclockwise on screen.
			g.DrawArc(pen, left, top, width, height, startAngle, -deltaAngle);
		}

		public static void FillArc(Graphics g, Brush brush, float left, float top, float width, float height, float startAngle, float deltaAngle)
		{
			// FillPie fills the wedge from the arc back to the ellipse centre, using the same
			// negated sweep as DrawArc.
			g.FillPie(brush, left, top, width, height, startAngle, -deltaAngle);
		}

		public static void DrawPath(Graphics g, Pen pen, GraphicsPath path)
		{
			DrawPath(g, pen, path, Constants.Marker.None, Constants.Marker.None);
		}

		public static void DrawPath(Graphics g, Pen pen, GraphicsPath path, Constants.Marker beginStyle, Constants.Marker endStyle)
		{
			try
			{
				g.DrawPath(pen, path);
				// Each end marker is oriented by its neighbouring path point: the begin marker
				// uses the second point as its tail, the end marker the next-to-last one. A path
				// with fewer than two points gets no markers.
				PointF[] points = path.PathPoints;
				if (points.Length > 1)
				{
					DrawLineMarker(g, pen, beginStyle, points[0], points[1]);
					DrawLineMarker(g, pen, endStyle, points[points.Length - 1], points[points.Length - 2]);
				}
			}
			catch (Exception ex)
			{
				// A failure while drawing the path or its markers is logged and swallowed, so
				// whatever was drawn before it stays on the surface.
				Log.JLog.Info = ex.Message;
			}
		}

		public static void DrawCircle(Graphics g, Pen pen, float x, float y, float diameter)
		{
			// x and y are the centre, so the bounding box starts half a diameter up and to the
			// left.
			g.DrawEllipse(pen, x - diameter / 2, y - diameter / 2, diameter, diameter);
		}

		public static void FillCircle(Graphics g, Brush brush, float x, float y, float diameter)
		{
			g.FillEllipse(brush, x - diameter / 2, y - diameter / 2, diameter, diameter);
		}

		public static void DrawEllipse(Graphics g, Pen pen, PointF majorStart, PointF majorEnd, PointF minorStart, PointF minorEnd)
		{
			// Only the centre and direction of the major axis and the lengths of both axes are
			// used; where the minor segment lies does not matter. Example: major (0,0)-(10,0) and
			// minor (5,-2)-(5,2) give centre (5,0), length 10, height 4.
			LineF fline = new LineF(majorStart, majorEnd);
			LineF sline = new LineF(minorStart, minorEnd);
			PointF center = fline.Center;
			float length = (float)fline.Size;
			float height = (float)sline.Size;
			float angle = (float)(new Angle(fline)).Degrees;
			// The transform is saved so the translate and rotate can be undone; translating first
			// makes the rotation turn about the ellipse centre.
			Matrix tmp = g.Transform;

			g.TranslateTransform(center.X, center.Y);
			g.RotateTransform(angle);

			// Drawn centred on the origin of the moved frame, which is the centre of the major
			// axis.
			g.DrawEllipse(pen, -length / 2, -height / 2, length, height);

			g.Transform = tmp;
		}

		public static void FillEllipse(Graphics g, Brush brush, PointF majorStart, PointF majorEnd, PointF minorStart, PointF minorEnd)
		{
			// Same geometry and transform handling as DrawEllipse, filling instead of outlining.
			LineF fline = new LineF(majorStart, majorEnd);
			LineF sline = new LineF(minorStart, minorEnd);
			PointF center = fline.Center;
			float length = (float)fline.Size;
			float height = (float)sline.Size;
			float angle = (float)(new Angle(fline)).Degrees;
			Matrix tmp = g.Transform;

			g.TranslateTransform(center.X, center.Y);
			g.RotateTransform(angle);

			g.FillEllipse(brush, -length / 2, -height / 2, length, height);

			g.Transform = tmp;
		}

		/// <summary>
		/// GDI+ exceptions are logged rather than thrown.
		/// </summary>
		public static void DrawLine(Graphics g, Pen pen, float x1, float y1, float x2, float y2)
		{
			try
			{
				g.DrawLine(pen, x1, y1, x2, y2);
			}
			catch (Exception ex)
			{
				Log.JLog.Info = ex.Message;
			}
		}

		public static void DrawLine(Graphics g, Pen pen, float x1, float y1, float x2, float y2, Constants.Marker beginStyle, Constants.Marker endStyle)
		{
			try
			{
				PointF pt1 = new PointF(x1, y1);
				PointF pt2 = new PointF(x2, y2);

				if (useGdiMarkers)
				{
					// use markers built into the pen rather than custom drawn markers
					pen = (Pen)pen.Clone();
					// SetLineCap changes the clone made above, so the caller's pen keeps its own
					// caps.
					SetLineCap(pen, beginStyle, endStyle);
					g.DrawLine(pen, x1, y1, x2, y2);
				}
				else
				{
					// Each marker takes the opposite end of the line as its tail, which sets the
					// direction it faces.
					DrawLineMarker(g, pen, beginStyle, pt1, pt2);
					g.DrawLine(pen, x1, y1, x2, y2);
					DrawLineMarker(g, pen, endStyle, pt2, pt1);
				}
			}
			catch (Exception ex)
			{
				Log.JLog.Info = ex.Message;
			}
		}

		public static void DrawBezier(Graphics g, Pen pen, float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, Constants.Marker beginStyle, Constants.Marker endStyle)
		{
			// Bezier ends always use pen caps on a clone of the pen; a style not listed in
			// SetLineCap throws ArgumentException.
			pen = (Pen)pen.Clone();
			SetLineCap(pen, beginStyle, endStyle);
			g.DrawBezier(pen, x1, y1, x2, y2, x3, y3, x4, y4);
		}

		public static void DrawRoundedCorner(Graphics g, Pen pen, float x1, float y1, float x2, float y2, float x3, float y3, Constants.Marker beginStyle, Constants.Marker endStyle)
		{
			// The curve runs from the middle of the first leg, bent towards the corner point
			// (x2,y2), to the middle of the second leg. Example: (0,0), (10,0), (10,10) give start
			// (5,0), control (10,0) and end (10,5).
			x1 = (x1 + x2) / 2;
			y1 = (y1 + y2) / 2;
			x3 = (x2 + x3) / 2;
			y3 = (y2 + y3) / 2;
			PointF pt1 = new PointF(x1, y1);
			PointF pt2 = new PointF(x2, y2);
			PointF pt3 = new PointF(x3, y3);

			// A zero-length half-leg leaves nothing to round, so the other half-leg is drawn as a
			// straight line carrying both markers.
			if (Compare.Equals(pt1, pt2))
			{
				DrawLine(g, pen, x2, y2, x3, y3, beginStyle, endStyle);
				return;
			}
			if (Compare.Equals(pt2, pt3))
			{
				DrawLine(g, pen, x1, y1, x2, y2, beginStyle, endStyle);
				return;
			}

			DrawLineMarker(g, pen, beginStyle, pt1, pt2);

			// sample the curve
			LineF seg1 = new LineF(x1, y1, x2, y2);
			LineF seg2 = new LineF(x2, y2, x3, y3);
			// The cast comes before the division, so the summed length is truncated and then
			// divided as an integer. In the example above, (int)10 / 4 = 2, which is then passed
			// through Utils.Bound with 3 and 16.
			int samples = (int)(seg1.Size + seg2.Size) / 4;
			samples = Utils.Bound(3, samples, 16);

			PointF[] off = GraphicSampler.SampleBezier(pt1, pt2, pt3, samples);
			// Consecutive samples are joined with LineEnd caps at both ends, which cover the
			// joints between the pen-wide segments.
			for (int i = 1; i < off.Length; i++)
				DrawLine(g, pen, off[i - 1].X, off[i - 1].Y, off[i].X, off[i].Y, Constants.Marker.LineEnd, Constants.Marker.LineEnd);

			DrawLineMarker(g, pen, endStyle, pt2, pt3);
		}

		public static void DrawPoint(Graphics g, Pen pen, float x, float y)
		{
			float penWidth = pen.Width;
			// Thin pens render a zero-length line. Wider pens render a filled circle, in the pen's
			// brush, whose diameter is the pen width.
			if (penWidth < 2)
				g.DrawLine(pen, x, y, x, y);
			else
				FillCircle(g, pen.Brush, x, y, penWidth);
		}

		public static void FillPath(Graphics g, Brush brush, GraphicsPath p)
		{
			g.FillPath(brush, p);
		}

		public static void FillPathExterior(Graphics g, Brush brush, Rectangle clip, GraphicsPath p)
		{
			// An empty clip has nothing to fill.
			if (clip.Size.IsEmpty)
				return;

			// optimisation - early out if the clip region does not interesect the path
			Rectangle bounds = Rectangle.Truncate(p.GetBounds());
			// If the truncated path bounds miss the clip, the whole clip lies outside the path and
			// is filled as one rectangle.
			if (!bounds.IntersectsWith(clip))
			{
				FillRectangle(g, brush, clip.X, clip.Y, clip.Width, clip.Height);
				return;
			}

			// enlarge the bounds significantly
			bounds.X -= clip.Width;
			bounds.Y -= clip.Height;
			bounds.Width += 2 * clip.Width;
			bounds.Height += 2 * clip.Height;

			int count = p.PointCount;
			// With no points there is no outline to cut out, so nothing is drawn.
			if (count == 0)
				return;

			// copy the path point array and locate the minimum X
			PointF[] points = p.PathPoints;
			int pos = 0;
			// Starting from the leftmost point lets a horizontal bridge from the frame's left edge
			// reach the outline without crossing it.
			for (int i = 1; i < count; i++)
			{
				if (points[i].X < points[pos].X)
					pos = i;
			}

			// construct a new path defining the exterior of the region
			p = new GraphicsPath();
			// One point for the bridge start, count + 1 for the outline (its first point repeated
			// to close it), and six for the return bridge and frame: count + 8 in all, e.g. 12 for
			// a four-point path.
			PointF[] pts = new PointF[count + 2 + 6];

			int n = 0;
			pts[n++] = new PointF(bounds.X, points[pos].Y);

			int j = pos;
			// j % count walks the outline from the leftmost point all the way round to it again.
			for (int i = 0; i < count + 1; i++)
			{
				pts[n++] = new PointF(points[j % count].X, points[j % count].Y);
				j++;
			}

			// Back along the bridge, then round the frame corners and back to the bridge. With the
			// new path's default alternate fill mode, the area inside the outline is enclosed
			// twice and stays unfilled, so only the exterior is painted.
			pts[n++] = new PointF(bounds.X, points[pos].Y);
			pts[n++] = new PointF(bounds.X, bounds.Y + bounds.Height);
			pts[n++] = new PointF(bounds.X + bounds.Width, bounds.Y + bounds.Height);
			pts[n++] = new PointF(bounds.X + bounds.Width, bounds.Y);
			pts[n++] = new PointF(bounds.X, bounds.Y);
			pts[n++] = new PointF(bounds.X, points[pos].Y);

			p.AddLines(pts);

			FillPath(g, brush, p);
		}

		public static void DrawRectangle(Graphics g, Pen pen, float left, float top, float width, float height)
		{
			g.DrawRectangle(pen, left, top, width, height);
		}

		public static void FillRectangle(Graphics g, Brush brush, float left, float top, float width, float height)
		{
			g.FillRectangle(brush, left, top, width, height);
		}

		public static void Draw3DRectangle(Graphics g, Color color, float left, float top, float width, float height, bool raised, float borderWidth)
		{
			Color topLeftColor, topLeftColor2;
			Color bottomRightColor, bottomRightColor2;
			// For raised, the top and left edges get the 1.4 and 1.1 factors and the bottom and
			// right edges get 0.5 and 0.8; sunken swaps them. Which pen draws which edge is set by
			// the DrawLine calls in the loop, not by the variable names.
			if (raised)
			{
				topLeftColor2 = ColorUtils.Brighter(color, 0.5f);
				topLeftColor = ColorUtils.Brighter(color, 0.8f);
				bottomRightColor = ColorUtils.Brighter(color, 1.1f);
				bottomRightColor2 = ColorUtils.Brighter(color, 1.4f);
			}
			else
			{
				topLeftColor2 = ColorUtils.Brighter(color, 1.4f);
				topLeftColor = ColorUtils.Brighter(color, 1.1f);
				bottomRightColor = ColorUtils.Brighter(color, 0.8f);
				bottomRightColor2 = ColorUtils.Brighter(color, 0.5f);
			}

			Pen tlPen = DrawUtil.CreatePen(topLeftColor2);
			Pen tlPen2 = DrawUtil.CreatePen(topLeftColor);
			Pen brPen = DrawUtil.CreatePen(bottomRightColor);
			Pen brPen2 = DrawUtil.CreatePen(bottomRightColor2);

			float w = width;
			float h = height;

			// Drawing happens in a frame moved to (left, top); the opposite translate after the
			// loop moves it back.
			g.TranslateTransform(left, top);
			float i = 0;
			float j = 0;
			// Each pass draws one ring one pixel further in and two pixels smaller. For positive
			// borderWidth, the number of rings is borderWidth rounded up, e.g. 2 gives rings at
			// offsets 0 and 1. The w-1 and h-1 keep each ring inside its width by height.
			while (i < borderWidth)
			{
				// Top edge, then bottom edge, then left and right edges shortened by a pixel at
				// each end so they do not redraw the corners.
				g.DrawLine(brPen2, i, j, i + (w - 1), j);
				g.DrawLine(tlPen, i, j + (h - 1), i + (w - 1), j + (h - 1));
				g.DrawLine(brPen, i, j + 1, i, j + (h - 2));
				g.DrawLine(tlPen2, i + (w - 1), j + 1, i + (w - 1), j + (h - 2));
				w -= 2;
				h -= 2;
				i++;
				j++;
			}
			g.TranslateTransform(-left, -top);
		}

		#endregion

		public static void DrawString(Graphics g, Color color, string str, float x, float y)
		{
			// Text is anchored top-left in the preferred font; Color.Empty has zero alpha, so
			// there is no shadow or background.
			DrawString(g, DrawUtil.CreateBrush(color), FontFactory.PreferredFont, ContentAlignment.TopLeft, str, x, y, Color.Empty);
		}

		public static void DrawString(Graphics g, Brush brush, Font font, ContentAlignment align, string str, float x, float y, Color shadowColor)
		{
			DrawString(g, brush, font, align, str, x, y, shadowColor, Color.Empty);
		}

		public static void DrawString(Graphics g, Brush brush, Font font, ContentAlignment align, string str, float x, float y, Color shadowColor, Color background)
		{
			if (string.IsNullOrEmpty(str))
				return;

			Brush shadowBrush = null;
			// A shadow is drawn only for a colour with some opacity.
			if (shadowColor.A > 0)
				shadowBrush = DrawUtil.CreateBrush(shadowColor);

			StringFormat stringFormat = new StringFormat();
			stringFormat.Trimming = StringTrimming.None;
			// NoWrap and NoClip keep the text on one unclipped line around the anchor point.
			stringFormat.FormatFlags |= StringFormatFlags.NoWrap;
			stringFormat.FormatFlags |= StringFormatFlags.NoClip;
			CharacterRange[] characterRanges = new CharacterRange[1];
			characterRanges[0] = new CharacterRange(0, str.Length);
			stringFormat.SetMeasurableCharacterRanges(characterRanges);

			// ContentAlignment is split into horizontal (Alignment) and vertical (LineAlignment)
			// placement relative to (x, y); for example, MiddleCenter centres the text on the
			// point. Any other value keeps the StringFormat defaults.
			switch (align)
			{
				case ContentAlignment.TopLeft:
					stringFormat.Alignment = StringAlignment.Near;
					stringFormat.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopCenter:
					stringFormat.Alignment = StringAlignment.Center;
					stringFormat.LineAlignment = StringAlignment.Near;
					break;
				case ContentAlignment.TopRight:
					stringFormat.Alignment = StringAlignment.Far;
					stringFormat.LineAlignment = StringAlignment.Near;
					break;

				case ContentAlignment.MiddleRight:
					stringFormat.Alignment = StringAlignment.Far;
					stringFormat.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleLeft:
					stringFormat.Alignment = StringAlignment.Near;
					stringFormat.LineAlignment = StringAlignment.Center;
					break;
				case ContentAlignment.MiddleCenter:
					stringFormat.Alignment = StringAlignment.Center;
					stringFormat.LineAlignment = StringAlignment.Center;
					break;

				case ContentAlignment.BottomRight:
					stringFormat.Alignment = StringAlignment.Far;
					stringFormat.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomLeft:
					stringFormat.Alignment = StringAlignment.Near;
					stringFormat.LineAlignment = StringAlignment.Far;
					break;
				case ContentAlignment.BottomCenter:
					stringFormat.Alignment = StringAlignment.Center;
					stringFormat.LineAlignment = StringAlignment.Far;
					break;
			}

			if (background.A > 0)
			{
				// The background box uses the measured size rounded to whole pixels.
				// Alignment.GetTopLeftPosition is given the rounded anchor and that size, and its
				// result is the box's top-left corner.
				SizeF stringSize = g.MeasureString(str, font, PointF.Empty, stringFormat);
				int width = (int)System.Math.Round(stringSize.Width);
				int height = (int)System.Math.Round(stringSize.Height);
				Point tl = new Alignment(align).GetTopLeftPosition(new Point((int)System.Math.Round(x), (int)System.Math.Round(y)), new Size(width, height));
				FillRectangle(g, DrawUtil.CreateBrush(background), tl.X, tl.Y, width, height);
			}

			if (shadowBrush != null)
			{
				// draw shadow
				g.TranslateTransform(1, 0.5f);
				try
				{
					g.DrawString(str, font, shadowBrush, x, y, stringFormat);
				}
				catch (Exception exception)
				{
					Log.JLog.Error = exception;
				}
				g.TranslateTransform(-1, -0.5f);
			}

			// draw text
			try
			{
				g.DrawString(str, font, brush, x, y, stringFormat);
			}
			catch (Exception exception)
			{
				Log.JLog.Error = exception;
			}
			// The StringFormat is created per call and disposed once both draws are done.
			stringFormat.Dispose();
		}

		public static void DrawString(Graphics g, Brush brush, Font font, string str, RectangleF area, StringFormat stringFormat, Color shadowColor)
		{
			DrawString(g, brush, font, str, area, stringFormat, shadowColor, Color.Empty);
		}

		public static void DrawString(Graphics g, Brush brush, Font font, string str, RectangleF area, StringFormat stringFormat, Color shadowColor, Color background)
		{
			if (string.IsNullOrEmpty(str))
				return;

			// Colours become brushes only when they have some opacity; a null brush tells the next
			// overload to skip that layer.
			Brush backgroundBrush = null;
			if (background.A > 0)
				backgroundBrush = DrawUtil.CreateBrush(background);

			Brush shadowBrush = null;
			if (shadowColor.A > 0)
				shadowBrush = DrawUtil.CreateBrush(shadowColor);

			DrawString(g, brush, font, str, area, stringFormat, shadowBrush, backgroundBrush);
		}

		public static void DrawString(Graphics g, Brush brush, Font font, string str, RectangleF area, StringFormat stringFormat, Brush shadowBrush, Brush backgroundBrush)
		{
			if (string.IsNullOrEmpty(str))
				return;

			// The background fills the whole area rectangle, not just the extent of the text.
			if (backgroundBrush != null)
				FillRectangle(g, backgroundBrush, area.X, area.Y, area.Width, area.Height);

			if (shadowBrush != null)
			{
				// draw shadow
				g.TranslateTransform(1, 0.5f);
				try
				{
					g.DrawString(str, font, shadowBrush, area, stringFormat);
				}
				catch (Exception exception)
				{
					Log.JLog.Error = exception;
				}
				g.TranslateTransform(-1, -0.5f);
			}

			// With a null brush, only the background and shadow are drawn.
			if (brush != null)
				try
				{
					g.DrawString(str, font, brush, area, stringFormat);
				}
				catch (Exception exception)
				{
					Log.JLog.Error = exception;
				}
		}

		public static void DrawLineMarker(Graphics g, Pen pen, Constants.Marker pointStyle, PointF head, PointF tail)
		{
			if (pointStyle == Constants.Marker.None)
				return;

			int size = (int)System.Math.Round(pen.Width); // round to nearest really
			if (size < 1)
				size = 1;

			// increase the size to something appropriate, and make it odd when the pen width is odd
			int markerSize = System.Math.Max(size * 2, MIN_MARKER_SIZE);
			// Examples: pen width 1 gives max(2, 5) = 5, already odd; width 3 gives 6, made 7;
			// width 4 gives 8; width 0.4 rounds to 0, is raised to 1 and gives 5.
			if ((size & 1) == 1)
				markerSize |= 1;

			switch (pointStyle)
			{
				case Constants.Marker.Arrow:
					{
						// With no direction the arrow is skipped and a note is logged.
						if (Compare.Equals(head, tail))
						{
							Log.JLog.Info = "Cannot determine the draw direction of the arrow";
							break;
						}

						LineF line = new LineF(head, tail);
						// After line.Size is set to markerSize, the difference of its end points,
						// (w, h), gives the direction from head toward tail.
						line.Size = markerSize;
						float w = line.X2 - line.X1;
						float h = line.Y2 - line.Y1;
						// The arrow is shifted outward by a quarter of that vector. tp lies one
						// vector in from the shifted head, and p2 and p4 sit on either side of tp
						// along the perpendicular (-h, w).
						head = new PointF(head.X - w / 4, head.Y - h / 4);
						PointF tp = new PointF(head.X + w, head.Y + h);
						PointF p2 = new PointF(tp.X - h, tp.Y + w);
						PointF p4 = new PointF(tp.X + h, tp.Y - w);

						GraphicsPath path = new GraphicsPath();
						// Points in order: tip a third of a vector beyond the shifted head, one
						// wing, a notch half a vector back from tp, then the other wing.
						PointF[] pts = new PointF[]
							{
								new PointF(head.X - w / 3, head.Y - h / 3),
								p2,
								new PointF(tp.X - w / 2, tp.Y - h / 2),
								p4
							};
						path.AddLines(pts);
						path.CloseFigure();
						FillPath(g, pen.Brush, path);

						break;
					}

				case Constants.Marker.LineEnd:
					{
						// Without a direction, the cap is a filled square, size by size, centred
						// on the point.
						if (Compare.Equals(head, tail))
						{
							float x1 = size / 2.0f;
							float x = head.X - x1;
							float y = head.Y - x1;
							g.FillRectangle(pen.Brush, x, y, size, size);
							break;
						}

						// A one-pixel pen needs only a single dot.
						if (size == 1)
							g.DrawLine(pen, head.X, head.Y, head.X, head.Y);
						else
						{
							float dx = head.X;
							float dy = head.Y;
							float r = size / 2.0f;

							float slope;
							// Vertical lines get a right angle directly, which avoids dividing by
							// a zero deltaX.
							if (Compare.Equals(head.X, tail.X))
								slope = (float)System.Math.PI / 2;
							else
							{
								float deltaX = tail.X - head.X;
								float deltaY = tail.Y - head.Y;
								slope = (float)System.Math.Atan(deltaY / deltaX);
							}
							// Adding a quarter turn gives the direction across the line.
							slope += (float)System.Math.PI / 2;

							// dxr and dyr are the along-line parts of half the pen width, and dx,
							// dy becomes head moved that far away from the tail.
							float dxr = (float)System.Math.Abs(r * System.Math.Sin(slope));
							float dyr = (float)System.Math.Abs(r * System.Math.Cos(slope));
							if (tail.X > dx)
								dx -= dxr;
							else
								dx += dxr;
							if (tail.Y > head.Y)
								dy -= dyr;
							else
								dy += dyr;

							// (dx1, dy1) is half a pen width across the line, so the four points
							// make a pen-wide rectangle running from head to half a width past it.
							// Example: head (10,0), tail (0,0), size 4 give (12,-2), (10,-2),
							// (10,2), (12,2).
							float dx1 = r * (float)System.Math.Cos(slope);
							float dy1 = r * (float)System.Math.Sin(slope);
							GraphicsPath path = new GraphicsPath();
							PointF[] pts = new PointF[]
							{
								new PointF(dx - dx1, dy - dy1),
								new PointF(head.X - dx1, head.Y - dy1),
								new PointF(head.X + dx1, head.Y + dy1),
								new PointF(dx+dx1, dy+dy1)
							};
							path.AddLines(pts);
							path.CloseFigure();
							FillPath(g, pen.Brush, path);
						}
						break;
					}
				case Constants.Marker.Dot:
				case Constants.Marker.Cross:
				case Constants.Marker.ClosedCross:
				case Constants.Marker.Diamond:
				case Constants.Marker.Ring:
				case Constants.Marker.Box:
				case Constants.Marker.Square:
					// These markers need no direction and are drawn centred on head at markerSize.
					DrawMarker(g, markerSize, pen, pointStyle, head);
					break;

				case Constants.Marker.Triangle:
					{
						if (Compare.Equals(head, tail))
						{
							Log.JLog.Info = "Cannot determine the draw direction of the triangle";
							break;
						}

						LineF line = new LineF(head, tail);
						line.Size = markerSize;
						// The triangle uses 0.7 of the resized vector. Its apex sits half that
						// vector beyond head, and its base runs across the line through tp, one
						// vector in.
						float w = (line.X2 - line.X1) * 0.7f;
						float h = (line.Y2 - line.Y1) * 0.7f;
						PointF tp = new PointF(head.X + w, head.Y + h);
						PointF p2 = new PointF(tp.X - h, tp.Y + w);
						PointF p4 = new PointF(tp.X + h, tp.Y - w);

						GraphicsPath path = new GraphicsPath();
						PointF[] pts = new PointF[]
							{
								new PointF(head.X - w / 2, head.Y - h /2),
								p2,
								p4
							};
						path.AddLines(pts);
						path.CloseFigure();
						FillPath(g, pen.Brush, path);

						break;
					}

				default:
					// Styles not listed above throw ArgumentException.
					throw new ArgumentException("illegal pointStyle:" + pointStyle);
			}
		}

		public static void DrawMarker(Graphics g, float markerSize, Pen pen, Constants.Marker marker, PointF position)
		{
			if (marker == Constants.Marker.None)
				return;

			// The size is rounded and raised to at least MIN_MARKER_SIZE, so a request of 2.4
			// becomes 5.
			int size = (int)System.Math.Round(markerSize);
			if (size < MIN_MARKER_SIZE)
				size = MIN_MARKER_SIZE;

			switch (marker)
			{
				case Constants.Marker.Dot:
					FillCircle(g, pen.Brush, position.X, position.Y, size);
					break;
				case Constants.Marker.Ring:
					{
						// The outline width is a fifth of the size by integer division, at least
						// 1: size 5 gives 1, size 12 gives 2.
						int penWidth = System.Math.Max(size / 5, 1);
						Pen p = (Pen)pen.Clone();
						p.Width = penWidth;
						DrawCircle(g, p, position.X, position.Y, size);
						break;
					}
				case Constants.Marker.Square:
					FillRectangle(g, pen.Brush, position.X - (size / 2f), position.Y - (size / 2f), size, size);
					break;
				case Constants.Marker.Box:
					{
						int penWidth = System.Math.Max(size / 5, 1);
						Pen p = (Pen)pen.Clone();
						p.Width = penWidth;
						DrawRectangle(g, p, position.X - (size / 2f), position.Y - (size / 2f), size, size);
						break;
					}
				case Constants.Marker.Triangle:
					{
						// Points up, with the apex above the centre and the base below; the
						// triangle is size wide and size tall.
						PointF p0 = new PointF(position.X, position.Y - (size / 2f));
						PointF p1 = new PointF(position.X + (size / 2f), position.Y + (size / 2f));
						PointF p2 = new PointF(position.X - (size / 2f), position.Y + (size / 2f));

						GraphicsPath path = new GraphicsPath();
						PointF[] pts = new PointF[] { p0, p1, p2 };
						path.AddLines(pts);
						FillPath(g, pen.Brush, path);
						break;
					}

				case Constants.Marker.Cross:
					{
						// four separate lines (centre gap)
						float r = size / 2.0f;
						// Each arm runs from r to (size + r) / 2 out from the centre; size 8 gives
						// arms from 4 to 6, leaving an 8-pixel gap in the middle.
						DrawLine(g, pen, position.X - (size + r) / 2.0f, position.Y, position.X - r, position.Y);
						DrawLine(g, pen, position.X + r, position.Y, position.X + ((size + r) / 2.0f), position.Y);
						DrawLine(g, pen, position.X, position.Y - (size + r) / 2.0f, position.X, position.Y - r);
						DrawLine(g, pen, position.X, position.Y + r, position.X, position.Y + ((size + r) / 2.0f));
						break;
					}

				case Constants.Marker.ClosedCross:
					{
						// two lines through centre
						float r = size / 2.0f;
						// Both lines reach (size + r) / 2 on each side of the centre, e.g. 6 for
						// size 8.
						DrawLine(g, pen, position.X - (size + r) / 2.0f, position.Y, position.X + (size + r) / 2.0f, position.Y);
						DrawLine(g, pen, position.X, position.Y - (size + r) / 2.0f, position.X, position.Y + (size + r) / 2.0f);
						break;
					}

				case Constants.Marker.Diamond:
					{
						// The diamond is enlarged by 2 before its four vertices are placed half
						// the size from the centre on each axis.
						size += 2;

						PointF p0 = new PointF(position.X, position.Y - (size / 2f));
						PointF p1 = new PointF(position.X + (size / 2f), position.Y);
						PointF p2 = new PointF(position.X, position.Y + (size / 2f));
						PointF p3 = new PointF(position.X - (size / 2f), position.Y);

						GraphicsPath path = new GraphicsPath();
						PointF[] pts = new PointF[] { p0, p1, p2, p3 };
						path.AddLines(pts);
						FillPath(g, pen.Brush, path);
						break;
					}

				case Constants.Marker.Arrow:
				case Constants.Marker.LineEnd:
					// These shapes need a direction; DrawLineMarker draws them itself and never
					// passes them here.
					throw new System.NotImplementedException("marker:" + marker);

				default:
					throw new ArgumentException("illegal marker:" + marker);
			}
		}

		public static int GetStringWidth(Graphics g, Font f, string str)
		{
			// Null measures as 0; otherwise the measured width is rounded up to whole pixels.
			if (str == null)
				return 0;
			return (int)System.Math.Ceiling(g.MeasureString(str, f).Width);
		}

		public static int GetStringHeight(Graphics g, Font f, string str)
		{
			// Same as GetStringWidth, rounding the measured height up.
			if (str == null)
				return 0;
			return (int)System.Math.Ceiling(g.MeasureString(str, f).Height);
		}

		public static Constants.Marker LineCapToMarker(LineCap lineCap)
		{
			// Flat and SquareAnchor both map to Box and unlisted caps map to None, so a marker
			// passed through SetLineCap and back here does not always come back unchanged.
			switch (lineCap)
			{
				case LineCap.ArrowAnchor:
					return Constants.Marker.Arrow;
				case LineCap.Round:
					return Constants.Marker.Dot;
				case LineCap.Triangle:
					return Constants.Marker.Triangle;

				case LineCap.Square:
					return Constants.Marker.Square;
				case LineCap.Flat:
					return Constants.Marker.Box;

				case LineCap.DiamondAnchor:
					return Constants.Marker.Diamond;
				case LineCap.SquareAnchor:
					return Constants.Marker.Box;
				case LineCap.RoundAnchor:
					return Constants.Marker.Ring;

				default:
					return Constants.Marker.None;
			}
		}

		private static void SetLineCap(Pen pen, Constants.Marker beginStyle, Constants.Marker endStyle)
		{
			// The pen is changed in place, and callers in this class pass a clone. Cross,
			// ClosedCross, Diamond and Ring all become DiamondAnchor; Box and Square both become
			// Square. None leaves the cap unchanged, and any other style throws.
			switch (beginStyle)
			{
				case Constants.Marker.Arrow:
					pen.StartCap = LineCap.ArrowAnchor;
					break;
				case Constants.Marker.Dot:
					pen.StartCap = LineCap.Round;
					break;
				case Constants.Marker.Triangle:
					pen.StartCap = LineCap.Triangle;
					break;
				case Constants.Marker.LineEnd:
					pen.StartCap = LineCap.Flat;
					break;

				case Constants.Marker.Box:
					pen.StartCap = LineCap.Square;
					break;

				case Constants.Marker.Cross:
				case Constants.Marker.ClosedCross:
				case Constants.Marker.Diamond:
				case Constants.Marker.Ring:
					pen.StartCap = LineCap.DiamondAnchor;
					break;
				case Constants.Marker.Square:
					pen.StartCap = LineCap.Square;
					break;

				default:
					throw new ArgumentException("illegal pointStyle:" + beginStyle);

				case Constants.Marker.None:
					break;
			}

			// The end cap uses the same mapping as the start cap.
			switch (endStyle)
			{
				case Constants.Marker.Arrow:
					pen.EndCap = LineCap.ArrowAnchor;
					break;
				case Constants.Marker.Dot:
					pen.EndCap = LineCap.Round;
					break;
				case Constants.Marker.Triangle:
					pen.EndCap = LineCap.Triangle;
					break;
				case Constants.Marker.LineEnd:
					pen.EndCap = LineCap.Flat;
					break;

				case Constants.Marker.Box:
					pen.EndCap = LineCap.Square;
					break;

				case Constants.Marker.Cross:
				case Constants.Marker.ClosedCross:
				case Constants.Marker.Diamond:
				case Constants.Marker.Ring:
					pen.EndCap = LineCap.DiamondAnchor;
					break;
				case Constants.Marker.Square:
					pen.EndCap = LineCap.Square;
					break;

				default:
					throw new ArgumentException("illegal pointStyle:" + endStyle);
				case Constants.Marker.None:
					break;
			}
		}
	}
}
