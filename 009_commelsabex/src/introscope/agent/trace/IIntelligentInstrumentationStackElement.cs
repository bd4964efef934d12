/*
 * Extends IStackElement with start, end and duration times, two ProbeInformation getters, the
 * thrown exception, and settable transaction component data and merge list.
 */
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.dotnetglue.java.util;
using System;

namespace com.melsabex.introscope.agent.trace
{
    public interface IIntelligentInstrumentationStackElement : IStackElement
    {
        long getEndTime();
        long getStartTime();
        bool isInstrumentedByIntelligent();
        ProbeInformation getProbeInfo();
        /// <summary>
        /// getOwnProbeInfo is declared separately from getProbeInfo, so an implementation may
        /// return different objects from the two.
        /// </summary>
        ProbeInformation getOwnProbeInfo();
        Exception getInvocationThrownException();
        TransactionComponentData getTransactionComponentData();
        void setTransactionComponentData(TransactionComponentData component);
        /// <summary>
        /// The merge list and the children are both ListGlue, but only the merge list has a setter.
        /// </summary>
        ListGlue getMergeList();
        void setMergeList(ListGlue arrayList);
        ListGlue getChildren();
        long getDuration();
        string getElementName();
        string getProbeMethodName();
        string getProbeMethodDescriptor();
        string getProbeClassName();
        int getInvocationId();
        int getStackElementId();
    }
}
