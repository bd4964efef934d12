namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	/// <summary>  A mutable class for holding an integer value that can be incremented and decremented.
	/// <p>
	/// For sake of efficiency, this class is not thread safe. Users must guarantee synchronized access.
	/// </summary>
	public class MutableInteger
	{
		// saving memory by using primitive
		private int fValue;
		
		// empty constructor
		public MutableInteger()
		{
			this.fValue = 0;
		}
		// save memory by not creating an Integer instance
		public MutableInteger(int initVal)
		{
			this.fValue = initVal;
		}

		public virtual void  inc()
		{
			// There is no overflow check. Under default unchecked arithmetic, int.MaxValue wraps
			// to int.MinValue.
			fValue++;
		}

		public virtual void  dec()
		{
			fValue--;
		}

		public virtual int  getValue()
		{
			return fValue;
		}

		public virtual void  clear()
		{
			// Gives the same state as the empty constructor.
			fValue = 0;
		}
	}
}
