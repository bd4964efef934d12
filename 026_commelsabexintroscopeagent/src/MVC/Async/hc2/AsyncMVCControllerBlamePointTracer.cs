namespace com.melsabex.introscope.agent.MVC.Async.hc2 {
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.introscope.agent.common.util;
	using com.melsabex.introscope.agent.trace;
	using com.melsabex.introscope.agent.trace.asp.hc2;
	using com.melsabex.introscope.agent.trace.cas;
	using com.melsabex.introscope.agent.trace.common;
	using com.melsabex.introscope.agent.trace.@async;
	using com.melsabex.introscope.agent.trace.@async.hc2;
	using com.melsabex.introscope.agent.trace.hc2;
	using com.melsabex.introscope.agent.trace.utils;
	using com.melsabex.introscope.spec.metric;
	using com.melsabex.util;
	using com.melsabex.util.feedback;
	using com.melsabex.util.properties;
	using System;
	using System.Collections.Concurrent;
	using Helper = com.melsabex.introscope.agent.common.util.Helper;

	/// <summary>
	/// This class extends BlamePointTracer to produce metrics to identify resource consumption in Asynchronous MVC Controller Action methods.
	/// </summary>
	internal class AsyncMVCControllerBlamePointTracer : AsyncStateMachineBlamePointTracer {

		/// <summary>
		/// Read from the agent properties at construction, defaulting to false.
		/// </summary>
		private bool ShouldCreateActionMetrics = false;

		public AsyncMVCControllerBlamePointTracer(IAgent agent, AttributeListing parameters, com.melsabex.introscope.agent.trace.ProbeIdentification
	probe, object sampleTracedObject) :
			base(agent, parameters, probe, sampleTracedObject) {
			ShouldCreateActionMetrics = agent.IAgent_getIndexedProperties().safeGetBooleanProperty(Helper.KActionEnabledPropertyKey, false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
		}

		/// <summary>	Query if this object should create metrics. This is the configuration time flag to determine whether this probe should create blame technology
		/// metrics or simply act as a pass through.
		/// This method can be overridden for performance reasons. </summary>
		/// <returns>	true if we should create metrics, and false if not. </returns>
		protected override bool ShouldCreateMetrics() {
			return base.ShouldCreateMetrics() || ShouldCreateActionMetrics;
		}
	}
}
