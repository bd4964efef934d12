namespace com.melsabex.introscope.spec.server.beans.loadbalancing
{
	///
	/// <summary> * This exception is thrown when the method called does not have an immediate response, * but suggests a time to wait before trying again. * </summary>
	/// <seealso cref= ILoadBalancer
	/// @since 3.0 </seealso>
	public class WaitException : com.melsabex.isengard.IsengardException
	{

		private const long serialVersionUID = 1L;

		private long fWaitTime;

		public WaitException() : base()
		{
			// With no wait time given, the default is 20000. The unit is whatever getWaitTime's
			// callers assume.
			fWaitTime = 20000;
		}

		public WaitException(long waitTime) : base()
		{
			fWaitTime = waitTime;
		}

		public virtual long getWaitTime()
		{
			return fWaitTime;
		}
	}

}
