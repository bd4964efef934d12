/*
 * The ServiceException thrown when a service's registry path or entry cannot be found.
 */
using System;

namespace com.melsabex.isengard.messageprimitives.service
{
    public class ServiceNotFoundException : ServiceException
    {
		public ServiceNotFoundException(System.String message, System.Exception t):base(message, t)
		{
		}  
    }
}
