using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// A stateful filter is instantiated at the initialized at the ITransactionSubscriptionFilterStatus
    /// stage, allowing filters to maintain state within a transaction except for state that is
    /// maintained within a transaction trace.
    /// </summary>
    public interface IStatefulTransactionTraceFilter
        : ITransactionTraceFilter
        , ITransactionSubscriptionFilter
        , ExternalizableGlue
        , SerializableGlue
    {
        /// <summary>
        /// The returned object is what callers pass as state to shouldCollectHead and
        /// shouldCollectFinal.
        /// </summary>
        object initializeFilterState(object status);

        BooleanGlue shouldCollectHead(MapGlue parameters, object state);

        /// <summary>
        /// Takes nothing but the state, so anything per-transaction the final decision needs must
        /// already be recorded there.
        /// </summary>
        bool shouldCollectFinal(object state);
    }
}
