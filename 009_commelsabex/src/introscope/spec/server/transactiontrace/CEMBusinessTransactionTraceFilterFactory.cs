using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    public sealed class CEMBusinessTransactionTraceFilterFactory
    {
        public static ITransactionTraceFilter newCEMBusinessTransactionTraceFilter(string respBusinessTransactionName, 
            string reqBusinessTransactionName, int latencyValue)
        {
            ITransactionTraceFilter filter;
            // When a response name is given, the request filter is built only if the request name
            // is not null. Matching with a null name throws inside shouldCollectTT.
            if (respBusinessTransactionName != null)
            {
                // if one of business transaction not empty,, there is an or filter.
                ListGlue filterList = new LinkedListGlue();
                filterList.add(new CEMBusinessTransactionTraceFilter(respBusinessTransactionName));
                if (reqBusinessTransactionName != null)
                {
                    filterList.add(new CEMBusinessTransactionTraceFilter(reqBusinessTransactionName));
                }
                filter = new OrTransactionTraceFilter((ITransactionTraceFilter[])filterList.toArray(new ITransactionTraceFilter[0]));
            }
            else
            {
                filter = new CEMBusinessTransactionTraceFilter(reqBusinessTransactionName);
            }
            // A latency of zero or less means no threshold. A positive value wraps the name filter
            // in an AND with the latency threshold.
            if (0 < latencyValue)
            {
                // if the latency has been set, create an "AND" filter
                ListGlue filterList = new LinkedListGlue();
                filterList.add(new ThresholdTransactionTraceFilter(latencyValue));
                filterList.add(filter);
                filter = new AndTransactionTraceFilter((ITransactionTraceFilter[])filterList.toArray(new ITransactionTraceFilter[0]));
            }

            return filter;

        }
    }
}
