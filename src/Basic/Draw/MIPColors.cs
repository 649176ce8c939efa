/*
 * Holds a fixed palette as static readonly values: panel, button, tree and background colors,
 * accent colors, overlay colors with an indexable array of them, shutter colors and four two-color
 * scales. The private constructor means the values are only read through the class name.
 */
using System.Drawing;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw {
  public sealed class MIPColors {
    private MIPColors() {
    }

    public static readonly Color PANEL_BACKGROUND = Color.FromArgb(0, 0, 40);
    public static readonly Color BUTTON_BACKGROUND = Color.DarkSlateBlue;
    /// <summary>
    /// The SystemColors entries follow the operating system's color settings, unlike the fixed RGB
    /// entries around them.
    /// </summary>
    public static readonly Color BUTTON_BACKGROUND_LIGHT = SystemColors.ControlLight;
    public static readonly Color BUTTON_BACKGROUND_DARK = SystemColors.ControlDark;
    public static readonly Color BUTTON_FOREGROUND = Color.FromArgb(249, 228, 184);
    public static readonly Color BUTTON_DISABLED_FOREGROUND = Color.FromArgb(140, 140, 140);
    /// <summary>
    /// Has the same value as BUTTON_FOREGROUND but is a separate field, so changing one does not
    /// change the other.
    /// </summary>
    public static readonly Color BUTTON_SELECTED_BACKGROUND = Color.FromArgb(249, 228, 184);
    public static readonly Color BUTTON_SELECTED_FOREGROUND = Color.FromArgb(149, 128, 84);
    public static readonly Color TREE_SELECTED_BACKGROUND = SystemColors.Highlight;
    public static readonly Color TREE_SELECTED_FOREGROUND = SystemColors.HighlightText;

    public static readonly Color IMAGE_BACKGROUND = Color.FromArgb(20, 20, 20);
    public static readonly Color DESKTOP_BACKGROUND = SystemColors.Desktop;
    public static readonly Color PAPER_BACKGROUND = Color.FromArgb(255, 255, 255);
    public static readonly Color TREE_BACKGROUND = Color.FromArgb(222, 222, 192);
    public static readonly Color SPLITTER = Color.FromArgb(192, 192, 192);

    public static readonly Color DARK_BLUE = Color.FromArgb(43, 73, 115);
    public static readonly Color LIGHT_YELLOW = Color.FromArgb(248, 227, 173);
    public static readonly Color DARK_YELLOW = Color.FromArgb(248, 176, 94);
    public static readonly Color DARK_GREEN = Color.FromArgb(26, 153, 164);
    public static readonly Color DARK_RED = Color.FromArgb(220, 57, 57);

    public static readonly Color GFX_HANDLE = Color.FromArgb(128, 128, 128);
    /// <summary>
    /// Holds the same value as GFX_A, yet is a separate field from the array entries below.
    /// </summary>
    public static readonly Color GFX_DEFAULT = Color.FromArgb(128, 255, 128);
    public static readonly Color GFX_A = Color.FromArgb(128, 255, 128);
    public static readonly Color GFX_B = Color.FromArgb(255, 128, 128);
    public static readonly Color GFX_C = Color.FromArgb(128, 128, 255);
    public static readonly Color GFX_D = Color.FromArgb(128, 255, 255);


    /// <summary>
    /// Static readonly fields are set in textual order, so this array must stay below GFX_A to
    /// GFX_D; placed above them it would capture four empty Color values. Index 0 is GFX_A and
    /// index 3 is GFX_D.
    /// </summary>
    public static readonly Color[] GFX = new Color[] { GFX_A, GFX_B, GFX_C, GFX_D };

    public static readonly Color SHUTTER_BORDER = Color.Transparent;
    public static readonly Color SHUTTER = Color.FromArgb(0, 0, 0);
    /// <summary>
    /// The four-argument FromArgb puts alpha first, so 223 of 255 leaves this shutter slightly
    /// see-through with the same RGB as IMAGE_BACKGROUND; the three-argument calls are fully
    /// opaque.
    /// </summary>
    public static readonly Color SHUTTER_TRANSPARENT = Color.FromArgb(223, 20, 20, 20);


    /// <summary>
    /// Each scale is built from a pair of colors, here black and then white.
    /// </summary>
    public static readonly ColorScale GRAY_SCALE = new ColorScale(Color.FromArgb(0, 0, 0), Color.FromArgb(255, 255, 255));
    public static readonly ColorScale SPECTRUM_SCALE = new ColorScale(Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255));
    public static readonly ColorScale SAND_SCALE = new ColorScale(Color.FromArgb(108, 78, 46), Color.FromArgb(224, 204, 184));
    public static readonly ColorScale AZURE_SCALE = new ColorScale(Color.FromArgb(32, 10, 92), Color.FromArgb(168, 140, 242));

  }

}
