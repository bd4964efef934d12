/*
 * Keeps a lock-guarded list of returned arrays for each element type and hands them out again,
 * allocating only when no pooled array is long enough. Shared is one static instance per T.
 */
using System.Collections.Generic;

namespace System.Buffers
{
    public class ArrayPool<T>
    {
        private List<T[]> arrays = new List<T[]>();


        private static ArrayPool<T> _shared = new ArrayPool<T>();
        public static ArrayPool<T> Shared { get {return ArrayPool<T>._shared; } }

        public T[] Rent(int minSize)
        {
            T[] arr = null;
            lock (arrays)  {
                foreach (var item in arrays)
                {
                    // First fit: with pooled lengths [8, 32], Rent(16) returns the 32-length array
                    // with its old contents. Removing it inside the foreach is safe because break
                    // ends the loop.
                    if (item.Length >= minSize) {
                        arr = item;
                        arrays.Remove(item);
                        break;
                    }
                }
            }

            if (arr == null)  {
                arr = new T [minSize];
            }

            return arr;
        }

        public void Return (T[] arr) {
            lock(arrays) {
                arrays.Add(arr);
            }
        }
    }

}
