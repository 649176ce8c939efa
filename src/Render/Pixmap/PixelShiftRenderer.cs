/*
 * Shifts the whole input image by a PixelShift into an output of the same size. SetParameter
 * stores a new shift and invalidates the output only when it differs from the current one. When no
 * shift was set, Render falls back to the static TestShift, which all instances share. A missing
 * or empty shift makes Render return false.
 */
using System;
using System.Drawing;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
  //-----------------------------------------------------------------
  // PixelShiftRenderer
  //
  public sealed class PixelShiftRenderer : AbstractRenderer
  {
    private static PixelShift testShift = null; //temporary
    private PixelShift shift = null;

    public static PixelShift TestShift
    {
      get { return testShift; }
      set { testShift = value; }
    }

    public override bool SetParameter(object parm)
    {
      if (parm is PixelShift)
      {
        PixelShift newShift = (PixelShift)parm;
        // An equal shift leaves Valid unchanged, so the existing output is kept.
        if (!Compare.Equals(shift, newShift))
        {
          shift = newShift;
          Valid = false;
        }
        return true;
      }
      return base.SetParameter(parm);
    }

    public PixelShiftRenderer()
      : this(false)
    {
    }

    public PixelShiftRenderer(bool enableCache)
      : base(enableCache)
    {
    }

    protected override bool Render()
    {
      if (shift == null)
      {
        if (testShift != null)
        {
          // Once copied, the static value stays in this instance's field. Later changes to
          // TestShift do not affect this instance until SetParameter replaces the shift.
          shift = testShift;
        }
      }

      if ((shift != null) && (!shift.IsEmpty))
      {
        IPixMap input = In;
        CreateOut(input, input.Size, true);
        IPixMap output = Out;
        PixelShifter.Shift(ImageTypeOut,
                           input.Pixels,
                           input.Size,
                           input.BitsStored,
                           new Rectangle(Point.Empty, input.Size),
                           shift,
                           output.Pixels,
                           output.Size,
                           Point.Empty,
                           0);
        return true;
      }
      return false;
    }
  }
}
