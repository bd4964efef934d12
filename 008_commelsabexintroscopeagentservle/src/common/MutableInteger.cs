namespace com.melsabex.introscope.agent.servletheaderdecorator.common
{
	/// <summary>  A mutable class for holding an integer value that can be incremented and decremented.
	/// <p>
	/// For sake of efficiency, this class is not thread safe. Users must guarantee synchronized access.
	/// </summary>
	public class MutableInteger
	{
		// saving memory by using primitive
		private int i;
		
		// empty constructor
		public MutableInteger()
		{
			this.i = 0;
		}
		// save memory by not creating an Integer instance
		public MutableInteger(int initVal)
		{
			this.i = initVal;
		}

		public virtual void  inc()
		{
			// There is no overflow check. Under default unchecked arithmetic, int.MaxValue wraps
			// to int.MinValue.
			i++;
		}

		public virtual void  dec()
		{
			i--;
		}

		public virtual int  getValue()
		{
			return i;
		}

		public virtual void  clear()
		{
			// Gives the same state as the empty constructor.
			i = 0;
		}
	}
}
