/*
 * Exposes auto-tracing trigger control as a remote agent service. Set, clear and clear-all
 * requests are forwarded to the intelligent instrumentation helper, fetched from the agent's
 * tracer administrator on each call. Each operation returns false without acting when the trigger
 * array is null or no helper exists, logging an info message in the latter case. An update request
 * merges the triggers to clear into a set request after zeroing the elapsed time threshold of
 * metric threshold triggers. A name change listener registers the service under the named agent
 * name when one is set.
 */
using com.melsabex.agent.main;
using com.melsabex.introscope.spec.agent.beans.autotracing;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.util;
using com.melsabex.util.feedback;
using System;

namespace com.melsabex.introscope.agent.beans.autotracing
{
	class AutoTracingTriggerExtServiceBean : AAgentRemoteBean, IAutoTracingTriggerExtService, IMessageService
	{
		internal String fNamedAgentName;	// if not null, then this is actually a named agent
		private String fNamedAgentMetricPrefix;
		
		public virtual bool setAutoTracingTriggers(IAutoTracingTriggerExt[] triggers)
		{
			if (triggers == null)
			{
				return false;
			}

			// Fetched per call rather than cached, so a helper that becomes available later is
			// picked up by the next request.
			IIntelligentInstrumentationTracerHelper tracerHelper = getAgent().IAgent_getTracerAdministrator().getIntelligentInstrumentationService();
			if (tracerHelper == null)
			{
				getAgent().IAgent_getModuleFeedback().info("AutoTracingTriggerServiceBean setAutoTracingTriggers.");
				return false;
			}

			// The metric prefix is passed through unchanged, including when it is null.
			return tracerHelper.setAutoTracingTriggers(triggers, fNamedAgentMetricPrefix);
		}

		public virtual bool clearAutoTracingTriggers(IAutoTracingTriggerExt[] triggers)
		{
			if (triggers == null)
			{
				return false;
			}

			IIntelligentInstrumentationTracerHelper tracerHelper = getAgent().IAgent_getTracerAdministrator().getIntelligentInstrumentationService();
			if (tracerHelper == null)
			{
				getAgent().IAgent_getModuleFeedback().info("AutoTracingTriggerServiceBean clearAutoTracingTriggers.");
				return false;
			}

			return tracerHelper.clearAutoTracingTriggers(triggers, fNamedAgentMetricPrefix);
		}

		public virtual bool clearAllAutoTracingTriggers()
		{
			IIntelligentInstrumentationTracerHelper tracerHelper = getAgent().IAgent_getTracerAdministrator().getIntelligentInstrumentationService();

			if (tracerHelper == null)
			{
				getAgent().IAgent_getModuleFeedback().info("AutoTracingTriggerServiceBean clearAllAutoTracingTriggers.");
				return false;
			}

			return tracerHelper.clearAllAutoTracingTriggers();
		}

		public virtual bool updateAllAutoTraceingTriggers(IAutoTracingTriggerExt[] triggersToSet, IAutoTracingTriggerExt[] triggersToClear)
		{
			// Both arrays must be non-null, because their lengths are read directly.
			int setLength = triggersToSet.Length;
			// Set triggers fill the front and clear triggers follow; with 2 to set and 3 to clear,
			// the merged array has 5 entries and the clear triggers land at indices 2 through 4.
			IAutoTracingTriggerExt[] triggersToSetAndClear = new IAutoTracingTriggerExt[triggersToClear.Length + triggersToSet.Length];

			System.Array.Copy(triggersToSet, 0, triggersToSetAndClear, 0, setLength);

			for (int i = 0; i < triggersToClear.Length; i++)
			{
				// Clear triggers go through the set path, and metric threshold ones carry a zero
				// elapsed time threshold; this changes the caller's trigger objects, and other
				// trigger types pass unchanged.
				if (triggersToClear[i] is AgentMetricThresholdTriggerExt)
				{
					((AgentMetricThresholdTriggerExt) triggersToClear[i]).setElapsedTimeThreshold(0);

				}

				triggersToSetAndClear[setLength + i] = triggersToClear[i];
			}

			return setAutoTracingTriggers(triggersToSetAndClear);
		}
		
		protected internal override System.Type getServiceClass()
		{
			return typeof(IAutoTracingTriggerExtService);
		}
		
		protected internal override INameChangeListener createChangeListener()
		{
			return new AgentBeanNameListenerExtImpl(this, getServiceClass());
		}
		
		//---------------------- activate -----------------------------------------
		public void activate()
		{
			IAgent ia = (IAgent) getBeanDescriptor().getInstanceData();

			IModuleFeedbackChannel fb = ia.IAgent_getModuleFeedback();
			fb.info("AutoTracingTriggerServiceExtBean activated.");
			
			// Logs before delegating to the base activation, whereas passivate delegates first and
			// logs after.
			base.activate();
		}

		//---------- passivate -------------------------------------
		public void passivate()
		{
			base.passivate();
			getAgent().IAgent_getModuleFeedback().info("AutoTracingTriggerServiceExtBean passivated.");
		}
	}

	public class AgentBeanNameListenerExtImpl : AAgentBeanNameListener
	{
		private AutoTracingTriggerExtServiceBean outer;
		
		public AgentBeanNameListenerExtImpl(AAgentRemoteBean obj, System.Type t)
			: base(obj, t)
		{
			outer = (AutoTracingTriggerExtServiceBean)obj;
		}
		
		public override void INameChangeListener_nameChanged(String newName)
		{
			// When a named agent name is set, registration ignores the negotiated name and keeps
			// using it.
			if (outer.fNamedAgentName==null)
				executeOnNameChanged(newName);
			else
				executeOnNameChanged(outer.fNamedAgentName);
		}
	}
}
