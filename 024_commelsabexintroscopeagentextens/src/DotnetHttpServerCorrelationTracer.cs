/*
 * Picks up the CorID correlation header on incoming ASP.NET requests. startTrace pulls an
 * HttpContext out of the first invocation parameter through GetHttpContext, which accepts either
 * an HttpContext or an object holding one in a field named _context. A non-empty header seeds a
 * CorrelationId from its value and then hands the invocation to AsyncLocalHelper with the shared
 * module. Otherwise a new CorrelationId is created, and finishTrace does nothing.
 */
using System;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.util.container;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.agent.transactiontrace;
using System.Web;
using System.Reflection;
using com.melsabex.introscope.agent.util;

namespace com.melsabex.introscope.agent.extensions.webservices.trace {
   public class DotnetHttpServerCorrelationTracer : ASingleInstanceTracerFactory {
      /// <summary>
      /// One Module shared by all instances, used only as the module passed to AsyncLocalHelper.
      /// </summary>
      private static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("DotnetHttpServerCorrelationTracer");
      private IAgent fAgent;
      public DotnetHttpServerCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
         : base(agent, parameters, probe, sampleTracedObject) {
         fAgent = agent;
      }

      /// <summary>
      /// Returns null rather than throwing for a null parameter, a wrapper with no _context field,
      /// or a field holding something other than an HttpContext.
      /// </summary>
      private HttpContext GetHttpContext(InvocationData data) {
         object HttpContextObject = data.getInvocationParameterAsObject(0);
         if (HttpContextObject is HttpContext) {
            return (HttpContext)HttpContextObject;
         }
         if (HttpContextObject == null) {
            return null;
         }
         // read the wrapped context from its private field
         Type httpContextType = HttpContextObject.GetType();
         // Public and non-public instance fields are searched, but GetField does not return
         // private fields declared on a base class of the wrapper.
         FieldInfo _contextField = httpContextType.GetField("_context", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
         if (_contextField == null) {
            return null;
         }

         object privateContextValue = _contextField.GetValue(HttpContextObject);
         if (privateContextValue is HttpContext) {
            return (HttpContext)privateContextValue;
         }
         return null;

      }

      public override void ITracer_startTrace(int tracerIndex, InvocationData data) {

         bool header_found = false;

         // Both checks guard GetHttpContext, which reads parameter 0.
         if (data.hasInvocationParametersAvailable()) {
            if (data.getInvocationParameterCount() > 0) {

               HttpContext HttpContextObject = GetHttpContext(data);

               if (HttpContextObject != null) {
                  HttpRequest curHttpRequest = HttpContextObject.Request;

                  string existingCorId = curHttpRequest.Headers.Get("CorID");
                  if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
                     fAgent.IAgent_getModuleFeedback().debug("DotnetHttpServerCorrelationTracer: read  the string " + existingCorId + " from http header CorID");
                  }
                  // Null and empty both count as no header, so the new-ID path below runs.
                  if (existingCorId != null && existingCorId != "") {
                     new CorrelationId(existingCorId);
                     header_found = true;
                  }

               }
            }
         }
         if (!header_found) {
            // use the default constructor so that a NEW correlation ID is created
            new CorrelationId();
            if (fAgent.IAgent_getModuleFeedback().isDebugEnabled()) {
               fAgent.IAgent_getModuleFeedback().debug("DotnetHttpServerCorrelationTracer: http header was null.  hence creating new correlations");
            }
         } else {
            // Caller info is set from the header only on this path; a request without CorID gets
            // none.
            AsyncLocalHelper.SetCallerInfoFromHeaderAsyncLocal(data, fAgent.IAgent_getModuleFeedback(), sModule);
         }
      }

      public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
      }

      public override bool ITracerFactory_isShutoff() {
         return false;
      }
      public override ReentrancyLevel ITracerFactory_getReentrancyLevel() {
         return ReentrancyLevel.kInstance;
      }

   }
}
