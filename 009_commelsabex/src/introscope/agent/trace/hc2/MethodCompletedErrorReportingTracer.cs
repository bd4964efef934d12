/*
 * Reports an error every time a traced method finishes. The message names the probed class and
 * method and, when one exists, is prefixed with the component name of the latest blame point
 * tracer on the invocation. A qualified error decorates the transaction, then increments an error
 * metric and sends a snapshot for the top of the invocation's virtual cursor stack, or for the
 * invocation itself when it is that top. Unless turned off, a per-interval counter named from the
 * parameterized name also gets one incident. Nothing happens at start, and caching of invocation
 * data, tracer instances and component names is allowed.
 */
namespace com.melsabex.introscope.agent.trace.hc2
{
    using System;
    using com.melsabex.introscope.agent.blame;
    using com.melsabex.introscope.agent.errors;
    using com.melsabex.introscope.agent.feature;
    using com.melsabex.introscope.agent.trace;
    using com.melsabex.introscope.agent.trace.cas;
    using com.melsabex.introscope.spec.metric;
    using com.melsabex.util.feedback;
    using com.melsabex.util.properties;
    using com.melsabex.wilyassert;

    public class MethodCompletedErrorReportingTracer : ASingleInstanceTracerFactory, ICacheableInvocationDataTracerFactory, ITracerFactory
    {
        private ReentrancyLevel fReentrancyLevel;

        public MethodCompletedErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            // Read once at construction from the tracer parameters, with kNone as the default, and
            // returned by ITracerFactory_getReentrancyLevel.
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // All finish work goes through doFinishTrace, so an override of that method replaces
            // it.
            doFinishTrace(tracerIndex, data);
        }

        protected internal virtual void doFinishTrace(int tracerIndex, InvocationData data)
        {
            string errorMessage = constructErrorMessage(data);
            if (ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), null, errorMessage))
            {
                decorateTransactionTraceWithErrorData(data, errorMessage);
                // When the cursor's top is another element, the metric and snapshot go to that
                // element, and the snapshot is given no exception.
                IStackElement topElement = data.getVirtualCursor().getTopOfStack();
                if (!ReferenceEquals(topElement, data))
                {
                    incrementErrorMetric(topElement);
                    // shouldIgnore suppresses only the snapshot; the error metric is incremented
                    // either way.
                    if (!ErrorReportingService.shouldIgnore(errorMessage))
                    {
                        constructAndSendErrorSnapshot(topElement, null, errorMessage);
                    }
                }
                else
                {
                    incrementErrorMetric(data);
                    if (!ErrorReportingService.shouldIgnore(errorMessage))
                    {
                        constructAndSendErrorSnapshot(data, errorMessage);
                    }
                }
                // Runs for every qualified error, whichever element received the metric above.
                data.incrementErrorMetric();
            }

            // kOwnMetricKey defaults to true here, so the own counter is updated unless it is
            // configured off.
            if (this.calculateBooleanParameter(ITracerFactory_Fields.kOwnMetricKey, true))
            {
                createOwnMetricError(data);
            }
        }

        private void createOwnMetricError(InvocationData data)
        {
            // Qualification is checked again using the message without the blame point prefix, so
            // the result can differ from the check in doFinishTrace.
            string errorMessage = constructErrorMessageFromProbeInfo(data);
            if (ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), null, errorMessage))
            {
                string metricName = formatParameterizedName(data);
                try
                {
                    getDataAccumulatorFactory().getLongIntervalCounterDataAccumulator(metricName).ILongIntervalCounterDataAccumulator_addSingleIncident();
                }
                catch (ESEException)
                {
                    // An ESEException is treated as a metric type conflict and raised as an
                    // assertion failure instead of propagating.
                    Assertion.melsabexFail("Metric type conflict");
                }
            }
        }

        protected internal virtual void decorateTransactionTraceWithErrorData(InvocationData data, string errMsg)
        {
            ErrorFeature.decorateTransactionsWithError(data, errMsg);
        }

        protected internal virtual void incrementErrorMetric(IStackElement data)
        {
            ErrorFeature.incrementErrorMetric(data);
        }

        protected internal virtual String constructErrorMessage(InvocationData data)
        {
            string errorMessage = constructErrorMessageFromProbeInfo(data);
            string componentNameOfLastBlamePoint = getComponentNameOfLastBlamePoint(data);
            // With component name "Frontend", the result is "Frontend: " followed by the probe
            // message; without one, the probe message is returned unchanged.
            if (componentNameOfLastBlamePoint != null)
            {
                return componentNameOfLastBlamePoint + ": " + errorMessage;
            }
            else
            {
                return errorMessage;
            }
        }

        private string constructErrorMessageFromProbeInfo(InvocationData data)
        {
            ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
            // For example, resource "Errors", class "Shop.Cart" and method "Add" give "Errors:
            // Shop.Cart.Add was called".
            string message = getFormattedResource() + ": " + probe.getRuntimeFullClassName() + "." + probe.getProbeMethodName() + " was called";
            return message;
        }

        protected internal virtual void constructAndSendErrorSnapshot(InvocationData data, string errMsg)
        {
            ErrorFeature.constructAndSendErrorSnapshotToServer(data, errMsg, getAgent());
        }

        protected internal virtual void constructAndSendErrorSnapshot(IStackElement topElement, Exception error, string errMsg)
        {
            ErrorFeature.constructAndSendErrorSnapshotToServer(topElement, error, errMsg, getAgent());
        }

        public virtual string getComponentNameOfLastBlamePoint(InvocationData data)
        {
            string compName = null;
            // go backwards through invocation's tracers 
            ITracer[] tracers = data.getTracersByType(null);

            // Scans from the last tracer backwards, so the latest blame point with a non-null
            // component name wins. For [blame A named "X", timer, blame B with a null name], B is
            // passed over and "X" is returned. Returns null when no tracer qualifies.
            for (int i = tracers.Length - 1; i >= 0; --i)
            {
                if (tracers[i] != null)
                {
                    if (tracers[i] is BlamePointTracer || tracers[i] is com.melsabex.introscope.agent.trace.BlamePointTracer) //this second condition is for bci 
                    {
                        compName = data.getComponentNameAt(i);
        
                        if (compName != null)
                        {
                            break;
                        }
                    }
                }
            }

            return compName;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Empty method body is correct here.
        }

        public override bool ITracerFactory_isShutoff()
        {
            // This factory never reports itself as shut off.
            return false;
        }

        /// <summary>
        /// All three caching queries return true, so cached invocation data, tracer instances and
        /// component names may be reused.
        /// </summary>
        public virtual bool canCacheInvocationData()
        {
            return true;
        }

        public virtual bool canCacheTracerInstances()
        {
            return true;
        }

        public virtual bool canCacheComponentNames()
        {
            return true;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return fReentrancyLevel;
        }
    }
}
