/*
 * Agent service that reports service version 2. When started, it logs the release and build
 * string, localized through the agent's string localizer, as an info message under the web
 * services module's feedback channel.
 */
using com.melsabex.util.feedback;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.install;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util.text;

namespace com.melsabex.powerpack.webservices.@extension.agent.service
{
	public class WSAgentService : IAgentService
	{
		public virtual int IAgentService_getServiceVersion()
		{
			return 2;
		}

		public virtual void IAgentService_startService(IAgent agent, MapGlue map)
		{
			IntroscopeVersion version = new IntroscopeVersion(agent.IAgent_getStringLocalizer());
			string message = version.IVersion_getReleaseAndBuildString(agent.IAgent_getStringLocalizer());
			agent.IAgent_getModuleFeedback().info(WSMUtils.getModule(), message);
		}
	}
}
