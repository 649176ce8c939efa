/*
 * Keeps named graphic layers, each with an integer level, and passes their change events on as its
 * own change notifications. Put registers a layer under its name and level and subscribes to its
 * changes, and Remove undoes both. Names returns the layer names sorted by ascending level through
 * LevelCompare, which reads the levels back from this model, and DefaultLayer relies on that
 * order. Reset, DeepClone and Dispose rebuild or empty both dictionaries together.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
  public class GfxModel : AbstractModel, IGfxModel
  {
    private Dictionary<string, IGfxLayerModel> layers;
    /// <summary>
    /// Level for each layer name. It is used to order Names, and GetLevel throws for a name that is
    /// not here.
    /// </summary>
    private Dictionary<string, int> levels;
    /// <summary>
    /// The model's own visibility flag. The Visible getter also needs at least one visible layer.
    /// </summary>
    private bool visible = true;

    public GfxModel()
    {
      layers = new Dictionary<string, IGfxLayerModel>();
      levels = new Dictionary<string, int>();
    }

    /// <summary>
    /// On an empty model, creates a layer named "DEFAULT_LAYER", registers it at level 200 and
    /// returns it. Otherwise returns the layer with that name, or failing that the layer with the
    /// lowest level.
    /// </summary>
    public virtual IGfxLayerModel DefaultLayer
    {
      get
      {
        IGfxLayerModel layer;
        lock (this)
        {
          if (layers.Count == 0)
          {
            layer = new GfxLayerModel();
            layer.Name = "DEFAULT_LAYER";
            Put(layer, 200);
          }
          else
          {
            // For a missing key, TryGetValue leaves layer null, which sends control to the
            // fallback below.
            layers.TryGetValue("DEFAULT_LAYER", out layer);
            if (layer == null)
            {
              // Names is sorted ascending, so index 0 is the lowest-level layer. For example, with
              // levels a=5 and b=1, this returns b.
              layer = layers[Names[0]];
            }
          }

          return layer;
        }
      }
    }

    public virtual string[] Names
    {
      get
      {
        string[] names = null;
        // With no layers this returns null, not an empty array, so callers must check for null.
        int count = layers.Count;

        if (count > 0)
        {
          names = new string[layers.Count];
          ICollection<string> keys = layers.Keys;
          int i = 0;
          foreach (string key in keys)
          {
            names[i++] = key;
          }

          {
            Sort.ICompare compare = new LevelCompare(this);
            Sort.Quick(names, compare);
          }
        }

        return names;
      }
    }

    public virtual bool Visible
    {
      get
      {
        // With no layers, or only invisible or null ones, this is false even while the flag is
        // true.
        if (this.visible)
        {
          ICollection<IGfxLayerModel> values = layers.Values;
          foreach (IGfxLayerModel layer in values)
          {
            if (layer != null && layer.Visible)
            {
              return true;
            }
          }
        }

        return false;
      }

      set
      {
        // The setter changes only the model's own flag and notifies only when the value actually
        // changes.
        if (this.visible != value)
        {
          this.visible = value;
          NotifyChange(null);
        }
      }
    }

    public IGfxLayerModel this[string name]
    {
      get
      {
        IGfxLayerModel layer;
        // An unknown name gives null rather than an exception.
        layers.TryGetValue(name, out layer);
        return layer;
      }
    }

    public override void Reset()
    {
      base.Reset();
      int count = layers.Count;
      if (count > 0)
      {
        // The keys are copied first because removing entries while enumerating layers.Keys would
        // invalidate the enumerator. Each Remove raises its own notification.
        ICollection<string> names = new List<string>(layers.Keys);
        foreach (string name in names)
        {
          Remove(name);
        }
      }

      this.visible = true;
    }

    private void LayerChanged(object sender, object arg)
    {
      NotifyChange(arg);
    }

    public virtual void Put(IGfxLayerModel layer, int level)
    {
      // The layer is subscribed before its name is checked. A duplicate name makes Dictionary.Add
      // throw ArgumentException.
      layer.Change += new Basic.Interfaces.NotifierChangeHandler(LayerChanged);

      string name = layer.Name;
      if (string.IsNullOrEmpty(name))
      {
        throw new System.ArgumentException("Layer has no name");
      }

      layers.Add(name, layer);
      levels.Add(name, level);
      NotifyChange(null);
    }

    public virtual void Remove(string name)
    {
      if (layers.ContainsKey(name))
      {
        IGfxLayerModel layer = layers[name];
        layers.Remove(name);
        levels.Remove(name);
        // A new delegate instance still unsubscribes, because delegate removal matches on target
        // and method.
        layer.Change -= new Basic.Interfaces.NotifierChangeHandler(LayerChanged);
        NotifyChange(null);
      }
    }

    public virtual void SetLevel(string name, int level)
    {
      // Adds or overwrites the level without raising a notification. The new order shows up the
      // next time Names is read.
      levels[name] = level;
    }

    public virtual int GetLevel(string name)
    {
      return levels[name];
    }

    public override object DeepClone()
    {
      // New dictionaries are assigned before any layer is added, so the clone's layers never go
      // into this model's collections.
      GfxModel gsModel = (GfxModel)base.DeepClone();
      gsModel.layers = new Dictionary<string, IGfxLayerModel>();
      gsModel.levels = new Dictionary<string, int>();
      int count = layers.Count;
      if (count > 0)
      {
        ICollection<string> keys = layers.Keys;
        foreach (string key in keys)
        {
          IGfxLayerModel layerModel = layers[key];
          IGfxLayerModel layerClone =
              (IGfxLayerModel)layerModel.DeepClone();
          // Going through Put subscribes the clone to its own cloned layers and keeps each
          // original level.
          gsModel.Put(layerClone, GetLevel(key));
        }
      }

      return gsModel;
    }

    protected override void Dispose(bool disposing)
    {
      // Each layer is disposed and both maps are emptied before the base class finishes disposal.
      Disposing = true;
      if (layers != null)
      {
        ICollection<IGfxLayerModel> values = layers.Values;
        foreach (IGfxLayerModel layer in values)
        {
          if (layer != null)
          {
            layer.Dispose();
          }
        }

        layers.Clear();
        levels.Clear();
      }

      base.Dispose(disposing);
    }

    public override string ToString()
    {
      return Utils.Id(this);
    }

    /// <summary>
    /// Orders layer names by ascending level. For example, levels 10 and 3 compare as 1, so the
    /// level-3 name sorts first.
    /// </summary>
    private class LevelCompare : Sort.ICompare
    {
      private readonly GfxModel gfxModel;
      public LevelCompare(GfxModel gm)
      {
        gfxModel = gm;
      }

      public virtual int Compare(object obj1, object obj2)
      {
        int l1 = gfxModel.GetLevel((string)obj1);
        int l2 = gfxModel.GetLevel((string)obj2);

        if (l1 < l2)
        {
          return -1;
        }
        else if (l1 == l2)
        {
          return 0;
        }

        return 1;
      }
    }
  }
}
