using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// Indicates whether a tail parameter Trace Filter passes.
    /// </summary>
    public interface ITailParameterTransactionTraceFilter 
    {
        /// <summary>
        /// Decides from the tail parameter map alone; true means the filter passes.
        /// </summary>
        bool ITailParameterTransactionTraceFilter_passesFilter(MapGlue parameters);
    }
}
