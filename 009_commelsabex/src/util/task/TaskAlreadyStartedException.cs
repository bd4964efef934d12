/*
 * Thrown by ATask when a start is requested while a task thread is already recorded; only this
 * assembly can create it, and its messages are fixed.
 */
using System;
using com.melsabex.util.text;
namespace com.melsabex.util.task
{
	public class TaskAlreadyStartedException:TaskException
	{
		private const long serialVersionUID = -1623123019202694935L;
		
		private const System.String kTaskAlreadyStartedMessage = "The task has already started";
		
		internal TaskAlreadyStartedException() : base(kTaskAlreadyStartedMessage, new SimpleLocalizableMessage("Task_Already_Started"))
		{
		}
	}
}
