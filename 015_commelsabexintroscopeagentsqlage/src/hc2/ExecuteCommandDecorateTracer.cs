/*
 * Puts the SQL details of a command call into the invocation data as the call starts, so
 * ExecuteCommandTracer's parameter callback can reuse them instead of computing them again. The
 * constructor runs ExecuteCommandUtils.InitConfig, whose static settings GetSQLParameters reads;
 * finishTrace does nothing.
 */
using System;

using com.melsabex.introscope.agent.sqlagent;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;

using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class ExecuteCommandDecorateTracer : BlamePointTracer
	{
		private readonly IModuleFeedbackChannel logger;

		public ExecuteCommandDecorateTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent,parameters,probe,sampleTracedObject)
		{
			logger = agent.IAgent_getModuleFeedback();
			ExecuteCommandUtils.InitConfig(agent);
		}
		
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            MapGlue sqlParamsMap = ExecuteCommandUtils.GetSQLParameters(data);
			// An empty map is not stored, so for that call the callback computes the map again.
			if(sqlParamsMap.size() > 0)
			{
				data.put("additionParams",sqlParamsMap);
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
		}
	}
}
