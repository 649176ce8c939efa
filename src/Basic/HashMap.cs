using System;
using System.Collections;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
    /// <summary>
	/// An ordered HashTable. This class has the basic functionality of a Hashtable with the addendum that
	/// the order of keys that are entered into the HashTable is preserved.
	/// <para>A key is considered new if there is no corresponding key equals() in the HashTable, keys are appended to 
	/// the sequential key list if they are new and added via the indexer or Add().</para>
	/// <para>The HashMap supports inherited get() accessors and set accessors. The accessors that have been changed
	/// (e.g. Add()) provide automatic adding of new keys to the sequential key list. An integer indexer
	/// allows access to objects via their numerical order (it's index in the sequential key list).</para>
	/// <para>Use this class where simple HashTable use is needed but it is also necessary to produce deterministic
    /// results on the order of enumeration of the key set. Objects should not be manipulated in the sequential
    /// index list (e.g. one should never call keys.append())</para>
	/// </summary>
	public class HashMap : Hashtable
	{
        //The list of keys to support sequential access to the items in the HashMap.
		private ArrayList keyList = new ArrayList();

        /// <summary>
        /// Returns the list of keys that can be enumerated in the sequential order they
        /// were added to this HashMap (oldest first). 
        /// The array list can be sorted or manipulated in other ways which will be reflected in
        /// any sequential enumerator that uses it. If that is the case the user should consider
        /// clone()'ing the key list and operating on the clone[].
        /// </summary>
        public override ICollection Keys
		{
			get
			{
                // This is the live ordered list, not a copy; changing it changes enumeration order
                // for every user.
                return this.keyList;
			}
		}
 
		/// <summary>
		/// Accessor for items in the sequential key list.
		/// This method can be used to retrieve the items in the HashMap by referencing the sequential key list.
		/// </summary>
		/// <param name="index">An index number.</param>
		/// <returns>The object mapped by the value of the ordered key list at the specified index number.</returns>
		/// <exception cref="ArgumentOutOfRangeException"> if the index is out of range. </exception>
        public virtual Object this[int index]
		{
			get
			{
				// Throws ArgumentOutOfRangeException when index is outside the key list.
				return base[this.keyList[index]];
			}
		}

		/// <summary>
		/// Accessor for item with specified key.
		/// Setting an item with this accessor works normally; the key is added to
		/// the sequential key list, unless it is already present.
		/// Since the method is inherited from HashTable it is still possible to obtain a collection
		/// of keys ('Keyset') in the normal way.
		/// </summary>
		/// <param name="key">An object to be used as a key.</param>
		/// <returns>The object mapped to the specified key.<c>Null</c> if the key is not present.</returns>
		public override Object this[Object key]
		{
			get
			{
				return base[key];
			}
			set
			{
				base[key] = value;
				// Re-setting an existing key keeps its original position; Contains makes this a
				// linear scan.
				if (!this.keyList.Contains(key)) this.keyList.Add(key);
			}
		}

        /// <summary>
        /// Removes the pair (key, value) pair from the HashMap.
        /// </summary>
        /// <param name="key">The key should be a valid key with which the item was put in the HashMap.</param>
		public override void Remove(Object key)
		{
			// Removing a missing key is a no-op for both the list and the table.
			this.keyList.Remove(key);
			base.Remove(key);
		}

		/// <summary>
		/// Reinitializes the HashMap, removing all key value pairs added accordingly.
		/// </summary>
		public override void Clear()
		{
			this.keyList.Clear();
			base.Clear();
		}
        /// <summary>
        /// Adds a key/value pair to the HashMap.
        /// </summary>
        /// <param name="key">An object used to index the value in the HashMap.
        /// The key must be a valid key that can be used in a HashTable.</param>
        /// <param name="value">The vale can be any object. To put items in and get them
        /// from the HashMap, the current implementation requires that the value not be
        /// a primitive itself since it is enclosed in an object type.</param>

        public override void Add(Object key, Object value)
		{
			// base.Add throws on a duplicate key before the list is touched, so no duplicate
			// enters the key list.
			base.Add(key, value);
			this.keyList.Add(key);
		}

		/// <summary>
		/// Overload clone to return a clone of the HashMap object. This implementation
		/// returns a clone of the HashMap but the HashMap objects themselves are not cloned.
		/// </summary>
		/// <returns>A clone of the <code>HashMap</code>.</returns>
		public override Object Clone()
		{
			// Shallow: the clone gets its own table and key list in the same order; keys and
			// values themselves are shared.
			HashMap clone = new HashMap();
			for (int count = this.keyList.Count, index = 0; index < count; index++)
			{
				Object key = this.keyList[index];
				clone[key] = this[key];
			}
			return clone;
		}

		/// <summary>
		/// Clone returning a deep copy.
		/// </summary>
		/// <returns>A copy of the <code>HashMap</code>.</returns>
		public Object DeepClone()
		{
			// Rebuilt through the indexer, so the clone gets its own key list in the same order;
			// keys and values themselves are shared.
			HashMap clone = new HashMap();
			for (int count = this.keyList.Count, index = 0; index < count; index++)
			{
				Object key = this.keyList[index];
				clone[key] = this[key];
			}
			return clone;
		}
    }
}
