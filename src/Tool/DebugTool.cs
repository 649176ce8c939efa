/*
 * Provides debugging helpers. Three methods each call the same-named static method, which takes
 * one object parameter, on the DevKit.Tools type loaded through PluginManager; the type and method
 * are resolved by reflection anew on each call. The other methods walk an event's invocation list
 * and log duplicate handlers, handlers whose target reports IsDisposed as true, or every handler.
 */
using System;
using System.Reflection;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Tool
{
  public static class DebugTool
  {
    #region Dynamically loaded tools
    public static void Edit(object obj)
    {
      Type type = PluginManager.GetType("DevKit.Tools", true);
      MethodInfo mi = type.GetMethod("Edit", new Type[] { typeof(object) });
      // The null target passed to Invoke matches the static method being called.
      mi.Invoke(null, new object[] {obj});
    }

    public static void Show(object obj)
    {
      Type type = PluginManager.GetType("DevKit.Tools", true);
      MethodInfo mi = type.GetMethod("Show", new Type[] { typeof(object) });
      mi.Invoke(null, new object[] {obj});
    }

    public static void Handle(object obj)
    {
      Type type = PluginManager.GetType("DevKit.Tools", true);
      MethodInfo mi = type.GetMethod("Handle", new Type[] { typeof(object) });
      mi.Invoke(null, new object[] {obj});
    }
    #endregion

    #region Debug Events
    public static void CheckDuplicateSubscriptions(MulticastDelegate mcd)
    {
      if (mcd == null) return;
      Delegate[] delegates = mcd.GetInvocationList();
      foreach (Delegate d in delegates)
      {
        // Every copy of a repeated handler is reported, so a handler added three times logs three
        // lines, each saying 3 times.
        CheckDuplicates(mcd, d);
      }
      CheckDanglingSubscriptions(mcd);
    }

    private static void CheckDuplicates(MulticastDelegate mcd, Delegate d)
    {
      if (mcd == null) return;
      int nr = 0;
      Delegate[] delegates = mcd.GetInvocationList();
      foreach (Delegate d2 in delegates)
      {
        // Delegate equality compares both target and method, so the same handler method bound to
        // two different objects does not count as a duplicate.
        if (d2 == d) nr++;
      }
      if (nr > 1) JLog.Error = string.Format("Subscribed {0} times: {1} / {2}", 
        nr, (d.Target != null ? d.Target.GetType() : d.Method.DeclaringType).Name, d.Method.Name);
    }

    private static void CheckDanglingSubscriptions(MulticastDelegate mcd)
    {
      if (mcd == null) return;
      Delegate[] delegates = mcd.GetInvocationList();
      foreach (Delegate d in delegates)
      {
        // Static handlers have no target to test and are skipped.
        if (d.Target == null) continue;
        // Any target type with an IsDisposed property, such as a Control, is checked, and the
        // property's value is cast to bool.
        PropertyInfo lpi = d.Target.GetType().GetProperty("IsDisposed");
        if (lpi != null)
        {
          bool b = (bool) lpi.GetValue(d.Target, null);
          if(b)
            JLog.Error = string.Format("Dangling subscription: {0} / {1}", 
              d.Target.GetType().Name, d.Method.Name);
        }
      }
    }

    public static void ShowSubscriptions(MulticastDelegate mcd)
    {
      if (mcd == null) return;
      Delegate[] delegates = mcd.GetInvocationList();
      foreach (Delegate d in delegates)
      {
        // Static handlers are named by their declaring type, and instance handlers by the runtime
        // type of their target.
        JLog.Info = string.Format("Subscription: {0} / {1}", 
          (d.Target != null ? d.Target.GetType() : d.Method.DeclaringType).Name, d.Method.Name);
      }
    }
    #endregion
  }
}
