/*
 * Holds one VVC reference for as long as the object lives: the constructor references the id, and
 * Dispose or the finalizer dereferences it and resets it to Nil.
 */
using System;
using Zentevik.EvvaVex.Private.Interfaces.Viewing.Volume;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Platform;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Render.Pixmap.Scene
{
  public class CacheableVvcObject: IDisposable 
  {
    public CacheableVvcObject(VvcId id)
    {
      this.id = id;
      VVC.Reference(id);
    }

    public VvcId Target { get { return id; } }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    ~CacheableVvcObject()
    {
      Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
      // During process shutdown the dereference is skipped and the id is kept.
      if (!Environment.HasShutdownStarted) {
        VVC.Dereference(id);
        id = VvcId.Nil;
      }
    }

    private VvcId id = VvcId.Nil;
  }
}
