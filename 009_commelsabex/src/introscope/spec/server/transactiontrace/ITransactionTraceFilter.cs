/*
 * Declares the shared contract for transaction trace filters, which are also subscription filters
 * and can be externalized and serialized. A filter reports its type, decides from a parameter map
 * whether to collect, says whether it is a head filter, and supplies a localized description and
 * status messages.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    public interface ITransactionTraceFilter 
        : ITransactionSubscriptionFilter
        , com.melsabex.dotnetglue.java.io.ExternalizableGlue
        , com.melsabex.dotnetglue.java.io.SerializableGlue
    {
        int ITransactionTraceFilter_getFilterType();

        SetGlue getFilterTypes();

        bool shouldCollect(MapGlue parameters);

        /// <summary>
        /// Return if the filter is a head filter. A filter can only be head exclusive or head excluded.
        /// </summary>
        bool isHeadFilter();

        string ITransactionTraceFilter_getLocalizedDescription(IStringLocalizer localizer);

        void ITransactionTraceFilter_write(DataOutputGlue out_Renamed);

        string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer);

        /// <summary>
        /// Overload that takes an explicit culture as well as the localizer.
        /// </summary>
        string ITransactionTraceFilter_getLocalizedStatusMessage(IStringLocalizer localizer,
            System.Globalization.CultureInfo locale);
    }
}
