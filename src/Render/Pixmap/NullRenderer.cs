/*
 * A renderer whose Render always returns false, so it produces no output of its own. Its
 * constructors only pass the cache flag to AbstractRenderer.
 */
using System.Drawing.Drawing2D;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Geom;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Render;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap
{
  //-----------------------------------------------------------------
  // NullRenderer
  //
  public sealed class NullRenderer : AbstractRenderer
  {
    public NullRenderer()
      : this(false)
    {
    }

    public NullRenderer(bool enableCache)
      : base(enableCache)
    {
    }

    protected override bool Render()
    {
      return false;
    }
  }
}
