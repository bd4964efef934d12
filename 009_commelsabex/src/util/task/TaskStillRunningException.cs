/*
 * Thrown by ATask's reset when the task has started but has not yet finished or failed; its
 * messages are fixed and its constructor is assembly-internal.
 */
using System;
using com.melsabex.util.text;
namespace com.melsabex.util.task
{
	public class TaskStillRunningException:TaskException
	{
		private const long serialVersionUID = -7292292801704463244L;
		
		private const System.String kTaskStillRunningMessage = "The task is still running";
		
		internal TaskStillRunningException() : base(kTaskStillRunningMessage, new SimpleLocalizableMessage("Task_Still_Running"))
		{
		}
	}
}
