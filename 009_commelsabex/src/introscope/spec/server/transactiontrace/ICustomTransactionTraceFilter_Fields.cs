/*
 * Holds kTypeMarker, a static read-only integer set to -999.
 */
namespace com.melsabex.introscope.spec.server.transactiontrace
{
    internal struct ICustomTransactionTraceFilter_Fields
    {
        public static readonly int kTypeMarker = -999;
    }
}
