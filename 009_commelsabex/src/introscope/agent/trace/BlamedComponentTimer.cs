/*
 * Blame timer that supplies its metric labels for invocation rate, average invocation time and
 * concurrent invocations; the shorter constructor turns concurrency tracing off, and the timing
 * itself is done by the base class.
 */
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;

namespace com.melsabex.introscope.agent.trace {
public class BlamedComponentTimer : ABlameTimer {

	public BlamedComponentTimer ( IAgent agent, AttributeListing parameters,  ProbeIdentification probe, object sampleTracedObject) : this(agent, parameters, probe, sampleTracedObject, false) {
		
	}

	public BlamedComponentTimer ( IAgent agent, AttributeListing parameters,  ProbeIdentification probe, object sampleTracedObject, bool traceConcurrency) : base(agent, parameters, probe, sampleTracedObject, traceConcurrency) {
	}

	protected internal override string getRateString () {
		return "Method Invocations Per Second";
	}

	protected internal override string getAverageString () {
		return "Average Method Invocation Time (ms)";
	}

	protected internal override string getCountString () {
		return "Concurrent Method Invocations";
	}

}
}
