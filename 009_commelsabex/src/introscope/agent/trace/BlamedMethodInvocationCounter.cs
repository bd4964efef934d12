/*
 * Invocation counter that also keeps its component on the invocation's blame stack from start to
 * finish and takes blame snapshots from that stack. Start fetches the stack, passing true, before
 * the base count runs, then adds the holder's component.
 */
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.blame;
using Stat = com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.trace {
public sealed class BlamedMethodInvocationCounter : MethodInvocationCounter {

	public BlamedMethodInvocationCounter ( IAgent agent, AttributeListing parameters,  ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject) {
		
	}

	public override void ITracer_startTrace (int tracerIndex, InvocationData data) {
		ComponentTracer tracer = getComponentTracer();
		IBlameStack stack = data.getStack(tracer, true);
		base.ITracer_startTrace(tracerIndex, data);
		InvocationMetricHolder holder = getInvocationMetricHolder(data);
		tracer.addComponent(stack, holder.getComponent(), data);
	}

	protected internal override Stat.BlameStackSnapshot getBlameStackSnapshot (InvocationData data, InvocationMetricHolder holder) {
		ComponentTracer tracer = getComponentTracer();
		IBlameStack stack = data.getStack(tracer, false);
		return tracer.getSnapshot(stack, holder.getComponent());
	}

	public override void ITracer_finishTrace (int tracerIndex, InvocationData data) {
		ComponentTracer tracer = getComponentTracer();
		IBlameStack stack = data.getStack(tracer, false);
		InvocationMetricHolder holder = getInvocationMetricHolder(data);
		// The component is removed before the base finish, the reverse of the order used at start.
		tracer.removeComponent(stack, holder.getComponent());
		base.ITracer_finishTrace(tracerIndex, data);
	}
}
}
