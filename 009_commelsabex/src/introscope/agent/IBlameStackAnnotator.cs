/*
 * Declares blame-stack annotation for a key, either from invocation data with a lazy metric-name
 * provider or from a transaction cursor and stack element, optionally covering the app map as
 * well.
 */
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace;
using System;

namespace com.melsabex.introscope.agent
{
    public interface IBlameStackAnnotator
    {
        void annotateBlameStack(Object key, LazyMetricNameProvider lazyMetricNameProvider, InvocationData data, bool alsoDoAppMap);
        void annotateBlameStack(Object key, ITransactionElement currentCursor, IStackElement data, bool alsoDoAppMap);
    }

    public interface LazyMetricNameProvider
    {
        string getMetricName(IStackElement data);
    }
}
