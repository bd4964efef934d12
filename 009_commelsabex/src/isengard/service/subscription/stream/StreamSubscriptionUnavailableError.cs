/*
 * An application exception with only a parameterless constructor, carrying no message, cause or
 * other state.
 */
using System;

namespace com.melsabex.isengard.service.subscription.stream
{
	public class StreamSubscriptionUnavailableError:System.ApplicationException
	{
        private const long serialVersionUID = 4617700199825941159L;		

        public StreamSubscriptionUnavailableError():base()
		{
		}
	}
}
