/*
 * Keeps a static registry of short weak references to objects under caller-supplied or generated
 * keys, so an object can be found again only while something else keeps it alive. Put stores the
 * reference, and Get and Remove hand back the target, or null once it has been collected. Dead
 * entries are dropped lazily by Get and by a periodic sweep run from Put. A dictionary maps keys
 * to references and a parallel list records the keys, and both are changed under a lock on the
 * dictionary. Disabling clears everything, and Put, Get and Remove then do nothing.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory
{
  public sealed class Garbage : MemoryManager
  {
	  private Garbage() {}

	  #region interfaces ...

	  public static bool Enabled
	  {
		get { return enabled; }
		set
		{
		  enabled = value;
		  if (!enabled)
		  {
			Garbage.Flush();
		  }
		}
	  }

	  #region logging ...
	  public static string Info
	  {
		get
		{
		  string info;
		  lock (garbage)
		  {
			info = "\nGARBAGE INFO:\n";
			IList<object> keyList = new List<object>(keys);
			foreach (object key in keyList)
			{
			  if (key == null)
			  {
				Log.JLog.Trace = "Null key detected";
			  }

			  string keyText;
			  if (key is Key)
			  {
				keyText = key.ToString();
			  }
			  else if (key is string)
			  {
				keyText = (string)key;
			  }
			  else
			  {
				keyText = Utils.Id(key);
			  }

			  WeakReference wRef = null;
			  Garbage.garbage.TryGetValue(key, out wRef);
			  if (wRef == null)
			  {
				Log.JLog.Trace = "null value detected";
				continue;
			  }
			  info += keyText + " :\talive:" + wRef.IsAlive + " " + Utils.Id(wRef.Target) + "\n";
			}
		  }
		  return info;
		}
	  }
	  #endregion



	  /// <summary>
	  /// When disabled a key is still created and returned, but nothing is stored under it.
	  /// </summary>
	  public static Key Put(object anObject)
	  {
		Key key = new Key(anObject);
		Put(key, anObject);
		return key;
	  }

	  /// <summary>
	  /// Dictionary.Add throws ArgumentException when the key is already present, so a key cannot
	  /// be put twice until its entry has been removed or swept.
	  /// </summary>
	  public static void Put(object key, object anObject)
	  {
		if (!enabled)
		{
		  return;
		}
		lock (garbage)
		{
		  if (key == null || anObject == null)
		  {
			throw new ArgumentException("key == null or object == null");
		  }
		  Purge(false);
		  WeakReference wRef = new WeakReference(anObject, false);
		  Garbage.garbage.Add(key, wRef);
		  keys.Add(key);
		}
	  }


	  public static object Remove(object key)
	  {
		object anObject = null;
		if (!enabled)
		{
		  return anObject;
		}
		if (key != null)
		{
		  lock (garbage)
		  {
			WeakReference wRef = null;
			Garbage.garbage.TryGetValue(key, out wRef);
			if (wRef != null)
			{
			  try
			  {
				anObject = wRef.Target;
				if (!wRef.IsAlive)
				{
				  anObject = null;
				}
			  }
			  catch (System.InvalidOperationException)
			  {
				anObject = null;
			  }
			  Garbage.garbage.Remove(key);
			}
			keys.Remove(key);
		  }
		}
		return anObject;
	  }

	  /// <summary>
	  /// Unlike Remove, a live entry stays registered; an entry whose target is gone is erased
	  /// here, so later ContainsKey calls report false.
	  /// </summary>
	  public static object Get(object key)
	  {
		object anObject = null;
		if (!enabled)
		{
		  return anObject;
		}
		if (key != null)
		{
		  lock (garbage)
		  {
			WeakReference wRef = null;
			Garbage.garbage.TryGetValue(key, out wRef);
			if (wRef != null)
			{
			  try
			  {
				anObject = wRef.Target;
				if (!wRef.IsAlive)
				{
				  anObject = null;
				}
			  }
			  catch (System.InvalidOperationException)
			  {
				anObject = null;
			  }
			  if (anObject == null)
			  {
				Garbage.garbage.Remove(key);
				keys.Remove(key);
			  }
			}
		  }
		}
		return anObject;
	  }

	  public static bool ContainsKey(object key)
	  {
		bool result;
		lock (garbage)
		{
		  // Only the key list is searched, so this can report true for an entry whose target was
		  // already collected but not yet swept.
		  result = key != null && keys.Contains(key);
		}
		return result;
	  }

	  private static void Purge(bool forced)
	  {
		if (!forced)
		{
		  // With purgeInterval 100, calls that see purgeCount 0 through 99 return early, so an
		  // unforced sweep runs on every 101st call and then resets the counter.
		  if (purgeCount++ < purgeInterval)
		  {
			return;
		  }
		}
		purgeCount = 0;
		lock (garbage)
		{
		  if (keys.Count > 0)
		  {
			// Iterates a copy because entries are removed from keys inside the loop.
			var keyCopy = new List<object>(keys);
			foreach (object key in keyCopy)
			{
			  bool cleanup;
			  try
			  {
				WeakReference wRef = null;
				Garbage.garbage.TryGetValue(key, out wRef);
				cleanup = wRef == null || !wRef.IsAlive
						  || wRef.Target == null;
			  }
			  catch (System.InvalidOperationException)
			  {
				cleanup = true;
			  }
			  if (cleanup)
			  {
				keys.Remove(key);
				Garbage.garbage.Remove(key);
			  }
			}
		  }
		}
	  }

	  public static bool Flush()
	  {
		lock (garbage)
		{
		  keys.Clear();
		  garbage.Clear();
		}
		return true;
	  }

	  #endregion interfaces

	  #region members ...
	  private const int purgeInterval = 100;
	  private static readonly Dictionary<object, WeakReference> garbage = new Dictionary<object, WeakReference>();
	  private static readonly List<object> keys = new List<object>();

	  private static bool enabled = true;
	  private static int purgeCount = 0;
	  #endregion members
  }
}
