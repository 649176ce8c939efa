using System;
using System.Runtime.CompilerServices;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{
	/// <summary>
	/// Key for an object in the memory stores (Cache, Trash, Garbage). It holds the object only
	/// weakly, so Garbage entries stay weak. Keys of the same live object are equal.
	/// </summary>
	public sealed class Key
	{
		private readonly WeakReference target;
		private readonly int hashCode;
		private readonly string label;

		public Key(object anObject)
		{
			target = new WeakReference(anObject);
			hashCode = anObject == null ? 0 : RuntimeHelpers.GetHashCode(anObject);
			label = Utils.Id(anObject);
		}

		/// <summary>
		/// Equal when both keys refer to the same live object; once it is collected a key equals only
		/// itself.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			Key other = obj as Key;
			object t = target.Target;
			return other != null && t != null && other.hashCode == hashCode && ReferenceEquals(t, other.target.Target);
		}

		public override int GetHashCode()
		{
			return hashCode;
		}

		public override string ToString()
		{
			return "Key(" + label + ")";
		}
	}
}
