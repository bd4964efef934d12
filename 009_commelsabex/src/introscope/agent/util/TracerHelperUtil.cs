using System;
using com.melsabex.introscope.agent.trace;


namespace com.melsabex.introscope.agent.util
{
    public class TracerHelperUtil
    {
        /// <summary>
        /// Determines whether the invocation contains an instance of a specific type of tracer
        /// Used by custom metrics
        /// </summary>
        /// <param name="traceType">a tracer type.  any instance of this type will be considered a match, and will return true</param>
        /// <returns>true if the invocation is being traced by a tracer of a certain type; false otherwise</returns>
        public static bool DoesInvocationContainTracer( InvocationData data, Type traceType )
        {
            // A null type is never a match. A null data is not checked and will throw.
            if ( traceType == null )
            {
                return false;
            }

            // Every tracer is fetched and the type is compared exactly. A subclass of traceType
            // does not count as a match.
            ITracer[] tracers = data.getTracersByType( null );
            foreach ( ITracer tracer in tracers )
            {
                if ( tracer != null && tracer.GetType() == traceType )
                {
                    return true;
                }
            }

            return false;
        }
    }
}
