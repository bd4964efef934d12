/*
 * Turns an HTTP error found on an invocation into error reporting when the invocation finishes,
 * and can attach the HTTP status code to the current stack element. It does no work at start and
 * creates no data accumulator. The message comes from VirtualStackFeatureHelper and is
 * size-limited. If the invocation threw and a MethodThrewErrorReportingTracer is attached,
 * reporting is left to that tracer. A qualified error bumps the self error metric or this tracer's
 * own per-interval counter. When the virtual stack has a top element, it also updates upstream
 * metrics, sends a snapshot and decorates transactions.
 */
using System;
using System.Net;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.agent.stat;

namespace com.melsabex.introscope.agent.trace.hc2
{
    /// <summary>
    /// Reports all Bad Request methods as error.
    /// Reports all the HTTPErrorCode as error.
    /// </summary>
    public class HTTPErrorCodeReporter : com.melsabex.introscope.agent.trace.ASingleMetricTracerFactory
    {
        public const int FirstRealHttpError = 400;
        protected internal MelsabexTransactionStructure fStructure;
        protected internal IModuleFeedbackChannel logger;
        /// <summary>
        /// Used only to attach the status code parameter; the stack top itself is read through the
        /// static VirtualStack.peek().
        /// </summary>
        private readonly VirtualStack virtualStack;

        public HTTPErrorCodeReporter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fStructure = MelsabexTransactionStructure.getInstance();
            this.logger = agent.IAgent_getModuleFeedback();
            this.virtualStack = new VirtualStack(agent);
        }

        /// <summary>
        /// Because nothing is recorded at start, everything finishTrace uses must already be on the
        /// InvocationData or the virtual stack.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Do nothing and do not defer to superclasses.
        } 

        protected virtual string buildErrorMessage(InvocationData data)
        {
            return VirtualStackFeatureHelper.GetHttpErrorCodeErrorMessage(data);
        }

        /// <summary>
        /// Returns null, which skips the status code step in finishTrace. An override that returns
        /// a value enables the "HTTP Status Code" parameter.
        /// </summary>
        protected virtual HttpStatusCode? getStatusCode(InvocationData data)
        {
            return null;
        }  

        protected void createOwnMetric(InvocationData data)
        {
            try
            {
                // Resolves the "<formatted name>:Errors Per Interval" metric as a long interval
                // counter. getErrorsMetricName can be overridden to change the name.
                AgentMetric resourceMetric = RepositoryFactory.unSafeGetMetricOfType(getAgent(),
                                                                      getErrorsMetricName(getFormattedName(), data),
                                                                      MetricTypes.kLongIntervalCounter,
                                                                      KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
                IRepository errorRepository = new SharedDataStructure4(CountMetricGathererWrapper.getFactory(true));
                // A new candidate repository is offered to the global gatherer for this metric. A
                // non-null result is treated as the repository already registered and receives the
                // increment; otherwise the candidate itself is updated.
                IRepository resourceRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(resourceMetric, errorRepository);
                long systemTimeInMilliseconds = data.getWallClockFinishTime();
                int traceIdentifier = data.GetHashCode();

                if (resourceRepository != null)
                {
                    resourceRepository.update(BlamePointTracer.getIncreaser(), 0, systemTimeInMilliseconds, traceIdentifier);
                }
                else
                {
                    errorRepository.update(BlamePointTracer.getIncreaser(), 0, systemTimeInMilliseconds, traceIdentifier);
                }
            }
            catch (TransactionTransitionException e)
            {
                // A transition failure is logged at debug level and dropped, so finishTrace
                // continues with its remaining reporting steps.
                logger.debug(e);
            }  
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            var errorMessage = buildErrorMessage(data);

            String fullErrorMessage = InvocationData.limitSize(errorMessage);
            bool incrementResourceErrorMetric = false;
            // kOwnMetricKey defaults to false here. When it is set, the own per-interval counter
            // is always used, without first trying the self error metric.
            incrementResourceErrorMetric = this.calculateBooleanParameter(ITracerFactory_Fields.kOwnMetricKey, false);
            if (fullErrorMessage != null)
            {
                logger.debug("HTTPErrorCodeReporter::Got error message as:" + fullErrorMessage);
                // If a MethodThrewErrorReportingTracer is also present in the transaction, just allow it to handle error.
                // The check below goes to the data object and checks, if a MethodThrewErrorReportingTracer is found, we don't want this tracer
                // to report the error (as it should be the job of the MethodThrewErrorReportingTracer), hence we skip this
                // tracer from doing its job.
                var invocationException = data.getInvocationThrownException();
                // This check applies only when the invocation threw. The early return also skips
                // adding the status code parameter at the end of the method.
                if (invocationException != null)
                {
                    var type = Type.GetType("com.melsabex.introscope.agent.trace.hc2.MethodThrewErrorReportingTracer");
                    if (TracerHelperUtil.DoesInvocationContainTracer(data, type))
                        return;
                }

                if (ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), null, fullErrorMessage))
                {
                    IStackElement stackElement = VirtualStack.peek();
                    if (incrementResourceErrorMetric)
                    {
                        this.createOwnMetric(data);
                    }
                    else
                    {
                        // The own counter is used only when incrementSelfErrorMetric returns
                        // false.
                        if (!ErrorFeature.incrementSelfErrorMetric(data))
                        {
                            this.createOwnMetric(data);                            
                        }
                    }
                    // When peek returns no element, the upstream metric, snapshot and decoration
                    // are skipped, but the error counter above has already been incremented.
                    if (stackElement != null)
                    {
                        ErrorFeature.incrementUpstreamErrorMetric(stackElement);
                        ErrorFeature.constructAndSendErrorSnapshotToServerWithOtherStackElementOnTop(data, fullErrorMessage, getAgent(), stackElement);
                        ErrorFeature.decorateTransactionsWithErrorOnOtherStackElement(data, fullErrorMessage, stackElement);
                    }
                }
            }

            HttpStatusCode? statusCode = getStatusCode(data);
            if (statusCode != null)
            {
                var topOfTheSatck = VirtualStack.peek();
                // The value is the numeric code followed by the enum name; for example,
                // HttpStatusCode.NotFound gives "404 - NotFound". It is attached to the element on
                // top of the virtual stack.
                this.virtualStack.IBlameStack_addExtraParameter("HTTP Status Code", string.Format("{0} - {1}", (int)statusCode.Value, statusCode.Value), topOfTheSatck);
            }
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            // Returns null; this tracer's error counter is created in createOwnMetric instead.
            return null;
        }

        protected internal virtual string getErrorsMetricName(string component, InvocationData data)
        {
            // Ignores data here; the parameter lets overrides vary the name per invocation.
            return component + ":Errors Per Interval";
        }
    }
}
