/*
 * Stamps outgoing HttpWebRequest calls with a CorID header carrying a correlation string, or
 * reuses the value already on the request. At start it either takes the header value from a new
 * CorrelationId or builds a CorrelationId from the existing value. At finish it calls
 * decrementCorrelationCount on a fresh CorrelationId, so each traced call ends with one decrement.
 */
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.util.container;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.agent.transactiontrace;
using System.Net;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace.webservices.correlation;

namespace com.melsabex.introscope.agent.extensions.webservices.trace {
   public class DotnetHttpClientCorrelationTracer : ASingleInstanceTracerFactory {

      private IAgent fAgent;

      public DotnetHttpClientCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
         : base(agent, parameters, probe, sampleTracedObject) {
         fAgent = agent;
      }

      public override void ITracer_startTrace(int tracerIndex, InvocationData data) {

         object httpWebRequestObject = data.getInvocationObject();
         // Any other invocation object is passed over with no header read or written, though
         // finishTrace still decrements.
         if (httpWebRequestObject is HttpWebRequest) {
            HttpWebRequest httpWebRequest = (HttpWebRequest)httpWebRequestObject;
            string existingCorId = httpWebRequest.Headers.Get("CorID");
            // An empty header counts as missing, so Add below runs only when no usable CorID value
            // is on the request.
            if (existingCorId == null || existingCorId == "") {
               string correlationCount = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
               httpWebRequest.Headers.Add("CorID", correlationCount);
               // The message string is built only when debug output is on.
               if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
                  fAgent.IAgent_getModuleFeedback().debug("DotnetHttpClientCorrelationTracer: adding string " + correlationCount + " to http header CorID");
            } else {
               // Don't create a new one entirely; just increase our counts by one.
               new CorrelationId(existingCorId);
               if (fAgent.IAgent_getModuleFeedback().isDebugEnabled())
                  fAgent.IAgent_getModuleFeedback().debug("DotnetHttpClientCorrelationTracer: found  existing string " + existingCorId + " on http header CorID");
            }
         }
      }

      public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
         // Does not look at the request; it runs for every finished call, whichever branch the
         // start took.
         new CorrelationId().decrementCorrelationCount();
      }

      public override bool ITracerFactory_isShutoff() {
         return false;
      }
      public override ReentrancyLevel ITracerFactory_getReentrancyLevel() {
         return ReentrancyLevel.kInstance;
      }

   }
}
