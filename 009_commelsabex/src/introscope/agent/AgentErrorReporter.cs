using System.Threading;
using com.melsabex.util.feedback;
using System;
namespace com.melsabex.introscope.agent
{
	/// <summary> Error reporter for the agent</summary>
	public sealed class AgentErrorReporter
	{
		/// <summary>
		/// Private so the class is used only through its static methods.
		/// </summary>
		private AgentErrorReporter()
		{
		}
		
		/// <summary> Safely reports a warning. A warning is an error whose stop condition is startup.
		/// Use this for errors that occur during shutdown, when the agent configuration is
		/// being shut off, or when the agent is reconfiguring itself.
		/// 
		/// </summary>
		/// <param name="feedback">where to report the warning
		/// </param>
		/// <param name="message">text to report with the warning-level notification
		/// </param>
		public static void  safeReportWarning(IModuleFeedbackChannel feedback, System.String message)
		{
			// The two-argument form routes through the three-argument one with no exception, so
			// both follow the same null and catch rules.
			try
			{
				safeReportWarning(feedback, message, null);
			}
			catch (ThreadInterruptedException e)
			{
				// Interruption is rethrown so a thread asked to stop still stops; every other
				// exception is swallowed.
				throw e;
			}
			catch (ThreadAbortException e)
			{
				// Thread aborts are rethrown too; the runtime would raise them again at the end of
				// the catch block anyway.
				throw e;
			}
			catch (Exception e)
			{
			}
		}

		/// <summary> Safely reports a warning with a given exception. A warning is an error whose stop condition is startup.
		/// Use this for errors that occur during shutdown, when the agent configuration is
		/// being shut off, or when the agent is reconfiguring itself.
		/// 
		/// </summary>
		/// <param name="feedback">where to report the warning
		/// </param>
		/// <param name="message">text to report with the warning-level notification
		/// </param>
		/// <param name="t">exception to log as a warning
		/// </param>
		public static void  safeReportWarning(IModuleFeedbackChannel feedback, System.String message, System.Exception t)
		{
			try
			{
				// A null channel or null message reports nothing and returns quietly.
				if (feedback != null && message != null)
				{
					feedback.warn(message, t);
				}
			}
			catch (ThreadInterruptedException e)
			{
				throw e;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				//consumed
			}
		}

		/// <summary> Like error except that the stop condition is configuration</summary>
		/// <deprecated>use error.
		/// </deprecated>
		public static void  safeReportError(IModuleFeedbackChannel feedback, System.String message)
		{
			// Delegates to the three-argument form with no exception.
			try
			{
				safeReportError(feedback, message, null);
			}
			catch (ThreadInterruptedException e)
			{
				throw e;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				// NOP
			}
		}

		/// <summary> Like error except that the stop condition is configuration</summary>
		/// <deprecated>use error.
		/// </deprecated>
		public static void  safeReportError(IModuleFeedbackChannel feedback, System.String message, System.Exception t)
		{
			try
			{
				if (feedback != null && message != null)
				{
					// The message goes out at error level without the exception; the exception is
					// sent only at debug level, paired with the same message.
					feedback.error(message);
					if (t != null)
						feedback.debug(message, t);
				}
			}
			catch (ThreadInterruptedException e)
			{
				throw e;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				// NOP
			}
		}
		
		/// <summary> Safely reports an informational. An informational always reported.
		/// Use this for errors that occur during shutdown, when the agent configuration is
		/// being shut off, or when the agent is reconfiguring itself.
		/// 
		/// </summary>
		/// <param name="feedback">where to report the error
		/// </param>
		/// <param name="message">text to report with the error-level notification
		/// </param>
		public static void  safeReportInfo(IModuleFeedbackChannel feedback, System.String message)
		{
			// Delegates to the three-argument form with no exception.
			try
			{
				safeReportInfo(feedback, message, null);
			}
			catch (ThreadInterruptedException e)
			{
				throw e;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
			}
		}
		
		/// <summary> Safely reports an informational with a given exception. An informational always reported.
		/// Use this for errors that occur during shutdown, when the agent configuration is
		/// being shut off, or when the agent is reconfiguring itself.
		/// 
		/// </summary>
		/// <param name="feedback">where to report the informational
		/// </param>
		/// <param name="message">text to report with the informational-level notification
		/// </param>
		/// <param name="t">exception to log as an informational
		/// </param>
		public static void  safeReportInfo(IModuleFeedbackChannel feedback, System.String message, System.Exception t)
		{
			try
			{
				if (feedback != null && message != null)
				{
					feedback.info(message, t);
				}
			}
			catch (ThreadInterruptedException e)
			{
				throw e;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				//just consuming the exception
			}
		}
		
		/// <summary> Safely reports a debug message. A debug is an error whose stop condition is startup.
		/// Use this for errors that occur during shutdown, when the agent configuration is
		/// being shut off, or when the agent is reconfiguring itself.
		/// 
		/// </summary>
		/// <param name="feedback">where to report the debug
		/// </param>
		/// <param name="message">text to report with the debug-level notification
		/// </param>
		public static void  safeReportDebug(IModuleFeedbackChannel feedback, System.String message)
		{
			// Delegates to the three-argument form with no exception.
			try
			{
				safeReportDebug(feedback, message, null);
			}
			catch (ThreadInterruptedException e)
			{
				throw e;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
			}
		}
		
		/// <summary> Safely reports a debug message with a given exception. A debug is an error whose stop condition is startup.
		/// Use this for errors that occur during shutdown, when the agent configuration is
		/// being shut off, or when the agent is reconfiguring itself.
		/// 
		/// </summary>
		/// <param name="feedback">where to report the debug
		/// </param>
		/// <param name="message">text to report with the debug-level notification
		/// </param>
		/// <param name="t">exception to log as a debug
		/// </param>
		public static void  safeReportDebug(IModuleFeedbackChannel feedback, System.String message, System.Exception t)
		{
			try
			{
				if (feedback != null && message != null)
				{
					feedback.debug(message, t);
				}
			}
			catch (ThreadInterruptedException e)
			{
				throw e;
			}
			catch (ThreadAbortException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				//just consuming the exception
			}
		}
	}
}
