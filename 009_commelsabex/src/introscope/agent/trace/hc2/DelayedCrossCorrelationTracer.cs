/*
 * A tracer that does no timing of its own: at start it only asks the invocation data to submit
 * itself for late cross-correlation notification, and finish does nothing.
 */
using System;

using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
	
	public class DelayedCrossCorrelationTracer:ASingleInstanceTracerFactory
	{
		
		public DelayedCrossCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			data.submitForLateCrossCorrelationNotification();
		}
		
		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
		}
		
		/// <summary>
		/// It reports no reentrancy level and never reports itself as shut off.
		/// </summary>
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}
		
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
	}
}
