/*
 * Registers a periodic heartbeat task that, while the agent runs, logs a start line, asks the
 * agent to write its debug information to the module feedback channel, and logs a finish line.
 * activateDebugMode is the only entry point; it needs an agent whose common heartbeat is
 * available.
 */
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.introscope.agent.debug
{
	public class DebugModeActivator
	{
		public const int kDebugPollInMillis = 10000;
		public const string kDebugModeHeartbeatBehaviorName = "Debug Mode Poller";


		private DebugModeActivator()
		{
		}


		public static void activateDebugMode(IAgent agent)
		{
			// Each call adds a new behavior bound to this agent, under the fixed name and with
			// kDebugPollInMillis as its interval.
			agent.IAgent_getCommonHeartbeat().addBehavior(new DebugModeHeartbeatBehavior(agent), kDebugModeHeartbeatBehaviorName, true, kDebugPollInMillis, false);
		}
	}

	public class DebugModeHeartbeatBehavior : ITimestampedRunnable
	{
		protected internal IAgent fAgent;


		public DebugModeHeartbeatBehavior(IAgent agent)
		{
			fAgent = agent;
		}


		public virtual void ITimestampedRunnable_execute(long nowInMillis)
		{
			IModuleFeedbackChannel feedback = fAgent.IAgent_getModuleFeedback();
			feedback.info("Debug mode poll starting");
			try
			{
				fAgent.IAgent_writeDebugInfo(fAgent.IAgent_getModuleFeedback());
			}
			catch (System.Exception t)
			{
				// The exception is reported instead of rethrown, so the finish line still logs and
				// the heartbeat caller never sees it.
				fAgent.IAgent_safeReportError("Debug mode poll encountered exception", t);
			}
			feedback.info("Debug mode poll finished");
		}
	}
}
