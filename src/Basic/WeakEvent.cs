/*
 * Implements an event whose subscribers are held through weak references, so subscribing does not
 * keep a handler's target alive. Each entry holds the target weakly and the handler's MethodInfo
 * strongly. The + and - operators change entries under a lock on the list and, through Purge, drop
 * entries whose targets are gone. Notify purges, copies the list under the lock and then invokes
 * each live handler by reflection outside it.
 */
#region Organization using directives

using System;
using System.Reflection;
using System.Collections.Generic;

#endregion

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
#region WeakEvent

public class WeakEvent : List<WeakEvent.WeakDelegate>
{
    public void Notify(object sender, EventArgs ev)
    {
        Notify(new object[] { sender, ev });
    }

    public void Notify(object[] args)
    {
        List<WeakDelegate> list;
        lock (this)
        {
            Purge();
            // Handlers run on this copy outside the lock, so a handler may subscribe or
            // unsubscribe without changing the list being walked.
            list = new List<WeakDelegate>(this);
        }

        int n = list.Count;

        for (int i = 0; i < n; i++)
        {
            // The args must match the handler's parameters, since they are passed unchanged to
            // MethodInfo.Invoke.
            list[i].Invoke(args);
        }
    }

    private void Purge()
    {
        lock (this)
        {
            List<WeakDelegate> deleteList = new List<WeakDelegate>();

            int n = Count;

            for (int i = 0; i < n; i++)
            {
                WeakDelegate d = this[i];

                try
                {
                    if (!d.IsAlive)
                    {
                        deleteList.Add(d);
                    }
                }
                catch (InvalidOperationException)
                {
                    // A reference whose state cannot be read is treated like a dead one and
                    // removed.
                    deleteList.Add(d);
                }
            }

            // Removal happens after the scan so that the indexes walked above stay valid.
            n = deleteList.Count;
            for (int i = 0; i < n; i++)
            {
                Remove(deleteList[i]);
            }
        }
    }

    public static WeakEvent operator +(WeakEvent anEvent, Delegate aDelegate)
    {
        // This lets a null field subscribe with x += handler; the compound assignment stores the
        // newly created event back into the field.
        if (anEvent == null)
        {
            anEvent = new WeakEvent();
        }

        lock (anEvent)
        {
            anEvent.Purge();

            WeakDelegate matchingWeakDelegate = GetMatchingWeakDelegate(anEvent, aDelegate);
            // A second subscription with the same target and method is ignored rather than added
            // twice.
            if (matchingWeakDelegate == null)
            {
                anEvent.Add(new WeakDelegate(aDelegate));
            }
        }

        return anEvent;
    }

    public static WeakEvent operator -(WeakEvent anEvent, Delegate aDelegate)
    {
        if (anEvent == null)
        {
            anEvent = new WeakEvent();
        }

        lock (anEvent)
        {
            for (int i = 0; i < anEvent.Count; i++)
            {
                WeakDelegate weakDelegate = anEvent[i];

                // Targets are compared by reference, so only the first entry for that exact object
                // and method is removed.
                if (weakDelegate != null && weakDelegate.Target == aDelegate.Target && weakDelegate.Method == aDelegate.Method)
                {
                    anEvent.Remove(weakDelegate);
                    break;
                }
            }

            anEvent.Purge();
        }

        return anEvent;
    }

    private static WeakDelegate GetMatchingWeakDelegate(WeakEvent anEvent, Delegate aDelegate)
    {
        WeakDelegate matchingWeakDelegate = null;

        lock (anEvent)
        {
            for (int i = 0; i < anEvent.Count; i++)
            {
                WeakDelegate weakDelegate = anEvent[i];

                if (weakDelegate != null && weakDelegate.Target == aDelegate.Target && weakDelegate.Method == aDelegate.Method)
                {
                    matchingWeakDelegate = weakDelegate;
                    break;
                }
            }
        }

        return matchingWeakDelegate;
    }

    public class WeakDelegate : WeakReference
    {
        private readonly MethodInfo method;

        public WeakDelegate(Delegate aDelegate)
            : base(aDelegate.Target)
        {
            method = aDelegate.Method;
        }

        public void Invoke(object[] args)
        {
            object target = Target;

            // If the target has been collected, the call does nothing.
            if (target != null)
            {
                method.Invoke(target, args);
            }
        }

        public override object Target
        {
            get
            {
                try
                {
                    // base.Target can throw InvalidOperationException; this override returns null
                    // instead, so callers treat the target as collected.
                    return base.Target;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }
            set
            {
                base.Target = value;
            }
        }

        public MethodInfo Method
        {
            get
            {
                return method;
            }
        }
    }
}

#endregion
}
