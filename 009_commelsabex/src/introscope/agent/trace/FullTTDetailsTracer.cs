/*
 * On each start, pushes a component named by the formatted resource onto the invocation's blame
 * stack, together with a ParameterDumper built from the agent and the invocation data. On finish
 * it removes that same component, so start and finish must be paired on the same InvocationData.
 */
using ComponentTracer = com.melsabex.introscope.agent.blame.ComponentTracer;
using IBlameStack = com.melsabex.introscope.agent.blame.IBlameStack;

namespace com.melsabex.introscope.agent.trace
{
	public class FullTTDetailsTracer : ASingleInstanceTracerFactory
	{
		public FullTTDetailsTracer(IAgent agent, com.melsabex.util.properties.AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			ComponentTracer ct = getComponentTracer();
			// Start passes true to getStack and finish passes false; the stack found at finish
			// must be the one pushed here.
			IBlameStack stack = data.getStack (ct, true);
			ct.addComponent (stack, getFormattedResource(), new ParameterDumper(getAgent(), data));
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			ComponentTracer ct = getComponentTracer();
			IBlameStack stack = data.getStack (ct, false);
			// Removal uses the same formatted resource name as the push on start.
			ct.removeComponent(stack, getFormattedResource());
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			// Reentrancy is tracked at method-name level for this tracer.
			return ReentrancyLevel.kMethodName;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
	}
}
