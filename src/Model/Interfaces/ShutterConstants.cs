/*
 * Holds the shutter fill color and shutter border color as static values read from MIPColors.
 */
using System.Drawing;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces
{
  public struct ShutterConstants
  {
    public static readonly Color SHUTTER_COLOR = MIPColors.SHUTTER;
    public static readonly Color SHUTTER_BORDER_COLOR = MIPColors.SHUTTER_BORDER;
  }
}
