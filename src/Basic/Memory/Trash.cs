/*
 * Holds discarded objects for a limited time so they can be fetched again by key before being
 * released. Each entry maps its key to the object and an int pair holding its initial and
 * remaining time, while two lists keep the keys in insertion order and the stored objects. A
 * background thread drops a finalizable TrashCollector every two seconds, and its finalizer, run
 * by the runtime's garbage collector, ages every entry and disposes expired ones. Put also
 * enforces MaximumTrashSize. Dispose gives primitive arrays back to ArrayFactory and disposes
 * Image objects; other objects are just dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Threading;
using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory
{
  public sealed partial class Trash : MemoryManager
  {
	private const int INITIAL_TIME_INDEX = 0;
	private const int TIME_LEFT_INDEX = 1;
	private const int STRATEGY_THRESHOLD = 32;
	private const string BUDGET_ID = "ViewingDisplayTrash";

	// 100 MB
	private static long maximumTrashSize = 100 * 1024 * 1024;
	/// <summary>
	/// Maps each key to { object, int[] { initial ms, remaining ms } }; this dictionary and both
	/// lists are guarded by the lock on this dictionary.
	/// </summary>
	private static readonly Dictionary<object, object[]> trash = new Dictionary<object, object[]>();
	private static readonly List<object> keys = new List<object>();
	private static readonly List<object> objects = new List<object>();

	private static int defaultExpireTime = 4; // 4 seconds just to be nice !

	private static bool enabled = true;
	private static bool trashCollected = false;
	private static int totalTime = 0;
	private static int purgeCount = 0;

	private static bool randomPurgeStrategy = false;
	private static int lastKeyCount = 0;

	private const int CollectInterval = 2000;

	#region trash maintenance ...
	private static void StartCollectingTrash()
	{
	  trashCollected = true;
	  // A new collector is dropped only after the previous one was finalized, so this loop has at
	  // most one pending. If no finalizer ran for more than 60000 ms of accumulated ticks,
	  // CollectGarbage is called on every further tick until one runs.
	  while (true)
	  {
		try
		{
		  Thread.Sleep(new TimeSpan(20000000)); // 2 sec
		  if (trashCollected)
		  {
			// trash was collected
			totalTime = 0;
			TrashCollector.Drop();
		  }
		  else
		  {
			// trashCollector did not get run, collect by self
			totalTime += CollectInterval;
			if (totalTime > 60000)
			{
			  // after one minute without running of trashCollector
			  CollectGarbage();
			}
		  }
		}
		catch
		{
		}
	  }
	  // ReSharper disable FunctionNeverReturns
	}
	// ReSharper restore FunctionNeverReturns

	private class TrashCollector
	{
	  public TrashCollector()
	  {
		Trash.trashCollected = false;
	  }

	  /// <summary>
	  /// Allocates in a frame of its own: Mono's conservative stack scan of the sleeping thread
	  /// would otherwise keep the collector alive.
	  /// </summary>
	  [MethodImpl(MethodImplOptions.NoInlining)]
	  public static void Drop()
	  {
		new TrashCollector();
	  }

	  ~TrashCollector()
	  {
		Log.JLog.Assert = !trashCollected;
		try
		{
		  // The stopwatch restarts only after a collection pass, so elapsed time keeps adding up
		  // across quick finalizations and entries are always aged by a period above
		  // CollectInterval.
		  int period = stopWatch.Elapsed;
		  if (period > CollectInterval)
		  {
			// 2 seconds
			try
			{
			  CollectTrash(period);
			}
			catch (Exception ex)
			{
			  Log.JLog.Error = ex;
			}
			stopWatch.Start();
		  }
		}
		catch
		{
		}
		// Setting the flag last lets the thread drop the next collector even when the pass failed.
		trashCollected = true;
	  }
	}

	// Held here, not in TrashCollector: under Mono the first collector would otherwise stay
	// reachable from the class initialization it triggers.
	private static readonly StopWatch stopWatch = new StopWatch();

	#endregion trash maintenance
	private Trash()
	{
	}

	static Trash()
	{
	  try
	  {
		Config();
		// Background, so the endless collecting loop does not keep the process alive; a failure is
		// logged instead of breaking type initialization.
		var trashThread = new Thread(StartCollectingTrash) { IsBackground = true, Name = "TrashCollector" };
		trashThread.Start();
	  }
	  catch (Exception ex)
	  {
		Log.JLog.Error = ex;
	  }
	}

	#region interfaces ...

	public static bool Enabled
	{
	  get { return enabled; }
	  set
	  {
		enabled = value;
		if (!enabled)
		{
		  Trash.Flush();
		}
	  }
	}

	public static int DefaultExpireTime
	{
	  get
	  {
		return defaultExpireTime;
	  }
	  set
	  {
		// Clamped to at least one second, so 0 or negative values become 1.
		defaultExpireTime = Math.Max(value, 1);
	  }
	}

	/// <summary>
	/// if trash is enabled, the primitive array factory budget is set to be the maximum trash size
	/// </summary>
	public static long MaximumTrashSize
	{
	  get
	  {
		return maximumTrashSize;
	  }
	  set
	  {
		// Only a changed value is pushed to the array factory's budget; a failure there is logged
		// and the new size is kept.
		if (maximumTrashSize != value)
		{
		  maximumTrashSize = value;
		  IMemoryManagerEx factory = PrimitiveArrayFactory as IMemoryManagerEx;
		  if (factory != null)
		  {
		    try
		    {
		      factory.CreateBudget(BUDGET_ID, maximumTrashSize, true);
		    }
		    catch (Exception ex)
		    {
		      Log.JLog.Error = ex;
		    }
		  }
		}
	  }
	}

	public static long Size
	{
	  get
	  {
		// Recomputed on every read by summing ByteLength over all stored objects, which Purge does
		// on each growing Put once more than four keys are held.
		long size = 0;
		// trash objects
		lock (trash)
		{
		  IEnumerator iEnum = objects.GetEnumerator();
		  while (iEnum.MoveNext())
		  {
			object anObject = iEnum.Current;
			size += Utils.ByteLength(anObject);
		  }
		}
		return size;
	  }
	}

	#region logging ...
	public static string Info
	{
	  get
	  {
		lock (trash)
		{
		  IList keyList = new List<object>(keys);
		  string info = "\nTRASH INFO:\nMaximumTrashSize: " + MaximumTrashSize + "\nCount: " + keyList.Count + "\n"; ;

		  foreach (object key in keyList)
		  {
			if (key == null)
			{
			  Log.JLog.Trace = "Null key detected";
			  continue;
			}
			string keyText;
			if (key is Key)
			{
			  keyText = key.ToString();
			}
			else if (key is String)
			{
			  keyText = (string)key;
			}
			else
			{
			  keyText = Utils.Id(key);
			}

			object[] info2 = null;
			trash.TryGetValue(key, out info2);
			if (info2 == null)
			{
			  Log.JLog.Trace = "null value detected";
			  continue;
			}
			int[] timeStamps = (int[])info2[TIME_LEFT_INDEX];
			info += keyText + String.Format(" expire:{0}, {1}", timeStamps[INITIAL_TIME_INDEX], timeStamps[TIME_LEFT_INDEX]) + " :\t" + Utils.Id(info2[0]) + "\n";
		  }

		  return info;
		}
	  }
	}
	#endregion

	public static object Put(object anObject)
	{
	  return Put(anObject, defaultExpireTime);
	}

	public static object Put(object anObject, int expireTime)
	{
	  if (!enabled)
	  {
		// While disabled nothing is kept: a primitive array goes straight back to ArrayFactory,
		// and null is returned instead of a key.
		Array anArray = AsPrimitiveArray(anObject);
		if (anArray != null)
		{
		  ArrayFactory.ReUse(anArray);
		}
		return null;
	  }

	  Key key = new Key(anObject);
	  Trash.Put(key, anObject, expireTime);
	  return key;
	}

	public static void Put(object key, object anObject)
	{
	  Put(key, anObject, defaultExpireTime);
    }

	/// <summary>
	/// Stores anObject under key for expireTime seconds; a key put again is replaced and becomes the
	/// newest. Does nothing while disabled.
	/// </summary>
	public static void Put(object key, object anObject, int expireTime)
	{
	  if (!enabled)
	  {
		return;
	  }
	  lock (trash)
	  {
		// Removing first moves a re-put key to the end of keys, the newest position; the replaced
		// object leaves tracking without passing through Dispose.
		Remove(key);
		// Seconds become milliseconds with a floor of one second: an expireTime of 0 or 1 gives {
		// 1000, 1000 }.
		int time = Math.Max(expireTime, 1) * 1000;
		trash[key] = new object[] { anObject, new int[] { time, time } };
		keys.Add(key);
		objects.Add(anObject);
		Purge();
	  }
	}

    public static object Get(object key)
	{
	  object anObject = null;
	  if (!enabled)
	  {
		return anObject;
	  }
	  if (key != null)
	  {
		lock (trash)
		{
		  object[] information = null;
		  trash.TryGetValue(key, out information);
		  if (information != null)
		  {
			anObject = information[0];
			// A hit restores the remaining time to the initial time, so entries that keep being
			// fetched do not expire.
			var timeLeft = (int[])information[TIME_LEFT_INDEX];
			// reset expire time
			timeLeft[TIME_LEFT_INDEX] = timeLeft[INITIAL_TIME_INDEX];
		  }
		}
	  }

	  return anObject;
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
		lock (trash)
		{
		  object[] info = null;
		  trash.TryGetValue(key, out info);
		  if (info != null)
		  {
			anObject = info[0];
			trash.Remove(key);
			objects.Remove(anObject);
		  }
		  keys.Remove(key);
		}
	  }
	  // Unwrapping happens outside the lock; a wrapped array is returned as its underlying array.
	  IPrimitiveArrayEx primitiveArrayEx = anObject as IPrimitiveArrayEx;
	  if (primitiveArrayEx != null)
	  {
		anObject = primitiveArrayEx.UnwrapArray();
	  }
	  return anObject;
	}

	public static bool ContainsKey(object key)
	{
	  bool result;
	  lock (trash)
	  {
		result = key != null && keys.Contains(key);
	  }
	  return result;
	}

	public static bool Contains(object anObject)
	{
	  bool result;
	  lock (trash)
	  {
		result = anObject != null && objects.Contains(anObject);
	  }
	  return result;
	}

	public static bool Flush(float amount)
	{
	  bool result = false;
	  lock (trash)
	  {
		var keyList = new List<object>(keys);
		if (keyList.Count > 0) // flush !!!
		{
		  // An amount above 0.9 counts as a full flush; otherwise floor(count × amount) of the
		  // oldest keys go, e.g. 7 keys at 0.5 dispose the first 3. The result is true only if
		  // something was disposed, so 1 key at 0.5 gives floor(0.5) = 0 and false.
		  if (amount > 0.9)
		  {
			// flush all
			foreach (object key in keyList)
			{
			  Dispose(key);
			}
			result = true;
		  }
		  else
		  {
			// flush a portion
			int count = (int)Math.Floor(keyList.Count * amount);

			for (int i = 0; i < count; i++)
			{
			  object key = keyList[i];
			  Dispose(key);
			  result = true;
			}
		  }
		}
	  }
	  return result;
	}

	public static bool Flush()
	{
	  return Flush(1);
	}

	private static void Purge()
	{
	  int keyCount = keys.Count;
	  // Acts only when the key count has grown since the last call; after removals it just records
	  // the smaller count. Nothing happens with four keys or fewer.
	  if (keyCount <= lastKeyCount)
	  {
		lastKeyCount = keyCount;
		return;
	  }

	  if (keyCount > 4)
	  {
		long size = Size;
		if (size > MaximumTrashSize)
		{
		  // Each over-budget Put raises purgeCount and each under-budget one lowers it; past 32
		  // the random strategy turns on and stays on until the count decays to zero. One entry is
		  // disposed per call, so while over budget the key count stays level rather than
		  // shrinking.
		  purgeCount++;
		  if (purgeCount > STRATEGY_THRESHOLD)
		  {
			purgeCount = STRATEGY_THRESHOLD;
			randomPurgeStrategy = true;
		  }
		  if (randomPurgeStrategy)
		  {
			IList purgeKeys = GetKeys(defaultExpireTime * 1000);
			if (purgeKeys != null && purgeKeys.Count > 1)
			{
			  // Random.Next(n - 1) yields 0..n-2, so the last candidate in key order is never
			  // chosen, nor, in the fallback, the key just added. Candidates are keys whose
			  // initial time is at most the default expire time.
			  int j = Utils.Random.Next(purgeKeys.Count - 1);
			  Dispose(purgeKeys[j]);
			}
			else
			{
			  // purge randomly
			  int i = Utils.Random.Next(keyCount - 1);
			  Dispose(keys[i]);
			}
		  }
		  else
		  {
			// removes the oldest
			Dispose(keys[0]);
		  }
		  --keyCount;
		}
		else if (purgeCount > 0)
		{
		  purgeCount--;
		  if (randomPurgeStrategy && purgeCount == 0)
		  {
			randomPurgeStrategy = false;
		  }
		}
		lastKeyCount = keyCount;
	  }
	}

	/// <summary>
	/// Callers must hold the lock on trash. The key is dropped from keys even when it has no entry.
	/// </summary>
	private static void Dispose(object key)
	{
	  // get trashed object from information
	  object[] information = null;
	  trash.TryGetValue(key, out information);
	  if (information != null)
	  {
		object anObject = information[0];
		objects.Remove(anObject);
		trash.Remove(key);

		// return it to factory
		Array primitiveArray;
		var primitiveArrayEx = anObject as IPrimitiveArrayEx;
		if (primitiveArrayEx != null)
		{
		  primitiveArray = primitiveArrayEx.UnwrapArray();
		}
		else
		{
		  primitiveArray = AsPrimitiveArray(anObject);
		}
		if (primitiveArray != null)
		{
		  ArrayFactory.ReUse(primitiveArray);
		}
		else
		{
		  // Objects that are neither arrays nor images are only forgotten, not released.
		  Image image = anObject as Image;
		  if (image != null)
		  {
		    image.Dispose();
		  }
		}
	  }
	  keys.Remove(key);
	}

	/// <summary>
	/// collects the keys whose initial expire time does not exceed maxExpireTime
	/// </summary>
	private static IList GetKeys(int maxExpireTime)
	{
	  // Returns null, not an empty list, when no keys are held.
	  List<object> purgeKeys = null;
	  lock (trash)
	  {
		if (keys.Count > 0)
		{
		  purgeKeys = new List<object>();
		  IEnumerator iEnum = keys.GetEnumerator();
		  while (iEnum.MoveNext())
		  {
			object key = iEnum.Current;
			object[] information = null;
			trash.TryGetValue(key, out information);
			if (information != null)
			{
			  int[] timeStamps = (int[])information[TIME_LEFT_INDEX];
			  if (timeStamps[INITIAL_TIME_INDEX] <= maxExpireTime)
			  {
				purgeKeys.Add(key);
			  }
			}
		  }
		}
	  }

	  return purgeKeys;
	}

	private static void CollectTrash(int period)
	{
	  if (!enabled)
	  {
		return;
	  }
	  lock (trash)
	  {
		if (keys.Count > 0)
		{
		  IList keyList = new List<object>(keys);
		  IEnumerator iEnum = keyList.GetEnumerator();
		  while (iEnum.MoveNext())
		  {
			object key = iEnum.Current;
			object[] information = null;
			trash.TryGetValue(key, out information);
			if (information != null)
			{
			  int[] timeStamps = (int[])information[TIME_LEFT_INDEX];
			  int expireTime = timeStamps[INITIAL_TIME_INDEX];
			  var timeLeft = timeStamps[TIME_LEFT_INDEX];
			  // An entry untouched since it was stored or last fetched, and aged by a period
			  // longer than its whole lifetime, gets 0 instead of a negative value, so it survives
			  // this pass. For example, with 4000 ms and a 5000 period it drops to 0, and any
			  // later period makes it negative.
			  if (period > expireTime && timeLeft == expireTime)
			  {
				timeStamps[TIME_LEFT_INDEX] = 0; // make sure collected in next iteration
			  }
			  else
			  {
				timeStamps[TIME_LEFT_INDEX] -= period;
			  }
			  // Disposal needs a remaining time below zero, so exactly zero survives one more
			  // pass.
			  if (timeStamps[TIME_LEFT_INDEX] < 0)
			  {
				Dispose(key);
			  }
			}
			else
			{
			  Log.JLog.Error = string.Format("key:{0} without value", key);
			}
		  }
		}
	  }
	}

	private static void Config()
	{
	  try
	  {
		string text = ConfigurationManager.AppSettings["Trash.enabled"];
		if (text != null)
		{
		  // Only the exact text "true" enables; any other value disables and skips the remaining
		  // settings. A parse failure is logged and leaves later settings unread.
		  enabled = text.Equals("true");
		}
		if (enabled)
		{
		  text = ConfigurationManager.AppSettings["Trash.maximumSize"];
		  if (text != null)
		  {
			maximumTrashSize = Int64.Parse(text);
		  }
		  text = ConfigurationManager.AppSettings["Trash.defaultExpireTime"];
		  if (text != null)
		  {
			DefaultExpireTime = Int32.Parse(text);
		  }
		  IMemoryManagerEx factory = PrimitiveArrayFactory as IMemoryManagerEx;
		  if (factory != null)
		  {
			long budget = factory.GetBudget(BUDGET_ID);
			// A nonzero budget already registered under BUDGET_ID overrides the configured size;
			// with 0, a budget is created from maximumTrashSize.
			if (budget == 0)
			{
			  factory.CreateBudget(BUDGET_ID, maximumTrashSize, false);
			}
			else
			{
			  maximumTrashSize = budget;
			}
		  }
		}
	  }
	  catch (Exception ex)
	  {
		Log.JLog.Error = ex;
	  }
	}
	#endregion interfaces
  }
}
