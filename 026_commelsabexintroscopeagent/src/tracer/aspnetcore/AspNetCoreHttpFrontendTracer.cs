/*
 * Front-end tracer for ASP.NET Core requests, reached through two interfaces. Through
 * ICommonTracer the start copies path, method, host and port from the HttpContext in the first
 * call parameter into the trace message. Through ITracer the start attaches the request and a map
 * of URL and query to the invocation data and marks it as holding a front-end tracer, then runs
 * the base tracer's start. As a common tracer factory it hands out this same instance for every
 * allocation and does nothing on release.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.properties;
using Microsoft.AspNetCore.Http;
using FrontendTracer = com.melsabex.introscope.agent.trace.hc2.FrontendTracer;

namespace com.melsabex.introscope.agent.tracer.aspnetcore
{

    public class AspNetCoreHttpFrontendTracer : FrontendTracer, ITracer, ICommonTracer, ICommonTracerFactory
    {
        public AspNetCoreHttpFrontendTracer( IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject  )
            : base( agent, parameters, probe, sampleTracedObject )
        {
        }

        #region ICommonTracer
        public void ICommonTracer_startTrace(ICallData callData, ITraceMessage m)
        {
            var p = callData.GetParam(0);
            var httpContext = p as HttpContext;

            // A first parameter that is not an HttpContext leaves the message without request data.
            if (httpContext == null)
            {
                return;
            }
            var request = httpContext.Request;
            var httpMethod = request.Method;
            var host = request.Host;
            // A host without an explicit port is reported as 80. Example: host localhost:5001
            // gives 5001, while plain localhost gives 80.
            var hostPort = ((host.Port ?? 80).ToString() ?? "");

            m.SetParam("url", request.Path.Value);
            m.SetParam("httpMethod", httpMethod);
            m.SetParam("hostName", host.Host);
            m.SetParam("hostPort", hostPort ?? "");
        }

        public void ICommonTracer_finishTrace(ICallData tracer, ITraceMessage m)
        {
        }

        #endregion // ICommonTracer

        #region ITracer
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            base.ITracer_finishTrace(tracerIndex, data);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            var p = data.getInvocationParameterAsObject(0);

            var httpContext = p as HttpContext;
            if (httpContext != null)
            {
                var request = httpContext.Request;
                if (request != null)
                {
                    var method = request.Method; //  "GET"
                    var host = request.Host; // "localhost:5001"
                    var hostPort = (host.Port.ToString() ?? "") == null ? 80 : host.Port;
                    
                    HashMapGlue parameters = new HashMapGlue();
                    parameters.put("URL", request.Path.Value);
                    // QueryString.Value keeps its leading question mark, for example ?id=3.
                    parameters.put("URL Query", request.QueryString.Value);
                    data.setASPSupport(request, parameters);
                    data.setContainsFrontendTracer(true);
                }
            }

            // Runs whether or not an HttpContext with a request was found, and only after any
            // request data has been attached.
            base.ITracer_startTrace(tracerIndex, data);
        }
        #endregion // ITracer
        
        #region ICommonTracerFactory

        public ICommonTracer ICommonTracerFactory_allocateTracer(int tracerIndex, ITraceMessage message)
        {
            // Every allocation returns this same instance, and release below does nothing.
            return this;
        }

        public void ICommonTracerFactory_releaseTracer(int tracerIndex, ICommonTracer tracer)
        {
        }

        public AttributeListing ICommonTracerFactory_Parameters { get; set; }

        #endregion // ICommonTracerFactory

        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }
    }
}
