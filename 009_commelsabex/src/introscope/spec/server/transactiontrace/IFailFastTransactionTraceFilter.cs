using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// A FailFast filter is used to check the filter criteria when the parameters of the metric
    /// (the tail and any head) are first gathered. It's used to check whether filters defined at
    /// that stage are satisfied, by returning a Boolean indicating whether to collect the head
    /// or the tail.
    /// </summary>
    public interface IFailFastTransactionTraceFilter 
        : ITransactionTraceFilter
        , ITransactionSubscriptionFilter
        , ExternalizableGlue
        , SerializableGlue
    {
        /// <summary>
        /// Return true if the transaction trace head defined by the parameters satisfies
        /// the filter, so the head should be collected.
        /// </summary>
        BooleanGlue shouldCollectHead(MapGlue parameters);

        /// <summary>
        /// Return true when the transaction trace satisfies the filter and should be collected.
        /// </summary>
        bool shouldCollectFinal();
    }
}
