/*
 * The blamed component timer with concurrency tracing switched on.
 */
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace {
public sealed class BlamedConcurrentComponentTimer : BlamedComponentTimer {

	public BlamedConcurrentComponentTimer ( IAgent agent, AttributeListing parameters,  ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject, true) {
		
	}

}
}
