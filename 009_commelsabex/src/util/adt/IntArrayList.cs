using System;
namespace com.melsabex.util.adt
{
	
	/// <summary>
	/// Growable list of primitive ints that stores values without boxing them.
	/// </summary>
	public class IntArrayList
	{
		public const int kDefaultCapacity = 32;
		
		private int[] fList;
		private int fCurrentIndex;
		
		public IntArrayList():this(kDefaultCapacity)
		{
		}
		
		public IntArrayList(int initialCapacity)
		{
			//This makes sense because
			//technically we start with no elements and end up
			//with none too. We might as well start with a bit of a list though.
			
			//2 = bare minimum
			if (initialCapacity < 0)
				throw new System.ArgumentException("illegal initial capacity: " + initialCapacity);
			//wont accept negative
			if (initialCapacity < 2)
				initialCapacity = 2; //adjust global minimum, if needed
			
			//Pre-Allocate the Initial Array
			fList = new int[initialCapacity];
		}
		
		public virtual void  add(int num)
		{
			if (fCurrentIndex == fList.Length)
			{
				//List Full
				increaseListCapacity();
			}
			
			//Fill up the list, in ascending order starting from index 0
			fList[fCurrentIndex++] = num;
		}
		
		private void  increaseListCapacity()
		{
			//By a reasonable amount.. 
			//Doubling the size is a good idea
			
			int[] temp = new int[fList.Length * 2];
			// Copies only the filled slots in order; the new slots stay zero until add writes
			// them.
			System.Array.Copy((System.Array) fList, 0, (System.Array) temp, 0, fList.Length);
			fList = temp;
		}
		
		public virtual int size()
		{
			return fCurrentIndex;
		}
		
		public virtual int get_Renamed(int index)
		{
			// Only the upper bound is checked here; a negative index fails in the array access
			// itself.
			if (index >= fCurrentIndex)
			{
				throw new System.IndexOutOfRangeException("illegal index:" + index);
			}
			
			return fList[index];
		}
		
		// simulate IntListIterator, since not available in J2ME too
		public virtual IntListIterator listIterator(int index)
		{
			if (index < 0 || index > fCurrentIndex)
			{
				throw new System.IndexOutOfRangeException("illegal index: " + index);
			}
			
			// The iterator gets the current array and count, so later adds are not visible to it;
			// after a growth it still reads the old array.
			return new IntListIteratorImpl(this, index, fList, fCurrentIndex);
		}

        private class IntListIteratorImpl : IntListIterator
        {
            private IntArrayList enclosingInstance;
            private int[] fList;
            private int fListSize;
            private int fCurrentIndex;

            private void InitBlock(IntArrayList enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public IntArrayList Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            public IntListIteratorImpl(IntArrayList enclosingInstance, int startIndex, int[] list, int listSize)
            {
                InitBlock(enclosingInstance);
                fList = list;
                fListSize = listSize;
                fCurrentIndex = startIndex;
            }

            public virtual bool hasNext()
            {
                return fCurrentIndex < fListSize;
            }

            public virtual bool hasPrevious()
            {
                return fCurrentIndex > 0;
            }

            public virtual int next()
            {
                if (fCurrentIndex == fListSize)
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                return fList[fCurrentIndex++];
            }

            public virtual int previous()
            {
                if (fCurrentIndex == 0)
                {
                    throw new System.ArgumentOutOfRangeException();
                }

                return fList[--fCurrentIndex];
            }
        }

        //just like an Iterator .. 
        //but it wasn't added until 1.3 I believe
        public interface IntListIterator
        {
            bool hasNext();
            bool hasPrevious();
            int next();
            int previous();
        }
    }
}
