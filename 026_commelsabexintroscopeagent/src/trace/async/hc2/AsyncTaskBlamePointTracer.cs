/*
 * Blame-point tracer for methods that may return a Task or ValueTask. At start it collects async
 * correlation ids into a CorAsyncData stored on the invocation data under "AsyncCor". The ids come
 * from the async-local SharedAsyncData, the transaction cache and the cross-process correlation
 * cache. At end it reads that record back and builds a MetricCommand and, when shouldDoTT is on
 * (default true), a TransactionTraceCommand. Both run as a continuation of the returned task,
 * scheduled through AsyncUtils.TaskContinueWith. A return value that is not a Task falls back to
 * the base end handling. For Task-returning methods the base offer hooks are skipped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;

using com.melsabex.compat;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.agent.transactiontrace;

using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
    public class AsyncTaskBlamePointTracer : BlamePointTracer
    {
        private static readonly Module module = new Module("AsyncTaskBlamePointTracer");
        private IAgent fAgent;
        private volatile Type taskType;
        private Boolean shouldShutOff = false;
        private volatile Type[] typeParamsForContinueWithAPI;
        private MethodInfo continueMethodHandle;
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Set on every start from the probed method and read by both offer overrides. Being an
        /// instance field, it holds the value from the latest start on this tracer.
        /// </summary>
        private bool bDoesTraceMethodReturnTask;
        /// <summary>
        /// Key for storing the start-time CorAsyncData on the invocation data and reading it back
        /// at end; AsyncTaskFrontendTracer reads the same literal key.
        /// </summary>
        private const String AsyncCoreKey = "AsyncCor";
        private bool shouldDoTT = true;

        public AsyncTaskBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            shouldDoTT = calculateBooleanParameter("shouldDoTT", true);
            taskType = Type.GetType("System.Threading.Tasks.Task");

            // Computed once per tracer instance and returned as is by ITracerFactory_isShutoff.
            shouldShutOff = com.melsabex.introscope.agent.util.AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            ProbeIdentification ProbedMethod = data.getProbeInformation().getProbeIdentification();
            if (logger.isDebugEnabled())
                logger.debug(String.Format("In AsyncTaskBlamePointTracer::ITracer_startTrace, probe code: {0}::{1}", ProbedMethod.getProbeClassName(), ProbedMethod.getProbeMethodName()));

            // Set before the base start call, so the offer overrides see this invocation's value.
            bDoesTraceMethodReturnTask = AsyncTaskUtil.DoesTracedMethodTurnTask(ProbedMethod);

            base.ITracer_startTrace(tracerIndex, data);

            // Prefers the cache attached to this invocation and falls back to the admin-held one
            // when none is attached.
            SharedCrossProcessData crossProcessCorrelationCache = data.getSharedCrossProcessData();
            if (crossProcessCorrelationCache == null)
                crossProcessCorrelationCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();

            VirtualStack.TransactionCache transactionCache = VirtualStack.getTransactionCache();
            CorAsyncData corAsyncData = new CorAsyncData();
            // sharedAsyncLocal.Value is used without a null check, so an async-local value must
            // already exist when this start runs.
            SharedAsyncData sharedAsyncData = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value;
            corAsyncData.SetCorid(sharedAsyncData.GetCorid());
            corAsyncData.SetFrontendTxnTraceId(sharedAsyncData.GetFrontendTxnTraceId());
            corAsyncData.SetCallerTimestamp(transactionCache.GetCallerTimestamp());
            corAsyncData.SetCallerTxnTraceId(transactionCache.GetCallerTxnTraceId());

            corAsyncData.SetComponentId(crossProcessCorrelationCache.getStringParamOut("Caller Component ID"));

            // The initial async trace id is the incoming TxnTraceId. For Task-returning methods
            // traced together with an async correlation tracer, the outgoing AsyncTxnTraceId
            // replaces it below.
            corAsyncData.SetAsyncTxnTraceId(crossProcessCorrelationCache.getStringParamIn("TxnTraceId"));

            // Stored before the Task branch, so every start leaves a record, including starts of
            // methods that do not return Task.
            data.put(AsyncCoreKey, corAsyncData);
            if (bDoesTraceMethodReturnTask)
            {
                crossProcessCorrelationCache.SetAsyncTxnTraceId();

                // The outgoing CallerTimestamp is this invocation's wall-clock start time
                // converted to text.
                crossProcessCorrelationCache.addParamOut("CallerTimestamp", data.getWallClockStartTime().ToString());

                if (AsyncTaskUtil.IsTracersContainingAsyncCorrelationTracer(data))
                {
                    String asyncTxnTraceId = crossProcessCorrelationCache.getStringParamOut("AsyncTxnTraceId");
                    corAsyncData.SetAsyncTxnTraceId(asyncTxnTraceId);

                    // Inside a backend, only the CorAsyncData record receives the new id; the
                    // async-local caller info is updated only outside one.
                    if (!transactionCache.isInBackend())
                        com.melsabex.introscope.agent.util.AsyncLocalHelper.UpdateAsyncCallerInfo(data.getWallClockStartTime().ToString(), asyncTxnTraceId, logger, module);
                }
            }

            if (logger.isDebugEnabled())
                logger.debug(module, "Create corAsync: " + corAsyncData.ToString());

        }

        /// <summary>
        /// The invocation is registered with StallFeatureBase as a pending task before the base
        /// finish runs.
        /// </summary>
        override  public void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            StallFeatureBase.ResisterPendingTask(data);

            base.ITracer_finishTrace(tracerIndex, data);
        }

        override public void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            Boolean LoggerDebugEnabled = logger.isDebugEnabled();

            InvocationData realData = elementData as InvocationData;
            if (realData != null)
            {
                Object theTaskObject = realData.getInvocationReturnValueAsObject();

                // A ValueTask is unwrapped through its private _obj field. When that field holds
                // an object, the object replaces the return value; otherwise the ValueTask itself
                // stays. In both cases the Task check below decides the path.
                if (AsyncTaskUtil.IsObjectTypeValueTask(theTaskObject))
                {
                    BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
                    FieldInfo field = theTaskObject.GetType().GetField("_obj", flags);
                    if (field != null)
                    {
                        Object objValue = field.GetValue(theTaskObject);
                        if (objValue != null)
                        {
                            theTaskObject = objValue;
                        }
                    }
                }

                // Non-Task results get the ordinary base end handling and return early, so no
                // async commands are built for them.
                if (!AsyncTaskUtil.IsObjectTypeTask(theTaskObject))
                {
                    if (LoggerDebugEnabled)
                    {
                        logger.debug(module, "The Invocation method does not return Task");
                    }

                    base.doOnEndTrace(tracerIndex, elementData, element);
                    return;
                }

                var resource = getComponentName(realData);

                MelsabexTransactionElement cursor = realData.getStartCursorAt(tracerIndex) as MelsabexTransactionElement;

                if (null != cursor)
                {
                    // The start record is read back. A still-null async trace id is filled from
                    // the current outgoing AsyncTxnTraceId, and the filled record is what the
                    // transaction trace command receives below.
                    CorAsyncData corAsyncData = realData.get_Renamed(AsyncCoreKey) as CorAsyncData;
                    // Empty strings, not nulls, reach the metric parameters when there is no
                    // record or no id.
                    var asyncTxnTraceId = String.Empty;
                    var frontendTxnTraceId = String.Empty;
                    if (corAsyncData != null)
                    {
                        if (corAsyncData.GetAsyncTxnTraceId() == null)
                        {
                            SharedCrossProcessData crossProcessCorrelationCache = realData.getSharedCrossProcessData();
                            if (crossProcessCorrelationCache == null)
                                crossProcessCorrelationCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
                            corAsyncData.SetAsyncTxnTraceId(crossProcessCorrelationCache.getStringParamOut("AsyncTxnTraceId"));
                        }

                        if (corAsyncData.GetAsyncTxnTraceId() != null)
                            asyncTxnTraceId = corAsyncData.GetAsyncTxnTraceId();

                        if (corAsyncData.GetFrontendTxnTraceId() != null)
                            frontendTxnTraceId = corAsyncData.GetFrontendTxnTraceId();
                    }

                    ProbeIdentification ProperNameAndArgumentsOfProbedMethod = realData.getProbeInformation().getProbeIdentification();
                    String className = ProperNameAndArgumentsOfProbedMethod.getRuntimeFullClassName();
                    String methodName = ProperNameAndArgumentsOfProbedMethod.getProbeMethodName();

                    MetricCommand metricCommand = new MetricCommand.Builder()
                        .StartTime(realData.getWallClockStartTime())
                        .TransactionElement(cursor)
                        .InvocationData(realData)
                        .Module(module)
                        .Parameter("ResourceName", resource)
                        .Parameter("ClassName", className)
                        .Parameter("MethodName", methodName)
                        .Parameter("AsyncTxnTraceId", asyncTxnTraceId)
                        .Parameter("FrontendTxnTraceId", frontendTxnTraceId)
                    .Agent(fAgent)
                    .Build();

                    var ttCommand = null as IAsyncTaskCommand;
                    var filterStatus = FilterController.isCurrentTransactionMarkedForCollection();

                    // The two builds differ only in AsyncCor. With a start record, the transaction
                    // trace carries its correlation ids; without one, it is built from the
                    // remaining fields alone.
                    if (shouldDoTT)
                    {
                        if (corAsyncData != null)
                        {
                            if (LoggerDebugEnabled)
                            {
                                logger.debug(module, "Create TransactionTraceCommand using corAsync: " + corAsyncData.ToString());
                            }

                            ttCommand = new TransactionTraceCommand.Builder()
                                .StartTime(realData.getWallClockStartTime())
                                .ClassName(className)
                                .MethodName(methodName)
                                .FilterStatus(filterStatus)
                                .ResourceName(resource)
                                .AsyncCor(corAsyncData)
                                .Agent(fAgent)
                                .Module(module)
                                .Parameters(GetAdditionParameters(realData))
                                .Build();
                        }
                        else
                        {
                            ttCommand = new TransactionTraceCommand.Builder()
                                .StartTime(realData.getWallClockStartTime())
                                .ClassName(className)
                                .MethodName(methodName)
                                .FilterStatus(filterStatus)
                                .ResourceName(resource)
                                .Agent(fAgent)
                                .Module(module)
                                .Parameters(GetAdditionParameters(realData))
                                .Build();
                        }
                    }
                    else
                    {
                        ttCommand = NoOpTransactionTraceCommand;
                    }

                    // The continuation runs the metric command first and the trace command second,
                    // each with the finished task.
                    Action<Object> produceMetricAndGenerateTrasaction = (asyncTask) =>
                    {
                        metricCommand.execute(asyncTask);
                        ttCommand.execute(asyncTask);                        
                    };

                    try
                    {
                        // A scheduling failure is logged under the factory module and not
                        // rethrown.
                        AsyncUtils.TaskContinueWith(theTaskObject, produceMetricAndGenerateTrasaction);
                    }
                    catch (Exception e)
                    {
                        logger.error(ASingleInstanceTracerFactoryHC.kModule, string.Format("Failed to schedule the command Error Message:{0} Stack Trace: {1}", e.Message, e.StackTrace));
                    }
                }
                else
                {
                    logger.error(module, "Unexpected the cursor is null");
                }
            }
        }
        /// <summary>
        /// Supplies no extra parameters here; an override can return parameters that are passed
        /// into the transaction trace command.
        /// </summary>
        public virtual MapGlue GetAdditionParameters(InvocationData data)
        {
            return null;
        }

        /// <summary>
        /// For Task-returning methods nothing is offered to the base, and trace output comes from
        /// the continuation's command. For other methods the base offer runs only when shouldDoTT
        /// is on.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            if (bDoesTraceMethodReturnTask)
                return;

            if (shouldDoTT)
                base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
        }

        /// <summary>
        /// Same rule as the end hook, applied at start.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            if (bDoesTraceMethodReturnTask)
                return;

            if (shouldDoTT)
                base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
        }
        public override bool ITracerFactory_isShutoff()
        {
            return shouldShutOff;
        }

        /// <summary>
        /// Shared command used in place of a transaction trace when shouldDoTT is off;
        /// AsyncTaskBackendTracer uses this same instance.
        /// </summary>
        internal static readonly NoOpTransactionTraceCommand NoOpTransactionTraceCommand = new NoOpTransactionTraceCommand();

    }

}
