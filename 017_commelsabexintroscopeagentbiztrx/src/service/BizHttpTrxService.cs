/*
 * An agent service whose start hook ignores the agent and the parameters, so its only behavior is
 * reporting service version 2.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.service;

using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.biztrxhttp.utilities;
using com.melsabex.util.text;
using com.melsabex.util.resource;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.introscope.agent.biztrxhttp.definition;

namespace com.melsabex.introscope.agent.biztrxhttp.service
{
	/// <summary>
	/// Implementing IAgentService lets the agent start this service with a parameter map and ask
	/// for its version.
	/// </summary>
	public class BizHttpTrxService : IAgentService
	{
		private IModuleFeedbackChannel fLogger;
		private IStringLocalizer fLocalizer;
			
		public virtual void  IAgentService_startService(IAgent agent, MapGlue parameters)
		{
		}

		public virtual int IAgentService_getServiceVersion()
		{
			return 2;
		}
	}
}
