/*
 * Starts debug mode during service startup only when the agent profile turns it on. Nothing is
 * registered when the flag is false, and a failure during activation is reported rather than
 * allowed to stop the service.
 */
using com.melsabex.introscope.agent.service;

namespace com.melsabex.introscope.agent.debug
{
	public sealed class DebugService : ASimpleService
	{
		public DebugService() : base("Debug")
		{
		}


		protected internal override void doStartService(IAgent agent, com.melsabex.dotnetglue.java.util.MapGlue properties)
		{
			com.melsabex.util.properties.IndexedProperties agentProperties = agent.IAgent_getIndexedProperties();
			com.melsabex.wilyassert.Assertion.melsabexAssert(agentProperties != null);
			// Only this agent property decides activation; the properties map passed to
			// doStartService is not read.
			bool activateDebug = agentProperties.getBooleanProperty("introscope.agent.debug.activate");
			if (activateDebug)
			{
				try
				{
					agent.IAgent_getModuleFeedback().info("Activating debug mode");
					DebugModeActivator.activateDebugMode(agent);
					agent.IAgent_getModuleFeedback().info("Debug mode activated");
				}
				catch (System.Exception t)
				{
					// Reporting here keeps a heartbeat registration failure from escaping
					// doStartService.
					agent.IAgent_safeReportError("Failed to activate debug mode", t);
				}
			}
		}
	}
}
