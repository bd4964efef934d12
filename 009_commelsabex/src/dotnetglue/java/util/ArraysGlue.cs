/*
 * Provides Java-style array helpers that copy an object array into a list glue instance and sort
 * an object array, or part of one, in place. Every sort overload ends in one of two recursive
 * merge sorts with the same structure. One orders elements through their own IComparable and the
 * other through a supplied IComparer. Ranges are half-open, with start inclusive and end
 * exclusive.
 */
namespace com.melsabex.dotnetglue.java.util
{
    using System;
    using System.Collections;

    public abstract class ArraysGlue
    {
        /// <summary>
        /// Adds the elements one at a time, in array order, to a new ArrayListGlue sized to the
        /// array's length; a null array throws on a.Length.
        /// </summary>
        public static ListGlue asList(Object[] a)
        {
            ListGlue result = new ArrayListGlue(a.Length);
            for (int i = 0; i < a.Length; i++)
            {
                result.add(a[i]);
            }
            return result;
        }

        public static void sort(Object[] array)
        {
            sort(0, array.Length, array);
        }

        /// <summary>
        /// Bounds are checked before order, so a negative start or an end past the array gives
        /// IndexOutOfRangeException, while a start past end gives ArgumentException; start equal to
        /// end sorts nothing.
        /// </summary>
        public static void sort(Object[] array, int start, int end)
        {
            if (start >= 0 && end <= array.Length)
            {
                if (start <= end)
                    sort(start, end, array);
                else
                    throw new ArgumentException();
            }
            else
                throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Sorts both halves first, recursing only into halves with two or more elements, then
        /// merges them; each compared element must implement IComparable or the cast throws.
        /// </summary>
        private static void sort(int start, int end, Object[] array)
        {
            int mid = (start + end) / 2;
            if (start + 1 < mid)
            {
                sort(start, mid, array);
            }
            if (mid + 1 < end)
            {
                sort(mid, end, array);
            }
            if (start + 1 >= end)
                return;
            // If the last element of the left half is not greater than the first of the right
            // half, the two sorted halves are already in order and no merge is needed.
            if (((IComparable)array[mid - 1]).CompareTo(array[mid]) <= 0)
                return;
            if (start + 2 == end)
            {
                // special case only two elements, just swap
                Object first = array[start];
                array[start] = array[mid];
                array[mid] = first;
                return;
            }
            int left = start, right = mid;

            int cur = 0; //current array index
            object[] sorted_array = new Object[end - start];
            while (left < mid && right < end)
            {
                // Taking the left element on ties keeps equal elements in their original order.
                sorted_array[cur++] =
                    ((IComparable)array[left]).CompareTo(array[right]) <= 0 ? array[left++] : array[right++];
            }
            if (left < mid)
            {
                Array.Copy(array, left, sorted_array, cur, mid - left);
            }
            // Only right - start slots are filled, because unmerged right-half elements already
            // sit in place at the end. For example, left {1,4} and right {2,3,9} fill 1,2,3,4, and
            // 9 stays at start+4.
            Array.Copy(sorted_array, 0, array, start, right - start);
        }

        public static void sort(Object[] array, int start, int end, IComparer comparator)
        {
            if (start >= 0 && end <= array.Length)
            {
                if (start <= end)
                    sort(start, end, array, comparator);
                else
                    throw new ArgumentException();
            }
            else
                throw new IndexOutOfRangeException();
        }

        /// <summary>
        /// Same merge sort as the IComparable version, except the comparator decides the order.
        /// </summary>
        private static void sort(int start, int end, Object[] array, IComparer comparator)
        {
            int mid = (start + end) / 2;
            if (start + 1 < mid)
            {
                sort(start, mid, array, comparator);
            }
            if (mid + 1 < end)
            {
                sort(mid, end, array, comparator);
            }
            if (start + 1 >= end)
                return;
            if (comparator.Compare(array[mid - 1], array[mid]) <= 0)
                return;
            if (start + 2 == end)
            {
                // special case only two elements, just swap
                Object first = array[start];
                array[start] = array[mid];
                array[mid] = first;
                return;
            }
            int left = start, right = mid;

            int cur = 0; //current array index
            object[] sorted_array = new Object[end - start];
            while (left < mid && right < end)
            {
                sorted_array[cur++] =
                    comparator.Compare(array[left], array[right]) <= 0 ? array[left++] : array[right++];
            }
            if (left < mid)
            {
                Array.Copy(array, left, sorted_array, cur, mid - left);
            }
            Array.Copy(sorted_array, 0, array, start, right - start);
        }

        public static void sort(Object[] array, IComparer comparator)
        {
            sort(0, array.Length, array, comparator);
        }
    }
}
