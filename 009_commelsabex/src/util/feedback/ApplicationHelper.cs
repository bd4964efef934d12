using System;

namespace com.melsabex.util.feedback
{
	/// <summary>What a standalone application does when it can't be launched.</summary>
	public sealed class ApplicationHelper
	{
		/// <summary>The exit status of a launch that failed.</summary>
		public const int kLaunchFailureExitCode = 1;

		private ApplicationHelper()
		{
		}

		/// <summary>Writes the message to the standard error and ends the process.</summary>
		public static void handleLaunchFailure(string message)
		{
			handleLaunchFailure(new string[] { message });
		}

		/// <summary>Writes each message on its own line to the standard error and ends the process.</summary>
		public static void handleLaunchFailure(string[] messages)
		{
			for (int i = 0; i < messages.Length; i++)
			{
				Console.Error.WriteLine(messages[i]);
			}
			Console.Error.Flush();
			Environment.Exit(kLaunchFailureExitCode);
		}
	}
}
