/*
 * Blame point tracer that can be limited to calls made while an anchor exists for a given calling
 * class and method. The constructor marks the tracer conditional only when both the calling-class
 * and calling-method parameters are present. When either is missing, start and finish behave
 * exactly like the base tracer. When the tracer is conditional, each start and finish reads both
 * parameters again and delegates to the base only if ConditionalAnchorTracer reports an anchor for
 * that pair.
 */
using com.melsabex.util;
using IBlameStack = com.melsabex.introscope.agent.blame.IBlameStack;
using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;
using IDynamicInstrumentationTracerConstants = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.IDynamicInstrumentationTracerConstants_Fields;

namespace com.melsabex.introscope.agent.trace
{
	public class ConditionalBlamePointTracer : BlamePointTracer
	{
		public ConditionalBlamePointTracer(IAgent agent, com.melsabex.util.properties.AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			string className = getParameter(IDynamicInstrumentationTracerConstants.kCallingClassAttribute);
			string methodName = getParameter(IDynamicInstrumentationTracerConstants.kCallingMethodAttribute);

			// If either parameter is null, fIsConditional stays false and the anchor is never
			// consulted.
			if (className != null && methodName != null)
			{
				fIsConditional = true;
			}
		} //ConditionalBlamePointTracer

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			if (!fIsConditional)
			{
				base.ITracer_startTrace(tracerIndex, data);
				return;
			}

			string className = getParameter(IDynamicInstrumentationTracerConstants.kCallingClassAttribute);
			string methodName = getParameter(IDynamicInstrumentationTracerConstants.kCallingMethodAttribute);

			// Without an anchor the start is skipped entirely, so nothing is recorded for this
			// call.
			if (ConditionalAnchorTracer.existsAnchor(className, methodName))
			{
				base.ITracer_startTrace(tracerIndex, data);
			}
		} //ITracer_startTrace


		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (!fIsConditional)
			{
				base.ITracer_finishTrace(tracerIndex, data);
				return;
			}

			string className = getParameter(IDynamicInstrumentationTracerConstants.kCallingClassAttribute);
			string methodName = getParameter(IDynamicInstrumentationTracerConstants.kCallingMethodAttribute);

			// The anchor is checked again here rather than remembered from start, so the base
			// finish runs only if the anchor exists at finish time.
			if (ConditionalAnchorTracer.existsAnchor(className, methodName))
			{
				base.ITracer_finishTrace(tracerIndex, data);
			}
		} //ITracer_finishTrace

		//----------------------- Code that fills-in the blanks
		private bool fIsConditional;
	} //ConditionalBlamePointTracer
}
