/*
 * Decorates response cookies for browser correlation. Each start first makes sure BAInfoTracer's
 * shared state is initialized and records the wall-clock start time if none is stored yet. It then
 * picks a cookie path by probe method: ProcessRequest goes through the Web Forms decoration. Any
 * other method uses the Web API/MVC decoration, unless the action is marked async and the probe's
 * async parameter is false. finishTrace does nothing, and the tracer never reports itself shut
 * off.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Security.Cryptography;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.server;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.utils;
using com.melsabex.introscope.agent.common.util;

namespace com.melsabex.introscope.agent.trace.asp.hc2 {
	public class BRTMCorrelationTracer : ASingleInstanceTracerFactory, ITracer {
		private static readonly bool kLogHttpProperties = true;

		private static Module sModule = new Module("BRTMCorrelationTracer");

		private ReentrancyLevel fReentrancyLevel;
		private readonly IAgent agent;

		private IndexedProperties fProps = null;

		private bool IsAsync = false;

		private static IConfigurationListener sUrlConfigListener = null;

		public BRTMCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
		                             object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject) {
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);

			this.agent = agent;

			fProps = agent.IAgent_getIndexedProperties();

			// Comes from the probe's "async" parameter and defaults to false; when it is true, the
			// Web API decoration runs even for actions marked async.
			IsAsync = calculateBooleanParameter("async", false);
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data) {
			if (!BAInfoTracer.g_initialized) {
				BAInfoTracer.Init(this.agent);
			}

			// -1 means no wall-clock start has been stored yet, so a value stored earlier in the
			// same invocation is kept.
			if (data.getWallClockStartTime() == -1) data.storeWallClockStartTime();

		    string methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();

            if (methodName.Equals("ProcessRequest")) //Webform
            {
                CookieUtils.decorateResponseCookiesForAspx(agent, data); //use asp.net way for Asp.net
				
            }else
                if (IsAsync || !IsActionAsync(data))
                {
                    CookieUtils.decorateResponseCookiesForWebAPI(agent, data); //for webapi ,we need to track MVC way
                }
        }

        private  bool IsActionAsync(InvocationData data)
        {
            // The flag is stored as a string; only an exact "True" (bool.TrueString) counts, so a
            // missing or different value means the action is treated as not async.
            var isAsync = data.get_Renamed(KAgentConstants.MVCActionAsyncKey) as string;
            if (isAsync != null && isAsync.Equals(bool.TrueString))
            {
                return true;
            }

            return false;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel() {
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff() {
			return false;
		}
	}
}
