/*
 * Tracks methods that return a Task or ValueTask, and defers their end-of-call work until the task
 * completes. When tracing starts, it stamps the shared cross-process data with an async trace id.
 * When tracing ends, it unwraps the returned value to a Task and builds a MetricCommand and a
 * transaction-trace command. It then attaches both to the task through ContinueWith, which it
 * reaches by reflection. Per-instance fields carry state between calls: the task-returning flag
 * set at start, the most recent outgoing correlation data, and a lazily resolved ContinueWith
 * handle.
 */
using System;
using System.Reflection;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    /// <summary>
    /// A frontend tracer that defers metrics and transaction traces to task completion. For calls
    /// that do not return a Task, it falls back to the base end-trace behaviour.
    /// </summary>
    public class AsyncTaskFrontendTracer : com.melsabex.introscope.agent.trace.hc2.FrontendTracer
    {
        private com.melsabex.introscope.agent.IAgent fAgent;
        /// <summary>
        /// Resolved by name in the constructor, so the code needs no compile-time reference to
        /// Task, and it is the type whose ContinueWith overload is looked up.
        /// </summary>
        private volatile Type taskType;
        /// <summary>
        /// Holds the two parameter types of the ContinueWith overload, Action&lt;Task&gt; and
        /// TaskContinuationOptions. It is filled together with continueMethodHandle, and index 1 is
        /// later used to read the option values.
        /// </summary>
        private volatile Type[] typeParamsForContinueWithAPI;
        /// <summary>
        /// Null until the first end trace that reaches scheduling; once resolved, the same
        /// MethodInfo is reused for every later task.
        /// </summary>
        private MethodInfo continueMethodHandle;
        private readonly com.melsabex.util.feedback.IModuleFeedbackChannel logger;
        /// <summary>
        /// Static module passed to both commands and used for most log entries; kAsyncModule below
        /// is only used for the debug message about non-Task return values.
        /// </summary>
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncTaskFrontendTracer");
        private com.melsabex.util.feedback.Module kAsyncModule = new com.melsabex.util.feedback.Module("AsyncTaskFrontendTracer");
        /// <summary>
        /// Overwritten on every start trace and read by both offer methods. Because it is per
        /// instance, it reflects the most recently started invocation.
        /// </summary>
        private bool bDoesTraceMethodReturnTask = false;
        /// <summary>
        /// Read from the "shouldDoTT" parameter, defaulting to true. When false, a no-op command
        /// replaces the transaction trace and the offer methods skip the base behaviour.
        /// </summary>
        private bool shouldDoTT = true;
        /// <summary>
        /// Overwritten on each scheduled end trace; only RemoveCallerComponentIdFromOutGoingCache
        /// reads it.
        /// </summary>
        private SharedCrossProcessData outGoingCache = null;
        /// <summary>
        /// One shared stateless instance, used in place of a real transaction-trace command when
        /// shouldDoTT is false.
        /// </summary>
        internal static readonly NoOpTransactionTraceCommand NoOpTransactionTraceCommand = new NoOpTransactionTraceCommand();

        public AsyncTaskFrontendTracer(com.melsabex.introscope.agent.IAgent agent, com.melsabex.util.properties.AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject): base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            shouldDoTT = calculateBooleanParameter("shouldDoTT", true);
            // we do this to avoid referencing the actual type as it is unavailable on lower .net Runtime versions (< 4.0)
            taskType = Type.GetType("System.Threading.Tasks.Task");
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The task-returning check uses the probe identification, so it is made before any
            // correlation data is touched.
            ProbeIdentification identification = data.getProbeInformation().getProbeIdentification();
            bDoesTraceMethodReturnTask = AsyncTaskUtil.DoesTracedMethodTurnTask(identification);
            base.ITracer_startTrace(tracerIndex, data);
            if (bDoesTraceMethodReturnTask)
            {
                SharedCrossProcessData cpData = data.getSharedCrossProcessData();
                // If the invocation carries no shared data, the correlation cache is used instead,
                // so the async ids below are always written somewhere.
                if (cpData == null)
                {
                    cpData = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
                }
                // Generates the async id, which is then read back from the out-params under
                // "AsyncTxnTraceId".
                cpData.SetAsyncTxnTraceId();
                string asyncTxnTraceId = cpData.getStringParamOut("AsyncTxnTraceId");
                if (asyncTxnTraceId != null)
                {
                    // The wall-clock start time is passed as a string together with the async id,
                    // so async caller information is recorded only when an id was actually
                    // produced.
                    com.melsabex.introscope.agent.util.AsyncLocalHelper.UpdateAsyncCallerInfo(data.getWallClockStartTime().ToString(), asyncTxnTraceId, logger, module);
                }
                // An incoming "TxnTraceId" is republished as out-param "AsyncTxnTraceId2".
                // TransactionTraceCommand looks up that same key in the in-params to fill
                // "CallerTxnTraceId".
                string asyncTxnTraceId1 = cpData.getStringParamIn("TxnTraceId");
                if (asyncTxnTraceId1 != null)
                {
                    cpData.addParamOut("AsyncTxnTraceId2", asyncTxnTraceId1);
                }
            }
        }

        /// <summary>
        /// Runs when the traced method returns, which may be before its task has finished. If
        /// elementData is not InvocationData, nothing happens at all, not even the base end trace.
        /// </summary>
        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
        {
            bool isDebugEnabled = logger.isDebugEnabled();
            InvocationData data = elementData as InvocationData;
            if (data != null)
            {
                object asyncTask = data.getInvocationReturnValueAsObject();
                // A ValueTask that wraps a Task or another source keeps it in the private "_obj"
                // field. If the field is missing or null, the ValueTask itself goes on to the Task
                // check.
                if (AsyncTaskUtil.IsObjectTypeValueTask(asyncTask))
                {
                    // Unwrap ValueTask
                    BindingFlags bindingFlags = BindingFlags.DeclaredOnly | BindingFlags.NonPublic | BindingFlags.Instance;
                    FieldInfo valueTaskField = asyncTask.GetType().GetField("_obj", bindingFlags);
                    if (valueTaskField != null)
                    {
                        var valuetTaskObj = valueTaskField.GetValue(asyncTask);
                        if (valuetTaskObj != null)
                        {
                            asyncTask = valuetTaskObj;
                        }
                    }
                }
                // A return value that is not a Task is finished synchronously by the base class,
                // so its timing ends when the method returns.
                if (!AsyncTaskUtil.IsObjectTypeTask(asyncTask))
                {
                    if(isDebugEnabled)
                        logger.debug(kAsyncModule, "The Invocation method does not return Task");
                    base.doOnEndTrace(tracerIndex, elementData, element);
                    return;
                }
                // Read for every call, so each trace command gets the outgoing correlation
                // object of its own request; the field keeps the most recent one.
                SharedCrossProcessData currentOutGoing = new com.melsabex.introscope.agent.transactiontrace.ThreadCorrelationId().getOutgoingNonSerializedCrossProcessData();
                outGoingCache = currentOutGoing;
                // The component name, the filter status and the probe names are all captured here
                // on the calling thread, because the commands run later when the task completes.
                string resourceName = getComponentName(data);
                // The cursor element for this tracerIndex is the blame point whose repositories
                // MetricCommand updates on completion.
                com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionElement element1 = data.getStartCursorAt(tracerIndex) as com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionElement;
                if (element1 != null)
                {
                    MetricCommand metricCommand = new MetricCommand.Builder()
                                                        .StartTime(data.getWallClockStartTime())
                                                        .TransactionElement(element1)
                                                        .InvocationData(data)
                                                        .Module(module)
                                                        .Agent(fAgent)
                                                        .Build();

                    IAsyncTaskCommand ttCommand = null;
                    // Captured now, because the current transaction context is only available at
                    // this point. TransactionTraceCommand can still qualify later through the
                    // legacy filters.
                    bool isCurrentTraceQualified = com.melsabex.introscope.agent.filter.FilterController.isCurrentTransactionMarkedForCollection();
                    if (shouldDoTT)
                    {
                        ProbeIdentification pIdentification = data.getProbeInformation().getProbeIdentification();
                        // AsyncCor is not set here, so the command's asyncCorData stays null and
                        // execute takes the crossProcessData branch with currentOutGoing.
                        ttCommand =
                             new TransactionTraceCommand.Builder()
                                            .StartTime(data.getWallClockStartTime())
                                            .ClassName(pIdentification.getRuntimeFullClassName())
                                            .MethodName(pIdentification.getProbeMethodName())
                                            .FilterStatus(isCurrentTraceQualified)
                                            .CorID(currentOutGoing)
                                            .ResourceName(resourceName)
                                            .Agent(fAgent)
                                            .Module(module)
                                            .Parameters(GetAdditionParameters(data))
                                            .Build();
                    }
                    else
                    {
                        ttCommand = NoOpTransactionTraceCommand;
                    }

                    // Runs once the task completes, with the completed task as its argument.
                    // Metrics are recorded first, then the trace command runs.
                    Action<object> continuationAction = (completedTask) =>
                    {
                        metricCommand.execute(completedTask);
                        ttCommand.execute(completedTask);
                    };

                    try
                    {
                        // Resolved once per tracer instance; the parameter types are looked up by
                        // name for the same reason as taskType.
                        if (null == continueMethodHandle)
                        {
                            typeParamsForContinueWithAPI = new Type[2] {
                                    Type.GetType("System.Action`1[System.Threading.Tasks.Task]"),
                                    Type.GetType("System.Threading.Tasks.TaskContinuationOptions")
                            };
                            continueMethodHandle = taskType.GetMethod("ContinueWith", typeParamsForContinueWithAPI);
                        }

                        // Action<object> is accepted where Action<Task> is expected, through
                        // delegate contravariance. The two enum flags are read by reflection and
                        // OR'ed together as integers into one options value.
                        object[] methodParameters = { continuationAction,
                                                      Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("ExecuteSynchronously").GetValue(null)) |
                                                      Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("PreferFairness").GetValue(null))};
                        // The continuation task returned by ContinueWith is discarded; the
                        // completion work runs inside continuationAction.
                        continueMethodHandle.Invoke(asyncTask, methodParameters);
                    }
                    catch (Exception ex)
                    {
                        // If scheduling fails, only an error is logged. Neither command runs, and
                        // the base end trace is not called either.
                        logger.error(com.melsabex.introscope.agent.trace.hc2.ASingleInstanceTracerFactoryHC.kModule, string.Format("Failed to schedule the command Error Message:{0} Stack Trace: {1}", ex.Message, ex.StackTrace));
                    }
                }
                else
                {
                    // Without a MelsabexTransactionElement at the cursor, no commands are built
                    // and the task is not watched.
                    logger.error(module, "Unexpected the cursor is null");
                }
            }
        }

        /// <summary>
        /// Extension point whose map is merged into the trace parameters. Returning null leaves the
        /// command's parameters null, so nothing extra is added.
        /// </summary>
        virtual public MapGlue GetAdditionParameters(InvocationData data)
        {
            return null;
        }


        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
        {
            // Task-returning calls never offer transaction elements here, because their trace
            // comes from TransactionTraceCommand when the task completes.
            if (bDoesTraceMethodReturnTask) return;
            if (shouldDoTT)
            {
                base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
            }
        }

        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
        {
            // Mirrors the end-trace variant: skipped for task-returning calls, and otherwise only
            // passed to the base when shouldDoTT is true.
            if (bDoesTraceMethodReturnTask) return;
            if (shouldDoTT)
            {
                base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
            }
        }

        override public Boolean ITracerFactory_isShutoff()
        {
            // This factory is never shut off, regardless of configuration.
            return false;
        }

        /// <summary>
        /// Removes "Caller Component ID" from the in-params of the outgoing data captured by the
        /// most recent end trace. It does nothing before any end trace has set outGoingCache.
        /// </summary>
        public void RemoveCallerComponentIdFromOutGoingCache()
        {
            if (outGoingCache != null)
            {
                outGoingCache.removeParamIn("Caller Component ID");
            }
        }
    }

    /// <summary>
    /// Completes blame-point bookkeeping when an awaited task finishes. It records elapsed time,
    /// marks the invocation finished, counts and reports failures, and lowers the concurrency
    /// counters.
    /// </summary>
    internal class MetricCommand : IAsyncTaskCommand
    {
        private long startTime;
        /// <summary>
        /// A weak reference, so a pending continuation does not keep the element alive. If the
        /// element has been collected, execute does nothing at all.
        /// </summary>
        private WeakReference txnElement;
        private InvocationData invocationData;
        private com.melsabex.util.feedback.IModuleFeedbackChannel logger;
        private com.melsabex.introscope.agent.IAgent agent;
        private com.melsabex.util.feedback.Module module;
        private com.melsabex.dotnetglue.java.util.MapGlue parameters;

        /// <summary>
        /// A private constructor; instances come only from Builder.
        /// </summary>
        private MetricCommand() { }

        public void execute(Object asyncTask)
        {
            com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionElement element = txnElement.Target as com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionElement;
            if (element != null)
            {
                // All repositories are taken from the element's start-trace blame point rather
                // than from the element itself.
                com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionElement timerElement = element.getMelsabexStartTraceBlamePoint();
                long endTime = SystemGlue.currentTimeMillis();
                // Measured to task completion, not to method return; for example, a start of 1000
                // and an end of 1250 record 250 ms.
                long wallClockTime = endTime - startTime; 
                com.melsabex.introscope.agent.trace.cas.IRepository timerRT = timerElement.getTimerRepository();
                if (timerRT != null)
                {
                    timerRT.update(com.melsabex.introscope.agent.trace.hc2.BlamePointTracer.getUpdater(), wallClockTime, startTime, endTime);
                }
                timerRT = timerElement.getPerIntervalRepository();
                if (timerRT != null)
                {
                    // The per-interval count goes up by one invocation, and the 0 argument carries
                    // no duration.
                    timerRT.update(com.melsabex.introscope.agent.trace.hc2.BlamePointTracer.getIncreaser(), 0, startTime, endTime);
                }
                InvocationData data = invocationData;
                if (data != null)
                {
                    logger.debug(module, "Completed async task (stalled: " + data.isStalled() + ")");
                    // Marks the invocation finished only now that the task has completed; if no
                    // InvocationData was given to the builder, this step is skipped.
                    data.setFinished(true);
                }
                timerRT = timerElement.getErrorsRepository();
                if (timerRT != null)
                {
                    // Task.Exception is non-null only for a faulted task, and then it is an
                    // AggregateException. A faulted task increments the error count and sends an
                    // error snapshot.
                    Object asyncException = ReflectionUtil.GetProperty(asyncTask, "Exception");
                    if (asyncException != null)
                    {
                        timerRT.update(com.melsabex.introscope.agent.trace.hc2.BlamePointTracer.getIncreaser(), 0, startTime, endTime);
                        // parameters is null unless Parameter or Parameters was called on the
                        // builder, which the tracer in this file does not do.
                        com.melsabex.introscope.agent.feature.ErrorFeature.constructAndSendAsyncErrorSnapshotToServer((Exception)asyncException, data, 
                                                                                                                    startTime, endTime, parameters, agent);
                    }
                }


                // since this blame point has all repositories concurrentRT,
                // decrease them all
                com.melsabex.introscope.agent.trace.cas.ICounterRepository cRepo = timerElement.getConcurrentInvocations();
                // A single concurrency repository takes precedence; otherwise every non-null entry
                // in the array is decreased.
                if (cRepo != null)
                {
                    cRepo.decrease(endTime);
                }
                else
                {
                    com.melsabex.introscope.agent.trace.cas.ICounterRepository[] cRepos = timerElement.getConcurrentInvocationsRepositoryAsArray();
                    for (int cRepoIndex = 0; cRepoIndex < cRepos.Length; cRepoIndex++)
                    {
                        if (cRepos[cRepoIndex] != null)
                        {
                            cRepos[cRepoIndex].decrease(endTime);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every setter writes into one command instance, and Build returns that same object, so
        /// calls made after Build still change it.
        /// </summary>
        public class Builder
        {
            private MetricCommand command;

            public Builder()
            {
                command = new MetricCommand();
            }

            public Builder Agent(com.melsabex.introscope.agent.IAgent agent)
            {
                command.agent = agent;
                // Also supplies the logger, which execute uses when invocation data is present.
                command.logger = agent.IAgent_getModuleFeedback();
                return this;
            }

            public Builder Module(com.melsabex.util.feedback.Module module)
            {
                command.module = module;
                return this;
            }

            public Builder StartTime(long startTime)
            {
                command.startTime = startTime;
                return this;
            }

            public Builder TransactionElement(com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionElement transactionElement)
            {
                // The element is only stored weakly; see txnElement.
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
                    // The map is created lazily, so the command keeps a null map until the first
                    // parameter is added.
                    command.parameters = new HashMapGlue();
                }

                command.parameters.put(key, value);
                return this;
            }

            public Builder Parameters(MapGlue parameters)
            {
                // A null map is ignored; otherwise its entries are copied into the command's own
                // map.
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

            public MetricCommand Build()
            {
                return command;
            }
        }
    }

    /// <summary>
    /// A unit of work run from the task continuation, with the completed task as its argument.
    /// </summary>
    internal interface IAsyncTaskCommand
    {
        void execute(Object asyncTask);
    }

    /// <summary>
    /// Builds one transaction component for the async span, from start time to task completion,
    /// tagged with class, method and correlation ids. It queues the component to the agent only
    /// when the transaction qualifies.
    /// </summary>
    internal class TransactionTraceCommand : IAsyncTaskCommand
    {
        private SharedCrossProcessData crossProcessData;
        private long startTime;
        private string resourceName;
        private com.melsabex.util.feedback.IModuleFeedbackChannel logger;
        private com.melsabex.introscope.agent.IAgent agent;
        private com.melsabex.util.feedback.Module module;
        private string className;
        private string methodName;
        private bool filterStatus;
        private com.melsabex.dotnetglue.java.util.MapGlue parameters;
        private com.melsabex.introscope.agent.transactiontrace.CorAsyncData asyncCorData;

        private TransactionTraceCommand() { }

        public void execute(object asyncTask)
        {
            long endTime = SystemGlue.currentTimeMillis();
            // The duration is in milliseconds, measured from the captured start time to the moment
            // the continuation runs.
            TransactionComponentData componentData = TransactionComponentData.createMilliSecTransactionComponentData(resourceName, startTime, endTime - startTime);

            // At least one correlation source is required; with neither, only an error is logged
            // and nothing is sent.
            if (asyncCorData != null || crossProcessData != null)
            {
                MapGlue componentParams = componentData.getParameters();
                componentParams.put("Class", className);
                componentParams.put("AsyncMethod", methodName);
                componentParams.put("IsAsyncTrace", "true");
                //Look for async exception
                Exception asyncException = ReflectionUtil.GetProperty(asyncTask, "Exception") as Exception;
                if (asyncException != null)
                {
                    componentParams.put("Error Message", InvocationData.limitSize(asyncException.Message));
                    componentParams.put("Exception", InvocationData.limitSize(asyncException.GetType().Name));
                    if (asyncException.StackTrace != null)
                    {
                        componentParams.put("Exception Stack Trace", InvocationData.limitSize(asyncException.StackTrace));
                    }
                }
                // asyncCorData takes precedence over crossProcessData; each id is copied only when
                // present.
                if (asyncCorData != null)
                {
                    if (logger.isDebugEnabled(module))
                    {
                        logger.debug(module, "Create TT for resourceName: " + resourceName + ", asyncCorData: " + asyncCorData + ", thread.ManagedThreadId=" + System.Threading.Thread.CurrentThread.ManagedThreadId);
                    }
                    if (asyncCorData.GetCorid() != null)
                        componentParams.put("CorCrossProcessData", asyncCorData.GetCorid());
                    if (asyncCorData.GetAsyncTxnTraceId() != null)
                        componentParams.put("TxnTraceId", asyncCorData.GetAsyncTxnTraceId());
                    if (asyncCorData.GetFrontendTxnTraceId() != null)
                        componentParams.put("FrontendTxnTraceId", asyncCorData.GetFrontendTxnTraceId());
                    if (asyncCorData.GetComponentId() != null)
                        componentParams.put("Component ID", asyncCorData.GetComponentId());
                    if (asyncCorData.GetCallerComponentId() != null)
                        componentParams.put("Caller Component ID", asyncCorData.GetCallerComponentId());
                }
                else if (crossProcessData != null)
                {
                    // The check is at debug level, but the message is written at info level.
                    if (logger.isDebugEnabled(module))
                    {
                        logger.info(module, "Create TT for resourceName: " + resourceName + ", crossProcessData: " + crossProcessData.getCorrelationID() + ", thread.ManagedThreadId: " + System.Threading.Thread.CurrentThread.ManagedThreadId);
                    }
                    com.melsabex.introscope.agent.trace.hc2.TransactionHarvestHelper.includeCorParams(componentParams, crossProcessData);
                    // If the request was received inside a background thread the Caller Component ID param won't be part of the Outgoing Params, hence looking here for such data (from the BA in this caase).
                    string callerComponentID = crossProcessData.getStringParamOut("Caller Component ID");
                    // The out-param caller id is stored under the key "Component ID".
                    if (callerComponentID != null)
                        componentParams.put("Component ID", callerComponentID);
                    // Both trace ids are read from the in-params of the captured correlation data.
                    string txnTraceID = crossProcessData.getStringParamIn("AsyncTxnTraceId");
                    if (txnTraceID != null)
                        componentParams.put("TxnTraceId", txnTraceID);
                    string callerTxnTraceID = crossProcessData.getStringParamIn("AsyncTxnTraceId2");
                    if (callerTxnTraceID != null)
                    {
                        componentParams.put("CallerTxnTraceId", callerTxnTraceID);
                    }
                    else
                    {
                        // With no in-param caller id, any "CallerTxnTraceId" already in the map is
                        // dropped when it equals "TxnTraceId", ignoring case. For example, "ab1"
                        // and "AB1" match and are removed.
                        string tempTxnTraceID = componentParams.getValue("TxnTraceId") as string;
                        string tempcallerTxnTraceID = componentParams.getValue("CallerTxnTraceId") as string;
                        if (string.Compare(tempTxnTraceID, tempcallerTxnTraceID, true) == 0)
                        {
                            componentParams.remove("CallerTxnTraceId");
                        }
                    }

                    SequenceId seq = crossProcessData.getSeqID();
                    if (seq != null)
                    {
                        string seqNo = seq.getSequenceId();
                        if (seqNo != null)
                            componentParams.put("SeqNoCrossProcessData", seqNo);
                    }
                }
                // A trace that qualified at end-trace time skips the legacy filters because of the
                // short-circuit; otherwise those filters judge the finished component.
                filterStatus = filterStatus || com.melsabex.introscope.agent.filter.FilterController.pessimisticLegacyFiltersExecute(componentData);
                if (filterStatus)
                {
                    // Extra parameters are merged only for qualifying traces, after the "Trace
                    // Type" marker is set.
                    componentParams.put("Trace Type", "Normal");
                    if (parameters != null)
                    {
                        componentParams.putAll(parameters);
                    }
                    // Queuing to the agent is the only way the trace leaves this command.
                    agent.IAgent_queueEvent(componentData);
                    logger.debug(module, "Sent transaction trace");
                }
            }
            else
            {
                logger.error(module, "Valid Cross Process Data not received");
            }
        }

        /// <summary>
        /// Same single-instance pattern as MetricCommand.Builder: Build returns the object being
        /// filled.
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

            public Builder AsyncCor(com.melsabex.introscope.agent.transactiontrace.CorAsyncData asyncCorData)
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

            public Builder Module(com.melsabex.util.feedback.Module module)
            {
                command.module = module;
                return this;
            }

            public Builder ResourceName(string resourceName)
            {
                command.resourceName = resourceName;
                return this;
            }

            public Builder Agent(com.melsabex.introscope.agent.IAgent agent)
            {
                command.agent = agent;
                command.logger = agent.IAgent_getModuleFeedback();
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

            public TransactionTraceCommand Build()
            {
                return command;
            }

            /// <summary>
            /// Unlike the other setters, this one is internal; it seeds the filter decision taken
            /// on the calling thread.
            /// </summary>
            internal Builder FilterStatus(bool isCurrentTraceQualified)
            {
                command.filterStatus = isCurrentTraceQualified;
                return this;
            }
        }
    }

    /// <summary>
    /// Used when shouldDoTT is false, so the continuation needs no null check before calling
    /// execute.
    /// </summary>
    internal class NoOpTransactionTraceCommand : IAsyncTaskCommand
    {
        void IAsyncTaskCommand.execute(Object asyncTask) { }
    }
}
