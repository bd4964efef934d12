/*
 * Thrown by BlockingQueue's timed dequeue and peek methods when the wait outlasts the given
 * timeout.
 */
using System;

namespace com.melsabex.util.adt
{
	public class DequeueTimedOutException:System.Exception
	{
	    private const long serialVersionUID = - 3708829148655253299L;
		
		public DequeueTimedOutException()
		{
		}
		public DequeueTimedOutException(System.String message):base(message)
		{
		}
	}
}
