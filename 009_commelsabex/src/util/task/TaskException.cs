/*
 * Base for task failures, recorded by ATask as the failure cause; outside this assembly it can
 * only be created through subclasses.
 */
using System;
using com.melsabex.util.text;
namespace com.melsabex.util.task
{
	public class TaskException:ALocalizableException
	{
		private const long serialVersionUID = -3069467629614139610L;
		
		protected internal TaskException(ILocalizableMessage userMessage) : base(userMessage)
		{
		}
		
		protected internal TaskException(System.String internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage)
		{
		}
	}
}
