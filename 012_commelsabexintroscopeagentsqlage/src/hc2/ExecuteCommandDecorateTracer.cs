/*
 * At trace start, takes the SQL parameters of the executed command from the invocation and stores
 * them under "additionParams". Finishing a trace does nothing.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class ExecuteCommandDecorateTracer : BlamePointTracer
	{

		private readonly IModuleFeedbackChannel logger;

		public ExecuteCommandDecorateTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			logger = agent.IAgent_getModuleFeedback();
			ExecuteCommandUtils.InitConfig(agent);
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			MapGlue sqlParameters = ExecuteCommandUtils.GetSQLParameters(data);
			// An empty map is never stored, so code reading "additionParams" finds either a
			// non-empty map or no entry.
			if (sqlParameters.size() > 0)
			{
				data.put("additionParams", sqlParameters);
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
		}


	}
}
