using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;
using IDataOutput=com.melsabex.dotnetglue.java.io.DataOutputGlue;
using System.Globalization;

namespace com.melsabex.introscope.agent.transactiontrace
{
    
    /// <summary>
    /// Base for sampling trace filters. By default it reports no composed filter types, and
    /// serialization does nothing.
    /// </summary>
    public abstract class ASamplingFilter : ISamplingTransactionTraceFilter
    {
        
        /// <summary> ASamplingFilter constructor.</summary>
        protected ASamplingFilter()
        {
        }
        
        /// <summary> Determines whether the transaction trace filter will permit tracing or not.
        /// If the filter returns false then the TraceEvent should not be sent to any of the SmartStor
        /// servers.  If the filter returns true then the event should be sent if no other filters return
        /// false.
        /// 
        /// NOTE: The caller, not the filter, is responsible for handling any exceptions thrown by the filter.
        /// A best-effort approach would be for the caller to catch any runtime (RuntimeExceptions) and
        /// perhaps issue a warning. In the unlikely event of an instance of an Exception being thrown, then
        /// perhaps the filter should be removed from the filter chain. There is no reason for a filter to
        /// throw an exception and if it does it presumably shouldn't be trusted.  
        /// 
        /// </summary>
        /// <param name="transactionComponent">The metric on which to apply the filter.
        /// 
        /// </param>
        /// <returns> True if event trace collection is permitted.
        /// 
        /// </returns>
        public abstract bool  ITransactionTraceFilter_passesFilter(TransactionComponentData transactionComponent);
        
        /// <summary> Should decide whether we want to Apply the Enterprise Manager filters or not </summary>
        public abstract bool shouldCollect(MapGlue pInternalProperties);
        
        /// <summary> Answers which specific ITransactionTraceFilter types this ISamplingTransactionTraceFilter composes.
        /// </summary>
        /// <returns> a SetGlue (that must not be null) of Integer types - or an empty SetGlue
        /// 
        /// </returns>
        public virtual SetGlue getFilterTypes()
        {
            // merely provide a default here (as done in the Java version of this class).
            // Note: 'EMPTY_SET' is a constant provided by CollectionsGlue
            return CollectionsGlue.EMPTY_SET;
        }
        
        /// <summary> Answers what type the  ITransactionTraceFilter is.
        /// </summary>
        /// <returns> the integer value of the specific filter type of this instance<dd>
        /// or  ITransactionTraceFilter.NONE (the default)
        /// </returns>
        public abstract int ITransactionTraceFilter_getFilterType();
        
        /// <returns> descriptive string
        /// </returns>
        public abstract System.String ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer stringLocalizer);
        
        /// <returns> status message for this ITransactionTraceFilter
        /// </returns>
        public abstract System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer stringLocalizer, CultureInfo cultureInfo);
        
        /// <returns> status message for this ITransactionTraceFilter
        /// </returns>
        public abstract System.String ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer stringLocalizer);
        
        
        /// <summary> Used to deserialize this filter.</summary>
        public virtual void readExternal(ObjectInputGlue in_Renamed)
        {
            // no codec implementations yet, so nothing needs to be done to read this filter
        }
        
        
        /// <summary> Used to serialize this filter.</summary>
        public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
        {
            // no codec implementations yet, so nothing needs to be done to serialize this filter
        }
        
        /// <summary>
        /// Writes the filter to a data output. Unlike writeExternal, this has no default and each
        /// subclass must write its own form.
        /// </summary>
        public abstract void  ITransactionTraceFilter_write(IDataOutput out_Renamed);
        
        /// <summary>
        /// Tells whether this filter is placed at the head of the filter chain.
        /// </summary>
        public abstract bool isHeadFilter();
    }
}
