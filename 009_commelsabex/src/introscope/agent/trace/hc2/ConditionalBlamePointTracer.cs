/*
 * Passes start and finish tracing to the base blame point tracer, but when both a calling class
 * and a calling method parameter are configured, a call reaches the base only while
 * ConditionalAnchorTracer.existsAnchor returns true for that pair. The conditional flag is set
 * once in the constructor from the same two parameters that each call reads again.
 */
using System;

using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
	
	public class ConditionalBlamePointTracer:BlamePointTracer
	{

		public ConditionalBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
		{
			System.String callingClass = getParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingClassAttribute);
			System.String callingMethod = getParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingMethodAttribute);
			// Both parameters must be present; if either is missing the flag stays false and every
			// call goes straight to the base.
			if ((callingClass != null) && (callingMethod != null))
			{
				fIsConditional = true;
			}
		}
		
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			
			if (!fIsConditional)
			{
				base.ITracer_startTrace(tracerIndex, data);
				return ;
			}
			
			System.String callingClass = getParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingClassAttribute);
			System.String callingMethod = getParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingMethodAttribute);
			// Start and finish each check the anchor on their own, so the base receives a finish
			// only if the anchor exists when the finish happens.
			if (ConditionalAnchorTracer.existsAnchor(callingClass, callingMethod))
			{
				base.ITracer_startTrace(tracerIndex, data);
			}
		}
		
		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			
			if (!fIsConditional)
			{
				base.ITracer_finishTrace(tracerIndex, data);
				return ;
			}
			
			System.String callingClass = getParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingClassAttribute);
			System.String callingMethod = getParameter(IDynamicInstrumentationTracerConstants_Fields.kCallingMethodAttribute);
			if (ConditionalAnchorTracer.existsAnchor(callingClass, callingMethod))
			{
				base.ITracer_finishTrace(tracerIndex, data);
			}
		}
		
		private bool fIsConditional = false;
	}
}
