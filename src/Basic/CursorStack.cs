using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zentevik.EvvaVex.Private.Viewing.Display.Basic.Log;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// A cursor stack for UI components. Implements stack semantics.
	/// </summary>
	public class CursorStack
	{
		/// <summary>
		/// Parallel lists: owners[i] owns cursors[i], so every change must update both at the same
		/// index.
		/// </summary>
		private readonly List<object> owners = new List<object>();
		private readonly List<Cursor> cursors = new List<Cursor>();

		/// <summary>
		/// Pushes a new cursor onto the stack.
		/// </summary>
		/// <param name="owner">Owner of cursor.</param>
		/// <param name="cursor">Cursor.</param>
		public void Push(object owner, Cursor cursor)
		{
			lock (this)
			{
				// The newest entry goes to index 0. Index 0 is therefore the top of the stack, and
				// IndexOf finds an owner's latest cursor.
				owners.Insert(0, owner);
				cursors.Insert(0, cursor);
			}
		}

		/// <summary>
		/// Pops the cursor for the specified owner.
		/// </summary>
		/// <param name="owner">The owner of the cursor.</param>
		/// <returns>The cursor for the owner.</returns>
		public Cursor Pop(object owner)
		{
			lock (this)
			{
				Cursor result = null;
				// Removes the owner's most recent cursor even if it is not on top. Repeated pushes
				// by one owner need matching pops.
				int idx = owners.IndexOf(owner);
				
				if (idx >= 0)
				{
					result = cursors[idx];
					owners.RemoveAt(idx);
					cursors.RemoveAt(idx);
				}
				else
				{
					// A missing owner is logged and returns null rather than throwing.
					JLog.Error = "Pop failed for:" + Utils.Id(owner);
				}

				return result;
			}
		}

		/// <summary>
		/// Indicates if the stack has a cursor for the specified owner.
		/// </summary>
		/// <param name="owner">The owner to find.</param>
		/// <returns>True if the stack has a cursor for the owner.</returns>
		public bool HasCursorFor(object owner)
		{
			lock (this)
			{
				return owners.IndexOf(owner) >= 0;
			}
		}

		/// <summary>
		/// The cursor counted by the cursor stack.
		/// </summary>
		public int Count
		{
			get
			{
				// Read without the lock, so the value can be stale while another thread is pushing
				// or popping.
				return owners.Count;
			}
		}

		/// <summary>
		/// The cursor at the specified index.
		/// </summary>
		public Cursor this[int index]
		{
			get
			{
				// Index 0 is the most recently pushed cursor. Reads are unlocked and throw for an
				// index out of range.
				return cursors[index];
			}
		}
	}
}
