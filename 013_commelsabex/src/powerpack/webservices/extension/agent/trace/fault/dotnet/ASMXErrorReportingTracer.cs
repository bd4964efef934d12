/*
 * Applies the same one-shot gate as ASMXWebServiceBlamePointTracer, here in front of
 * ErrorReportingTracer. The thread flag set at probe insertion admits one invocation, which is
 * marked with SHOULD_TRACE in its data. Its finish, and any start whose data is already marked,
 * then reach the base. Both tracers read and clear the same thread flag, so whichever starts first
 * on a thread takes it and the other sees false.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.powerpack.webservices.dotnet;


namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet
{
	public class ASMXErrorReportingTracer : ErrorReportingTracer
	{
		private IModuleFeedbackChannel logger;

		private string kShouldTrace = "SHOULD_TRACE";


		public ASMXErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
			logger = agent.IAgent_getModuleFeedback();
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			if (logger != null && logger.isDebugEnabled())
			{
				logger.debug("ASMXErrorReportingTracer:ITracer_startTrace");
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
				if (data.get_Renamed(kShouldTrace) != null && 
					(((bool)data.get_Renamed(kShouldTrace)) == true))
				{
					base.ITracer_startTrace(tracerIndex, data);
				}
			}
		}

		protected override IDataAccumulator createDataAccumulator(string formattedMetricName)
		{
			// Keeps the base's long-interval counter accumulator.
			return base.createDataAccumulator(formattedMetricName);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (logger != null && logger.isDebugEnabled())
			{
				logger.debug("ASMXErrorReportingTracer:ITracer_finishTrace");
			}

			// Without the mark the base finish is skipped, so neither the error counter nor the
			// blame-stack pop runs for an untraced start.
			if (data.get_Renamed(kShouldTrace) != null && 
				(((bool)data.get_Renamed(kShouldTrace)) == true))
			{
				
				base.ITracer_finishTrace(tracerIndex, data);
			}
		}
	}
}
