/*
 * Adds one selected position to ListModel and keeps it within the list bounds when elements are
 * removed. SelectedItem reads and writes through SelectedIndex, and the setter throws for items
 * that are not in the list.
 */
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Model.Interfaces;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Model
{
  public class OneOfListModel<T> : ListModel<T>, IOneOfListModel<T> where T : class
  {
    private int selectedIndex = 0;

    public OneOfListModel()
    {
    }

    public virtual T SelectedItem
    {
      get
      {
        // An empty list has no selection and gives null. Otherwise this indexes at selectedIndex,
        // which starts at 0.
        if (Count == 0)
        {
          return null;
        }
        else
        {
          return this[selectedIndex];
        }
      }

      set
      {
        if (value != null && !Contains(value))
        {
          throw new System.ArgumentException("" + Utils.Id(value) + " is not part of " + Utils.Id(this));
        }

        // Null passes the check above, but IndexOf returns -1, so SelectedIndex throws
        // IndexOutOfRangeException.
        SelectedIndex = IndexOf(value);
      }
    }

    public virtual int SelectedIndex
    {
      get { return selectedIndex; }

      set
      {
        // On an empty list every value is out of range.
        if (value < 0 || value >= Count)
        {
          throw new System.IndexOutOfRangeException("index:" + value);
        }

        if (value != this.selectedIndex)
        {
          this.selectedIndex = value;
          NotifyChange(null);
        }
      }
    }

    public override void RemoveAt(int index)
    {
      // The selection shifts down when an earlier element goes. For example, removing index 1 with
      // selection 3 gives 2. Count - 2 is the last valid index once one element is gone, and it
      // caps a selected last element.
      if (index < selectedIndex)
      {
        selectedIndex--;
      }
      selectedIndex = Utils.Bound(0, selectedIndex, Count - 2);
      base.RemoveAt(index);
    }

    public override bool Remove(T obj)
    {
      // base.Remove reaches this class's RemoveAt override, so the index has already been
      // adjusted. The second bound uses the count after removal.
      bool ret = base.Remove(obj);

      if (ret)
      {
        selectedIndex = Utils.Bound(0, selectedIndex, Count - 1);
      }

      return ret;
    }

    public override void Clear()
    {
      // The index is reset first. base.Clear still calls the RemoveAt override for each element.
      this.selectedIndex = 0;
      base.Clear();
    }
  }
}
