namespace com.melsabex.util.bit
{
	/*
	* The concrete subclass for each platform supplies the storage mechanism
	* and optimized implementation. The cursor is a pointer to a particular
	* "stack bucket" -- it stores the index of the bucket and the index of the
	* bottom-most bit within the bucket.
	*/
	
	public abstract class BitStackCollection
	{
		/* for returning values as longs */
		public const int kLongSIZE = 64; // In numbers of bits
		public const int kIntegerSIZE = 32; // In numbers of bits
		/// <summary>
		/// 1 &lt;&lt; 6 = 64, so shifting a bit index right by 6 gives its long index.
		/// </summary>
		public const int kBitsPerLongShift = 6; // Divide by kLongSIZE to get number of longs
		
		/*
		* "Cursors" are used to reference a *single* bit stack within the collection.
		*  The cursor[0] is the index of the long that holds the bit stack, and cursor[1]
		*  is the index of the LSB within that long. Bit stacks shift left.
		*/
		public abstract long[] getCursor();
		public abstract void  setCursorToStack(int stackID, long[] cursor);
		public abstract int getCursorStack(long[] cursor);
		
		public abstract void  setCursorToTop(long[] cursor);
		
		/*
		* Make the "flat" call (downcalling into native code) to push the value
		* onto the stack specified by stackID.
		*/
		public abstract void  pushLong(int numBits, long value_Renamed, int stackID);
		
		
		/*
		* "cursorValue" is the value of a cursor -- not its address
		* because a read/push operation only depends on the value.
		* If the value is equal to 64, the operation will go to a
		* different location than if the value is equal to other numbers.
		* We call it "cursorValue", perhaps its better called
		* "position"
		*/
		public abstract bool atStackBottom(long cursorValue);
		public abstract long readLong(int numBits, long[] cursor);
		
		/// <summary>
		/// The low six bits of a cursor value hold the position inside the long, from 0 to 63.
		/// </summary>
		public static int bitsLeftInLongUnderTheCursor(long cursorVal)
		{
			return (int) (cursorVal & 63);
		}
		
		/// <summary>
		/// Keeps the upper bits that select the long and replaces the low six; newPosition must be
		/// between 0 and 63 or it spills into those upper bits.
		/// </summary>
		public static long adjustBitsLeftInLongUnderTheCursor(long cursorVal, int newPosition)
		{
			return (cursorVal & ~ (63L)) | newPosition;
		}
	}
	
	public struct IBitStackCollection_Fields
	{
		/// <summary>
		/// Same value as BitStackCollection.kBitsPerLongShift; change both together.
		/// </summary>
		public static readonly int kBitsPerLongShift = 6;
	}
}
