/*
 * Sorts object arrays, or a VectorGlue's contents, in place by comparer.lessThan. It uses
 * quicksort with a middle pivot and hands ranges of fewer than ten elements to selection sort.
 */
using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util
{
	/// <summary> 
	/// quicksort routine taken from
	/// Data Structures and Algorithms
	/// Aho, Hopcroft, Ullman, 1983
	/// Page 237
	/// </summary>
	
	public class Sorter
    {
        private Sorter()
        {
            // not to be instantiated
        }
		
		public static void  sort(System.Object[] objs, IComparer comparer)
		{
			// An empty array gives right = -1, so quicksort returns at once.
			quicksort(objs, comparer, 0, objs.Length - 1);
		}
		
		public static void  sort(VectorGlue vec, IComparer comparer)
		{
			System.Object[] objs = new System.Object[vec.size()];
			vec.copyInto(objs);
			quicksort(objs, comparer, 0, objs.Length-1);
			// The vector is cleared and refilled from the sorted copy, so it ends with the same
			// elements in order.
			vec.removeAllElements();
			vec.ensureCapacity(objs.Length);
			for (int i = 0; i < objs.Length; ++i)
			{
				vec.add(objs[i]);
			}
		}
		
		public static void  quicksort(System.Object[] objs, IComparer comparer, int left, int right)
		{
			System.Object partition;
			int i, j;
			
			if (left >= right)
				return ;
			
			// Indices 0..8 (nine elements) go to selection sort; 0..9 (ten elements) are
			// partitioned.
			if (right - left < 9)
			{
				selectionSort(objs, comparer, left, right);
				return ;
			}
			
			partition = objs[(left + right) / 2];
			i = left;
			j = right;
			
			while (i < j)
			{
				while (comparer.lessThan(objs[i], partition))
					++i;
				while (i < j && comparer.lessThan(partition, objs[j]))
					--j;
				if (i < j)
				{
					swap(objs, i, j);
					// An index stops advancing at a slot that holds the pivot object itself,
					// compared by reference.
					if (objs[i] != partition)
						++i;

                    if (objs[j] != partition)
						--j;
				}
			}
			quicksort(objs, comparer, left, i - 1);
			quicksort(objs, comparer, j + 1, right);
		}
		
		
		public static void  selectionSort(System.Object[] objs, IComparer comparer, int left, int right)
		{
			int pos;
			
			// Each pass finds the smallest of objs[i..right] and swaps it into position i.
			for (int i = left; i < right; i++)
			{
				pos = i;
				for (int j = i; j < right + 1; j++)
				{
					if (comparer.lessThan(objs[j], objs[pos]))
						pos = j;
				}
				swap(objs, i, pos);
			}
		}
		
		private static void  swap(System.Object[] objs, int i, int j)
		{
			System.Object temp = objs[i];
			objs[i] = objs[j];
			objs[j] = temp;
		}
	}
}
