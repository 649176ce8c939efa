/*
 * Gives render code one set of static drawing calls that take a RenderEventArgs instead of a
 * Graphics. Most methods pull ev.Graphics out of the event and hand it, with the other arguments
 * unchanged, to the matching member of the GdiGraphicsUtil base class. Overloads with fewer
 * arguments fill in defaults and call a fuller overload, so each chain ends in a single forwarding
 * call. FillPathExterior may swap the caller's clip rectangle for the graphics' own visible
 * bounds, and the image and icon helpers call Graphics directly.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw {

  public class GraphicsUtil : GdiGraphicsUtil {

    /// <summary>
    /// The private constructor keeps other code from creating instances or deriving from this
    /// class, so members are reached through the type name only.
    /// </summary>
    private GraphicsUtil() {
      // static only
    }

    public static void Clear(RenderEventArgs ev, Color color) {
      GdiGraphicsUtil.Clear(ev.Graphics, color);
    }

    public static void DrawLine(RenderEventArgs ev, Pen pen, float x1, float y1, float x2, float y2) {
      GdiGraphicsUtil.DrawLine(ev.Graphics, pen, x1, y1, x2, y2);
    }

    public static void DrawLine(RenderEventArgs ev, Pen pen, float x1, float y1, float x2, float y2,
              Marker beginStyle, Marker endStyle) {
      GdiGraphicsUtil.DrawLine(ev.Graphics, pen, x1, y1, x2, y2, beginStyle, endStyle);
    }

    public static void DrawPath(RenderEventArgs ev, Pen pen, GraphicsPath path) {
      // Passes Marker.None for both ends, making this the unmarked form of the overload below.
      DrawPath(ev, pen, path, Marker.None, Marker.None);
    }

    public static void DrawPath(RenderEventArgs ev, Pen pen, GraphicsPath path, Marker beginStyle, Marker endStyle) {
      GdiGraphicsUtil.DrawPath(ev.Graphics, pen, path, beginStyle, endStyle);
    }

    public static void FillPath(RenderEventArgs ev, Brush brush, GraphicsPath path) {
      GdiGraphicsUtil.FillPath(ev.Graphics, brush, path);
    }

    // Circle..

    public static void DrawCircle(RenderEventArgs ev, Pen pen, float x, float y, float diameter) {
      GdiGraphicsUtil.DrawCircle(ev.Graphics, pen, x, y, diameter);
    }

    public static void FillCircle(RenderEventArgs ev, Brush brush, float x, float y, float diameter) {
      GdiGraphicsUtil.FillCircle(ev.Graphics, brush, x, y, diameter);
    }

    // Ellipse..

    public static void DrawEllipse(RenderEventArgs ev, Pen pen, PointF majorStart, PointF majorEnd, PointF minorStart,
        PointF minorEnd) {
      GdiGraphicsUtil.DrawEllipse(ev.Graphics, pen, majorStart, majorEnd, minorStart, minorEnd);
    }

    public static void FillEllipse(RenderEventArgs ev, Brush brush, PointF majorStart, PointF majorEnd,
        PointF minorStart, PointF minorEnd) {
      GdiGraphicsUtil.FillEllipse(ev.Graphics, brush, majorStart, majorEnd, minorStart, minorEnd);
    }

    // Rectangle..

    public static void DrawRectangle(RenderEventArgs ev, Pen pen, float left, float top, float width, float height) {
      GdiGraphicsUtil.DrawRectangle(ev.Graphics, pen, left, top, width, height);
    }

    public static void FillRectangle(RenderEventArgs ev, Brush brush, float left, float top, float width,
      float height) {
      GdiGraphicsUtil.FillRectangle(ev.Graphics, brush, left, top, width, height);
    }

    public static void Draw3DRectangle(RenderEventArgs ev, Color color, float left, float top, float width,
        float height, bool raised, float borderWidth) {
      GdiGraphicsUtil.Draw3DRectangle(ev.Graphics, color, left, top, width, height, raised, borderWidth);
    }

    // exterior fill stuff...

    public static void FillPathExterior(RenderEventArgs ev, Brush brush, Rectangle clip, GraphicsPath path) {
      // In Direct3D view mode the clip argument is ignored and the area visible to this Graphics
      // is used instead; Rectangle.Truncate drops fractions toward zero, e.g. visible bounds of
      // (0.5, 0.5, 99.7, 50.2) become (0, 0, 99, 50).
      if (ev.ViewMode.IsDirect3D) {
        GdiGraphicsUtil.FillPathExterior(ev.Graphics, brush, Rectangle.Truncate(ev.Graphics.VisibleClipBounds), path);
      } else {
        // Outside Direct3D mode the caller's clip rectangle is passed on unchanged.
        GdiGraphicsUtil.FillPathExterior(ev.Graphics, brush, clip, path);
      }
    }

    // line and point utility functions...

    public static void DrawLineMarker(RenderEventArgs ev, Pen pen, Marker pointStyle, PointF head, PointF tail) {
      GdiGraphicsUtil.DrawLineMarker(ev.Graphics, pen, pointStyle, head, tail);
    }

    public static void DrawMarker(RenderEventArgs ev, float markerSize, Pen pen, Marker marker, PointF position) {
      GdiGraphicsUtil.DrawMarker(ev.Graphics, markerSize, pen, marker, position);
    }

    // text functions...

    public static void DrawString(RenderEventArgs ev, Color color, String str, float x, float y) {
      // Fills in a brush made from the color, the preferred font from FontFactory, top-left
      // alignment and Color.Empty as shadow; the next overload adds Color.Empty as background
      // before the call reaches GdiGraphicsUtil.
      DrawString(ev, DrawUtil.CreateBrush(color), FontFactory.PreferredFont, ContentAlignment.TopLeft, str, x, y,
          Color.Empty);
    }

    public static void DrawString(RenderEventArgs ev, Brush brush, Font font, ContentAlignment align, String str,
            float x, float y, Color shadowColor) {
      DrawString(ev, brush, font, align, str, x, y, shadowColor, Color.Empty);
    }

    public static void DrawString(RenderEventArgs ev, Brush brush, Font font, ContentAlignment align, String str,
            float x, float y, Color shadowColor, Color background) {
      GdiGraphicsUtil.DrawString(ev.Graphics, brush, font, align, str, x, y, shadowColor, background);
    }

    public static void DrawString(RenderEventArgs ev, Brush brush, Font font, String str, RectangleF area,
        StringFormat stringFormat, Brush shadowBrush, Brush backgroundBrush) {
      GdiGraphicsUtil.DrawString(ev.Graphics, brush, font, str, area, stringFormat, shadowBrush, backgroundBrush);
    }

    private static SizeF MeasureString(Graphics graphics, string text, Font font) {
      SizeF measurement = SizeF.Empty;
      // Null or empty text skips measuring and returns SizeF.Empty, a size of 0 by 0.
      if (!string.IsNullOrEmpty(text)) {
        StringFormat format = StringFormat.GenericDefault;
        format.Trimming = StringTrimming.None;
        format.Alignment = StringAlignment.Near;
        format.LineAlignment = StringAlignment.Near;
        // NoWrap together with the infinite layout rectangle below keeps the text on one line, so
        // the measured width covers the whole string.
        format.FormatFlags |= StringFormatFlags.NoWrap;
        // One range spanning every character yields exactly one Region, which is why only
        // stringRegions[0] is read.
        CharacterRange[] characterRanges = { new CharacterRange(0, text.Length) };
        format.SetMeasurableCharacterRanges(characterRanges);
        RectangleF layoutRect = new RectangleF(0, 0, Single.PositiveInfinity, Single.PositiveInfinity);
        Region[] stringRegions = graphics.MeasureCharacterRanges(text, font, layoutRect, format);
        // GetBounds gives the box around the measured characters in this Graphics' units; only its
        // size is kept and its offset is dropped.
        layoutRect = stringRegions[0].GetBounds(graphics);
        measurement = layoutRect.Size;
      }
      return measurement;
    }

    public static void DrawString(RenderEventArgs ev, Brush brush, Font font, String str, RectangleF area,
          StringFormat stringFormat, Color shadowColor) {
      // Adds Color.Empty as background and forwards to the overload below.
      DrawString(ev, brush, font, str, area, stringFormat, shadowColor, Color.Empty);
    }

    public static void DrawString(RenderEventArgs ev, Brush brush, Font font, String str, RectangleF area,
        StringFormat stringFormat, Color shadowColor, Color background) {
      GdiGraphicsUtil.DrawString(ev.Graphics, brush, font, str, area, stringFormat, shadowColor, background);
    }

    // misc functions...

    public static void DrawImageUnscaled(RenderEventArgs ev, Image image, int x, int y) {
      // The image and icon helpers skip GdiGraphicsUtil and draw on the event's Graphics directly.
      ev.Graphics.DrawImageUnscaled(image, x, y);
    }

    public static void DrawImage(RenderEventArgs ev, Image image, RectangleF bounds) {
      // This Graphics.DrawImage overload fits the image to the given bounds, stretching it if the
      // sizes differ.
      ev.Graphics.DrawImage(image, bounds);
    }

    public static void DrawIcon(RenderEventArgs ev, Icon icon, int x, int y) {
      ev.Graphics.DrawIcon(icon, x, y);
    }

  } // class

}
