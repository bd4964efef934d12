/*
 * Tracks an async state machine across its resumptions as one blame point. It shares one
 * StateMachineTransactionContext between invocations through the logical call context, keyed by
 * the awaiter type's assembly-qualified name. loadStartTraceData must run first for an invocation,
 * because it stores the context under TransactionContextKey, and the other methods read it back
 * from the InvocationData. doOnStartTrace and doOnEndTrace bracket each resumption: they record
 * per-thread CPU times and push the transaction element onto the context's stack. Once the task is
 * final, UpdateMetricsAndConstructAndSendTrace pops that element, updates timer, error and CPU
 * repositories and builds the trace component. InitMainTraceRelated, ProcessMainTraceRelated and
 * ReleaseContext move trace ids through cross-process data and free the call context slot.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.@async.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.clock;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Web;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    /// trace one blame point
    public class AsyncStateMachineHelperTracer : BlamePointTracer
    {
        /// <summary>
        /// Read from the "isTransactionContextOwner" parameter. Only an owner queues the finished
        /// trace itself and flags the context for release; a non-owner stores its component under
        /// CalledComponentKey instead.
        /// </summary>
        private bool isContextOwner;
        /// <summary>
        /// When true, constructAndSendTrace returns before building any trace component, although
        /// metrics are still updated.
        /// </summary>
        private bool IsBTRole;
        /// <summary>
        /// When true, component names containing "Fragments" are reported with "Frontends" instead.
        /// </summary>
        private bool bIsFragmentsEnabled;

        /// <summary>
        /// InvocationData key under which a non-owner stores its built component;
        /// constructAndSendTrace reads the same key back as the single called component.
        /// </summary>
        private readonly string CalledComponentKey = "agent.trace.async.child.ttcomponent";

        private readonly Module module;
        private readonly IModuleFeedbackChannel logger;
        private IAgent agent;

        /// <summary>
        /// Key under which loadStartTraceData stores the shared context on each InvocationData; the
        /// name formatter reads the context through this same key.
        /// </summary>
        public static readonly String TransactionContextKey = "agent.trace.async.hc2.statmachineTxnKey";
        /// <summary>
        /// Shared empty array used when no called component was stored, so no array is allocated
        /// per trace.
        /// </summary>
        public static readonly TransactionComponentData[] kNoCalledComponents = new TransactionComponentData[0];
        /// <summary>
        /// Formatter cache key whose value, when present, becomes the "Application Name" trace
        /// parameter.
        /// </summary>
        public static readonly string ApplicationPlaceHolder = "{applicationname}";
        public AsyncStateMachineHelperTracer(IAgent agent,
            AttributeListing parameters,
            ProbeIdentification probe,
            object sampleTracedObject,
            Module moduleIn) :
            base(agent, parameters, probe, sampleTracedObject)
        {
            this.logger = agent.IAgent_getModuleFeedback();
            this.agent = agent;
            module = moduleIn;
            // Each of the three flags is false when the probe parameters leave it out.
            isContextOwner = calculateBooleanParameter("isTransactionContextOwner", false);
            IsBTRole = calculateBooleanParameter("IsBTRole", false);
            bIsFragmentsEnabled = calculateBooleanParameter("IsFragmentsEnabled", false);
        }

        
        /// <summary>
        /// Finds or creates the context and returns it; the result is never null. It looks first on
        /// this InvocationData, then in the logical call context under the awaiter type's
        /// assembly-qualified name, and otherwise builds a new context. Logical call context data
        /// flows into later awaits on other threads, so resumptions of the same state machine type
        /// in one flow share a single context.
        /// </summary>
        public object loadStartTraceData(InvocationData data)
        {
            bool IsDebugEnabled = logger.isDebugEnabled();
            InvocationData inData = data;
            StateMachineTransactionContext context = null;
            int tid = Thread.CurrentThread.ManagedThreadId;

            String location = "ITracer_startTrace ";
            object awaiter = inData.getInvocationObject();
            Type awaiterType = awaiter.GetType();
            String awaiterName = awaiterType.AssemblyQualifiedName;
            AsyncStateMachineProcessor.GetState(inData, logger, module, location);

            context = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;

            if (context == null)
            {
                String originalFullName = inData.getInvocationObject().GetType().FullName;

                // Uses the type's FullName, while the call context key below uses the
                // assembly-qualified name.
                AsyncStateMachineEnablingTracer.EnableAsyncStateMachine(originalFullName);

                String CorId = new CorrelationId().getCurrentOutgoingCorrelationIdStrippedForHeader();

                // Reuses a context that an earlier invocation in the same logical call flow
                // published under this type name.
                context = CallContext.LogicalGetData(awaiterName) as StateMachineTransactionContext;

                if (context == null)
                {
                    Stack transactionElementHolder = new Stack();
                    // StartTime defaults to this invocation's wall clock start. A positive first
                    // frontend start time overrides it; for example, a frontend start of 1000 and
                    // an invocation start of 1040 give StartTime 1000, so the measured duration
                    // covers the whole frontend.
                    long StateMachineStart = data.storeWallClockStartTime();
                    if (AsyncLocalHelper.firstFrontendStartTime.Value > 0)
                    {
                        StateMachineStart = AsyncLocalHelper.firstFrontendStartTime.Value;
                    }
                    // The formatter cache taken here later supplies placeholder values to the name
                    // formatter and to constructAndSendTrace.
                    HashMapGlue cache = AsyncStateMachineEnablingTracer.getFormatterCacheCopy();
                    context = new StateMachineTransactionContext(CorId, cache, StateMachineStart, transactionElementHolder);
                    // mainCache later supplies correlation parameters to constructAndSendTrace and
                    // receives the main trace id in InitMainTraceRelated. The incoming caller
                    // component id is removed from it here.
                    context.mainCache = new ThreadCorrelationId().getOutgoingNonSerializedCrossProcessData();
                    context.mainCache.removeParamIn("Caller Component ID");
                    // Publishes the new context so later invocations find it in the LogicalGetData
                    // lookup above; ReleaseContext frees this slot.
                    CallContext.LogicalSetData(awaiterName,context);
                    if (IsDebugEnabled)
                        logger.debug(module, String.Format("AsyncStateMachineHelperTracer: Thr[{0,2}] - {1} in {2}, creating NEW Context, for {3}, CorId = {4}", tid, location, awaiterType.Name, awaiterName, context.CorId));
                }
                else
                {
                    if (IsDebugEnabled)
                        logger.debug(module, String.Format("AsyncStateMachineHelperTracer: Thr[{0,2}] - {1} in {2}, found EXISTING Context, for {3}, CorId = {4}", tid, location, awaiterType.Name, awaiterName, context.CorId));
                }

                //Save to this particular instance data
                data.put(TransactionContextKey, context);
            }

            // Non-null on every path, because each branch above either finds or creates a context.
            return context;
        }
        /// <summary>
        /// Runs when a resumption starts. It raises the concurrent invocation count, marks the
        /// shared context and this element stalled once the context has run longer than the stall
        /// threshold, and captures per-thread CPU start times. It requires loadStartTraceData to
        /// have stored the context on this data first.
        /// </summary>
        public override void doOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement param3)
        {
            logger.isDebugEnabled();

            InvocationData inData = data as InvocationData;
            string location = "doOnStartTrace ";
            AsyncStateMachineProcessor.GetState(inData, logger, module, location);

            logger.debug(module, "AsyncStateMachineHelperTracer: Increasing the concurrent invocation");
            IncreaseConcurrentInvocations(data.getWallClockStartTime(), param3 as MelsabexTransactionElement);
            StateMachineTransactionContext StateMachineContext = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;

            //Check stalled with StartTime
            if (!StateMachineContext.Stalled)
            {
                // The delay is measured from the context's StartTime, not from this resumption.
                // For example, StartTime 1000 and a current time of 31000 give a delay of 30000,
                // which marks the context stalled if the threshold is below that. This method only
                // ever sets the flag and never clears it.
                long delay = MasterClock.currentTimeMillis() - StateMachineContext.StartTime;
                if (StallFeatureBase.sStallThreshold.get() < delay)
                {
                    StateMachineContext.Stalled = true;
                }
            }

            if (StateMachineContext.Stalled)
            {
                // Once the context is stalled, every later element that shares it is marked
                // stalled as well.
                data.setStalled();
            }

            StateMachineTransactionContext.PerThreadStateMachineContext ctx = StateMachineContext.GetThreadContext();

            // Start times are negative only in a new per-thread entry, so they are captured once
            // per thread per context; later resumptions on the same thread keep that first start.
            if (ctx.fTotalStartTimeNanos < 0)
            {
                // we've started this thread for the first time -- let's get our initial start times.
                ctx.fTotalStartTimeNanos = CpuTimingFeature.GetTotalProcessorTimeNanos();
                ctx.fUserStartTimeNanos = CpuTimingFeature.GetUserProcessorTimeNanos();
            }
            // Zeroing the end times tells doOnEndTrace that no end has been recorded since this
            // start.
            ctx.fTotalEndTimeNanos = 0;
            ctx.fUserEndTimeNanos = 0;
        }
        /// <summary>
        /// Pushes the element, records per-thread CPU end times and lowers the concurrency count.
        /// It goes on to report only when a state is read back and the state machine's task is in a
        /// final state. Otherwise it returns and leaves the context for the next resumption; a
        /// stalled element is then marked finished and the stall is kept on the context.
        /// </summary>
        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement param3)
        {
            InvocationData inData = elementData as InvocationData;
            object awaiter = inData.getInvocationObject();
            Type awaiterType = awaiter.GetType();
            String awaiterName = awaiterType.AssemblyQualifiedName;
            int tid = Thread.CurrentThread.ManagedThreadId;

            String location = "doOnEndTrace";

            StateMachineTransactionContext StateMachineContext = inData.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;

            // The push happens before any early return, so the stack grows by one element per
            // resumption. UpdateMetricsAndConstructAndSendTrace pops only the top, which is the
            // final resumption's element. The weak reference does not keep that element alive.
            StateMachineContext.txnElementHolder.Push(new WeakReference(param3));
            StateMachineTransactionContext.PerThreadStateMachineContext ctx = StateMachineContext.GetThreadContext();
            // Only the first end after a start records CPU end times, because doOnStartTrace
            // resets them to 0.
            if (ctx.fTotalEndTimeNanos == 0)
            {
                // first task to finish on this thread sets our total_end time.
                ctx.fTotalEndTimeNanos = CpuTimingFeature.GetTotalProcessorTimeNanos();
                ctx.fUserEndTimeNanos = CpuTimingFeature.GetUserProcessorTimeNanos();
                // Clamping keeps the per-thread delta from going negative. For example, a start of
                // 5000 and a reading of 4900 give an end of 5000 and a delta of 0.
                if (ctx.fTotalEndTimeNanos < ctx.fTotalStartTimeNanos)
                {
                    ctx.fTotalEndTimeNanos = ctx.fTotalStartTimeNanos;
                }
                if (ctx.fUserEndTimeNanos < ctx.fUserStartTimeNanos)
                {
                    ctx.fUserEndTimeNanos = ctx.fUserStartTimeNanos;
                }
            }

            logger.debug(module, "AsyncStateMachineHelperTracer: Decreasing the concurrent invocation");
            DecreaseConcurrentInvocations(inData.getWallClockStartTime(), (param3 as MelsabexTransactionElement).getMelsabexStartTraceBlamePoint());

            Nullable<int> state = AsyncStateMachineProcessor.GetState(inData, logger, module, location);
            // Without a state the task is not examined, and nothing is reported for this
            // resumption.
            if (!state.HasValue)
            {
                if (elementData.isStalled())
                {
                    StateMachineContext.Stalled = true;
                    elementData.setFinished(true);
                }
                return;
            }

            bool isTaskComplete = true;
            System.Object taskObject = AsyncStateMachineProcessor.GetTaskFromStateMachine(inData, logger, module, location);

            // A task that is not yet in its final state means no trace is built for this
            // resumption.
            if (!AsyncStateMachineProcessor.IsTaskInFinalState(taskObject))
            {
                isTaskComplete = false;
            }

            if (!isTaskComplete)
            {
                if (elementData.isStalled())
                {
                    StateMachineContext.Stalled = true;
                    elementData.setFinished(true);
                }
                return;
            }

            UpdateMetricsAndConstructAndSendTrace(inData, taskObject, location);
        }

        /// <summary>
        /// Reports the whole state machine once its task is final. Total time runs from the
        /// context's StartTime to this invocation's finish; for example, 1000 to 1250 gives 250.
        /// Metrics go to the start blame point of the popped element. If the weak reference target
        /// has been collected, no metrics or trace are produced, but an owner still flags the
        /// context for release.
        /// </summary>
        public void UpdateMetricsAndConstructAndSendTrace(InvocationData data, System.Object taskObject, String location)
        {
            StateMachineTransactionContext StateMachineContext = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;
            long startTime = StateMachineContext.StartTime;
            long finishTime = data.getWallClockFinishTime();
            long totalTime = finishTime - startTime;

            Exception exceptionFromTask = AsyncStateMachineProcessor.GetExceptionFromTask(data, taskObject, logger, module, location);

            // Takes the element pushed by doOnEndTrace for this final resumption.
            WeakReference blameTransactionWeakElem = StateMachineContext.txnElementHolder.Pop() as WeakReference;
            if (blameTransactionWeakElem == null)
            {
                logger.error(module, String.Format("TransactionElementHolder is of the type : {0}", blameTransactionWeakElem.GetType()));
            }
            MelsabexTransactionElement blameTransactionElem = blameTransactionWeakElem.Target as MelsabexTransactionElement;
            if (blameTransactionElem != null)
            {
                MelsabexTransactionElement startElement = blameTransactionElem.getMelsabexStartTraceBlamePoint();

                if (ShouldUpdateMetrics())
                {
                    IRepository repo = startElement.getTimerRepository();
                    if (repo != null)
                        repo.update(getUpdater(), totalTime, startTime, finishTime);
                    repo = startElement.getPerIntervalRepository();
                    if (repo != null)
                        repo.update(getIncreaser(), 0, startTime, finishTime);
                    repo = startElement.getErrorsRepository();
                    // The error count goes up only when the task carries an exception; the
                    // per-interval count goes up on every completion.
                    if (repo != null && exceptionFromTask != null)
                        repo.update(getIncreaser(), 0, startTime, finishTime);

                    CpuTimingTransactionElement processorTimingTStartElement = startElement as CpuTimingTransactionElement;
                    if (processorTimingTStartElement != null)
                    {
                        long userTime = 0;
                        long totalTimeAll = 0;
                        // Sums CPU time over every thread that ran part of the state machine and
                        // converts nanoseconds to milliseconds by dividing by 1000000. A negative
                        // per-thread delta is skipped; for example, a thread that started but
                        // never ended keeps an end of 0.
                        foreach (KeyValuePair<int, StateMachineTransactionContext.PerThreadStateMachineContext> threadCtx in StateMachineContext.perThreadContext)
                        {
                            StateMachineTransactionContext.PerThreadStateMachineContext ctx = threadCtx.Value;
                            long userThreadTime = (ctx.fUserEndTimeNanos - ctx.fUserStartTimeNanos) / 1000000;
                            if (userThreadTime >= 0)
                            {
                                userTime += userThreadTime;
                            }

                            long totalThreadTime = (ctx.fTotalEndTimeNanos - ctx.fTotalStartTimeNanos) / 1000000;
                            if (totalThreadTime >= 0)
                            {
                                totalTimeAll += totalThreadTime;
                            }
                        }

                        // we don't really believe the execution was faster than CPU time spent, so just knock our total up a smidgeon, for display purposes.
                        if (userTime > totalTimeAll)
                        {
                            totalTimeAll = userTime;
                        }

                        // System time is the remainder; for example, a total of 80 ms and a user
                        // time of 60 ms give 20 ms.
                        long sysTime = totalTimeAll - userTime;

                        IRepository cpuRepo = processorTimingTStartElement.getCPUUserTimerRepository();
                        if (cpuRepo != null)
                            cpuRepo.update(getUpdater(), userTime, startTime, finishTime);

                        cpuRepo = processorTimingTStartElement.getCPUSystemTimerRepository();
                        if (cpuRepo != null)
                            cpuRepo.update(getUpdater(), sysTime, startTime, finishTime);

                        // Sleep time is wall time not spent on CPU; for example, 250 minus 80
                        // gives 170 ms, which is passed to decorateTT with the CPU figures.
                        long sleepTime = totalTime - totalTimeAll;

                        CpuTimingFeature.decorateTT(data, totalTimeAll, userTime, sleepTime);
                    }
                }

                data.setFinished(true);

                constructAndSendTrace(data, startTime, finishTime, startElement, StateMachineContext);
            }

            // Only the owner flags the context, and ReleaseContext frees the call context slot
            // only when this flag is set.
            if (isContextOwner)
            {
                StateMachineContext.releaseContext = true;
            }

        }

        /// <summary>
        /// Frees the logical call context slot for the awaiter type, but only after an owner has
        /// flagged the context. A later state machine of the same type in this flow then builds a
        /// new context.
        /// </summary>
        public void ReleaseContext(IStackElement elementData)
        {
            InvocationData data = elementData as InvocationData;
            StateMachineTransactionContext context = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;
            if (context != null && context.releaseContext)
            {
                object awaiter = data.getInvocationObject();
                Type awaiterType = awaiter.GetType();
                String awaiterName = awaiterType.AssemblyQualifiedName;
                System.Runtime.Remoting.Messaging.CallContext.FreeNamedDataSlot(awaiterName);
            }
        }

        /// <summary>
        /// Builds a component that spans the state machine's start and finish. An owner queues it
        /// to the agent. A non-owner stores it on the InvocationData under CalledComponentKey,
        /// where a later call on the same data picks it up as the called component. Nothing is
        /// built in the BT role, and nothing beyond the component is done when mainCache is null.
        /// </summary>
        private void constructAndSendTrace(InvocationData data, long startTime, Int64 finishTime, MelsabexTransactionElement element, StateMachineTransactionContext context)
        {
            if (IsBTRole)
            {
                return;
            }
            SharedCrossProcessData corData = context.mainCache;
            logger.debug(module, "Preparing to send the transaction trace");

            TransactionComponentData[] calledComponents;
            TransactionComponentData span = data.get_Renamed(CalledComponentKey) as TransactionComponentData;
            if (span != null)
            {
                calledComponents = new TransactionComponentData[1];
                calledComponents[0] = span;
            }
            else
            {
                calledComponents = kNoCalledComponents;
            }

            String componentName = GetUpdatedComponentName(element);

            long procTime = finishTime - startTime;

            TransactionComponentData componentData = TransactionComponentData.createMilliSecTransactionComponentData(componentName, startTime, procTime, calledComponents);

            // The trace is collected if the transaction is already marked for collection or if the
            // legacy filters accept the component.
            Boolean bTraceTransaction = FilterController.isCurrentTransactionMarkedForCollection();

            if (corData != null)
            {
                componentData.getParameters().put("Class", ((AbstractMapGlue)context.FormatterCache).getValue("{namespaceandclassname}"));
                componentData.getParameters().put("AsyncMethod", ((AbstractMapGlue)context.FormatterCache).getValue("{method}"));
                Object appNameVal = ((AbstractMapGlue)context.FormatterCache).getValue(ApplicationPlaceHolder);
                if (appNameVal != null)
                {
                    componentData.getParameters().put("Application Name", appNameVal);
                }

                componentData.getParameters().put("IsAsyncTrace", "true");


                // Because of the short-circuit ||, the filters run only when the transaction is
                // not already marked, and they see Class, AsyncMethod and IsAsyncTrace already
                // set.
                bTraceTransaction = bTraceTransaction || FilterController.pessimisticLegacyFiltersExecute(componentData);

                if (bTraceTransaction)
                {
                    if (isContextOwner)
                    {
                        TransactionComponentData updatedData;
                        String bizDefName = ((AbstractMapGlue)context.FormatterCache).getValue(AsyncStateMachineBlamePointTracer.BIZDEF_PLACEHOLDER) as string;
                        // With a business definition name, the component is wrapped in a parent of
                        // that name spanning the same time, carrying "Async.BT.Params" when
                        // present. Without one, the component is sent as it is.
                        if (!string.IsNullOrEmpty(bizDefName))
                        {
                            updatedData = TransactionComponentData.createMilliSecTransactionComponentData(bizDefName, startTime, (finishTime - startTime), new TransactionComponentData[] { componentData });
                            HashMapGlue bizDefParams = ((AbstractMapGlue)context.FormatterCache).getValue("Async.BT.Params") as HashMapGlue;
                            if (bizDefParams != null)
                            {
                                updatedData.setParameters(((AbstractMapGlue)context.FormatterCache).getValue("Async.BT.Params") as HashMapGlue);
                            }
                        }
                        else
                        {
                            updatedData = componentData;
                        }
                        TransactionHarvestHelper.includeCorParams(updatedData.getParameters(), corData);

                        updatedData.getParameters().put("Trace Type", "Normal");
                        String currentTxnTraceId = corData.getStringParamIn("TxnTraceId");
                        if (currentTxnTraceId != null)
                        {
                            updatedData.getParameters().put("CallerTxnTraceId", currentTxnTraceId);
                        }

                        SequenceId seqno = corData.getSeqID();
                        if (seqno != null)
                        {
                            String sequenceId = seqno.getSequenceId();
                            if (sequenceId != null)
                            {
                                updatedData.getParameters().put("SeqNoCrossProcessData", sequenceId);
                            }
                        }

                        // Copies the top component's TxnTraceId down the chain of first called
                        // components, one level at a time. For example, in parent, component and
                        // span, both component and span receive it. The loop ends at the first
                        // level that has no called component.
                        String txnTraceId = updatedData.getParameters().getValue("TxnTraceId") as String;
                        int count = updatedData.getCalledComponentCount();
                        TransactionComponentData txnComp = updatedData.getCalledComponent(0);
                        while (count > 0)
                        {
                            txnComp.getParameters().put("TxnTraceId", txnTraceId);
                            count = txnComp.getCalledComponentCount();
                            if (count > 0)
                                txnComp = txnComp.getCalledComponent(0);
                        }

                        agent.IAgent_queueEvent(updatedData);
                        logger.debug(module, "Sent transaction trace");
                    }
                    else
                    {
                        data.put(CalledComponentKey, componentData);
                    }
                }
            }
            else
            {
                logger.error(module, "Valid Cross Process Data not received");
            }
        }

        /// <summary>
        /// Returns an empty string for a null element. With fragments enabled, "Fragments|Foo"
        /// becomes "Frontends|Foo".
        /// </summary>
        private string GetUpdatedComponentName(MelsabexTransactionElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }
            string component_name = ((BlameTransactionElement)element).getComponentName();
            if (bIsFragmentsEnabled && component_name.Contains("Fragments"))
            {
                //It is bIsFragmentsEnabled use Frontend as transaction name 
                component_name = component_name.Replace("Fragments", "Frontends");
            }
            return component_name;
        }
        /// <summary>
        /// This tracer never reports itself as shut off.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }

        /// <summary>
        /// Because of NoInlining this method stays a real frame 0, so index 1 names its caller,
        /// index 2 the caller's caller, and so on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentMethod(int index)
        {
            var st = new StackTrace();
            var sf = st.GetFrame(index);

            return sf.GetMethod().Name;
        }

        /// <summary>
        /// Uses the same frame counting as GetCurrentMethod but returns the declaring type's full
        /// name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentType(int index)
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(index);

            return sf.GetMethod().DeclaringType.FullName;
        }

        /// <summary>
        /// One instance serves every invocation, so per-invocation state lives in InvocationData
        /// and the shared context; the fields hold only configuration.
        /// </summary>
        public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData param2)
        {
            return this;
        }

        /// <summary>
        /// There is nothing to release, because allocateTracer hands out this shared instance.
        /// </summary>
        public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer param2)
        {
        }

        /// <summary>
        /// Assigns the context's main trace id once. The first call generates it, sets it outgoing
        /// as TxnTraceId on mainCache and as FrontendTxnTraceId on the component tracer's
        /// cross-process data. When no caller trace id arrived through a header, it also removes
        /// the incoming trace ids from mainCache. Later calls re-add the existing id. Any outgoing
        /// FrontendTxnTraceId is then passed to AsyncLocalHelper.
        /// </summary>
        public void InitMainTraceRelated(InvocationData data)
        {
            StateMachineTransactionContext context = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;
            if (context != null)
            {
                SharedCrossProcessData xpdata = getComponentTracer().getCrossProcessDataCache();

                if (context.mainTxnTraceId == null)
                {
                    context.mainTxnTraceId = data.GenerateNewTraceId();
                    context.mainCache.addParamOut("TxnTraceId", context.mainTxnTraceId);
                    //for Frontend as transaction, add the FronendTxnTraceId
                    xpdata.addParamOut("FrontendTxnTraceId", context.mainTxnTraceId);
                    xpdata.removeParamOut("Caller Component ID");
                    if (AsyncLocalHelper.callerTxnTraceIdFromHeaderAsyncLocal.Value == null)
                    {
                        context.mainCache.removeParamIn("TxnTraceId");
                        context.mainCache.removeParamIn("CallerTimestamp");
                        context.mainCache.removeParamIn("FrontendTxnTraceId");
                    }
                }
                else
                {
                    xpdata.addParamOut("FrontendTxnTraceId", context.mainTxnTraceId);
                }

                String txnTraceIdOut = xpdata.getStringParamOut("FrontendTxnTraceId");
                if (txnTraceIdOut != null)
                {
                    AsyncLocalHelper.UpdateFrontTxnTraceId(txnTraceIdOut, logger, module);
                }
            }
        }

        /// <summary>
        /// Puts the context's main trace id back as the incoming FrontendTxnTraceId and TxnTraceId
        /// on the component tracer's cross-process data. The id is null if InitMainTraceRelated has
        /// not yet run for this context.
        /// </summary>
        public void ProcessMainTraceRelated(IStackElement elementData)
        {
            InvocationData data = elementData as InvocationData;
            StateMachineTransactionContext context = data.get_Renamed(TransactionContextKey) as StateMachineTransactionContext;
            if (context != null)
            {
                SharedCrossProcessData xpdata = getComponentTracer().getCrossProcessDataCache();

                xpdata.addParamIn("FrontendTxnTraceId", context.mainTxnTraceId);
                xpdata.addParamIn("TxnTraceId", context.mainTxnTraceId);
                //Remove the caller if it is not corresponding to main context
                xpdata.removeParamIn("Caller Component ID");
            }
        }
    }
}
