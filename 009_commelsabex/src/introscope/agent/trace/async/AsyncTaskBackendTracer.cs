/*
 * Measures calls that return a Task or ValueTask, recording their metrics only when the returned
 * task completes. At end of trace, each tracer builds a MetricCommand, which holds the start time
 * and a weak link to the call's transaction element. When enabled, it also builds a
 * TransactionTraceCommand carrying the captured correlation data. Both commands are wrapped in one
 * delegate and attached to the task through Task.ContinueWith, which is found by reflection. When
 * that delegate runs, MetricCommand records duration, count, failures and concurrency against the
 * start-trace blame point. The backend tracer also stamps ids on the thread's cross-process data
 * at start and unwraps ValueTask results before attaching.
 */
using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.stat.cache;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.async

{
    using BackendTracer = com.melsabex.introscope.agent.trace.hc2.BackendTracer;
    using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
    using IAsyncTaskCommand = com.melsabex.introscope.agent.trace.async.hc2.IAsyncTaskCommand;
    using TransactionTraceCommand = com.melsabex.introscope.agent.trace.async.hc2.TransactionTraceCommand;
    /// <summary>
    /// Backend variant. Transaction-trace commands are off unless the shouldDoTT parameter is true.
    /// The tracer can be shut off by AsyncLocalHelper, based on the class-name list read from the
    /// TR_classNamesOnlyForNet5_key parameter and the probe.
    /// </summary>
    public class AsyncTaskBackendTracer : BackendTracer
    {
        private IAgent fAgent;
        private com.melsabex.util.feedback.Module kAsyncModule = new com.melsabex.util.feedback.Module("AsyncTaskBackendTracer");
        /// <summary>
        /// These reflection handles for Task.ContinueWith(Action&lt;Task&gt;,
        /// TaskContinuationOptions) are filled on the first end of trace and reused afterwards.
        /// continueMethodHandle being null is the only signal that they are not yet resolved.
        /// </summary>
        private volatile Type taskType;
        private volatile Type[] typeParamsForContinueWithAPI;
        private MethodInfo continueMethodHandle = null;
	    private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncTaskBackendTracer");

        private readonly IModuleFeedbackChannel logger;
        private bool shouldDoTT;
        private bool shouldShutOff;

        public AsyncTaskBackendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) 
            : base(agent, parameters, probe, sampleTracedObject) 
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            shouldDoTT = calculateBooleanParameter("shouldDoTT", false);
            // Computed once per tracer instance and reported unchanged by
            // ITracerFactory_isShutoff.
            shouldShutOff = AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // After the base start, the thread's shared cross-process data gets a component id and
            // an async transaction trace id. doOnEndTrace reads these back when it captures the
            // outgoing correlation.
            base.ITracer_startTrace(tracerIndex, data);
            SharedCrossProcessData crossProcessCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            crossProcessCache.setComponentId();
            crossProcessCache.SetAsyncTxnTraceId();
        }
        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            InvocationData data = elementData as InvocationData;
            SharedCrossProcessData corrIdFromThread = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            SharedCrossProcessData corrId;
            // The caller component id parameter is removed before the outgoing non-serialized copy
            // is taken, so the copy handed to the transaction-trace command lacks it.
            corrIdFromThread.allowedIncreaseComponentId();
            corrIdFromThread.removeParamOut("Caller Component ID");
            corrId = corrIdFromThread.getOutgoingNonSerializedInstance();
            
            bool isDebugEnabled = logger.isDebugEnabled(); 
            // Stack elements that are not InvocationData are ignored: nothing is scheduled and
            // nothing is logged.
            if (data !=null)
            {
                // The probed method's return value is the task to watch. If it is null, the
                // GetType call below throws, the catch logs the failure, and no metrics are
                // recorded for this call.
                object launchedTask = data.getInvocationReturnValueAsObject();

                MelsabexTransactionElement melsabexElement = data.getStartCursorAt(tracerIndex) as MelsabexTransactionElement;
                if (melsabexElement != null)
                {
                    string component = getComponentName(data);
                    // Built on the calling thread, so the start time and element come from this
                    // invocation and not from whatever thread later completes the task.
                    MetricCommand metricCommand = new MetricCommand.Builder().
                        StartTime(data.getWallClockStartTime()).
                        TransactionElement(melsabexElement).
                        Module(module).
                        Agent(fAgent).
                        Build();

                    IAsyncTaskCommand ttCommand;

                    // Read here at end of trace and stored in the command; it is not re-read when
                    // the task completes.
                    bool isCurrentTransactionMarkedForCollection = FilterController.isCurrentTransactionMarkedForCollection();

                    if (shouldDoTT)
                    {
                        ProbeIdentification probeIdentification = data.getProbeInformation().getProbeIdentification();
                        ttCommand = new TransactionTraceCommand.Builder().
                        StartTime(data.getWallClockStartTime()).
                        ClassName(probeIdentification.getRuntimeFullClassName()).
                        MethodName(probeIdentification.getProbeMethodName()).
                        FilterStatus(isCurrentTransactionMarkedForCollection).
                        CorID(corrId).
                        ResourceName(component).
                        Agent(fAgent).
                        Module(module).
                        Build();
                    }
                    else
                    {
                        // A shared no-op instance lets the continuation call ttCommand without
                        // checking whether traces are enabled.
                        ttCommand = AsyncTaskBlamePointTracer.NoOpTransactionTraceCommand;
                    }

                    // One delegate runs both commands, metrics first. It is typed Action<object>
                    // yet passed where ContinueWith expects Action<Task>, which delegate
                    // contravariance allows. It is also called directly for pooled ValueTask
                    // sources.
                    Action<object> asyncContinuation = delegate(object asyncTask)
                    {
                        metricCommand.execute(asyncTask);
                        ttCommand.execute(asyncTask);
                    };
                    try
                    {
                        // ValueTask has no ContinueWith, so it is converted with AsTask first unless it
                        // is backed by a pooled source that the caller alone may consume; a
                        // name match also covers the generic ValueTask`1.
                        if (((MemberInfo)launchedTask.GetType()).Name.Contains("ValueTask"))
                        {
                            FieldInfo sourceField = launchedTask.GetType().GetField("_obj", BindingFlags.NonPublic | BindingFlags.Instance);
                            object source = sourceField != null ? sourceField.GetValue(launchedTask) : null;
                            // A ValueTask whose field holds a Task, or holds null as a completed
                            // ValueTask does, goes through AsTask. One wrapping any other source
                            // object is recorded at once. The same holds if no such field is
                            // found.
                            if (source == null || source is System.Threading.Tasks.Task)
                            {
                                MethodInfo mi = launchedTask.GetType().GetMethod("AsTask");
                                // launchedTask now holds a Task, so the ContinueWith path below
                                // applies to it.
                                launchedTask = mi.Invoke(launchedTask, new object[] { });
                            }
                            else
                            {
                                // No continuation can be attached to a pooled source, so the call
                                // is recorded as ended now.
                                asyncContinuation(launchedTask);
                                // Returning here skips ContinueWith, so the duration recorded is
                                // measured up to end of trace, not to the real completion.
                                return;
                            }
                        }
                        // Resolved lazily on first use. The Action`1 and TaskContinuationOptions
                        // types are looked up by name so the exact ContinueWith overload is
                        // selected.
                        if(continueMethodHandle == null) {
                            taskType = Type.GetType("System.Threading.Tasks.Task");
                            typeParamsForContinueWithAPI = new Type[] {Type.GetType("System.Action`1[System.Threading.Tasks.Task]"), Type.GetType("System.Threading.Tasks.TaskContinuationOptions") };
                            continueMethodHandle = taskType.GetMethod("ContinueWith", typeParamsForContinueWithAPI);
                        }
                        
                        object[] continueMethodArguments = new object[2];
                        continueMethodArguments[0] = asyncContinuation;
                        // ExecuteSynchronously and PreferFairness are read from the enum by
                        // reflection and OR-ed as integers. ExecuteSynchronously asks for the
                        // continuation to run on the thread that completes the task.
                        continueMethodArguments[1] =  Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("ExecuteSynchronously").GetValue(null)) |
                            Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("PreferFairness").GetValue(null));
                        // If the task has already finished, ContinueWith still runs the
                        // continuation, so metrics are recorded in either case.
                        continueMethodHandle.Invoke(launchedTask, continueMethodArguments);
                    }
                    catch (System.Exception ex)
                    {
                        // Any reflection or scheduling failure is logged with the probe's class
                        // and method and then swallowed. The traced call goes on unaffected, but
                        // its metrics and trace for this invocation are lost.
                        ProbeIdentification probeIdentification = data.getProbeInformation().getProbeIdentification();
                        logger.error(ASingleInstanceTracerFactoryHC.kModule, String.Format("Failed to schedule the command for probe {2}:{3} Error Message:{0} Stack Trace: {1}", ex.Message, ex.StackTrace, probeIdentification.getProbeClassName(), probeIdentification.getProbeMethodName()));
                    }
                }
                else
                {
                    // Without a MelsabexTransactionElement at the start cursor there is nothing to
                    // attribute metrics to, so only an error is logged.
                    logger.error(module, "Unexpected the cursor is null");
                }
            }
        }

        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
        }

        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            //Not implemented 
        }

        public override bool ITracerFactory_isShutoff()
        {
            // True disables this tracer for the probe, as decided once in the constructor.
            return this.shouldShutOff;
        }
    }

    /// <summary>
    /// Blame-point variant. Transaction-trace commands are on unless shouldDoTT is false, and the
    /// tracer never reports itself shut off. Correlation comes from a new ThreadCorrelationId, and
    /// return values reach ContinueWith as they are, with no ValueTask handling.
    /// </summary>
    public class AsyncTaskBlamePointTracer : BlamePointTracer
    {
        private IAgent fAgent;
        private com.melsabex.util.feedback.Module kAsyncModule = new com.melsabex.util.feedback.Module("AsyncTaskBlamePointTracer");
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncTaskBlamePointTracer");
        private volatile Type taskType;
        private volatile Type[] typeParamsForContinueWithAPI;
        private MethodInfo continueMethodHandle = null;
        internal static readonly NoOpTransactionTraceCommand NoOpTransactionTraceCommand = new NoOpTransactionTraceCommand();

        private readonly IModuleFeedbackChannel logger;
        private bool shouldDoTT = true;

        public AsyncTaskBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
           : base(agent, parameters, probe, sampleTracedObject)
       {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();   
            shouldDoTT = calculateBooleanParameter("shouldDoTT", true);
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            bool isDebugEnabled = logger.isDebugEnabled(); 
            InvocationData data = elementData as InvocationData;
            if (data != null)
            {
                object launchedTask = data.getInvocationReturnValueAsObject();                
                // Correlation is captured before scheduling, so the continuation reports the
                // calling thread's correlation even if it runs on another thread.
                SharedCrossProcessData corrId = (new ThreadCorrelationId()).getOutgoingNonSerializedCrossProcessData();

                if (isDebugEnabled)
                {
                    logger.debug(kAsyncModule, "Correlation Id before scheduling the task..." + corrId.getCorrelationID());
                }

                string component = getComponentName(data);

                MelsabexTransactionElement melsabexElement = data.getStartCursorAt(tracerIndex) as MelsabexTransactionElement;
                if (melsabexElement != null)
                {
                    MetricCommand metricCommand = new MetricCommand.Builder().
                        StartTime(data.getWallClockStartTime()).
                        TransactionElement(melsabexElement).
                        Module(module).
                        Build();

                    IAsyncTaskCommand ttCommand;

                    bool isCurrentTransactionMarkedForCollection = FilterController.isCurrentTransactionMarkedForCollection();

                    if (shouldDoTT)
                    {
                        ProbeIdentification probeIdentification = data.getProbeInformation().getProbeIdentification();
                        ttCommand = new TransactionTraceCommand.Builder().
                            StartTime(data.getWallClockStartTime()).
                            ClassName(probeIdentification.getRuntimeFullClassName()).
                            MethodName(probeIdentification.getProbeMethodName()).
                            FilterStatus(isCurrentTransactionMarkedForCollection).
                            CorID(corrId).
                            ResourceName(component).
                            Agent(fAgent).
                            Module(module).
                            Build();
                    }
                    else
                    {
                        // The same shared no-op command as in the backend tracer.
                        ttCommand = NoOpTransactionTraceCommand;
                    }

                    Action<object> asyncContinuation = delegate(object asyncTask)
                    {
                        metricCommand.execute(asyncTask);
                        ttCommand.execute(asyncTask);
                    };
                    try
                    {
                        if(continueMethodHandle == null) {
                            taskType = Type.GetType("System.Threading.Tasks.Task");
                            typeParamsForContinueWithAPI = new Type[] {Type.GetType("System.Action`1[System.Threading.Tasks.Task]"), Type.GetType("System.Threading.Tasks.TaskContinuationOptions") };
                            continueMethodHandle = taskType.GetMethod("ContinueWith", typeParamsForContinueWithAPI);
                        }
                        
                        object [] continueMethodArguments = new object[2];
                        continueMethodArguments[0] = asyncContinuation;
                        continueMethodArguments[1] =  Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("ExecuteSynchronously").GetValue(null)) |
                            Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("PreferFairness").GetValue(null));
                        // As in the backend tracer, an already-completed task still gets its
                        // continuation run.
                        continueMethodHandle.Invoke(launchedTask, continueMethodArguments);
                    }   
                    catch (System.Exception ex)
                    {
                        // Unlike the backend tracer's message, this one carries no probe class or
                        // method.
                        logger.error(ASingleInstanceTracerFactoryHC.kModule, String.Format("Failed to schedule the command Error Message:{0} Stack Trace: {1}", ex.Message, ex.StackTrace));
                    }
                }
                else
                {
                    logger.error(module, "Unexpected the cursor is null");
                }
            }
        }
        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
        }

        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            //Not implemented 
        }

        public override bool ITracerFactory_isShutoff()
        {
            // Always false: this variant has no shut-off parameter.
            return false;
        }
    }

    /// <summary>
    /// Records one async call's metrics when its task finishes. The transaction element is held
    /// weakly so that a pending task does not keep it alive.
    /// </summary>
    internal class MetricCommand : IAsyncTaskCommand
    {
        private long startTime;
        private WeakReference txnElement;    
        private IModuleFeedbackChannel logger;
        private IAgent agent;
        private com.melsabex.util.feedback.Module module;

        /// <summary>
        /// Private so that instances come only from Builder.
        /// </summary>
        private MetricCommand() { }

        public void execute(object asyncTask)
        {
            MelsabexTransactionElement transactionElement = txnElement.Target as MelsabexTransactionElement;
            if (transactionElement == null)
            {
                // If the element has been collected, nothing is recorded, including the
                // concurrent-invocation decrease.
                return;
            }

            MelsabexTransactionElement element = transactionElement.getMelsabexStartTraceBlamePoint();

            long currentTime = com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis();

            // Example: a start time of 10000 and completion at 10350 give 350 to the timer
            // repository. This requires getWallClockStartTime to use the same clock as
            // currentTimeMillis.
            long perTransactionValue = (currentTime - startTime);

            // Each repository is optional; a null one is skipped without affecting the others.
            IRepository timerRepository = element.getTimerRepository();
            if(timerRepository != null)
            {
              timerRepository.update(BlamePointTracer.getUpdater(), perTransactionValue, startTime, currentTime);
            }
            IRepository perIntervalRepository = element.getPerIntervalRepository();
            if(perIntervalRepository != null)
            {
                perIntervalRepository.update(BlamePointTracer.getIncreaser(), 0, startTime, currentTime);
            }

            IRepository errorsRepository = element.getErrorsRepository();
            // Counts an error only when the task's Exception property is non-null, that is, when
            // it faulted. Cancelled and successful tasks are not counted.
            if(errorsRepository  != null && ReflectionUtil.GetProperty(asyncTask, "Exception") != null)
            {
                errorsRepository.update(BlamePointTracer.getIncreaser(), 0, startTime, currentTime);
            }

            // Either the single concurrent counter is decreased, or, when it is absent, every
            // non-null counter in the array form.
            ICounterRepository concurrentAccumulatorRepository_ = element.getConcurrentInvocations();
            if (concurrentAccumulatorRepository_ != null)
            {
                concurrentAccumulatorRepository_.decrease(currentTime);
            }
            else
            {
                ICounterRepository[] concurrentAccumulatorRepositorys = element.getConcurrentInvocationsRepositoryAsArray();
                for (int i = 0; i < concurrentAccumulatorRepositorys.Length; i++)
                {
                    ICounterRepository repo = concurrentAccumulatorRepositorys[i];
                    if (repo != null)
                    {
                        repo.decrease(currentTime);
                    }
                }
            }                      
        }

        /// <summary>
        /// Each setter mutates one shared instance and Build returns that same instance. Reusing a
        /// builder after Build would therefore change an already-built command.
        /// </summary>
        public class Builder
        {
            MetricCommand command;
            public Builder()
            {
                command = new MetricCommand();
            }

            public Builder Agent(IAgent agent)
            {
                command.agent = agent;
                // The logger is taken from the agent at the same time, so Agent must be called for
                // logger to be set.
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

            public Builder TransactionElement(MelsabexTransactionElement transactionElement)
            {
                // Must be called before execute runs, since execute dereferences txnElement
                // without a null check.
                command.txnElement = new WeakReference(transactionElement);
                return this;
            }

            public MetricCommand Build()
            {
                return command;
            }
        }
    }

    /// <summary>
    /// Used when transaction traces are disabled, so the continuation can always call ttCommand.
    /// </summary>
    class NoOpTransactionTraceCommand : IAsyncTaskCommand
    {
        //intentionally empty
        public void execute(object asyncTask)
        {          
        }
    }
}
