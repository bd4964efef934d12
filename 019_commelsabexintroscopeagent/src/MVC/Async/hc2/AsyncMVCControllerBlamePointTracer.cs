/*
 * Extends the async state-machine blame-point tracer so that its metrics are also created when the
 * agent property named by Helper.KActionEnabledPropertyKey is true.
 */
using System.Runtime.Remoting.Messaging;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace.hotspot;
using com.melsabex.introscope.agent.trace.async.hc2;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace com.melsabex.introscope.agent.MVC.Async.hc2 {
	internal class AsyncMVCControllerBlamePointTracer : AsyncStateMachineBlamePointTracer 
	{
		bool ShouldCreateActionMetrics;
		public AsyncMVCControllerBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : 
		base(agent, parameters, probe, sampleTracedObject)
		{
			// Read once at construction from the agent's indexed properties. It defaults to false
			// when the property is missing or unreadable.
			ShouldCreateActionMetrics = agent.IAgent_getIndexedProperties().safeGetBooleanProperty(Helper.KActionEnabledPropertyKey, false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
	    }

		protected override bool ShouldCreateMetrics()
		{
			// The OR means that either the base rule or the action property turns metric creation
			// on. The base class uses this result to gate building metrics in
			// constructTransactionElementBtc.
			return (base.ShouldCreateMetrics() || ShouldCreateActionMetrics);
		}
	}
}
