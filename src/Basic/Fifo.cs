/*
 * First-in, first-out queue of objects built on List<object>: Push appends at the end and Pop
 * removes from the front, which moves the remaining items down.
 */
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    public class Fifo : List<object>
    {
        public virtual object Push(object item)
        {
            Add(item);
            return item;
        }

        public virtual object Pop()
        {
            lock (this)
            {
                object val = Peek();
                RemoveAt(0);
                return val;
            }
        }

        public virtual object Peek()
        {
            lock (this)
            {
                // On an empty queue Peek, and therefore Pop, throws InvalidOperationException.
                if (Count == 0) throw new System.InvalidOperationException();
                return this[0];
            }
        }

        public virtual bool IsEmpty()
        {
            return Count == 0;
        }

        public virtual int Search(object o)
        {
            lock (this)
            {
                int i = LastIndexOf(o);
                if (i >= 0)
                {
                    // Counts back from the end using the last match: in [a, b, c], c gives 1 and a
                    // gives 3; an absent item gives -1.
                    return Count - i;
                }
                return -1;
            }
        }
    }
}
