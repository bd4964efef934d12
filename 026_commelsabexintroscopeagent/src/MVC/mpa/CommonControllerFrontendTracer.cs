/*
 * Attaches a controller facade to each trace message when a traced call starts, and does nothing
 * when it finishes. The factory returns this same instance for every tracer index and its release
 * does nothing, so one object serves all calls. It keeps no per-call state, only the agent.
 */
namespace com.melsabex.introscope.agent.MVC.mpa {
	using com.melsabex.introscope.agent.trace;
	using com.melsabex.introscope.agent.trace.asp;
	using com.melsabex.introscope.agent.trace.asp.hc2;
	using com.melsabex.introscope.agent.trace.cas;
	using com.melsabex.introscope.agent.trace.common;
	using com.melsabex.introscope.agent.trace.facade;
	using com.melsabex.introscope.agent.trace.hc2;
	using com.melsabex.introscope.agent.trace.utils;
	using com.melsabex.introscope.spec.metric;
	using com.melsabex.util;
	using com.melsabex.util.feedback;
	using com.melsabex.util.properties;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using System.Web;

	public class CommonControllerFrontendTracer : ICommonTracer, ICommonTracerFactory {
		private IAgent fAgent;
		public CommonControllerFrontendTracer(IAgent agent) {
			fAgent = agent;
		}

		public void ICommonTracer_startTrace(ICallData callData, ITraceMessage m) {
			// The invocation object is the controller whose route data and request the facade
			// reads later.
			object controller = callData.InvocationObject;
			AspNetControllerFacade facade = new AspNetControllerFacade(controller);
			m.SetFacade(facade);
		}

		public void ICommonTracer_finishTrace(ICallData callData, ITraceMessage m) {
		}

		public ICommonTracer ICommonTracerFactory_allocateTracer(int tracerIndex, ITraceMessage message) {
			return this;
		}

		public void ICommonTracerFactory_releaseTracer(int tracerIndex, ICommonTracer tracer) {
		}

		public AttributeListing ICommonTracerFactory_Parameters {
			get;
			set;
		}
	}

}
