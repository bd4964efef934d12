/*
 * A blame point tracer for methods that may return a Task or ValueTask. At start, it takes a
 * snapshot of the current correlation identifiers into a CorAsyncData and stores it in the
 * invocation data. At end, if the result is a task, it attaches a continuation that uses that
 * snapshot to record metrics, and also a transaction trace unless shouldDoTT is off, when the task
 * completes. Results that are not tasks fall back to the base blame point handling at end.
 * Subclasses can supply extra transaction trace parameters through GetAdditionParameters, and the
 * shared no-op command is also used by the backend tracer.
 */
using System;
using System.Collections.Generic;
using com.melsabex.introscope.agent.trace;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using System.Reflection;
using com.melsabex.util.feedback;
using com.melsabex.util;
using Action = System.Action;
using Type = System.Type;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.server.transaction;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    public class AsyncTaskBlamePointTracer : BlamePointTracer
    {
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncTaskBlamePointTracer");
        /// <summary>
        /// The single instance used as the transaction trace command when shouldDoTT is off, both
        /// here and in AsyncTaskBackendTracer.
        /// </summary>
        internal static readonly NoOpTransactionTraceCommand NoOpTransactionTraceCommand = new NoOpTransactionTraceCommand();
        private bool shouldDoTT = true;
        /// <summary>
        /// The key under which ITracer_startTrace stores the CorAsyncData that doOnEndTrace reads
        /// back from the same invocation data.
        /// </summary>
        private const string AsyncCoreKey = "AsyncCor";
        private com.melsabex.introscope.agent.IAgent fAgent;
        private volatile System.Type taskType;
        private bool shouldShutOff;
        private volatile Type[] typeParamsForContinueWithAPI;
        private System.Reflection.MethodInfo continueMethodHandle;
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Set from the probe on every start and read by the offer overrides. It belongs to the
        /// tracer instance, not to a single invocation.
        /// </summary>
        private bool bDoesTraceMethodReturnTask;

        public AsyncTaskBlamePointTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            shouldDoTT = calculateBooleanParameter("shouldDoTT", true);
            // Unlike in the backend tracer, taskType is resolved here in the constructor. Only the
            // ContinueWith parameter types and method handle are resolved lazily.
            taskType = Type.GetType("System.Threading.Tasks.Task");
            this.shouldShutOff = com.melsabex.introscope.agent.util.AsyncLocalHelper.shouldSkipTracerForNet5(this.getParameter(com.melsabex.introscope.agent.KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
    }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
            if (logger.isDebugEnabled()) logger.debug(String.Format("In AsyncTaskBlamePointTracer::ITracer_startTrace, probe code: {0}::{1}", probe.getProbeClassName(), probe.getProbeMethodName()));
            // Computed before the base start logic, so that the offer overrides, which return
            // early for Task-returning methods, see this call's value.
            bDoesTraceMethodReturnTask = AsyncTaskUtil.DoesTracedMethodTurnTask(probe);
            base.ITracer_startTrace(tracerIndex, data);

            SharedCrossProcessData sharedCrossProcessData = data.getSharedCrossProcessData();
            // Falls back to the global correlation cache when the invocation carries no shared
            // cross-process data. doOnEndTrace repeats the same fallback.
            if (sharedCrossProcessData == null)
            {
                sharedCrossProcessData = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            }

            com.melsabex.introscope.agent.blame.VirtualStack.TransactionCache transactionCache = com.melsabex.introscope.agent.blame.VirtualStack.getTransactionCache();
            // The snapshot takes the corid and frontend trace id from the async-local shared data,
            // and the caller timestamp and caller trace id from the virtual stack's transaction
            // cache. The component id comes from the outgoing "Caller Component ID" value, and the
            // async trace id from the incoming "TxnTraceId" value.
            CorAsyncData corAsync = new CorAsyncData();
            com.melsabex.introscope.agent.transactiontrace.SharedAsyncData sharedAsyncData = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value; // need to get corid
            corAsync.SetCorid(sharedAsyncData.GetCorid());
            corAsync.SetFrontendTxnTraceId(sharedAsyncData.GetFrontendTxnTraceId());
            corAsync.SetCallerTimestamp(transactionCache.GetCallerTimestamp());
            corAsync.SetCallerTxnTraceId(transactionCache.GetCallerTxnTraceId());
            corAsync.SetComponentId(sharedCrossProcessData.getStringParamOut("Caller Component ID"));
            corAsync.SetAsyncTxnTraceId(sharedCrossProcessData.getStringParamIn("TxnTraceId"));
            data.put(AsyncCoreKey, corAsync);

            // Only Task-returning methods start an async transaction: an async trace id is set on
            // the shared data, and the start time is published as the outgoing "CallerTimestamp".
            if(bDoesTraceMethodReturnTask)
            {
                sharedCrossProcessData.SetAsyncTxnTraceId();
                sharedCrossProcessData.addParamOut("CallerTimestamp", data.getWallClockStartTime().ToString());
                // Update Caller AsyncTxnTraceId in frontend Sqltask - async tracer (only so can be transfer further in case caller async is at backend)
                if (AsyncTaskUtil.IsTracersContainingAsyncCorrelationTracer(data))
                {
                    // When an async correlation tracer is also present, the snapshot's async trace
                    // id is replaced by the outgoing one just set. Outside the backend, the caller
                    // timestamp and id are also pushed to the async-local caller info.
                    string asyncTxnTraceId = sharedCrossProcessData.getStringParamOut("AsyncTxnTraceId");
                    corAsync.SetAsyncTxnTraceId(asyncTxnTraceId);
                    if (!transactionCache.isInBackend())
                    {
                        com.melsabex.introscope.agent.util.AsyncLocalHelper.UpdateAsyncCallerInfo(data.getWallClockStartTime().ToString(), asyncTxnTraceId, logger, module);
                    }
                }
            }
            
            if (logger.isDebugEnabled()) logger.debug(module, "Create corAsync: " + corAsync.ToString());
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
        {
            bool isDebugLoggingEnabled = logger.isDebugEnabled();

            InvocationData data = (elementData as InvocationData);
            if (data != null)
            {
                object taskObject = data.getInvocationReturnValueAsObject();
                // A ValueTask is unwrapped through its private _obj field. The backing object
                // replaces the ValueTask only when it is non-null, and the Task check below then
                // decides whether it is a Task.
                if (AsyncTaskUtil.IsObjectTypeValueTask(taskObject))
                {
                    BindingFlags privateField = BindingFlags.IgnoreCase | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                    FieldInfo backingTaskField = taskObject.GetType().GetField("_obj",privateField);
                    if (backingTaskField != null)
                    {
                        var backingTaskObject = backingTaskField.GetValue(taskObject);
                        if (backingTaskObject != null)
                        {
                            taskObject = backingTaskObject;
                        }
                    }
                }

                // Anything IsObjectTypeTask rejects is finished synchronously by the base tracer,
                // and nothing below runs. Task results skip base.doOnEndTrace and are measured in
                // the continuation instead.
                if (!(AsyncTaskUtil.IsObjectTypeTask(taskObject)))
                {                   
                    if(isDebugLoggingEnabled) logger.debug(module, "The Invocation method does not return Task");
                    base.doOnEndTrace(tracerIndex, elementData, element);
                    return;
                }

                // obtaining the name
                string sName = this.getComponentName(data);

                // get the transactionElementsOfInterest
                WilyTransactionElement transactionElementsOfInterest = data.getStartCursorAt(tracerIndex) as WilyTransactionElement;

                if (transactionElementsOfInterest != null)
                {
                    // get the correlation data cached in the start tracer
                    CorAsyncData corAsync = data.get_Renamed(AsyncCoreKey) as CorAsyncData;
                    // Empty strings are the defaults sent as metric parameters when no snapshot or
                    // id exists. For example, a missing corAsync sends both AsyncTxnTraceId and
                    // FrontendTxnTraceId as empty.
                    var asyncTxnTraceId = String.Empty;
                    var frontendTraceId = String.Empty;
                    if (corAsync != null)
                    {
                        // The async id captured at start can still be null. In that case it is
                        // filled here from the outgoing "AsyncTxnTraceId" on the current shared
                        // data, and it stays null if that is also absent.
                        if (corAsync.GetAsyncTxnTraceId() == null)
                        {
                            SharedCrossProcessData sharedCrossProcessData = data.getSharedCrossProcessData();
                            if (sharedCrossProcessData == null)
                            {
                                sharedCrossProcessData = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
                            }
                            // SddAwait callback does not know about the AsyncTxnTraceIdOut key, we need to save it if we are inside an async method that doesn't use SddAwait
                            corAsync.SetAsyncTxnTraceId(sharedCrossProcessData.getStringParamOut("AsyncTxnTraceId"));
                        }

                        if (corAsync.GetAsyncTxnTraceId() != null)
                        {
                            asyncTxnTraceId = corAsync.GetAsyncTxnTraceId();
                        }
                        if (corAsync.GetFrontendTxnTraceId() != null)
                        {
                            frontendTraceId = corAsync.GetFrontendTxnTraceId();
                        }
                    }
                    ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
                    string sClassName = probe.getRuntimeFullClassName();
                    string sMethodName = probe.getProbeMethodName();
                    // The metric command carries the resource, class and method names, plus both
                    // trace ids, as named parameters.
                    MetricCommand metricCommand = new MetricCommand.Builder().
                          StartTime(data.getWallClockStartTime()).
                          TransactionElement(transactionElementsOfInterest).
                          InvocationData(data).
                          Module(module).
                          Parameter("ResourceName", sName).
                          Parameter("ClassName", sClassName).
                          Parameter("MethodName", sMethodName).
                          Parameter("AsyncTxnTraceId", asyncTxnTraceId).
                          Parameter("FrontendTxnTraceId", frontendTraceId).
                          Agent(fAgent).
                          Build();

                    IAsyncTaskCommand ttCommand = null;
                    bool isTransactionMarkedForCollection = com.melsabex.introscope.agent.filter.FilterController.isCurrentTransactionMarkedForCollection();
                    if (shouldDoTT)
                    {
                        // With a snapshot, the trace command is built with AsyncCor so the trace
                        // can be correlated. Without one, the same command is built without
                        // correlation. Both get GetAdditionParameters, which returns null unless a
                        // subclass overrides it.
                        if (corAsync != null)
                        {
                            if (isDebugLoggingEnabled) logger.debug(module, "Create TransactionTraceCommand using corAsync: " + corAsync.ToString());
                            ttCommand = new TransactionTraceCommand.Builder().StartTime(data.getWallClockStartTime()).
                                  ClassName(sClassName).
                                  MethodName(sMethodName).
                                  FilterStatus(isTransactionMarkedForCollection).
                                  ResourceName(sName).
                                  AsyncCor(corAsync).
                                  Agent(fAgent).
                                  Module(module).
                                  Parameters(this.GetAdditionParameters(data)).
                                  Build();
                        }
                        else
                        {
                            ttCommand = new TransactionTraceCommand.Builder().StartTime(data.getWallClockStartTime()).
                                  ClassName(sClassName).
                                  MethodName(sMethodName).
                                  FilterStatus(isTransactionMarkedForCollection).
                                  ResourceName(sName).
                                  Agent(fAgent).
                                  Module(module).
                                  Parameters(this.GetAdditionParameters(data)).
                                  Build();
                        }
                    }
                    else
                    {
                        ttCommand = NoOpTransactionTraceCommand;
                    }

                    // Action<Object> is accepted where Action<Task> is required because Action is
                    // contravariant. The lambda captures both commands, which run once the task
                    // completes.
                    Action<Object> action = (asyncTask) =>
                    {
                        metricCommand.execute(asyncTask);
                        ttCommand.execute(asyncTask);
                    };

                    // invoke the generic method ContinueWith that accepts Action<> delegate with appropriate generic type
                    //ContinueWith(Action<Task> action, TaskContinuationOptions continuationOptions)
                    try
                    {
                        // Resolved once per tracer instance, on the first Task result:
                        // Task.ContinueWith(Action<Task>, TaskContinuationOptions).
                        if (continueMethodHandle == null)
                        {
                            typeParamsForContinueWithAPI = new[] { Type.GetType("System.Action`1[System.Threading.Tasks.Task]"), 
                                                                       Type.GetType("System.Threading.Tasks.TaskContinuationOptions"), };
                            continueMethodHandle = taskType.GetMethod("ContinueWith", typeParamsForContinueWithAPI);
                        }

                        object[] paramList = new object[2];
                        paramList[0] = action;
                        // ExecuteSynchronously | PreferFairness, read by reflection and combined
                        // as integers.
                        paramList[1] = Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("ExecuteSynchronously").GetValue(null)) | Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("PreferFairness").GetValue(null));
                        continueMethodHandle.Invoke(taskObject, paramList);
                    }
                    catch (Exception e)
                    {
                        // Scheduling failures are logged under the factory module and swallowed,
                        // so the continuation never runs for this call.
                        logger.error(ASingleInstanceTracerFactoryHC.kModule, String.Format("Failed to schedule the command Error Message:{0} Stack Trace: {1}", e.Message, e.StackTrace));
                    }
                }
                else
                {
                    logger.error(module, "Unexpected the cursor is null");
                }
            }
        }

        /// <summary>
        /// By default, no extra parameters are supplied. AsyncSqlTaskBlamePointTracer instead
        /// returns the "additionParams" map from the invocation data.
        /// </summary>
        public virtual MapGlue GetAdditionParameters(InvocationData data)
        {
            return null;
        }

        /// <summary>
        /// For Task-returning methods, no element is offered at either end. Otherwise, elements are
        /// offered through the base class only when shouldDoTT is on.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
        {
            if (bDoesTraceMethodReturnTask) return;

            if (shouldDoTT)
                base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
        }

        /// <summary>
        /// Follows the same rule as the end-trace override.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
        {
            if (bDoesTraceMethodReturnTask) return;

            if (shouldDoTT)
                base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
        }

        /// <summary>
        /// Returns the shut-off decision fixed in the constructor.
        /// </summary>
        public override Boolean ITracerFactory_isShutoff()
        {
            return shouldShutOff;
        }
    }

}
