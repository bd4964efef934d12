/*
 * A chaining base exception for service failures; its constructors pass a message, a cause, both
 * or neither to AChainingException.
 */
using System;
using com.melsabex.util.exception;

namespace com.melsabex.isengard.messageprimitives.service
{
    public class ServiceException : AChainingException
    {
		public ServiceException() : base()
		{
		}
		
		public ServiceException(System.String message, System.Exception t) : base(message, t)
		{
		}
		
		public ServiceException(System.String message) : base(message)
		{
		}
    }
}
