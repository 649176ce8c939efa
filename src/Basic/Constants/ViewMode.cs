/*
 * Represents a rendering mode as one of four fixed mode codes plus a double-buffering flag. The
 * static properties are the only way to get a value other than the default, and each returns a
 * fresh single-buffered copy; callers then set DoubleBufferred on their own copy. Equality and the
 * hash cover both fields, while EqualsMode compares the mode code alone.
 */
#region Organization using directives

using System;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants
{
#region ViewMode

// does not implement IComparable interface since it is a value type to avoid unboxing

public struct ViewMode
{
    /// <summary>
    /// These are the codes stored in mode; default(ViewMode) has code 0 and so reads as
    /// single-buffered Software.
    /// </summary>
    private const int SOFTWARE = 0, GDI = 1, DIRECT3D = 2, OPENGL = 3;

    private bool doubleBufferred;
    private int mode;

    public static ViewMode Software
    {
        get
        {
            return new ViewMode(SOFTWARE, false);
        }
    }

    public static ViewMode Gdi
    {
        get
        {
            return new ViewMode(GDI, false);
        }
    }

    public static ViewMode Direct3D
    {
        get
        {
            return new ViewMode(DIRECT3D, false);
        }
    }

    public static ViewMode OpenGl
    {
        get
        {
            return new ViewMode(OPENGL, false);
        }
    }

    /// <summary>
    /// Because ViewMode is a struct, the setter changes only the variable it is called on, so
    /// ViewMode.Gdi.DoubleBufferred = true does not compile; store the value in a variable first.
    /// </summary>
    public bool DoubleBufferred
    {
        get
        {
            return doubleBufferred;
        }
        set
        {
            doubleBufferred = value;
        }
    }

    public bool IsSoftware
    {
        get
        {
            return mode == SOFTWARE;
        }
    }

    public bool IsGdi
    {
        get
        {
            return mode == GDI;
        }
    }

    public bool IsDirect3D
    {
        get
        {
            return mode == DIRECT3D;
        }
    }

    public bool IsOpenGl
    {
        get
        {
            return mode == OPENGL;
        }
    }

    private ViewMode(int aMode, bool isDoubleBufferred)
    {
        doubleBufferred = isDoubleBufferred;
        mode = aMode;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is ViewMode))
        {
            return false;
        }

        ViewMode that = (ViewMode)obj;

        return mode == that.mode &&
            doubleBufferred == that.doubleBufferred;
    }

    /// <summary>
    /// Buffering is ignored here, so single- and double-buffered Gdi compare equal here but not in
    /// Equals.
    /// </summary>
    public bool EqualsMode(object obj)
    {
        if (!(obj is ViewMode))
        {
            return false;
        }

        ViewMode that = (ViewMode)obj;

        return mode == that.mode;
    }

    public override int GetHashCode()
    {
        // The codes stay below 10, so the eight mode and buffering pairs hash to distinct values;
        // for example, double-buffered Direct3D gives 2 + 10 = 12.
        return mode + (doubleBufferred ? 10 : 0);
    }

    public string Id
    {
        get
        {
            string modeString;

            switch (mode)
            {
                case SOFTWARE:
                    modeString = "Software";
                    break;
                case GDI:
                    modeString = "GDI";
                    break;
                case DIRECT3D:
                    modeString = "Direct3D";
                    break;
                case OPENGL:
                    modeString = "OpenGl";
                    break;
                default:
                    modeString = "Unknown";
                    break;
            }

            return modeString;
        }
    }

    public override string ToString()
    {
        // For example, a double-buffered Gdi value prints as "GDI doubleBufferred".
        return Id + (doubleBufferred ? " doubleBufferred" : " singleBufferred");
    }
}

#endregion
}
