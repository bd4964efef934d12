/*
 * TaskException subtype that any code may raise, taking an internal message together with a
 * localizable user message.
 */
using System;
using com.melsabex.util.text;
namespace com.melsabex.util.task
{
	public class TaskCannotCompleteException:TaskException
	{
		private const long serialVersionUID = -3564110024064628108L;
		
		public TaskCannotCompleteException(System.String internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage)
		{
		}
	}
}
