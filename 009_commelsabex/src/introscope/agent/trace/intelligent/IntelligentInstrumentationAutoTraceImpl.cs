/*
 * Relays auto-tracing trigger changes to the instance from
 * MelsabexTransactionStructure.getInstance(). setAutoTracingTriggers and clearAutoTracingTriggers
 * walk the triggers in order and turn each AgentMetricThresholdTriggerExt into an entry of a
 * same-length array, prefixing its metric attribute URL when a prefix is given. They hand that
 * array to the structure and return its boolean answer. clearAllAutoTracingTriggers clears every
 * threshold at once. Logging goes through the agent's module feedback under this class's module,
 * and the tracer lookups return null for every probe.
 */
using System;
using com.melsabex.agent.main;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.feedback;
using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.intelligent {

	/**
	 * Implement the IIntelligentInstrumentationTracerHelper interface
	 * that allows the code specified in the Management Modules 
	 * to get references to IIntelligentInstrumentationChangeTransactionInfo
	 * and IIntelligentInstrumentationNewTransaction 
	 * for tracing purposes.
	 */
	internal class IntelligentInstrumentationAutoTraceImpl : com.melsabex.agent.main.IIntelligentInstrumentationTracerHelper {


		/// <summary>
		/// Each trigger method asks this agent for its module feedback afresh for every log check
		/// and message.
		/// </summary>
		private IAgent kAgent;

		private IModuleFeedbackChannel feedback;

		/// <summary>
		/// Module identity under which debug and trace levels are checked and messages are logged.
		/// </summary>
		private com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("com.melsabex.introscope.agent.trace.intelligent.IntelligentInstrumentationAutoTraceImpl");


		public IntelligentInstrumentationAutoTraceImpl(IAgent agent)
		{

			this.kAgent = agent;
			// Dereferences agent at once, so a null agent throws during construction.
			this.feedback = kAgent.IAgent_getModuleFeedback();
		}



		public Boolean setAutoTracingTriggers(com.melsabex.introscope.spec.agent.beans.autotracing.IAutoTracingTriggerExt[] triggers, String metricPrefix) {

			if (kAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule)) {
				kAgent.IAgent_getModuleFeedback().debug(kModule, "Setting auto tracing triggers.");

				// Trace lines appear only when debug is also enabled, since this check sits inside
				// the debug branch; each line reads as "[0]: " followed by the trigger's text.
				if (kAgent.IAgent_getModuleFeedback().isTraceEnabled(kModule)) {
					for (var i = 0; i < triggers.Length; i++) {
						kAgent.IAgent_getModuleFeedback().trace(kModule, "[" + i.ToString() + "]: " + triggers[i]);
					}
				}
			}            
			bool returnVal = false;
			// Only the first element's type selects the threshold path. A null array throws on
			// Length, and an empty array or a first element of another type skips to the failure
			// log and returns false.
			if (triggers.Length > 0 && triggers[0] is com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt) {
				com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt[] sortedTriggers = new com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt[triggers.Length];

				for (int i = 0; i < triggers.Length; i++) {
					com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt tempTrigger = null;
					// Later elements of another type are kept as null at their positions, so
					// [threshold, other] becomes [threshold, null].
					if (triggers[i] is com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt) {
						tempTrigger = (com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt)triggers[i];

						// With a prefix, a new trigger is built and the input is left alone:
						// prefix "P|" and attribute URL "X" give key "P|X", with the same
						// attribute type and elapsed-time threshold. A null prefix passes the
						// original object through.
						if (metricPrefix != null) {
							tempTrigger = new com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt(
								new com.melsabex.introscope.spec.metric.AgentMetric.AgentMetricKey(
									metricPrefix + tempTrigger.getMetricKey().getAttributeURL(), 
									tempTrigger.getMetricKey().getAttributeType()), 
								tempTrigger.getElapsedTimeThreshold()
								);
						}

					}

					sortedTriggers[i] = tempTrigger;
				}

				// The structure's answer is returned as is, and this path logs no failure even
				// when that answer is false.
				returnVal = MelsabexTransactionStructure.getInstance().setElapsedTimeAutoTracingThresholds(sortedTriggers);
				return returnVal;
			}

			if (kAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule)) {
				kAgent.IAgent_getModuleFeedback().debug(kModule, "Failed to set auto tracing triggers.");
			}

			return returnVal;
		}



		public Boolean clearAutoTracingTriggers(com.melsabex.introscope.spec.agent.beans.autotracing.IAutoTracingTriggerExt[] triggers, String metricPrefix) {

			if (kAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule)) {
				kAgent.IAgent_getModuleFeedback().debug(kModule, "Clearing auto tracing triggers.");

				if (kAgent.IAgent_getModuleFeedback().isTraceEnabled(kModule)) {
					for (var i = 0; i < triggers.Length; i++) {
						kAgent.IAgent_getModuleFeedback().trace(kModule, "[" + i.ToString() + "]: " + triggers[i]);
					}
				}
			}

			// Starts true, unlike in setAutoTracingTriggers, so an empty array or a non-threshold
			// first element reports a successful clear without touching the structure.
			bool returnVal = true;
			if (triggers.Length > 0 && triggers[0] is com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt) {
				com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt[] sortedTriggers = new com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt[triggers.Length];

				for (int i = 0; i < triggers.Length; i++) {
					com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt tempTrigger = null;
					if (triggers[i] is com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt) {
						tempTrigger = (com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt)triggers[i];

						// Rebuilt with the same prefix rule as in setAutoTracingTriggers, so the
						// keys match those set with the same prefix.
						if (metricPrefix != null) {
							tempTrigger = new com.melsabex.introscope.spec.agent.beans.autotracing.AgentMetricThresholdTriggerExt(
								new com.melsabex.introscope.spec.metric.AgentMetric.AgentMetricKey(
									metricPrefix + tempTrigger.getMetricKey().getAttributeURL(), 
									tempTrigger.getMetricKey().getAttributeType()), 
								tempTrigger.getElapsedTimeThreshold()
								);
						}

					}

					sortedTriggers[i] = tempTrigger;
				}

				returnVal = MelsabexTransactionStructure.getInstance().clearElapsedTimeAutoTracingThresholds(sortedTriggers);
				// Here, unlike in setAutoTracingTriggers, a false result from the structure is
				// logged at debug level.
				if (!returnVal && kAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule)) {
					kAgent.IAgent_getModuleFeedback().debug(kModule, "Failed to clear auto tracing triggers.");
				}
			}

			return returnVal;
		}



		public Boolean  clearAllAutoTracingTriggers() {

			if (kAgent.IAgent_getModuleFeedback().isDebugEnabled(kModule)) {
				kAgent.IAgent_getModuleFeedback().debug(kModule, "Clearing all auto tracing triggers.");
			}

			// Clears every elapsed-time threshold and reports true without checking any result.
			MelsabexTransactionStructure.getInstance().clearAllElapsedTimeAutoTracingThresholds();

			return true;
		}




		public IMethodTracer getIntelligentInstrumentationTracer(int probeHashCode,
													 String probeClassName,
													 String probeMethodName,
													 String probeMethodDescriptor,
													 Object tracedObject,
													 String tracerEncoding,
													 Boolean fromAgentShim,
													 IParameterizedMethodTracer invocationData)
		{
			// Returns null for every probe, whether reached from the agent shim or not, and with
			// or without invocation data.
			return null;
		}

		public IMethodTracer getIntelligentInstrumentationTracer(IMethodTracer invocationData)
		{
			return null;
		}

		public IMethodTracer getIntelligentInstrumentationTracerForIntelligentShim(int probeHashCode,
																	   String probeClassName,
																	   String probeMethodName,
																	   String probeMethodDescriptor)
		{
			// The intelligent-shim overloads also return null, with or without the class, method
			// and descriptor names.
			return null;
		}

		public IMethodTracer getIntelligentInstrumentationTracerForIntelligentShim(int probeHashCode)
		{
			return null;
		}

		/// <summary>
		/// Gives no probe information either, since this helper keeps no intelligent probes.
		/// </summary>
		public string[] getIntelligentInstrumentationInfoForSequentialHashCode(int probeHashCode)
		{
			return null;
		}
    }
}
