/*
 * Keeps objects in a process-wide cache bounded by an approximate byte size, with keys ordered
 * from least to most recently used. The dictionary cache holds the values and the list keys holds
 * the order. Every operation that changes them locks on cache, and the lock is re-entrant, so Put
 * can call Contains and Purge can read Size while holding it. Put stores an entry as newest and
 * calls Purge, which evicts at most one entry per call, and Get moves a hit to the end. Evicted
 * and flushed values go through Dispose: primitive arrays return to ArrayFactory.ReUse and images
 * are disposed.
 */
namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Zentevik.EvvaVex.Public.Interfaces.Services.MemoryManager;
	using System.Configuration;
	using System.Drawing;

	using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

	public sealed partial class Cache : Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory.MemoryManager
	{
		private const string BUDGET_ID = "ViewingDisplayCache";
		/// <summary>
		/// The default is 100 * 1024 * 1024 = 104,857,600 bytes. Config may replace it from app
		/// settings or from an existing memory-manager budget.
		/// </summary>
		private static long maximumCacheSize = 100 * 1024 * 1024;

		// cache dictionary
		private static readonly Dictionary<object,object> cache = new Dictionary<object,object>();

		// cache dictionary-managment
		private static readonly List<object> keys = new List<object>();

		private static bool enabled = true;

		// count the number of cache removes due to low on memory
		private static int purgeCount = 0;

		// flag to select purge-entry strategy: random selection, default LRU
		private static bool randomPurgeStrategy = false;

		// count the number of keys
		private static int lastKeyCount = 0;

		// the limit for purgeCount to trigger the random strategy
		private const int STRATEGY_THRESHOLD = 32;  

		/// <summary>
		/// Config failures, such as an unparsable Cache.maximumSize, are logged, and fields not yet
		/// set keep their defaults.
		/// </summary>
		static Cache()
		{

			try
			{
				Config();
			}
			catch(Exception e)
			{
				JLog.Error = e;
			}
		}


		public static bool Enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
				// Disabling flushes every entry, returning arrays to ArrayFactory and disposing
				// images.
				if(!enabled)
				{
					Flush();
				}
			}
		}

		/// <summary>
		/// Walks every entry and sums Utils.ByteLength, so each read takes time linear in the entry
		/// count. Purge reads it on each Put that adds a key.
		/// </summary>
		public static long Size
		{
			get
			{
				long s = 0;
				lock(cache)
				{
					for(int i = 0; i < keys.Count; i++)
					{
						object key = keys[i];
						object val;
						cache.TryGetValue(key, out val);
						s += Utils.ByteLength(val);
					}
				}
				return s;
			}
		}


		public static long MaximumCacheSize
		{
			get
			{
				return maximumCacheSize;
			}
			set
			{
				// The limit is pushed as a budget to the external memory manager when it supports
				// IMemoryManagerEx. The new limit affects eviction only at the next Purge.
				if(maximumCacheSize != value)
				{
					maximumCacheSize = value;
					IMemoryManagerEx mem
						= MemoryManager.PrimitiveArrayFactory as IMemoryManagerEx;
					if(mem != null)
					{
						try
						{
							mem.CreateBudget(BUDGET_ID, maximumCacheSize, true);
						}
						catch(Exception e)
						{
							JLog.Error = e;
						}
					}
				}
			}
		}


		public static string Info
		{
			get
			{
				lock(cache)
				{
					// Copies keys so that the listing works on a snapshot.
					IList cacheKeys = new List<object>(keys);
					string info
						= "\nCACHE INFO:" 
						+ "\n"
						+ "MaximumCacheSize: " + maximumCacheSize
						+ "\n"
						+ "Count: " + cacheKeys.Count
						+ "\n"
						;
					foreach(object key in cacheKeys)
					{
						if(key == null)
						{
							JLog.Trace = "Null key detected";
                            
						}
						else
						{
							string skey;
							if(key is Key)
							{
								skey = key.ToString();
							}
							else if(key is string)
							{
								skey = (string) key;
							}
							else
							{
								skey = Utils.Id(key);
							}
							object value;




							cache.TryGetValue(key, out value);
							if(value == null)
							{
								JLog.Trace = "null value detected";
							}
							else
							{
								info += skey + " :\t" + Utils.Id(value) + "\n";
							}
						}
					}
					return info;
				}
			}
		}


		private Cache()
		{
		}

		/// <summary>
		/// When disabled, the object is not stored: a primitive array is passed to
		/// ArrayFactory.ReUse instead and null is returned, so the caller gives up the array either
		/// way. When enabled, an object that is already cached moves to the newest position under
		/// its existing key, wrapped in a Key if it was stored under another key type, and that key
		/// is returned.
		/// </summary>
		public static object Put(object anObject)
		{
			if(!enabled)
			{
				Array array = AsPrimitiveArray(anObject);
				if(array != null)
				{
					ArrayFactory.ReUse(array);
				}
				return null;
			}

			lock(cache)
			{
				Key key;


				if(Contains(anObject))
				{
					object k = FindKeyFor(anObject);
					if(k == null)
					{
						throw new Exception("Cache ERROR!!!");
					}
					Remove(k);
					if(k is Key)
					{
						key = (Key) k;
					}
					else
					{
						key = new Key(k);

					}
				}
				else
				{
					key = new Key(anObject);

				}


				Put(key, anObject);
				return key;
			}
		}

		/// <summary>
		/// Stores anObject under key as the most recently used entry; a key put again is replaced.
		/// Does nothing while disabled.
		/// </summary>
		public static void Put(object key, object anObject)
		{
			if(!enabled)
			{
				return;
			}
			lock(cache)
			{
				// Removing before adding keeps each key in keys only once and moves a re-put key
				// to the end. Purge then runs with the lock still held.
				keys.Remove(key);
				cache[key] = anObject;
				keys.Add(key);
				Purge();
			}
		}

		/// <summary>
		/// Linear scan that compares values by reference. Callers must hold the lock on cache.
		/// </summary>
		private static object FindKeyFor(object anObject)
		{
			foreach(object key in keys)
			{
				if(key != null)
				{
					object val;
					cache.TryGetValue(key, out val);
					
					if(val == anObject)
					{
						return key;
					}
				}
			}
			return null;
		}


		public static object Get(object key)
		{
			object result = null;
			if(enabled && key != null)
			{
				lock(cache)
				{
					cache.TryGetValue(key, out result);

					// A key that is listed but maps to null is logged as an inconsistency. A
					// stored null value counts as a miss.
					if(result == null && keys.Contains(key))
					{
						JLog.Error = "Cache error:key without an object:" + key;
					}

					if(result != null)
					{
						// A hit moves to the end of keys, so eviction from the front takes the
						// least recently used entry.
						keys.Remove(key);
						keys.Add(key);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the removed value with any IPrimitiveArrayEx wrapper unwrapped. The value is not
		/// passed to ArrayFactory.ReUse, so the caller owns it. Returns null when the cache is
		/// disabled or key is null.
		/// </summary>
		public static object Remove(object key)
		{
			object obj = null;

			if(enabled && key != null)
			{
				lock(cache)
				{
					cache.TryGetValue(key, out obj);
					cache.Remove(key);
					keys.Remove(key);
				}
			}
			IPrimitiveArrayEx wa = obj as IPrimitiveArrayEx;
			if(wa != null)
			{
				obj = wa.UnwrapArray();
			}

			return obj;
		}

		/// <summary>
		/// Checks the key list by linear scan, not the dictionary. Unlike Get, it answers even
		/// while the cache is disabled.
		/// </summary>
		public static bool ContainsKey(object key)
		{
			bool result;
			lock(cache)
			{
				result = key != null && keys.Contains(key);
			}
			return result;
		}

		public static bool Contains(object ob)
		{
			bool result;
			lock(cache)
			{
				result = ob != null && FindKeyFor(ob) != null;
			}
			return result;
		}

		/// <summary>
		/// An amount above 0.9 disposes every entry. Otherwise floor(count * amount) entries are
		/// disposed from the front, the least recently used; for example, 10 entries and 0.25
		/// dispose the 2 oldest. keys is copied first because Dispose removes from it.
		/// </summary>
		public static bool Flush(float amount)
		{
			bool result = false;
			lock(cache)
			{
				List<object> currentKeys = new List<object>(keys);

				if(currentKeys.Count > 0)
				{
					if(amount > 0.9)
					{
						foreach(object key in currentKeys)
						{
							Dispose(key);
						}
						result = true;
					}
					else
					{
						int purgeCount = (int) Math.Floor(currentKeys.Count*amount);
						for(int k = 0; k < purgeCount; k++)
						{
							object key = currentKeys[k];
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
			return Flush(1f);
		}

		private static void Purge()
		{
			int lc = keys.Count;
			// Purge acts only when keys grew since the last call, so replacing a value under an
			// existing key never evicts, even if the new value is larger.
			if(lc <= lastKeyCount)
			{
				lastKeyCount = lc;
				return;
			}
			// With 4 or fewer entries nothing is evicted, whatever their size.
			if(lc > 4)
			{
				long size = Size;
				if(size > MaximumCacheSize)
				{
					// purgeCount rises on each over-limit Put and falls on each Put under the
					// limit. Past 32 it is clamped to 32 and random eviction starts; 32 later Puts
					// under the limit bring it back to 0 and restore eviction from the front.
					purgeCount++;

					// purge strategy: set threshold and select random or FIFO element
					if(purgeCount > STRATEGY_THRESHOLD)
					{
						purgeCount = STRATEGY_THRESHOLD;
						randomPurgeStrategy = true;
					}
					if(randomPurgeStrategy)
					{
						// select the entry to be purged randomly
						int purgeIndex = Utils.Random.Next(lc - 1);
						Dispose(keys[ purgeIndex]);
					}
					else
					{
						// select the FIFO element to be purged
						Dispose(keys[0]);
					}
					// Counting the eviction keeps the lowered count from looking like growth at
					// the next call.
					lc--;
				}
				else
				{
					if(purgeCount > 0)
					{
						purgeCount--;
						if(randomPurgeStrategy
							&& purgeCount == 0)
						{
							randomPurgeStrategy = false;
						}
					}
				}
				lastKeyCount = lc;
			}
		}

		/// <summary>
		/// Does nothing for missing keys or null values, and callers must hold the lock. Values
		/// that are neither primitive arrays nor images are simply dropped from the cache.
		/// </summary>
		private static void Dispose(object key)
		{
			object val;
			cache.TryGetValue(key, out val);
			if(val != null)
			{
				cache.Remove(key);
				keys.Remove(key);
				Array array;
				IPrimitiveArrayEx wa
					= val as IPrimitiveArrayEx;
				if(wa != null)
				{
					array = wa.UnwrapArray();
				}
				else
				{
					array = AsPrimitiveArray(val);
				}
				if(array != null)
				{
					ArrayFactory.ReUse(array);
				}
				else
				{
					Image img = val as Image;
					if(img != null)
					{
						img.Dispose();
					}
				}
			}
		}

		private static void Config()
		{
			string s = ConfigurationManager.AppSettings["Cache.enabled"];
			if(s != null)
			{
				// Any value other than exactly "true" disables the cache, and the comparison is
				// case-sensitive.
				enabled = s.Equals("true");
			}
			if(enabled)
			{
				s = ConfigurationManager.AppSettings["Cache.maximumSize"];
				if(s != null)
				{
					maximumCacheSize = long.Parse(s);
				}
				IMemoryManagerEx mem
					= MemoryManager.PrimitiveArrayFactory as IMemoryManagerEx;
				if(mem != null)
				{
					// A nonzero existing budget overrides Cache.maximumSize. Otherwise a budget is
					// created from the configured size.
					long budget = mem.GetBudget(BUDGET_ID);
					if(budget == 0)
					{
						mem.CreateBudget(BUDGET_ID, maximumCacheSize, true);
					}
					else
					{
						maximumCacheSize = budget;
					}
				}
			}
		}
	}
}
