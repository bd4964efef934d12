/*
 * Offers static entry points for building error snapshots and sending them to the server, with
 * overloads that also take an exception. Both send overloads return at once, and both fetch
 * overloads return null, whatever element, thread, exception, message or agent is passed.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.metric;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.trace.intelligent
{

     public class HighPerformanceIntelligentErrorFeature
        {

            /// <summary>
            /// The agent and the last error element are not read, so nothing reaches the server
            /// from either overload.
            /// </summary>
            static public void constructAndSendErrorSnapshotToServer(IIntelligentInstrumentationStackElement lastErrorElement, String errorMessage, IAgent agent)
            {

                return;
            }


            static public void constructAndSendErrorSnapshotToServer(IIntelligentInstrumentationStackElement lastErrorElement, Exception error, String errorMessage, IAgent agent)
            {

                return;
            }

            static public TransactionComponentData fetchErrorSnapshot(Exception error, IIntelligentInstrumentationStackElement lastElement, String errorMessage)
            {
             
                return null;
            }

            /// <summary>
            /// Null comes back even when an exception and a stack element are supplied, so callers
            /// must treat a missing snapshot as normal.
            /// </summary>
            static public TransactionComponentData fetchErrorSnapshot(IStackElement data, ThreadGlue t, Exception error, HighPerformanceIntelligenceStackElement elementWithMTERTracer, String errorMessage, HighPerformanceIntelligenceStackElement lastChildWithException)
            {
                return null;
            }








        
      }


      
}
