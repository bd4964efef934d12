/*
 * Backend tracer that, at method end, defers metric and optional transaction trace reporting to a
 * continuation on the returned Task. At start it calls setComponentId on the cross-process
 * correlation cache. At end it calls allowedIncreaseComponentId and removes the outgoing "Caller
 * Component ID" before building the commands. Task.ContinueWith is resolved by reflection on the
 * first end that schedules a continuation and is reused through continueMethodHandle. The tracer
 * reports itself shut off when AsyncLocalHelper says it should be skipped for the configured .NET
 * 5 class names.
 */
using System;
using System.Collections.Generic;
using System.Reflection;


using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.agent.transactiontrace;

using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.correlation;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    using BackendTracer = com.melsabex.introscope.agent.trace.hc2.BackendTracer;
    public class AsyncTaskBackendTracer : BackendTracer
    {
        private static readonly Module module = new Module("AsyncTaskBackendTracer");
        private IAgent fAgent;
        /// <summary>
        /// taskType, typeParamsForContinueWithAPI and continueMethodHandle are filled together on
        /// the first doOnEndTrace that reaches the try block, and are reused afterwards.
        /// </summary>
        private volatile Type taskType;
        private volatile Type[] typeParamsForContinueWithAPI;
        private MethodInfo continueMethodHandle;
        private readonly IModuleFeedbackChannel logger;
        private bool shouldDoTT = false;
        private Module kAsyncModule = new Module("AsyncTaskBackendTracer");
        private bool shouldShutOff = false;

        public AsyncTaskBackendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            // Off unless configured, so by default the continuation runs only the metric command.
            shouldDoTT = calculateBooleanParameter("shouldDoTT", false);
            // Computed once per tracer instance; ITracerFactory_isShutoff returns this value
            // unchanged.
            shouldShutOff = com.melsabex.introscope.agent.util.AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
        }

        override public void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            base.ITracer_startTrace(tracerIndex, data);
            SharedCrossProcessData crossProcessCorrelationCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            crossProcessCorrelationCache.setComponentId();

        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
        {
            InvocationData realData = elementData as InvocationData;
            SharedCrossProcessData crossProcessCorrelationCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            // These calls run before the null check on realData, so the component id bookkeeping
            // happens even when no continuation is scheduled.
            crossProcessCorrelationCache.allowedIncreaseComponentId();
            crossProcessCorrelationCache.removeParamOut("Caller Component ID");

            if (realData != null)
            {
                // The return value is not type-checked here. A null or non-Task value makes the
                // reflected Invoke below throw, and the catch block logs it.
                Object theTaskObject = realData.getInvocationReturnValueAsObject();

                MelsabexTransactionElement cursor = realData.getStartCursorAt(tracerIndex) as MelsabexTransactionElement;
                if (null != cursor)
                {
                    var resource = getComponentName(realData);

                    MetricCommand metricCommand = new MetricCommand.Builder()
                    .StartTime(realData.getWallClockStartTime())
                    .TransactionElement(cursor)
                    .InvocationData(realData)
                    .Module(module)
                    .Agent(fAgent)
                    .Build();

                    // With shouldDoTT off, the shared no-op command from AsyncTaskBlamePointTracer
                    // is used, so the continuation can call execute on ttCommand unconditionally.
                    var ttCommand = null as IAsyncTaskCommand;
                    var filterStatus = FilterController.isCurrentTransactionMarkedForCollection();

                    if (shouldDoTT)
                    {
                        ProbeIdentification ProperNameAndArgumentsOfProbedMethod = realData.getProbeInformation().getProbeIdentification();

                        ttCommand = new TransactionTraceCommand.Builder()
                            .StartTime(realData.getWallClockStartTime())
                            .ClassName(ProperNameAndArgumentsOfProbedMethod.getRuntimeFullClassName())
                            .MethodName(ProperNameAndArgumentsOfProbedMethod.getProbeMethodName())
                            .FilterStatus(filterStatus)
                            .CorID(crossProcessCorrelationCache)
                            .ResourceName(resource)
                            .Agent(fAgent)
                            .Module(module)
                            .Build();
                    }
                    else
                    {
                        ttCommand = AsyncTaskBlamePointTracer.NoOpTransactionTraceCommand;
                    }

                    // An Action<Object> is accepted where ContinueWith expects Action<Task>
                    // because Action is contravariant in its argument. The finished task arrives
                    // as asyncTask. Both commands are built now, at method end, and captured by
                    // the closure.
                    Action<Object> produceMetricAndGenerateTrasaction = (asyncTask) =>
                    {
                        metricCommand.execute(asyncTask);
                        ttCommand.execute(asyncTask);
                    };

                    try
                    {
                        // The lookup selects the ContinueWith(Action<Task>,
                        // TaskContinuationOptions) overload and is done once per tracer instance.
                        if (this.continueMethodHandle == null)
                        {
                            this.taskType = Type.GetType("System.Threading.Tasks.Task");
                            typeParamsForContinueWithAPI = new Type[] { Type.GetType("System.Action`1[System.Threading.Tasks.Task]"), Type.GetType("System.Threading.Tasks.TaskContinuationOptions") };
                            continueMethodHandle = this.taskType.GetMethod("ContinueWith", typeParamsForContinueWithAPI);
                        }

                        // The options are read as static enum fields and combined as integers,
                        // ExecuteSynchronously | PreferFairness.
                        Object[] paramValues = new Object[] { produceMetricAndGenerateTrasaction, Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("ExecuteSynchronously").GetValue(null))
                                                                               | Convert.ToInt32(typeParamsForContinueWithAPI[1].GetField("PreferFairness").GetValue(null)) };
                        continueMethodHandle.Invoke(theTaskObject, paramValues);
                    }
                    catch (Exception e)
                    {
                        // A scheduling failure is logged under the factory module and not
                        // rethrown, so the traced method's end continues normally.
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
        /// Both offer hooks are empty, so this tracer never hands transaction elements to the base
        /// class at start or end.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement) { }
        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, com.melsabex.introscope.agent.trace.cas.ITransactionElement newElement) { }
        public override bool ITracerFactory_isShutoff()
        {
            return shouldShutOff;
           
        }
    }
}
