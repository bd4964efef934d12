/*
 * Holds the state shared by all resumptions of one async state machine: correlation id, stall
 * flag, formatter cache, start time, a stack of transaction elements and per-thread CPU timing.
 * Only CorId and Stalled are serialized. Fields marked NonSerialized come back with default values
 * after deserialization.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transactiontrace;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    [Serializable]
    class StateMachineTransactionContext
    {
        private String fCorID;
        private bool fStalled;
        /// <summary>
        /// Supplies placeholder keys and values to the name formatter and the trace parameters.
        /// </summary>
        [NonSerialized]
        private HashMapGlue formatterCache;
        [NonSerialized]
        private long fStartTime;
        [NonSerialized]
        private Stack fTxnElementHolder;
        [NonSerialized]
        public String mainTxnTraceId;
        /// <summary>
        /// Assigned by loadStartTraceData after construction rather than in the constructor.
        /// </summary>
        [NonSerialized]
        public SharedCrossProcessData mainCache;
        /// <summary>
        /// Set by the owning tracer when the task completes; ReleaseContext frees the call context
        /// slot only when this is true.
        /// </summary>
        [NonSerialized]
        public bool releaseContext;

        public String CorId 
        { 
            get
            {
                return fCorID;
            }
            set
            {
                fCorID = value;
            } 
        } 

        public bool Stalled 
        { 
            get
            {
                return fStalled;
            }
            set
            {
                fStalled = value;
            } 
        } 

        public HashMapGlue FormatterCache 
        {
            get
            {
                return formatterCache;
            }
            // The private setters are empty, so the values given to the constructor cannot be
            // replaced through these properties.
            private set
            {

            }
        }

        public long StartTime 
        {
            get
            {
                return fStartTime;
            }
            private set
            {

            }
        }


        public Stack txnElementHolder
        {
            get
            {
                return fTxnElementHolder;
            }
            private set
            {

            }
        }
        /// <summary>
        /// Holds one entry per managed thread id that ran part of the state machine; the CPU
        /// metrics sum over all entries.
        /// </summary>
        [NonSerialized]
        public Dictionary<int, StateMachineTransactionContext.PerThreadStateMachineContext> perThreadContext = new Dictionary<int, StateMachineTransactionContext.PerThreadStateMachineContext>();

        public StateMachineTransactionContext(String corId, HashMapGlue cache, long startTime, Stack stack) 
        {
            fCorID = corId;
            fStalled = false;
            formatterCache = cache;
            fStartTime = startTime;
            fTxnElementHolder = stack;
            mainTxnTraceId = null;
            mainCache = null;
            releaseContext = false;
        }
        /// <summary>
        /// Creates and stores a new entry on a thread's first call, so later calls on the same
        /// thread get the same entry.
        /// </summary>
        public PerThreadStateMachineContext GetThreadContext()
        {
            int ourtid = Thread.CurrentThread.ManagedThreadId;
            if (perThreadContext.ContainsKey(ourtid))
            {
                return perThreadContext[ourtid];
            }
            else
            {
                PerThreadStateMachineContext newctx = new PerThreadStateMachineContext();
                perThreadContext[ourtid] = newctx;
                return newctx;
            }
        }
        /// <summary>
        /// A value of -1 means "not yet recorded". doOnStartTrace fills start times while they are
        /// negative, and doOnEndTrace fills end times while they are 0.
        /// </summary>
        public class PerThreadStateMachineContext
        {
            public long fTotalStartTimeNanos = -1;
            public long fTotalEndTimeNanos = -1;
            public long fUserStartTimeNanos = -1;
            public long fUserEndTimeNanos = -1;
        }
    }
}
