/*
 * Lets only one web-service invocation per flagged thread reach the base blame-point logic. When
 * the thread flag set by ASMXProbeInsertionTracer is true, startTrace marks the invocation data
 * with SHOULD_TRACE, delegates to the base and clears the flag. finishTrace delegates only for
 * data carrying that mark, which keeps each start paired with its finish.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.powerpack.webservices.dotnet;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace
{
	public class ASMXWebServiceBlamePointTracer : WebServiceBlamePointTracer
	{
		private IModuleFeedbackChannel logger;

		/// <summary>
		/// Key in InvocationData that marks an invocation whose start reached the base tracer.
		/// </summary>
		private string kShouldTrace = "SHOULD_TRACE";


		public ASMXWebServiceBlamePointTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, Object sample)
			: base(agent, attributeListing, probeIdentification, sample)
		{
			logger = agent.IAgent_getModuleFeedback();
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			if (logger != null && logger.isDebugEnabled())
			{
				logger.debug("ASMXWebServiceBlamePointTracer:ITracer_startTrace");
			}
			bool isWebServiceInvocation = WSMThreadLocal.getIsWebServiceFromCurrentThreadContext();
			if (isWebServiceInvocation)
			{
				data.put(kShouldTrace, isWebServiceInvocation);
				base.ITracer_startTrace(tracerIndex, data);
				//every other web service probe should ignore
				WSMThreadLocal.insertIsWebServiceIntoThreadContext(!isWebServiceInvocation);
			}
			else
			{
				// Once the thread flag is cleared, an invocation is traced only if its own data
				// already holds the mark.
				if (data.get_Renamed(kShouldTrace) != null && 
					(((bool)data.get_Renamed(kShouldTrace)) == true))
				{
					base.ITracer_startTrace(tracerIndex, data);
				}
			}
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (logger != null && logger.isDebugEnabled())
			{
				logger.debug("ASMXWebServiceBlamePointTracer:ITracer_finishTrace");
			}
			if (data.get_Renamed(kShouldTrace) != null && 
				(((bool)data.get_Renamed(kShouldTrace)) == true))
			{
				base.ITracer_finishTrace(tracerIndex, data);
			}
		}
	}
}
