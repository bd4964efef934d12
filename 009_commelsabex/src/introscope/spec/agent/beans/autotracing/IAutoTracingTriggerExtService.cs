/*
 * Internal message service that sets or clears arrays of auto-tracing triggers, clears all of
 * them, or sets and clears two arrays in one call.
 */
using com.melsabex.introscope.spec.agent.beans.autotracing;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.introscope.spec.agent.beans.autotracing
{
	internal interface IAutoTracingTriggerExtService : IMessageService
	{
		bool setAutoTracingTriggers(IAutoTracingTriggerExt[] triggers);
		bool clearAutoTracingTriggers(IAutoTracingTriggerExt[] triggers);
		bool clearAllAutoTracingTriggers();
		bool updateAllAutoTraceingTriggers(IAutoTracingTriggerExt[] triggersToSet, IAutoTracingTriggerExt[] triggersToClear);
	}
}
