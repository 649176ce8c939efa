/*
 * Sorts an array or IList in place with a recursive quicksort that uses the value of the middle
 * element as pivot. Callers pass a Sort.ICompare; when that is null, StringCompare orders items by
 * the lower-cased ToString text of each item. The public overloads return at once on empty input
 * and otherwise run the private recursion over the full index range.
 */
using System;
using System.Collections;

namespace Zentevik.EvvaVex.Private.Viewing.Display.Basic
{

	public sealed class Sort
	{
		public interface ICompare
		{
			int Compare(object obj1, object obj2);
		}

		public class StringCompare : Sort.ICompare
		{
			public virtual int Compare(object obj1, object obj2)
			{
				// Lower-casing makes the order case-insensitive; a null item throws here.
				string str1 = obj1.ToString().ToLower();
				string str2 = obj2.ToString().ToLower();
				return str1.CompareTo(str2);
			}
		} // StringCompare

		private Sort()
		{}

		public static void Quick(IList list, ICompare compare)
		{
			if (compare == null)
				compare = new StringCompare();
			if (list.Count == 0)
				return;
			Quick(list, 0, list.Count - 1, compare);
		} // Quick

		public static void Quick(object[] obj, ICompare compare)
		{
			if (compare == null)
				compare = new StringCompare();
			if (obj.Length == 0)
				return;
			Quick(obj, 0, obj.Length - 1, compare);
		} // Quick
		
		private static void Quick(object[] obj, int aStart, int anEnd, ICompare compare)
		{
			int i = aStart;
			int j = anEnd;
			object temp;
			// The pivot value is taken before any swap, so the partition compares against a fixed
			// value even after its slot has moved.
			object compareObj = obj[(aStart + anEnd) / 2];
			if (aStart > anEnd)
				return;
			// i advances past items less than the pivot and j retreats past greater ones; pairs
			// out of place are swapped until the indexes cross, and then aStart..j and i..anEnd
			// are sorted recursively.
			while (i <= j) {
				while (i < anEnd && compare.Compare(obj[i], compareObj) < 0)
					i ++;
				while ((j > aStart) && (compare.Compare(obj[j], compareObj) > 0))
					j --;
				if (i <= j) {
					temp = obj[i];
					obj[i] = obj[j];
					obj[j] = temp;
					i ++;
					j --;
				}
			}
			if (aStart < j)
				Quick(obj, aStart, j, compare);
			if (i < anEnd)
				Quick(obj, i, anEnd, compare);
		} // Quick
		
		/// <summary>
		/// Same partition as the array version, done through the IList indexer.
		/// </summary>
		private static void Quick(IList obj, int aStart, int anEnd, ICompare compare)
		{
			int i = aStart;
			int j = anEnd;
			object temp;
			object compareObj = obj[(aStart + anEnd) / 2];
			if (aStart > anEnd)
				return;
			while (i <= j) {
				while (i < anEnd && compare.Compare(obj[i], compareObj) < 0)
					i ++;
				while ((j > aStart) && (compare.Compare(obj[j], compareObj) > 0))
					j --;
				if (i <= j) {
					temp = obj[i];
					obj[i] = obj[j];
					obj[j] = temp;
					i ++;
					j --;
				}
			}
			if (aStart < j)
				Quick(obj, aStart, j, compare);
			if (i < anEnd)
				Quick(obj, i, anEnd, compare);
		} // Quick

	}  // Sort

}
