/*
 * Base for graphic objects arranged as a tree: each node holds drawing attributes, zero or more
 * children and at most one parent. Setting Parent subscribes the parent's ChildChanged to the
 * child's Change event, so a child's NotifyChange reaches every ancestor. When a node becomes
 * selected, its parent is asked to Expose it; that moves the node to the end of the parent's child
 * list and repeats the same step up the tree. The static SelectAllGfx switch makes every node
 * report itself as visible and selected. Cloning and the template constructor copy the attributes
 * and deep-clone the children. Disposal detaches the node from its parent and disposes its
 * children.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Constants;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Draw;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model.Gfx
{
  /// <summary>
  /// This is the base class of all GFX objects.
  /// <p>More general, it can be the base class of a set of objects that shall be treated as a compound object.</p>
  /// </summary>
  public abstract class GfxGenericModel : AbstractModel, IGfxGenericModel
  {
    #region Constants

    /// <summary>
    /// Lower bound for LineWidth. For example, setting a width of 0 stores 0.001.
    /// </summary>
    protected internal const float MIN_BOUNDING_DIMENSION = 0.001f;
    protected internal const int INDEX_ALL = -1;
    protected internal const float COORD_PRECISION = 0.00001f;
    protected internal static readonly Color DEFAULT_COLOR = MIPColors.GFX_DEFAULT;

    #endregion

    #region Private variables

    // switch to treat all graphic objects as visible and selected
    private static bool selectAllGfx = false;

    #endregion

    #region Instance variables

    // Real color of object :
    // - Set with Color property
    // - Returned by Color property if not empty
    private Color color = Color.Empty;
    // Real fill color of object (default
    // - Set with FillColor property
    // - Returned by FillColor property if not empty
    private Color fillColor = Color.Empty;
    // Real line width of object :
    // - Set with width property
    // - Returned by width property if available
    private float lineWidth = 1.0f;
    private bool closed;
    // Real visibility of object :
    // - Set with Visible property
    // - Returned by Visible property if available
    private bool visible = true;
    private DashStyle lineStyle;
    // The maker at the starting point in the graphic primitive.
    private Marker beginPointStyle;
    // The maker at the end point in the graphic primitive.
    private Marker endPointStyle;
    // The marker at the control point
    private Marker marker;
    /// <summary>
    /// Set only through Parent. The setter casts the value to GfxGenericModel to hook ChildChanged,
    /// so a parent must derive from this class as well as implement IGfxGeneric2DModel.
    /// </summary>
    private IGfxGeneric2DModel parent;
    /// <summary>
    /// Null whenever the node has no children. AddChild creates the list and RemoveChild sets it
    /// back to null when the last child leaves, so every reader checks for null.
    /// </summary>
    private List<IGfxGenericModel> children;
    private GfxShape shape;
    private bool selected;
    private bool selectable = true;

    #endregion

    protected GfxGenericModel()
    {
      shape = new GfxShape(0);

      lineStyle = DashStyle.Solid;
      beginPointStyle = Marker.LineEnd;
      endPointStyle = Marker.LineEnd;
    }

    /// <summary>
    /// Copies the attributes first. It then deep-clones each template child and attaches the clone
    /// through AddChild, which gives each clone this node as its parent.
    /// </summary>
    protected GfxGenericModel(IGfxGenericModel template)
      : this()
    {
      InitPropertiesFrom(template);

      if (template.Children != null)
      {
        foreach (var child in template.Children)
        {
          AddChild((IGfxGenericModel)child.DeepClone());
        }
      }
    }

    #region Properties

    public abstract int CoordinateCount { get; }

    public abstract bool Created { get; }

    public static bool SelectAllGfx
    {
      get { return selectAllGfx; }
      set { selectAllGfx = value; }
    }

    public IList<IGfxGenericModel> Children
    {
      get { return children; }
    }

    public virtual bool Visible
    {
      // SelectAllGfx affects only reads. The setter still compares against the stored flag and
      // notifies on that flag.
      get { return SelectAllGfx || visible; }
      set
      {
        if (visible != value)
        {
          visible = value;
          NotifyChange(null);
        }
      }
    }

    public virtual bool IsVirtualParent
    {
      get { return false; }
    }

    public virtual Marker ControlMarker
    {
      get { return marker; }
      set
      {
        if (marker != value)
        {
          marker = value;
          NotifyChange(null);
        }
      }
    }

    public virtual bool Closed
    {
      get { return closed; }
      set { closed = value; }
    }

    /// <summary>
    /// Ignored when the node is not Selectable.
    /// </summary>
    public virtual bool Selected
    {
      get { return SelectAllGfx || selected; }
      // Children are deselected on every set, even when the value does not change. A new selection
      // is exposed in the parent before the change is announced.
      set
      {
        if (!Selectable)
        {
          return;
        }

        // clear selection on all children
        if (Children != null)
        {
          foreach (var child in Children)
          {
            child.Selected = false;
          }
        }
        if (selected != value)
        {
          selected = value;
          if (selected && parent != null)
          {
            parent.Expose(this);
          }
          NotifyChange(null);
        }
      }
    }

    public bool Selectable
    {
      get { return selectable; }
      set { selectable = value; }
    }

    public virtual object Parent
    {
      get
      {
        return parent;
      }
      // Null detaches the node and unsubscribes from the old parent. Assigning a parent while one
      // is already set throws, and so does any value that is not an IGfxGeneric2DModel. Setting
      // this alone does not put the node into the parent's list; AddChild does both.
      set
      {
        if (value == null)
        {
          if (parent != null)
          {
            Change -= ((GfxGenericModel)parent).ChildChanged;
          }
          parent = null;
        }
        else if (parent != null)
        {
          throw new ArgumentException("This gfx-object is already assigned to a parent");
        }
        else if (value is IGfxGeneric2DModel)
        {
          parent = (IGfxGeneric2DModel)value;
          Change += ((GfxGenericModel)parent).ChildChanged;
        }
        else
        {
          throw new ArgumentException("Illegal parent:" + value.GetType().FullName);
        }
      }
    }

    public virtual Color Color
    {
      get
      {
        // Falls back up the tree. For example, a child whose color is Empty, under a parent set to
        // Red, returns Red. With no parent it returns DEFAULT_COLOR.
        if (color.IsEmpty)
        {
          if (parent != null)
          {
            return parent.Color;
          }
          return DEFAULT_COLOR;
        }
        return color;
      }
      set
      {
        if (color != value)
        {
          color = value;
          NotifyChange(null);
        }
      }
    }

    public virtual Color FillColor
    {
      // Unlike Color, the fill color does not inherit from the parent: Empty is returned as Empty.
      get { return fillColor; }
      set
      {
        if (fillColor != value)
        {
          fillColor = value;
          NotifyChange(null);
        }
      }
    }

    public virtual DashStyle LineStyle
    {
      get { return lineStyle; }
      set
      {
        if (lineStyle != value)
        {
          lineStyle = value;
          NotifyChange(null);
        }
      }
    }

    public virtual Marker BeginPointStyle
    {
      get { return beginPointStyle; }
      set { beginPointStyle = value; }
    }

    public virtual Marker EndPointStyle
    {
      get { return endPointStyle; }
      set { endPointStyle = value; }
    }

    public virtual float LineWidth
    {
      get { return lineWidth; }
      set
      {
        // No change notification is sent. Each child receives the unclamped value and clamps it
        // itself, so for 0 every node ends up at 0.001.
        lineWidth = Math.Max(value, MIN_BOUNDING_DIMENSION);
        if (Children != null)
        {
          foreach (var child in Children)
          {
            child.LineWidth = value;
          }
        }
      }
    }

    public virtual GfxShape Shape
    {
      get { return shape; }
    }

    public virtual int ChildCount
    {
      get
      {
        if (children != null)
        {
          return children.Count;
        }
        return 0;
      }
    }

    public override String Name
    {
      get
      {
        // On the first read, an id is generated and stored through the base setter, so later reads
        // return the same name.
        String name = base.Name;
        if (name == null)
        {
          name = Utils.Id(this);
          Name = name;
        }
        return name;
      }
    }

    #endregion

    #region IDisposable Members

    /// <summary>
    /// Children are disposed from a copy of the list. Each child's Dispose calls RemoveChild on
    /// this node, which changes children and sets it to null after the last child is removed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      Disposing = true;
      if (!IsDisposed)
      {
        if (disposing)
        {
          if (parent != null)
          {
            parent.RemoveChild(this);
            parent = null;
          }

          if (children != null)
          {
            IList<IGfxGenericModel> safeList = new List<IGfxGenericModel>(children);
            int count = safeList.Count;
            if (count > 0)
            {
              for (int i = 0; i < count; i++)
              {
                safeList[i].Dispose();
              }
            }
            children = null;
          }
        }
      }
      base.Dispose(disposing);
    }

    #endregion

    #region Diverse methods

    /// <summary>
    /// Parent is assigned before the child is added. A child that already has a parent therefore
    /// throws and is never put in the list.
    /// </summary>
    public virtual void AddChild(IGfxGenericModel child)
    {
      if (children == null)
      {
        children = new List<IGfxGenericModel>(1);
      }
      child.Parent = this;
      children.Add(child);

      NotifyChange(null);
    }

    /// <summary>
    /// Needs children to be non-null, which means at least one child was added. The child's parent
    /// link is cleared only if it points to this node.
    /// </summary>
    public virtual void RemoveChild(IGfxGenericModel child)
    {
      children.Remove(child);
      if (child.Parent == this)
      {
        child.Parent = null;
      }
      if (children.Count == 0)
      {
        children = null;
      }

      NotifyChange(null);
    }

    /// <summary>
    /// Works on a copy because RemoveChild edits children and finally sets it to null.
    /// </summary>
    public virtual void RemoveAllChildren()
    {
      if (children != null)
      {
        IList<IGfxGenericModel> safeList = new List<IGfxGenericModel>(children);
        int count = safeList.Count;
        if (count > 0)
        {
          for (int i = 0; i < count; i++)
          {
            RemoveChild(safeList[i]);
          }
        }
      }
    }

    /// <summary>
    /// Moves the child to the end of the list, then does the same for this node within its own
    /// parent, up to the root. A child that is not in the list is ignored.
    /// </summary>
    public virtual void Expose(IGfxGenericModel child)
    {
      if (children != null && children.Contains(child))
      {
        children.Remove(child);
        children.Add(child);
        if (parent != null)
        {
          parent.Expose(this);
        }
      }
    }

    /// <summary>
    /// Forwards the child's argument unchanged, so the notification keeps moving up the tree.
    /// </summary>
    private void ChildChanged(object sender, object arg)
    {
      NotifyChange(arg);
    }

    /// <summary>
    /// By default nothing is hit. Subclasses override this and IsTarget.
    /// </summary>
    public virtual object GetTarget(PointF point, SizeF tolerance)
    {
      return null;
    }

    public virtual bool IsTarget(PointF point, SizeF tolerance)
    {
      return false;
    }

    protected internal virtual void Constrain(int index)
    {
    }

    #endregion

    #region IDeepClone Members

    /// <summary>
    /// The clone's parent and child list are cleared before each child is cloned and added, so the
    /// clone starts detached and owns its own children. State is set to Ignore for that work and
    /// set back to Enabled afterwards.
    /// </summary>
    public override object DeepClone()
    {
      var result = (GfxGenericModel)base.DeepClone();
      result.State = NotifierState.Ignore;

      result.parent = null;
      result.children = null;
      if (children != null)
      {
        for (int i = 0; i < children.Count; i++)
        {
          IGfxGenericModel child = children[i];
          var childCopy = (IGfxGenericModel)child.DeepClone();
          result.AddChild(childCopy);
        }
      }

      result.State = NotifierState.Enabled;
      return result;
    }

    #endregion

    #region public api

    public override string ToString()
    {
      return ObjectInfo.ToString(this);
    }

    #endregion

    #region private api

    /// <summary>
    /// Reads the template's public getters, so the values copied are the effective ones. For
    /// example, a Color inherited from the parent becomes the stored color, and SelectAllGfx can
    /// force Visible and Selected to true. Text settings are copied only when both objects are
    /// string models.
    /// </summary>
    internal void InitPropertiesFrom(IGfxGenericModel template)
    {
      closed = template.Closed;
      color = template.Color;
      fillColor = template.FillColor;
      lineStyle = template.LineStyle;
      beginPointStyle = template.BeginPointStyle;
      endPointStyle = template.EndPointStyle;
      lineWidth = template.LineWidth;
      marker = template.ControlMarker;
      shape = template.Shape;
      visible = template.Visible;
      selected = template.Selected;
      selectable = template.Selectable;

      if (this is IGfxStringModel && template is IGfxStringModel)
      {
        IGfxStringModel stringModel = (IGfxStringModel)this;
        IGfxStringModel template1 = (IGfxStringModel)template;
        stringModel.Text = template1.Text;
        stringModel.Font = template1.Font;
        stringModel.TextBackColor = template1.TextBackColor;
        stringModel.TextShadowColor = template1.TextShadowColor;
        stringModel.Alignment = template1.Alignment;
      }
    }

    #endregion
  }
}
