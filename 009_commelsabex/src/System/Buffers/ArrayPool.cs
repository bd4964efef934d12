/*
 * Pools arrays in a single locked list: Rent takes the first stored array long enough or allocates
 * one, and Return puts an array back for later reuse.
 */
using System.Collections.Generic;

namespace System.Buffers
{
    public class ArrayPool<T>
    {
        private static ArrayPool<T> _shared = new ArrayPool<T>();
        public static ArrayPool<T> Shared
        {
            get
            {
                return _shared;
            }
        }

        private List<T[]> arrays = new List<T[]>();

        public T[] Rent(int minSize)
        {
            T[] returnArray = null;
            lock (arrays)
            {
                foreach (T[] anArray in arrays)
                {
                    // First fit, so a caller asking for 10 may get a pooled array of 64; removing
                    // inside the loop is harmless because it breaks at once.
                    if (anArray.Length >= minSize)
                    {
                        returnArray = anArray;
                        arrays.Remove(anArray);
                        break;
                    }
                }
            }

            if (returnArray == null)
                returnArray = new T[minSize];

            return returnArray;
        }

        public void Return(T[] anArray)
        {
            lock (arrays)
            {
                arrays.Add(anArray);
            }
        }
    }
}
