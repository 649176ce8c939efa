/*
 * Wraps a List<T> as an observable list. Each mutation runs inside lock(this) and raises a change
 * notification after the lock is released. Elements follow the model's activation: IActivate
 * elements are activated once per active count, and notifier elements have their changes forwarded
 * through ChildChanged while the model is active. Activate and DeActivate apply this to every
 * current element, and ActivateAdded and DeActivateRemoved apply it to single elements as they
 * enter or leave. Remove and Clear set State to Ignore around their inner RemoveAt calls, then
 * raise one notification themselves.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
  public class ListModel<T> : AbstractModel, IList<T> 
  {
    protected List<T> objects = new List<T>();

    public ListModel()
    {
    }

    public int Count
    {
      get { return objects.Count; }
    }

    public bool Contains(T elem)
    {
      bool ret;
      // Monitor locks are reentrant, so Remove can call IndexOf while already holding this lock.
      lock (this) { ret = objects.Contains(elem); }
      return ret;
    }

    public int IndexOf(T elem)
    {
      int ret;
      lock (this) { ret = objects.IndexOf(elem); }
      return ret;
    }

    public T this[int index]
    {
      get
      {
        T ret;
        lock (this) { ret = objects[index]; }
        return ret;
      }

      set
      {
        lock (this)
        {
          // Reading the old element first makes a bad index throw before any activation state
          // changes. The outgoing element is released before the incoming one is activated.
          T oldValue = objects[index];
          DeActivateRemoved(oldValue);
          ActivateAdded(value);
          objects[index] = value;
        }

        NotifyChange(null);
      }
    }

    public virtual void RemoveAt(int index)
    {
      lock (this)
      {
        T obj = objects[index];
        DeActivateRemoved(obj);
        objects.RemoveAt(index);
      }

      NotifyChange(null);
    }

    public virtual void Insert(int index, T obj)
    {
      lock (this)
      {
        ActivateAdded(obj);
        objects.Insert(index, obj);
      }

      NotifyChange(null);
    }

    public virtual void Add(T obj)
    {
      lock (this)
      {
        ActivateAdded(obj);
        objects.Add(obj);
      }

      NotifyChange(null);
    }

    public virtual bool Remove(T obj)
    {
      bool ret = false;

      lock (this)
      {
        int index = IndexOf(obj);
        if (index >= 0)
        {
          State = Basic.Interfaces.NotifierState.Ignore;
          RemoveAt(index);
          State = Basic.Interfaces.NotifierState.Enabled;
          ret = true;
        }
      }

      if (ret)
      {
        NotifyChange(null);
      }

      return ret;
    }

    public virtual void Clear()
    {
      // Count is read before taking the lock. An empty list returns with no notification.
      int count = this.Count;
      if (count > 0)
      {
        lock (this)
        {
          State = Basic.Interfaces.NotifierState.Ignore;
          // Removing from the end keeps the lower indices valid and avoids shifting the remaining
          // elements.
          for (int i = count - 1; i >= 0; i--)
          {
            RemoveAt(i);
          }
          State = Basic.Interfaces.NotifierState.Enabled;
        }

        NotifyChange(null);
      }
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      lock (this) { objects.CopyTo(array, arrayIndex); }
    }

    public virtual IEnumerator<T> GetEnumerator()
    {
      // The returned enumerator is not locked. Changing the list during enumeration makes List<T>
      // throw InvalidOperationException.
      return objects.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    public virtual bool IsReadOnly
    {
      get { return false; }
    }

    public override bool Equals(object obj)
    {
      // Equality is reference identity. The hash comes from the inner list object, which does not
      // change for this instance.
      return Object.ReferenceEquals(obj, this);
    }

    public override int GetHashCode()
    {
      return objects.GetHashCode();
    }

    public override string ToString()
    {
      return objects.ToString();
    }

    protected override void Dispose(bool disposing)
    {
      Disposing = true;
      if (!IsDisposed)
      {
        if (disposing)
        {
          // A still-active model cannot be disposed. Clear then runs with ActiveCount at zero, so
          // the elements are not deactivated again.
          if (IsActive())
          {
            throw new InvalidOperationException("Disposing active listModel.");
          }

          Clear();
        }
      }

      base.Dispose(disposing);
    }

    public override void Activate()
    {
      lock (this)
      {
        // This is computed before base.Activate, so child change events are subscribed only on the
        // change from inactive to active. IActivate children are activated on every call.
        bool first = !IsActive();
        foreach (T obj in this)
        {
          object o = obj;
          if (o is IActivate)
          {
            ((IActivate)o).Activate();
          }

          if (first)
          {
            INotifier n = o as INotifier;
            if (n != null)
            {
              n.Change += new NotifierChangeHandler(ChildChanged);
            }
          }
        }

        base.Activate();
      }
    }

    public override void DeActivate()
    {
      lock (this)
      {
        // The base call comes first so that last reflects the state after this release, and the
        // child subscriptions are dropped only when the final activation ends.
        base.DeActivate();
        bool last = !IsActive();

        foreach (T obj in this)
        {
          object o = obj;
          if (o is IActivate)
          {
            ((IActivate)o).DeActivate();
          }

          if (last)
          {
            INotifier n = o as INotifier;
            if (n != null)
            {
              n.Change -= new NotifierChangeHandler(ChildChanged);
            }
          }
        }
      }
    }

    private void ActivateAdded(T obj)
    {
      lock (this)
      {
        // Activates the element ActiveCount times so its depth matches the model's. For example,
        // with ActiveCount 3 it gets three Activate calls, and DeActivateRemoved undoes the same
        // count.
        for (int i = 0; i < ActiveCount; i++)
        {
          if (obj is IActivate)
          {
            ((IActivate)obj).Activate();
          }
        }

        if (IsActive())
        {
          INotifier n = obj as INotifier;
          if (n != null)
          {
            n.Change += new NotifierChangeHandler(ChildChanged);
          }
        }
      }
    }

    private void DeActivateRemoved(T obj)
    {
      lock (this)
      {
        for (int i = 0; i < ActiveCount; i++)
        {
          if (obj is IActivate)
          {
            ((IActivate)obj).DeActivate();
          }
        }

        if (IsActive())
        {
          INotifier n = obj as INotifier;
          if (n != null)
          {
            n.Change -= new NotifierChangeHandler(ChildChanged);
          }
        }
      }
    }

    private void ChildChanged(object sender, object args)
    {
      // The child's argument is dropped, and listeners receive null.
      NotifyChange(null);
    }
  }
}
