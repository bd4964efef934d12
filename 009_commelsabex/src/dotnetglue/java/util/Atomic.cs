/*
 * Supplies thread-safe holders for a bool, an int, a long and an object reference under Java-style
 * method names, each class wrapping one private field. Plain reads and writes rely on volatile
 * fields, or on Interlocked.Read and Exchange for the long. Read-modify-write operations go
 * through System.Threading.Interlocked. Methods that return the old value call Interlocked methods
 * that return the new value, then undo the delta. The _Renamed methods and lazySet behave exactly
 * like their get and set counterparts.
 */
using System.Threading;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Equivalent of Java's AtomicBoolean.
	/// http://docs.oracle.com/javase/7/docs/api/java/util/concurrent/atomic/AtomicBoolean.html
	/// Unlike Java you cannot atomically cast bool to int, hence the library code instead relies on an int
	/// </summary>
	public class AtomicBoolean
    {
        /// <summary>
        /// Holds 1 for true and 0 for false, because the Interlocked exchanges used here work on
        /// int and not on bool. Only BoolToInt writes it, so no other value appears.
        /// </summary>
        private volatile int value;

        //-----------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------

        public AtomicBoolean(bool initialValue)
        {
            value = BoolToInt(initialValue);
        }

        public AtomicBoolean()
        {
            value = BoolToInt(false);
        }

        //-----------------------------------------------------------
        // Member access
        //-----------------------------------------------------------

        public bool get()
        {
            return IntToBool(value);
        }
        public bool get_Renamed()
        {
            return IntToBool(value);
        }

        public void set(bool newValue)
        {
            value = BoolToInt(newValue);
        }
        public void set_Renamed(bool newValue)
        {
            value = BoolToInt(newValue);
        }

        public void lazySet(bool newValue)
        {
            value = BoolToInt(newValue);
        }

        public bool getAndSet(bool newValue)
        {
            int iNewValue = BoolToInt(newValue);
            // Exchange stores the new int and returns the one it replaced, so the result is the
            // previous bool.
            int iCurrentValue = System.Threading.Interlocked.Exchange(ref value, iNewValue);
            return IntToBool(iCurrentValue);
        }

        public bool compareAndSet(bool expectedValue, bool newValue)
        {
            int iExpectedValue = BoolToInt(expectedValue);
            int iNewValue = BoolToInt(newValue);
            // CompareExchange returns the value found before the call, which equals the expected
            // int only when the swap was made. For example, a stored 0 with expected false and new
            // true stores 1 and returns true, while a stored 1 is left untouched and false is
            // returned.
            return iExpectedValue == System.Threading.Interlocked.CompareExchange(ref value, iNewValue, iExpectedValue);
        }

        //-----------------------------------------------------------
        // Implicit conversions
        //-----------------------------------------------------------

        public override string ToString()
        {
            return IntToBool(value).ToString();
        }

        /// <summary>
        /// Only 1 maps to true, which matches the only two values BoolToInt ever writes.
        /// </summary>
        private bool IntToBool(int intValue)
        {
            return intValue == 1;
        }

        private int BoolToInt(bool boolValue)
        {
            return boolValue ? 1 : 0;
        }
    }

    public class AtomicInteger
    {
        /// <summary>
        /// Volatile so that get and set see the latest value across threads; the arithmetic methods
        /// use Interlocked so the read-modify-write happens as one step.
        /// </summary>
        private volatile int value;

        //-----------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------

        public AtomicInteger(int initialValue)
        {
            value = initialValue;
        }

        /// <summary>
        /// Leaves value at its default of 0.
        /// </summary>
        public AtomicInteger()
        {
            //empty
        }

        //-----------------------------------------------------------
        // Member access
        //-----------------------------------------------------------

        public int get()
        {
            return value;
        }

        public void set(int newValue)
        {
            value = newValue;
        }
        public void set_Renamed(int newValue)
        {
            value = newValue;
        }

        public void lazySet(int newValue)
        {
            value = newValue;
        }

        public int getAndSet(int newValue)
        {
            return System.Threading.Interlocked.Exchange(ref value, newValue);
        }

        public bool compareAndSet(int expectedValue, int newValue)
        {
            // The swap happens only when the stored value equals expectedValue, which is exactly
            // when CompareExchange hands back expectedValue.
            return expectedValue == System.Threading.Interlocked.CompareExchange(ref value, newValue, expectedValue);
        }

        /// <summary>
        /// Atomically decrements current value
        /// </summary>
        /// <returns>the previous value</returns>
        public int getAndDecrement()
        {
            // Decrement returns the new value, so adding 1 gives back the previous one: 5 becomes
            // 4 and 5 is returned.
            return System.Threading.Interlocked.Decrement(ref value) + 1;
        }

        /// <summary>
        /// Atomically add the delta to the current value
        /// </summary>
        /// <param name="delta">the value to add</param>
        /// <returns>the previous value</returns>
        public int getAndAdd(int delta)
        {
            // Add returns the sum, so subtracting delta recovers the old value: 10 with delta 3
            // stores 13 and returns 13 - 3 = 10.
            return System.Threading.Interlocked.Add(ref value, delta) - delta;
        }

        public int decrementAndGet()
        {
            return System.Threading.Interlocked.Decrement(ref value);
        }

        public int incrementAndGet()
        {
            return System.Threading.Interlocked.Increment(ref value);
        }

        /// <summary>
        /// Atomically adds 1 to the current value
        /// http://docs.oracle.com/javase/7/docs/api/java/util/concurrent/atomic/AtomicInteger.html#getAndIncrement()
        /// </summary>
        /// <returns>the pre-incremented value</returns>
        public int getAndIncrement()
        {
            // Increment returns the new value, and subtracting 1 yields the value before the call:
            // 7 becomes 8 and 7 is returned.
            return System.Threading.Interlocked.Increment(ref value) - 1;
        }

        /// <summary>
        /// Atomically adds the delta to the current value
        /// </summary>
        /// <param name="delta">The delta to be added</param>
        /// <returns>the updated value</returns>
        public int addAndGet(int delta)
        {
            return System.Threading.Interlocked.Add(ref value, delta);
        }

        //-----------------------------------------------------------
        // Implicit conversions
        //-----------------------------------------------------------

        public override string ToString()
        {
            return value.ToString();
        }

        public int intValue()
        {
            return get();
        }

        public long longValue()
        {
            return get();
        }

        public float floatValue()
        {
            // A float holds integers exactly only up to 2^24 in magnitude, so larger values may
            // come back rounded.
            return get();
        }

        public double doubleValue()
        {
            return get();
        }

        public int get_Renamed()
        {
            return value;
        }
    }

    public class AtomicLong
    {
        /// <summary>
        /// Not volatile. The accessor methods go through Interlocked.Read and Exchange, which keep
        /// 64-bit access whole even on platforms where a long is not read or written in one step.
        /// </summary>
        private long _longValue;

        //-----------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------

        public AtomicLong(long initialValue)
        {
            _longValue = initialValue;
        }

        /// <summary>
        /// Leaves the value at its default of 0.
        /// </summary>
        public AtomicLong()
        {
            //empty
        }

        /// <summary>
        /// Gets the current value of the the given 64-bit field.
        /// 
        /// This property is provided only for situations where the required memory semantics
        /// only arise intermittently, or when the property is only read once, a few times, or infrequently, 
        /// and allows the faster direct field access at other access points.
        /// </summary>
        /// <seealso cref="get()"/>
        public long Value
        {
            get
            {
                // Interlocked.Read returns all 64 bits as one atomic read.
                return System.Threading.Interlocked.Read(ref _longValue);
            }

            set
            {
                // Exchange makes the 64-bit write atomic, and its returned old value is discarded.
                System.Threading.Interlocked.Exchange(ref _longValue, value);
            }
        }

        //-----------------------------------------------------------
        // Member access
        //-----------------------------------------------------------

        public long get()
        {
            return System.Threading.Interlocked.Read(ref _longValue);
        }
        public long get_Renamed()
        {
            return get();
        }

        public void set(long newValue)
        {
            System.Threading.Interlocked.Exchange(ref _longValue, newValue);
        }
        /// <summary>
        /// Delegates to set, so it writes through Exchange as well.
        /// </summary>
        public void set_Renamed(long newValue)
        {
            set(newValue);
        }

        /// <summary>
        /// Uses the same full Exchange as set, so it gives no weaker ordering than set.
        /// </summary>
        public void lazySet(long newValue)
        {
            System.Threading.Interlocked.Exchange(ref _longValue, newValue);
        }

        public long getAndSet(long newValue)
        {
            return System.Threading.Interlocked.Exchange(ref _longValue, newValue);
        }

        public bool compareAndSet(long expectedValue, long newValue)
        {
            return System.Threading.Interlocked.CompareExchange(ref _longValue, newValue, expectedValue) == expectedValue;
        }

        /// <summary>
        /// Performs the same full CompareExchange as compareAndSet.
        /// </summary>
        public bool weakCompareAndSet(long expectedValue, long newValue)
        {
            return System.Threading.Interlocked.CompareExchange(ref _longValue, newValue, expectedValue) == expectedValue;
        }

        public long getAndIncrement() // i++
        {
            return Interlocked.Increment(ref _longValue) - 1;
        }

        public long getAndDecrement() // i--
        {
            return Interlocked.Decrement(ref _longValue) + 1;
        }

        public long getAndAdd(long delta) // i += delta
        {
            // Add returns the new total, so subtracting delta gives the value before the call: 100
            // with delta -20 stores 80 and returns 80 - (-20) = 100.
            return Interlocked.Add(ref _longValue, delta) - delta;
        }

        public long incrementAndGet() // ++i
        {
            return Interlocked.Increment(ref _longValue);
        }

        public long decrementAndGet() // --i
        {
            return Interlocked.Decrement(ref _longValue);
        }

        public long addAndGet(long delta) // i += delta
        {
            return Interlocked.Add(ref _longValue, delta);
        }

        //-----------------------------------------------------------
        // Implicit conversions
        //-----------------------------------------------------------

        public override string ToString()
        {
            return _longValue.ToString();
        }

        public int intValue()
        {
            // In the default unchecked context only the low 32 bits survive, so 4294967297 (2^32 +
            // 1) becomes 1.
            return (int)get();
        }

        public long longValue()
        {
            return get();
        }

        public float floatValue()
        {
            // A float keeps 24 bits of precision, so large longs come back rounded.
            return (float)get();
        }

        public double doubleValue()
        {
            return (double)get();
        }
    }

    public class AtomicReference
    {
        /// <summary>
        /// Volatile so that a set on one thread is seen by get on others; compareAndSet and
        /// getAndSet apply Interlocked to this same field.
        /// </summary>
        private volatile object referenceValue;

        //-----------------------------------------------------------
        // Constructors
        //-----------------------------------------------------------

        public AtomicReference(object initialValue)
        {
            referenceValue = initialValue;
        }

        /// <summary>
        /// Starts out holding null.
        /// </summary>
        public AtomicReference()
            : this(null)
        {
            //empty
        }

        //-----------------------------------------------------------
        // Member access
        //-----------------------------------------------------------

        public object get()
        {
            return referenceValue;
        }
        public object get_Renamed()
        {
            return referenceValue;
        }

        public void set(object newValue)
        {
            referenceValue = newValue;
        }
        public void set_Renamed(object newValue)
        {
            referenceValue = newValue;
        }
        public object Value
        {
            get
            {
                return referenceValue;
            }

            set
            {
                referenceValue = value;
            }
        }

        public void lazySet(object newValue)
        {
            referenceValue = newValue;
        }

        public bool compareAndSet(object expectedValue, object newValue)
        {
            // CompareExchange compares references, not Equals, and == on two object operands is
            // also reference equality. An equal but distinct instance, such as a second string
            // with the same text, makes the call return false and leaves the value unchanged.
            return expectedValue == System.Threading.Interlocked.CompareExchange(ref referenceValue, newValue, expectedValue);
        }

        public bool weakCompareAndSet(object expectedValue, object newValue)
        {
            // Performs the same full reference CompareExchange as compareAndSet.
            return expectedValue == System.Threading.Interlocked.CompareExchange(ref referenceValue, newValue, expectedValue);
        }

        public object getAndSet(object newValue)
        {
            // Returns the reference held before the swap, which may be null.
            return System.Threading.Interlocked.Exchange(ref referenceValue, newValue);
        }

        public string toString()
        {
            // Calls ToString on the held object, so a null value, as left by the parameterless
            // constructor, throws NullReferenceException.
            return referenceValue.ToString();
        }
    }
}
