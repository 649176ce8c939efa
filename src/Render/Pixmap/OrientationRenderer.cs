/*
 * Rotates or flips the input window according to the orientation in the applied matrix.
 * ExtractAppliedMatrix reduces an incoming matrix to a normalized orientation plus an offset.
 * Render works only when the orientation rotates or flips: it sizes the output with ResultSize,
 * sets WindowOut, creates Out and lets PixelOrientator copy the pixels. Each member rebuilds an
 * Orientation from AppliedMatrix, so they agree while AppliedMatrix stays the same.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
  //---------------------------------------------------------------
  // OrientationRenderer
  //
  public class OrientationRenderer : AbstractRenderer
  {
    //---------------------------------------------------------------
    // ExtractAppliedMatrix
    //
    protected override Matrix2D ExtractAppliedMatrix(Matrix2D matrix)
    {
      Orientation orientation = new Orientation();
      orientation.InitializeFrom(matrix);
      Matrix2D appliedMatrix = orientation.NormalizedMatrix;
      Point orientedPosition = orientation.GetOrientedPosition(Point.Empty, new Size(1, 1));
      // The translation is set to the negated oriented position of the origin for a one-pixel
      // size, so the matrix keeps only the orientation and that offset.
      appliedMatrix[0, 2] = -orientedPosition.X;
      appliedMatrix[1, 2] = -orientedPosition.Y;
      return appliedMatrix;
    }

    protected Size ResultSize
    {
      get
      {
        RectangleF windowIn = WindowIn;
        IPixMap input = In;
        // The window is rounded to whole pixels within the input size, and that rounded size is
        // what gets reoriented.
        Rectangle roundWindowIn = RoundToDiscreteRectangle(windowIn, input.Size);

        Orientation orientation = new Orientation();
        orientation.InitializeFrom(AppliedMatrix);
        // A tilted orientation swaps the axes, so a 200×100 window gives a 100×200 output.
        if (orientation.Tilted)
        {
          return new Size(roundWindowIn.Height, roundWindowIn.Width);
        }
        return new Size(roundWindowIn.Width, roundWindowIn.Height);
      }
    }

    public OrientationRenderer()
      : this(false)
    {
    }

    public OrientationRenderer(bool enableCache)
      : base(enableCache)
    {
    }

    protected override bool Render()
    {
      Orientation orientation = new Orientation();
      orientation.InitializeFrom(AppliedMatrix);

      if (orientation.Rotated ||
          orientation.Flipped)
      {
        Size zoomSize = ResultSize;
        // WindowOut is set before the output is created and filled.
        ComputeWindowOut();
        CreateOut(In, zoomSize, true);

        Orientate(orientation);
        return true;
      }
      return false;
    }

    protected void ComputeWindowOut()
    {
      RectangleF windowIn = WindowIn;
      IPixMap input = In;
      Rectangle roundWindowIn = RoundToDiscreteRectangle(windowIn, input.Size);
      // The center comes from the unrounded window, and integralWindowIn is the rounded window
      // expressed relative to that center.
      PointF center = new PointF(windowIn.X + windowIn.Width * 0.5f, windowIn.Y + windowIn.Height * 0.5f);
      RectangleF integralWindowIn = new RectangleF(roundWindowIn.X - center.X, roundWindowIn.Y - center.Y,
                                  roundWindowIn.Width, roundWindowIn.Height);

      Orientation orientation = new Orientation();
      orientation.InitializeFrom(AppliedMatrix);
      PointF delta;
      // Delta is the center-relative corner of the rounded window that lands at the output origin;
      // the "size − 1" terms select the last pixel index. Example: ROTATED_180 with X = −5 and
      // Width 10 gives delta.X = −(−5 + 9) = −4.
      switch (orientation.Value)
      {
      case Orientation.NORMAL:
        delta = new PointF(integralWindowIn.X, integralWindowIn.Y);
        break;
      case Orientation.ROTATED_090:
        delta = new PointF(-(integralWindowIn.Y + (integralWindowIn.Height - 1)), integralWindowIn.X);
        break;
      case Orientation.ROTATED_180:
        delta = new PointF(-(integralWindowIn.X + (integralWindowIn.Width - 1)),
                           -(integralWindowIn.Y + (integralWindowIn.Height - 1)));
        break;
      case Orientation.ROTATED_270:
        delta = new PointF(integralWindowIn.Y, -(integralWindowIn.X + (integralWindowIn.Width - 1)));
        break;
      case Orientation.FLIPPED_000:
        delta = new PointF(integralWindowIn.Y, integralWindowIn.X);
        break;
      case Orientation.FLIPPED_090:
        delta = new PointF(-(integralWindowIn.X + (integralWindowIn.Width - 1)), integralWindowIn.Y);
        break;
      case Orientation.FLIPPED_180:
        delta = new PointF(-(integralWindowIn.Y + (integralWindowIn.Height - 1)),
                           -(integralWindowIn.X + (integralWindowIn.Width - 1)));
        break;
      case Orientation.FLIPPED_270:
        delta = new PointF(integralWindowIn.X, -(integralWindowIn.Y + (integralWindowIn.Height - 1)));
        break;
      default:
        throw new ArgumentException("invalid orientation:" + orientation);
      }

      // WindowOut keeps the unrounded size, swapped when tilted, and its offset is the fractional
      // part of the window. For NORMAL it reduces to windowIn.X − rounded X, so 3.4 against 3
      // gives 0.4.
      if (orientation.Tilted)
      {
        WindowOut = new RectangleF(windowIn.Y - center.Y - delta.X, windowIn.X - center.X - delta.Y,
                                    windowIn.Height, windowIn.Width);
      }
      else
      {
        WindowOut = new RectangleF(windowIn.X - center.X - delta.X, windowIn.Y - center.Y - delta.Y,
                                    windowIn.Width, windowIn.Height);
      }
    }

    private void Orientate(Orientation orientation)
    {
      Size sizeIn = In.Size;
      RectangleF window = WindowIn;
      Rectangle integralWindow = RoundToDiscreteRectangle(window, sizeIn);
      // This is the position in the output where the oriented window is placed.
      Point oriented = orientation.GetOrientedPosition(Point.Empty, integralWindow.Size);
      PixelOrientator.Orient(((IRenderer)In).ImageTypeOut, orientation,
                                              In.Pixels,
                                              sizeIn,
                                              integralWindow,
                                              Out.Pixels,
                                              Out.Size,
                                              oriented);
      // With swapped axes, the output cell width comes from the input cell height and the ratio is
      // inverted, so 2 becomes 0.5.
      if (orientation.Tilted)
      {
        Out.CellWidth = In.CellHeight;
        Out.CellSizeRatio = 1.0f / In.CellSizeRatio;
      }
    }
  }
}
