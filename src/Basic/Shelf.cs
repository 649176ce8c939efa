using System;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Memory;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic {

	/// <summary>
	/// A sort of depot (or module of fixed, temporary storage) to exchange instances of objects
	/// between an originating and a target process level.
	/// Used to put objects to or get objects from such a depot.
	/// Used especially for "copy" functions to an end from buffer exchange functions and cut/paste
	/// into similar structures on an application side.
	/// </summary>
	public sealed class Shelf
	{
		private static object copyObjectKey;
		private static object selectObjectKey;

		static Shelf()
		{}

		private Shelf()
		{}
		/// <summary>
		/// Puts an object to the buffer.
		/// </summary>
		/// <param name="anObject">Object to be put in the buffer.</param>
		public static void PutCopy(object anObject) {
			copyObjectKey = Cache.Put(anObject);
		}

		/// <summary>
		/// Retrieves an object from the buffer.
		/// </summary>
		public static object Copy
		{
			get
			{
				// Removes the entry, so a copy can be taken only once; later reads use a key that
				// is gone.
				return Cache.Remove(copyObjectKey);
			}
		}

		public static bool ContainsCopy(Type c)
		{
			// Reads without removing, so checking does not use up the copy.
			return c.IsInstanceOfType(Cache.Get(copyObjectKey));
		}
		/// <summary>
		/// Puts an object to the buffer.
		/// </summary>
		/// <param name="anObject">Object to be put in the buffer.</param>
		public static void PutSelected(object anObject) {
			selectObjectKey = Cache.Put(anObject);
		}

		/// <summary>
		/// Retrieves an object from the buffer.
		/// </summary>
		public static object Selected
		{
			get
			{
				// Unlike Copy, reading the selection leaves it in the cache.
				return Cache.Get(selectObjectKey);
			}
		}

		public static bool ContainsSelected()
		{
			return Cache.ContainsKey(selectObjectKey);
		}

		/// <summary>
		/// Puts an object to the buffer.
		/// </summary>
		/// <param name="anObject">Object to be put in the buffer.</param>
		/// <param name="c">A <b>Type</b></param>
		public static void PutSelected(object anObject, Type c)
		{
			selectObjectKey = Cache.Put(anObject);
		}

		public static object GetSelected(Type c)
		{
			return Cache.Get(selectObjectKey);
		}

		public static bool ContainsSelected(Type c)
		{
			return Cache.ContainsKey(selectObjectKey) && c.IsInstanceOfType(Cache.Get(selectObjectKey));
		}

	}
}
