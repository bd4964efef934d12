using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace com.melsabex.introscope.agent.feature
{
	/// <summary>
	/// Helpers for tracers of async calls and for reading the CPU time of the current thread.
	/// </summary>
	public static class AsyncUtils
	{
		/// <summary>
		/// Runs the action with the task once the task has finished, whether it ran to completion,
		/// failed or was cancelled. Anything that is not a task (null included) is left alone.
		/// </summary>
		public static void TaskContinueWith(object task, Action<object> action)
		{
			Task theTask = task as Task;
			if (theTask == null)
			{
				return;
			}
			theTask.ContinueWith(finished => action(finished), TaskContinuationOptions.ExecuteSynchronously);
		}

		/// <summary>
		/// The operating system thread that runs the caller, or null when the process does not list
		/// it.
		/// </summary>
		public static ProcessThread GetCurrentProcessThread()
		{
			int id = AppDomain.GetCurrentThreadId();
			using (Process process = Process.GetCurrentProcess())
			{
				foreach (ProcessThread thread in process.Threads)
				{
					if (thread.Id == id)
					{
						return thread;
					}
				}
			}
			return null;
		}
	}
}
