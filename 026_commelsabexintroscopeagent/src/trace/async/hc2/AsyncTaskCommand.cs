/*
 * Command objects run when an asynchronous task finishes, turning its start time and outcome into
 * either a transaction trace component or blame-point metrics. Each command is filled in through
 * its nested Builder, which sets private fields on one instance and hands that same instance back
 * from Build. At execution the finished task is passed in, and any "Exception" property it exposes
 * is read by reflection. The trace command prefers async correlation data over shared
 * cross-process data, runs the legacy filters and queues the component on the agent. The metric
 * command updates timer, interval, error and concurrency repositories, but only while its
 * transaction element is still reachable.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util;
using com.melsabex.util.feedback;
using System.Collections.Generic;
using System.Threading;
#pragma warning disable CS0168 // Variable is declared but never used
namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    /// <summary>
    /// Implementations receive the completed task as a plain object and read only what reflection
    /// finds on it, so any type with an "Exception" property works.
    /// </summary>
    interface IAsyncTaskCommand
    {
        void execute(object asyncTask);
    }

    class TransactionTraceCommand : IAsyncTaskCommand
    {
        private SharedCrossProcessData crossProcessData;
        private long startTime;
        private string resourceName;

        private IModuleFeedbackChannel logger;
        private IAgent agent;
        private Module module;
        private string className;
        private string methodName;
        /// <summary>
        /// Starts false. When the builder sets it true, execute skips the legacy filters because of
        /// the short-circuit OR, and the trace is always sent.
        /// </summary>
        private bool filterStatus = false;
        /// <summary>
        /// Extra parameters from the builder. They are added to the trace only when it passes
        /// filtering, after all computed keys.
        /// </summary>
        private MapGlue parameters;
        private CorAsyncData asyncCorData;

        /// <summary>
        /// Private so that instances can only come from Builder.
        /// </summary>
        private TransactionTraceCommand() { }

        public void execute(object asyncTask)
        {
            long endTime = SystemGlue.currentTimeMillis();
            // The duration is in milliseconds from the builder's start time to now; for example, a
            // start of 1000 and an end of 1250 give a component of 250 ms.
            TransactionComponentData transactionComponentData = TransactionComponentData.createMilliSecTransactionComponentData(resourceName, startTime, endTime - startTime);

            // Without either correlation source no trace is built; the else branch only logs an
            // error.
            if (asyncCorData != null || crossProcessData != null)
            {
                // This local shadows the field of the same name; the builder's map is reached
                // through this.parameters further down.
                MapGlue parameters = transactionComponentData.getParameters();
                parameters.put("Class", className);
                parameters.put("AsyncMethod", methodName);
                parameters.put("IsAsyncTrace", "true");

                // The "as" cast yields null when the property is missing or is not an Exception,
                // and that skips the whole exception block.
                Exception e = ReflectionUtil.GetProperty(asyncTask, new String[] { "Exception" }) as System.Exception;
                if (e != null)
                {
                    // Task exceptions usually arrive wrapped in an AggregateException, so the
                    // innermost base exception is used to report the real cause.
                    AggregateException ae = e as System.AggregateException;
                    if (ae != null && ae.GetBaseException() != null)
                    {
                        e = ae.GetBaseException();
                    }

                    bool compileException = false;
                    System.Collections.Generic.Dictionary<string, string> issueMessages = new System.Collections.Generic.Dictionary<string, string>();
                    // The helper reports through its ref arguments: it sets the compile flag and
                    // fills issueMessages alongside the returned message.
                    string errorMsg = VirtualStackFeatureHelper.GetExceptionMessage(e, ref compileException, ref issueMessages, false);

                    // Every exception value is trimmed by InvocationData.limitSize before it is
                    // stored, to bound the trace size.
                    parameters.put("Exception", InvocationData.limitSize(issueMessages["Exception"]));
                    parameters.put("Error Message", InvocationData.limitSize(errorMsg));
                    // For compile exceptions every issue entry is copied, including "Exception"
                    // again. Otherwise only the stack trace is added, when one exists.
                    if (compileException == true)
                    {
                        foreach (KeyValuePair<String, String> entry in issueMessages)
                        {
                            String val = InvocationData.limitSize(entry.Value);
                            parameters.put(entry.Key, val);
                        }
                    }
                    else if (e.StackTrace != null)
                    {
                        parameters.put("Exception Stack Trace", InvocationData.limitSize(e.StackTrace));
                    }
                }

                // Async correlation data wins. The cross-process branch runs only when
                // asyncCorData is null.
                if (asyncCorData != null)
                {
                    if (logger.isDebugEnabled(module))
                    {
                        logger.debug(module,
                            "Create TT for resourceName: " + resourceName + ", asyncCorData: " + asyncCorData + ", thread.ManagedThreadId=" + Thread.CurrentThread.ManagedThreadId);
                    }

                    // Each correlation field is copied only when present, so absent IDs leave no
                    // key at all rather than a null value.
                    if (asyncCorData.GetCorid() != null)
                    {
                        parameters.put("CorCrossProcessData", asyncCorData.GetCorid());
                    }

                    if (asyncCorData.GetAsyncTxnTraceId() != null)
                    {
                        parameters.put("TxnTraceId", asyncCorData.GetAsyncTxnTraceId());
                    }

                    if (asyncCorData.GetFrontendTxnTraceId() != null)
                    {
                        parameters.put("FrontendTxnTraceId", asyncCorData.GetFrontendTxnTraceId());
                    }

                    if (asyncCorData.GetComponentId() != null)
                    {
                        parameters.put("Component ID", asyncCorData.GetComponentId());
                    }

                    if (asyncCorData.GetCallerComponentId() != null)
                    {
                        parameters.put("Caller Component ID", asyncCorData.GetCallerComponentId());
                    }
                }
                else if (crossProcessData != null)
                {
                    if (logger.isDebugEnabled(module))
                    {
                        logger.info(module, "Create TT for resourceName: " + resourceName + ", crossProcessData: " + crossProcessData.getCorrelationID() + ", thread.ManagedThreadId: " + Thread.CurrentThread.ManagedThreadId);
                    }

                    /* Add Outbound CrossProcess params into TT */
                    TransactionHarvestHelper.includeCorParams(parameters, crossProcessData);

                    // The outbound "Caller Component ID" of the shared data becomes this
                    // component's own "Component ID".
                    var callerCompId = crossProcessData.getStringParamOut("Caller Component ID");
                    if (callerCompId != null)
                        parameters.put("Component ID", callerCompId);

                    /* For TxnTraceId/CallerTxnTraceId */
                    var txnTraceId = crossProcessData.getStringParamIn("AsyncTxnTraceId");
                    if (txnTraceId != null)
                        parameters.put("TxnTraceId", txnTraceId);
                    // With no inbound caller ID, any CallerTxnTraceId already in the map is
                    // removed when it equals TxnTraceId, ignoring case. For example, "AB12" and
                    // "ab12" match. Two nulls also compare equal, and the remove is then harmless.
                    var callerTxnTraceId = crossProcessData.getStringParamIn("AsyncTxnTraceId2");
                    if (callerTxnTraceId != null)
                        parameters.put("CallerTxnTraceId", callerTxnTraceId);
                    else 
                    {
                        var txn = parameters.getValue("TxnTraceId") as String;
                        var callerTxn = parameters.getValue("CallerTxnTraceId") as String;
                        if (String.Compare(txn, callerTxn, true) == 0)
                            parameters.remove("CallerTxnTraceId");
                    }

                    // The sequence number is recorded only when both the SequenceId object and its
                    // value exist.
                    SequenceId cpdSeqId = crossProcessData.getSeqID();
                    if (cpdSeqId != null)
                    {
                        var seqID = cpdSeqId.getSequenceId();
                        if (seqID != null)
                            parameters.put("SeqNoCrossProcessData", seqID);
                    }
                }

                // The result is written back to the field, so a later execute on the same command
                // inherits a passing status.
                filterStatus = filterStatus || FilterController.pessimisticLegacyFiltersExecute(transactionComponentData);

                if (filterStatus)
                {
                    parameters.put("Trace Type", "Normal");
                    if (this.parameters != null)
                    {
                        parameters.putAll(this.parameters);
                    }

                    // Queuing the event on the agent is the only point where the trace leaves this
                    // command.
                    agent.IAgent_queueEvent(transactionComponentData);

                    logger.debug(module, "Sent transaction trace");
                }
            }
            else
            {
                logger.error(module, "Valid Cross Process Data not received");
            }
        }

        /// <summary>
        /// Setters change one shared instance, and Build returns it without copying. Setter calls
        /// made after Build therefore still change the built command.
        /// </summary>
        public class Builder
        {
            private TransactionTraceCommand command;

            public Builder()
            {
                command = new TransactionTraceCommand();
            }

            public Builder CorID(SharedCrossProcessData crossProcessData)
            {
                command.crossProcessData = crossProcessData;
                return this;
            }

            public Builder AsyncCor(CorAsyncData asyncCorData)
            {
                command.asyncCorData = asyncCorData;
                return this;
            }

            public Builder StartTime(long startTime)
            {
                command.startTime = startTime;
                return this;
            }

            public Builder ClassName(string className)
            {
                command.className = className;
                return this;
            }

            public Builder MethodName(string methodName)
            {
                command.methodName = methodName;
                return this;
            }

            public Builder Module(Module module)
            {
                command.module = module;
                return this;
            }

            public Builder ResourceName(string resourceName)
            {
                command.resourceName = resourceName;
                return this;
            }

            /// <summary>
            /// The logger comes from the agent. Every execute path that logs needs it, so Agent
            /// must be called before the command runs.
            /// </summary>
            public Builder Agent(IAgent agent)
            {
                command.agent = agent;
                command.logger = agent.IAgent_getModuleFeedback();
                return this;
            }

            /// <summary>
            /// Internal, so only code in this assembly can force a trace through without filtering.
            /// </summary>
            internal Builder FilterStatus(bool isCurrentTraceQualified)
            {
                command.filterStatus = isCurrentTraceQualified;
                return this;
            }

            /// <summary>
            /// The map is created on first use. Repeating a key keeps the latest value.
            /// </summary>
            public Builder Parameter(string key, string value)
            {
                if (command.parameters == null)
                {
                    command.parameters = new HashMapGlue();
                }

                command.parameters.put(key, value);
                return this;
            }

            /// <summary>
            /// A null map is ignored and does not create an empty one.
            /// </summary>
            public Builder Parameters(MapGlue parameters)
            {
                if (parameters != null)
                {
                    if (command.parameters == null)
                    {
                        command.parameters = new HashMapGlue();
                    }

                    command.parameters.putAll(parameters);
                }
                return this;
            }

            public TransactionTraceCommand Build()
            {
                return command;
            }
        }
    }

    /// <summary>
    /// Lets callers hold a command unconditionally when no trace should be produced.
    /// </summary>
    class NoOpTransactionTraceCommand : IAsyncTaskCommand
    {
        public void execute(object asyncTask) { }
    }

    class MetricCommand : IAsyncTaskCommand
    {
        private long startTime;
        /// <summary>
        /// Held weakly so a pending task does not keep the transaction element alive. Once it is
        /// collected, execute records nothing, including the concurrency decrease.
        /// </summary>
        private WeakReference txnElement;
        private InvocationData invocationData;
        private IModuleFeedbackChannel logger;
        private IAgent agent;
        private Module module;
        private MapGlue parameters;

        private MetricCommand() { }

        public void execute(object asyncTask)
        {
            // The pattern match fails for a collected (null) target as well as for a target of the
            // wrong type.
            if (txnElement.Target is WilyTransactionElement e)
            {
                // All updates below go to the blame point that started the trace, not to the
                // element itself.
                WilyTransactionElement bpe = e.getWilyStartTraceBlamePoint();

                long endTime = SystemGlue.currentTimeMillis();
                long inclusiveResponseTime = endTime - startTime;

                IRepository timerRepository = bpe.getTimerRepository();
                if (timerRepository != null)
                {
                    // The timer receives the measured response time. The interval and error
                    // repositories below get the increaser with 0, which counts one occurrence.
                    timerRepository.update(BlamePointTracer.getUpdater(), inclusiveResponseTime, startTime, endTime);
                }

                timerRepository = bpe.getPerIntervalRepository();
                if (timerRepository != null)
                {
                    timerRepository.update(BlamePointTracer.getIncreaser(), 0, startTime, endTime);
                }

                InvocationData id = invocationData;
                if (id != null)
                {
                    logger.debug(module, "Completed async task (stalled: " + id.isStalled() + ")");
                    // The invocation is marked finished whether or not it was reported as stalled.
                    id.setFinished(true);
                }

                timerRepository = bpe.getErrorsRepository();
                if (timerRepository != null)
                {
                    // The raw property value is passed on without unwrapping an
                    // AggregateException, unlike the trace command. The error count rises only
                    // when the value is non-null.
                    Object exceptionObj = ReflectionUtil.GetProperty(asyncTask, new string[] { "Exception" });
                    if (exceptionObj != null)
                    {
                        timerRepository.update(BlamePointTracer.getIncreaser(), 0, startTime, endTime);
                        ErrorFeature.constructAndSendAsyncErrorSnapshotToServer((System.Exception)exceptionObj, 
                            id, startTime, endTime, parameters, this.agent);
                    }
                }
                // A single counter is used when present; otherwise each non-null entry of the
                // array form is decreased at the same end time.
                ICounterRepository concurrentInvocations = bpe.getConcurrentInvocations();
                if (concurrentInvocations != null)
                {
                    concurrentInvocations.decrease(endTime);
                }
                else
                {
                    var concurrentInvocationsArray = bpe.getConcurrentInvocationsRepositoryAsArray();

                    for (int i = 0; i < concurrentInvocationsArray.Length; i++)
                    {
                        if (concurrentInvocationsArray[i] != null)
                        {
                            concurrentInvocationsArray[i].decrease(endTime);
                        }
                    }
                }
            }
        }

        public class Builder
        {
            private MetricCommand command;

            public Builder()
            {
                command = new MetricCommand();
            }

            public Builder Agent(IAgent agent)
            {
                command.agent = agent;
                command.logger = agent.IAgent_getModuleFeedback();
                return this;
            }

            public Builder Module(Module module)
            {
                command.module = module;
                return this;
            }

            public Builder StartTime(long startTime)
            {
                command.startTime = startTime;
                return this;
            }

            public Builder TransactionElement(WilyTransactionElement transactionElement)
            {
                // The weak reference is created at build time. Execute dereferences txnElement
                // directly, so TransactionElement must be set before it runs.
                command.txnElement = new WeakReference(transactionElement);
                return this;
            }

            public Builder InvocationData(InvocationData data)
            {
                command.invocationData = data;
                return this;
            }

            public Builder Parameter(string key, string value)
            {
                if (command.parameters == null)
                {
                    command.parameters = new HashMapGlue();
                }

                command.parameters.put(key, value);
                return this;
            }

            public Builder Parameters(MapGlue parameters)
            {
                if (parameters != null)
                {
                    if (command.parameters == null)
                    {
                        command.parameters = new HashMapGlue();
                    }

                    command.parameters.putAll(parameters);
                }
                return this;
            }

            /// <summary>
            /// Like the trace builder, this returns the live instance rather than a copy.
            /// </summary>
            public MetricCommand Build()
            {
                return command;
            }

        }
    }

}
