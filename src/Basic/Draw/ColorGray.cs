/*
 * Provides 256 shared gray colors, built once in the static constructor, so every lookup of a
 * level returns the same instance. Colors convert to a level using luminance weights, and Contrast
 * picks the level half the range away.
 */
#region Organization using directives

using System.Drawing;

using SD = System.Drawing;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw
{
#region ColorGray

public sealed class ColorGray
{
    // the array of 256 levels of gray

    private static ColorGray[] LEVELS;

    private SD.Color color;

    static ColorGray()
    {
        LEVELS = new ColorGray[256];

        for (int level = 0; level < 256; level++)
        {
            LEVELS[level] = new ColorGray((byte)level);
        }
    }

    public byte Value
    {
        get
        {
            return color.R;
        }
    }

    public SD.Color Color
    {
        get
        {
            return color;
        }
    }

    private ColorGray(byte level)
    {
        color = SD.Color.FromArgb(level, level, level);
    }

    public static ColorGray Level(byte level)
    {
        return LEVELS[level];
    }

    public static ColorGray Contrast(byte level)
    {
        // Adding 128 and masking wraps around: level 10 gives 138, and level 200 gives 72.
        return LEVELS[(level + 128) & 0xFF];
    }

    public static ColorGray Contrast(SD.Color color)
    {
        return Contrast(ToGray(color).Value);
    }

    public static ColorGray ToGray(SD.Color color)
    {
        // color vision weighting factors
        int g = (int)(0.299f * color.R + 0.587f * color.G + 0.114f * color.B);

        return LEVELS[g & 0xFF];
    }

    public static ColorGray ToGray(uint color)
    {
        // color vision weighting factors
        int g = (int)(0.299f * ((color >> 16) & 0xFF) + 0.587f * ((color >> 8) & 0xFF) + 0.114f * (color & 0xFF));

        return LEVELS[g & 0xFF];
    }
}

#endregion
}
