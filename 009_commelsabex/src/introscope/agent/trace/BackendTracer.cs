/*
 * Traces calls out to a backend. At start it formats the component name from the invocation,
 * prefixes it with the backends category, stores it in the invocation data at the tracer's index
 * and starts a blame point trace. At finish it reads the stored name back, ends the component
 * boundary and finishes the blame point trace. While the component is on the blame stack it is
 * also recorded as the stack's backend. Its metric accumulators come from the backend variants of
 * the data accumulator factory.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.properties;

using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.server;

namespace com.melsabex.introscope.agent.trace {
public class BackendTracer : BlamePointTracer {

	private static readonly string kBackendsCategoryPrefix = "Backends" + KESESpecifierConstants.kResourceSeparatorString;

	public BackendTracer ( IAgent agent, AttributeListing parameters,  ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject) {}

	public override void ITracer_startTrace (int tracerIndex, InvocationData data) {
		string component = getComponentName(data);
		// Stored so that the finish step uses exactly the name computed at start.
		data.setComponentNameAt(component, tracerIndex);
		doStartBackendTrace(tracerIndex, data, component)
		      ;
	}

	protected internal virtual void doStartBackendTrace ( int tracerIndex, InvocationData data,  string component) {
		doStartBlamePointTrace(tracerIndex, data, component);
	}

	protected internal override void addComponentToBlameStack ( string component, InvocationData data) {
		ComponentTracer tracer = getComponentTracer();
		// The base push runs first, so the backend is set on a stack that already holds the
		// component.
		base.addComponentToBlameStack(component, data);
		IBlameStack stack = data.getStack(tracer, true);
		tracer.setBackend(stack, component);
	}

	public override void ITracer_finishTrace (int tracerIndex, InvocationData data) {
		string component = data.getComponentNameAt(tracerIndex);
		// The component boundary is closed before the blame point finish runs.
		getComponentTracer().endBoundaryPopped(component);
		doFinishBlamePointTrace(tracerIndex, data, component);
	}

	public override bool ITracerFactory_isShutoff () {
		return false;
	}

	/// <summary>
	/// Reentrancy is fixed per instance here rather than read from the parameters.
	/// </summary>
	public override ReentrancyLevel ITracerFactory_getReentrancyLevel () {
		return ReentrancyLevel.kInstance;
	}

	protected internal override string getComponentName ( InvocationData data) {
		// Format resource name runtime
		string resource = formatParameterizedName(data);
		// Any name that already starts with "Backends" is kept as is; otherwise, for example, "Db"
		// becomes "Backends" plus the resource separator plus "Db".
		if (!resource.StartsWith("Backends")) {
		    resource = kBackendsCategoryPrefix + resource;
		}
		return resource;
	}

	public virtual IIntegerAverageDataAccumulator getResponseTimeAccumulator(string name) {
		return getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(name);
	}

	public virtual ILongIntervalCounterDataAccumulator getPerIntervalAccumulator(string name) {
		return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(name);
	}

	protected internal override IIntegerAggregatingDataAccumulator createTimerDataAccumulator ( string formattedMetricName) {
		return getDataAccumulatorFactory().safeGetBackendIntegerAverageDataAccumulator(formattedMetricName);
	}
	
	protected internal override ILongIntervalCounterDataAccumulator createPerIntervalDataAccumulator ( string formattedMetricName) {
		return getDataAccumulatorFactory().safeGetBackendLongIntervalCounterDataAccumulator(formattedMetricName);
	}

	protected internal override IIntegerFluctuatingCounterDataAccumulator createConcurrentInvocationDataAccumulator ( string formattedMetricName) {
		return getDataAccumulatorFactory().safeGetBackendIntegerFluctuatingCounterDataAccumulator(formattedMetricName);
	}
	
	/// <summary>
	/// Errors use the same backend interval counter kind as the per-interval count; the two are
	/// told apart only by the metric name passed in.
	/// </summary>
	protected internal override ILongIntervalCounterDataAccumulator createErrorsDataAccumulator ( string formattedMetricName) {
		return getDataAccumulatorFactory().safeGetBackendLongIntervalCounterDataAccumulator(formattedMetricName);
	}
	
	protected internal override IIntegerFluctuatingCounterDataAccumulator createStallsDataAccumulator ( string formattedMetricName) {
		return getDataAccumulatorFactory().safeGetBackendIntegerAggregatingFluctuatingCounterDataAccumulator(formattedMetricName);
	}
	
}
}
