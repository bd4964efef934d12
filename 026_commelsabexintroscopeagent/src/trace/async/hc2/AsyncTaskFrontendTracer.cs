/*
 * Frontend tracer that, for methods returning Task or ValueTask, defers metric and transaction
 * trace reporting until the returned task completes. At start it may record the invocation as the
 * shared top component. For Task-returning methods it also prepares outgoing async trace ids in
 * the cross-process correlation cache and forwards the incoming TxnTraceId as AsyncTxnTraceId2. At
 * end it unwraps a ValueTask and captures a fresh outgoing correlation cache. It then builds the
 * commands and attaches them to the task through a reflected Task.ContinueWith.
 * RemoveCallerComponentIdFromOutGoingCache edits the cache captured by the latest such end.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.agent.transactiontrace;

using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    /**
    * A frontend tracer.
    */

    public class AsyncTaskFrontendTracer : FrontendTracer
    {
        private static readonly Module module = new Module("AsyncTaskFrontendTracer");
        private IAgent fAgent;
        private volatile Type taskType;
        private volatile Type[] typeParamsForContinueWithAPI;
        private MethodInfo continueMethodHandle;
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Set on each start and read by both offer overrides, so it reflects the latest start on
        /// this tracer.
        /// </summary>
        private bool bDoesTraceMethodReturnTask;
        private SharedCrossProcessData outGoingCache;
        /// <summary>
        /// Used only for the debug message logged when the return value is not a Task.
        /// </summary>
        private Module kAsyncModule = new Module("AsyncTaskFrontendTracer");
        private bool shouldDoTT = true;

        public AsyncTaskFrontendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            shouldDoTT = calculateBooleanParameter("shouldDoTT", true);
            // Resolved once here; the other two ContinueWith lookup fields are filled on the first
            // end that reaches the try block.
            taskType = Type.GetType("System.Threading.Tasks.Task");
        }

        override  public void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            ProbeIdentification probedMethod = data.getProbeInformation().getProbeIdentification();
            bDoesTraceMethodReturnTask = AsyncTaskUtil.DoesTracedMethodTurnTask(probedMethod);

            base.ITracer_startTrace(tracerIndex, data);

            // Only the first invocation that arrives while useSharedTopComponent is on and the
            // slot is null is stored; later ones do not replace it.
            if (AsyncLocalHelper.useSharedTopComponent && AsyncLocalHelper.sharedTopComponent == null)
                AsyncLocalHelper.sharedTopComponent = data;

            if (bDoesTraceMethodReturnTask)
            {
                SharedCrossProcessData crossProcessCorrelationCache = data.getSharedCrossProcessData();
                if (crossProcessCorrelationCache == null)
                    crossProcessCorrelationCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();

                crossProcessCorrelationCache.SetAsyncTxnTraceId();

                // The id is read back after SetAsyncTxnTraceId and pushed into the async caller
                // info only when it is present.
                var asyncTxnTraceId = crossProcessCorrelationCache.getStringParamOut("AsyncTxnTraceId");
                if (asyncTxnTraceId != null)
                {
                    AsyncLocalHelper.UpdateAsyncCallerInfo(data.getWallClockStartTime().ToString(), asyncTxnTraceId, logger, module);
                }

                // The incoming TxnTraceId, when present, is passed on as the outgoing
                // AsyncTxnTraceId2.
                var txnTraceId = crossProcessCorrelationCache.getStringParamIn("TxnTraceId");
                if(txnTraceId != null)
                    crossProcessCorrelationCache.addParamOut("AsyncTxnTraceId2", txnTraceId);

            }
        }

        override public void doOnEndTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
        {
            Boolean LoggerDebugEnabled = logger.isDebugEnabled();

            InvocationData realData = elementData as InvocationData;
            if (realData != null)
            {
                Object theTaskObject = realData.getInvocationReturnValueAsObject();
                // The ValueTask is unwrapped as in the blame-point tracer. A non-null _obj
                // replaces the return value, and the Task check below decides the path.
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

                // Non-Task results get the base end handling and return early; outGoingCache is
                // left unchanged for them.
                if (!AsyncTaskUtil.IsObjectTypeTask(theTaskObject))
                {
                    if (LoggerDebugEnabled)
                    {
                        logger.debug(kAsyncModule, "The Invocation method does not return Task");
                    }

                    base.doOnEndTrace(tracerIndex, elementData, element);
                    return;
                }

                // Created for each Task-returning end from the current thread's correlation data.
                // The field keeps the most recent one.
                SharedCrossProcessData invocationOutGoingCache = new ThreadCorrelationId().getOutgoingNonSerializedCrossProcessData();
                outGoingCache = invocationOutGoingCache;

                var resource = getComponentName(realData);

                // The start cursor must be a WilyTransactionElement; any other type leaves cursor
                // null, and only the error below is logged.
                WilyTransactionElement cursor = realData.getStartCursorAt(tracerIndex) as WilyTransactionElement;

                if (null != cursor)
                {
                    // This is the key AsyncTaskBlamePointTracer stores its CorAsyncData under.
                    // This tracer never stores one, so a record is found only when another tracer
                    // has put it on the same invocation data.
                    var corAsyncData = realData.get_Renamed("AsyncCor") as CorAsyncData;
                    var asyncTxnTraceId = String.Empty;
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
                    }

                    ProbeIdentification ProperNameAndArgumentsOfProbedMethod = realData.getProbeInformation().getProbeIdentification();
                    String className = ProperNameAndArgumentsOfProbedMethod.getRuntimeFullClassName();
                    String methodName = ProperNameAndArgumentsOfProbedMethod.getProbeMethodName();

                    // Carries the same parameters as the blame-point metric command except
                    // FrontendTxnTraceId; a missing id is passed as an empty string.
                    MetricCommand metricCommand = new MetricCommand.Builder()
                    .StartTime(realData.getWallClockStartTime())
                    .TransactionElement(cursor)
                    .InvocationData(realData)
                    .Module(module)
                    .Parameter("ResourceName", resource)
                    .Parameter("ClassName", className)
                    .Parameter("MethodName", methodName)
                    .Parameter("AsyncTxnTraceId", asyncTxnTraceId)
                    .Agent(fAgent)
                    .Build();

                    var ttCommand = null as IAsyncTaskCommand;
                    var filterStatus = FilterController.isCurrentTransactionMarkedForCollection();
                    if(shouldDoTT)
                    {
                        // The correlation id comes from this invocation's own outgoing cache.
                        ttCommand = new TransactionTraceCommand.Builder()
                            .StartTime(realData.getWallClockStartTime())
                            .ClassName(className)
                            .MethodName(methodName)
                            .FilterStatus(filterStatus)
                            .CorID(invocationOutGoingCache)
                            .ResourceName(resource)
                            .Agent(fAgent)
                            .Module(module)
                            .Parameters(GetAdditionParameters(realData))
                            .Build();
                    }
                    else
                    {
                        ttCommand = NoOpTransactionTraceCommand;
                    }

                    // The closure captures both commands built at this end and runs the metric
                    // command before the trace command, each with the finished task.
                    Action<Object> produceMetricAndGenerateTrasaction = ( asyncTask ) =>
                    {
                        metricCommand.execute(asyncTask);
                        ttCommand.execute(asyncTask);                        
                    };

                    try
                    {
                        // The lookup picks the ContinueWith(Action<Task>, TaskContinuationOptions)
                        // overload and is done once per tracer. The options passed are
                        // ExecuteSynchronously | PreferFairness, combined as integers.
                        if (this.continueMethodHandle == null)
                        {
                            typeParamsForContinueWithAPI = new Type[] { Type.GetType("System.Action`1[System.Threading.Tasks.Task]"), Type.GetType("System.Threading.Tasks.TaskContinuationOptions") };
                            continueMethodHandle = this.taskType.GetMethod("ContinueWith", typeParamsForContinueWithAPI);
                        }
                        Object[] paramValues = new Object[]{ produceMetricAndGenerateTrasaction
                                        , Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("ExecuteSynchronously").GetValue(null)) | Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("PreferFairness").GetValue(null))
                        };
                        continueMethodHandle.Invoke(theTaskObject, paramValues);
                    }
                    catch (Exception e)
                    {
                        // A scheduling failure, including a null task target, is logged under the
                        // factory module and not rethrown.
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
        /// Supplies no extra parameters here; an override can return parameters for the transaction
        /// trace command.
        /// </summary>
        public virtual MapGlue GetAdditionParameters(InvocationData data)
        {
            return null;
        }

        /// <summary>
        /// For Task-returning methods nothing is offered to the base. For other methods the base
        /// offer runs only when shouldDoTT is on.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
        {
            if (bDoesTraceMethodReturnTask)
                return;

            if(shouldDoTT)
            base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
        }

        /// <summary>
        /// Same rule as the end hook, applied at start.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement)
        {
            if (bDoesTraceMethodReturnTask)
                return;

            if (shouldDoTT)
                base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
        }
        public override bool ITracerFactory_isShutoff()
        {
            // This tracer is never shut down at this time,
            // as the start trace logic will advise the status.
            return false;
        }

        /// <summary>
        /// It is a workaround the issue that no callerComponentId available when the outGoingCache is created
        /// </summary>
        public void RemoveCallerComponentIdFromOutGoingCache()
        {
            // outGoingCache is null until the first end that finds a Task, so a call before that
            // does nothing.
            if (outGoingCache != null)
            {
                outGoingCache.removeParamIn("Caller Component ID");
            }
        }

        /// <summary>
        /// Shared command used in place of a transaction trace when shouldDoTT is off.
        /// </summary>
        internal static readonly NoOpTransactionTraceCommand NoOpTransactionTraceCommand = new NoOpTransactionTraceCommand();
    }
}
