using System;
using System.Collections.Generic;
using System.Threading;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.introscope.agent.trace.intelligent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.feature
{
    public class ErrorFeature : com.melsabex.introscope.agent.errors.ILegacyErrorFeature, ILegacyFeature
    {
        private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("ErrorFeature");
        private static IAgent sAgent;
        public static com.melsabex.introscope.agent.errors.Throttle sThrottle;
        public static int sThrottleCount;
        private static com.melsabex.util.properties.hot.ConfigurationManager cm;
        private static com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty throttleValue;
        private static com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty sMaxUniqueErrCountInTxnProperty;

        public const String kThrottleKey = "introscope.agent.errorsnapshots.throttle";
        public const String kMaxUniqueErrorInTxnKey = "introscope.agent.errors.maxcount";
        public const int DefaultThrottle = 10;
        public const int sDefaultUniqueMaxErrCount = 10;

        public static int sMaxErrorCacheSize;

        private static volatile bool throttleInitialized = false;
        private static volatile bool bIsMaxUniqueErrCountInitialized = false;

        private static bool fIntelligentInstrumentationEnabled = false;

        /// <summary> Error contexts are kept both for the current asynchronous flow and globally.
        /// The global store holds at most this many contexts, each with the time it was last added;
        /// when it is full the oldest context is evicted.
        /// 
        /// The gathered contexts are appended to the error message of the next error snapshot,
        /// after which both stores are cleared. </summary>
        private const int sMaxGlobalErrorContextEntries = 10;
        private static Dictionary<String, long> globalErrorContext = new Dictionary<string, long>();
        private static AsyncLocal<String> errorContext = new AsyncLocal<String>();

        /// <summary> Adds an error context to the current flow and to the global store. </summary>
        /// <param name="context"> Error context which will be appended to the error message param. </param>
        public static void AppendErrorContext(String context)
        {
            sAgent.IAgent_getModuleFeedback().debug("Appending error context: " + context);

            // The per-flow context lives in an AsyncLocal, so it follows the logical call chain
            // across awaits rather than the thread.
            if (string.IsNullOrEmpty(errorContext.Value))
            {
                errorContext.Value = context;
            }
            else if (!(errorContext.Value.Contains(context)))
            {
                errorContext.Value += " " + context;
            }

            lock (globalErrorContext)
            {
                while (globalErrorContext.Count >= sMaxGlobalErrorContextEntries)
                {
                    // Eviction scans every entry for the smallest timestamp, so each pass is
                    // linear in the store size; with at most 10 entries this stays cheap. The loop
                    // runs until there is room for one more, so after the add the store never
                    // holds more than 10 contexts.
                    long minTimestamp = 0;
                    String oldestContext = null;
                    foreach (KeyValuePair<String, long> kvp in globalErrorContext)
                    {
                        // The null check seeds the minimum with the first entry, so a timestamp of
                        // 0 is never taken as a real minimum.
                        if (oldestContext == null || kvp.Value < minTimestamp)
                        {
                            minTimestamp = kvp.Value;
                            oldestContext = kvp.Key;
                        }
                    }
                    globalErrorContext.Remove(oldestContext);
                }
                // Re-adding an existing context only refreshes its timestamp and does not grow the
                // store, so a context that keeps recurring is evicted last.
                globalErrorContext[context] = SystemGlue.currentTimeMillis();
            }
        }

        public static String GetErrorContext()

        {
            // The flow's own context wins; the global store is used only when this flow has
            // gathered nothing. With an empty store the result is an empty string, which callers
            // treat as no context.
            if (string.IsNullOrEmpty(errorContext.Value))
            {
                String result = "";
                lock (globalErrorContext)
                {
                    // Dictionary enumeration order is not guaranteed to be insertion order, so the
                    // joined global contexts may come out in any order.
                    foreach (KeyValuePair<String, long> kvp in globalErrorContext)
                    {
                        if (result.Length != 0)
                        {
                            result += " ";
                        }
                        result += kvp.Key;
                    }
                }
                return result;
            }

            return errorContext.Value;
        }

        /// <summary> Builds an error snapshot for the exception thrown by the given invocation.
        /// </summary>
        /// <param name="data"> The invocation whose thrown exception is reported. </param>
        /// <param name="errorMessage"> The error message for the snapshot. </param>
        public static TransactionComponentData fetchErrorSnapshot(InvocationData data, String errorMessage)
        {
            ThreadGlue t = ThreadGlue.currentThread();
            Exception error = data.getInvocationThrownException();
            return fetchErrorSnapshotExtend(data, t, error, errorMessage);
        }

        public static TransactionComponentData fetchErrorSnapshot(Exception error, IStackElement data, String errorMessage)
        {
            ThreadGlue t = ThreadGlue.currentThread();
            return fetchErrorSnapshotExtend(data, t, error, errorMessage);
        }

        public static TransactionComponentData fetchErrorSnapshotExtend(IStackElement data, ThreadGlue t, Exception error, String errorMessage)
        {
            TransactionComponentData errorSnapshot = null;
            // The intelligent stack is tried only for InvocationData with the feature switch set;
            // any other element goes straight to the real stack.
            if (fIntelligentInstrumentationEnabled && data is InvocationData)
            {
                int invocationId = ((InvocationData)data).getInvocationId();
                HighPerformanceIntelligenceStackElement exceptionStackElementHead = null; // set to the associated element in the thrown exception
                HighPerformanceIntelligenceStackElement prevExceptionStackElement = null;

                // An invocation id of -1 means the invocation has no intelligent-stack identity,
                // so the fallback path below is used.
                if (invocationId != -1)
                {
                    int maxExceptionsCollected = 0;

                    // this thread's intelligent stack
                    HighPerformanceIntelligenceStackElement.HighPerformanceIntelligenceStackElementVirtualStack intelRuleVStack = HighPerformanceIntelligenceStackElement.HighPerformanceIntelligenceStackElementVirtualStack.getThreadLocal();

                    // find the top of the intelligent exception stack
                    exceptionStackElementHead = (HighPerformanceIntelligenceStackElement)HighPerformanceIntelligenceStackElement.HighPerformanceIntelligenceStackElementVirtualStack.peek();
                    if (exceptionStackElementHead != null)
                    {
                        // The element returned by peek is the root of the intelligent stack, so
                        // its last child is the first real frame. Only that step counts toward the
                        // exception limit.
                        exceptionStackElementHead = (HighPerformanceIntelligenceStackElement)exceptionStackElementHead.getLastChild(); // skip root element
                        maxExceptionsCollected++;
                    }

                    // get the exception invocation
                    if (exceptionStackElementHead != null)
                    {
                        prevExceptionStackElement = exceptionStackElementHead;
                        // We now try our best to find the bottom-most frame in the stack of 
                        // contiguous throws with the same exception
                        while (prevExceptionStackElement != null &&
                            prevExceptionStackElement.getLastChild() != null &&
                            prevExceptionStackElement.hasInvocationThrownException() &&
                            prevExceptionStackElement.getLastChild().hasInvocationThrownException() &&
                            maxExceptionsCollected < HighPerformanceIntelligenceStackElement.fMaxExceptionsCollected)
                        {
                            HighPerformanceIntelligenceStackElement nextExceptionStackElement = prevExceptionStackElement;
                            prevExceptionStackElement = (HighPerformanceIntelligenceStackElement)prevExceptionStackElement.getLastChild();
                            if (nextExceptionStackElement.getException() != prevExceptionStackElement.getException())
                            {
                                maxExceptionsCollected++;
                            }
                        }

                        // When the bottom-most thrower is the reporting invocation itself, no
                        // separate originating frame is passed on.
                        if (prevExceptionStackElement.getInvocationId() == invocationId)
                        {
                            prevExceptionStackElement = null;
                        }

                        errorSnapshot = HighPerformanceIntelligentErrorFeature.fetchErrorSnapshot(data, t, error, exceptionStackElementHead, errorMessage, prevExceptionStackElement);
                    }
                }
            }
            // Fallback to old/real stack method if we are not using virtual stack or if the snapshot is empty
            if (errorSnapshot == null)
            {
                return VirtualStackFeatureHelper.getTransactionSnapshotFromStack(data, t, error, errorMessage);
            }
            return errorSnapshot;

        }

        public static String fetchErrorMessage(InvocationData data)
        {
            Exception error = data.getInvocationThrownException();
            if (error != null)
            {
                bool fIsAggregateErrorMessage = false;
                Dictionary<String, String> parameters = new Dictionary<String, String>();
                String errorMessage = VirtualStackFeatureHelper.GetExceptionMessage(error, ref fIsAggregateErrorMessage, ref parameters, false);
                // For example, a NullReferenceException with message "x" gives
                // "System.NullReferenceException: x".
                return error.GetType().FullName + ": " + errorMessage;
            }
            // Null is returned when the invocation did not throw; callers must handle that.
            return null;
        }

        private static bool shouldPassThisErrorForSnapshot(String errorMessage, IAgent agent)
        {
            bool debug = agent.IAgent_getModuleFeedback().isDebugEnabled();
            IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
            // The flag is volatile but not locked, so two threads racing here may both initialise;
            // the second Throttle and property replace the first.
            if (!throttleInitialized)
            {
                initializeThrottle(agent, feedback);
            }
            // The throttle limit is re-read from the hot property on every call, so a
            // configuration change takes effect on the next error without a restart.
            sThrottleCount = ((IntegerGlue)throttleValue.getValue()).intValue();
            sThrottle.setThrottle(sThrottleCount);
            // The WCF clause only rejects the message when both the SOAP-fault ignore switch is on
            // and this message matches the WCF fault filter.
            if (ErrorReportingService.fIsSnapshotEnabled && !ErrorReportingService.shouldIgnore(errorMessage) &&
                (!ErrorReportingService.shouldIgnoreWCFServcieSoapFault() || !ErrorReportingService.shouldIgnoreWCFFault(errorMessage)))
            {
                // The throttle is consulted only after the other filters pass, so ignored errors
                // never use up throttle budget.
                if (sThrottle.request())
                {
                    return true;
                }
                else
                {
                    if(debug)
                        feedback.debug(kModule, "Throttled an error snapshot");
                }
            }
            return false;
        }

        /// <summary>
        /// Function used for constructing the error snapshot in the case of the Async based tracers (i.e. AgentManaged and other similar
        /// trackers).  It does the necessary formating and appends the additional information for the grouping of errors and then sends the
        /// snapshot on to the agent for processing.
        /// 
        /// Nothing is sent when the error or the parameters are null.
        /// </summary>
        /// <param name="error">The exception that was thrown that occurred indicating an error condition </param>
        /// <param name="data">The snapshot of the stack frame containing the error condition </param>
        /// <param name="agent">The agent </param>
        /// <param name="startTime">Start time of TransactionComponentData </param>
        /// <param name="finishTime">Finish time of TransactionComponentData </param>
        /// <param name="parameters">parameters of the asynchronous trace copied into the snapshot</param>
        public static void constructAndSendAsyncErrorSnapshotToServer(Exception error, InvocationData data, long startTime, long finishTime, MapGlue parameters, IAgent agent)
        {
            if (error != null && parameters != null)
            {
                bool debug = agent.IAgent_getModuleFeedback().isDebugEnabled();
                IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
                bool fIsAggregateErrorMessage = false;
                Dictionary<String, String> errorMessageParameters = new Dictionary<String, String>();
                // get the error message from the exception
                String errorMessage = VirtualStackFeatureHelper.GetExceptionMessage(error, ref fIsAggregateErrorMessage, ref errorMessageParameters, false);
                if (shouldPassThisErrorForSnapshot(errorMessage, agent))
                {
                    // The duration is finishTime - startTime; for example, start 1000 and finish
                    // 1250 give a 250 ms component.
                    TransactionComponentData tcd = TransactionComponentData.createMilliSecTransactionComponentData("ErrorSnapshot", startTime, finishTime - startTime);
                    MapGlue newParameters = tcd.getParameters();
                    if (parameters.containsKey("ResourceName"))
                    {
                        tcd.setResource(parameters.getValue("ResourceName").ToString());
                    }
                    if (parameters.containsKey("ClassName"))
                    {
                        newParameters.put("Class", parameters.getValue("ClassName"));
                    }
                    if (parameters.containsKey("MethodName"))
                    {
                        newParameters.put("AsyncMethod", parameters.getValue("MethodName"));
                    }
                    if (parameters.containsKey("AsyncTxnTraceId"))
                    {
                        newParameters.put("TxnTraceId", parameters.getValue("AsyncTxnTraceId"));
                    }
                    if (parameters.containsKey("FrontendTxnTraceId"))
                    {
                        newParameters.put("FrontendTxnTraceId", parameters.getValue("FrontendTxnTraceId"));
                    }
                    newParameters.put("IsAsyncTrace", "true");
                    // add exception value
                    newParameters.put("Exception", InvocationData.limitSize(errorMessageParameters["Exception"]));
                    newParameters.put("Error Message", InvocationData.limitSize(errorMessage));
                    // insert any aggregate exception parameters if necessary
                    if (fIsAggregateErrorMessage)
                    {
                        foreach (KeyValuePair<String, String> kvp in errorMessageParameters)
                        {
                            String aggregateExceptionValue = InvocationData.limitSize(kvp.Value);
                            newParameters.put(kvp.Key, aggregateExceptionValue);
                        }
                    }
                    else if (error.StackTrace != null)
                    {
                        newParameters.put("Exception Stack Trace", InvocationData.limitSize(error.StackTrace));
                    }

                    newParameters.put("Trace Type", "ErrorSnapshot");
                    agent.IAgent_queueEvent(tcd);
                }
            }
        }

        public static void constructAndSendErrorSnapshotToServer(InvocationData data, String errorMessage, IAgent agent)
        {
            Exception error = data.getInvocationThrownException();
            constructAndSendErrorSnapshotToServer(data, error, errorMessage, agent);
        }

        /// <summary> Creates an Error Snapshot event (type TransactionComponentData) and submits it
        /// through the agent. Any gathered error context is appended to the error message
        /// and then cleared. </summary>
        /// <param name="error"> Exception that was thrown </param>
        /// <param name="data"> The stack frame where the error originated </param>
        /// <param name="errorMessage"> The full error message </param>
        /// <param name="agent"> The agent through which the snapshot is submitted </param>
        public static void constructAndSendErrorSnapshotToServer(IStackElement data, Exception error, String errorMessage, IAgent agent)
        {
            // The throttle is checked before the error context is read, so a throttled error
            // leaves the gathered context in place for the next snapshot that passes.
            if (shouldPassThisErrorForSnapshot(errorMessage, agent))
            {

                // Add the context to the error message formatted string
                String ctx = GetErrorContext();
                if (!String.IsNullOrEmpty(ctx))
                {
                    errorMessage = errorMessage + " (Error Context=" + ctx + ")";
                    // Only the current flow's context is reset; other flows keep their AsyncLocal
                    // value, while the global store is cleared for everyone.
                    errorContext.Value = string.Empty;
                    lock (globalErrorContext)
                    {
                        globalErrorContext.Clear();
                    }
                }

                bool debug = agent.IAgent_getModuleFeedback().isDebugEnabled();
                IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
                TransactionComponentData errorSnapshot = null;
                // When data is null, the throttle slot is still taken and the context still
                // cleared, but nothing is sent.
                if (data != null)
                {
                    // We have the immediate data
                    errorSnapshot = fetchErrorSnapshot(error, data, errorMessage);

                    if (errorSnapshot != null)
                    {
                        VirtualStackFeatureHelper.SubmitTransactionComponentData(agent, errorSnapshot, data as InvocationData, error);
                    }
                    else
                    {
                        if (debug)
                        {
                            feedback.debug(kModule, "constructAndSendErrorSnapshotToServer failed since the error snapshot was null");
                        }
                    }
                }
            }
        }

        public static void constructAndSendErrorSnapshotToServerWithOtherStackElementOnTop(InvocationData data, String errorMessage, IAgent agent, IStackElement topElement)
        {
            if (shouldPassThisErrorForSnapshot(errorMessage, agent))
            {
                bool debug = agent.IAgent_getModuleFeedback().isDebugEnabled();
                IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
                TransactionComponentData errorSnapshot = null;
                if (data != null)
                {
                    // With the intelligent stack off, fetchErrorSnapshot is skipped and the
                    // snapshot is taken directly from the real stack rooted at topElement.
                    if (fIntelligentInstrumentationEnabled)
                    {
                        errorSnapshot = fetchErrorSnapshot(data.getInvocationThrownException(), topElement, errorMessage);
                    }
                    if (errorSnapshot == null)
                    {
                        errorSnapshot = VirtualStackFeatureHelper.getTransactionSnapshotFromStack(topElement, ThreadGlue.currentThread(), data.getInvocationThrownException(), errorMessage);
                    }

                    if (errorSnapshot != null)
                    {
                        VirtualStackFeatureHelper.SubmitTransactionComponentData(agent, errorSnapshot, data, data.getInvocationThrownException());
                    }
                    else
                    {
                        if (debug)
                        {
                            feedback.debug(kModule, "constructAndSendErrorSnapshotToServer failed since the error snapshot was null");
                        }
                    }
                }
            }
        }

        /// <summary> Appends the message to the list of errors
        /// in the transcation collection status of the invocation data
        /// object </summary>
        /// <param name="errMsg"> Error message to be appended to the
        ///               swctivtiy trace per thread for a transaction </param>
        /// <param name="data"> Invocation Data object whose transaction collection
        ///             object has all the gathered information for a
        ///             tracer that is configured as a transaction trace
        ///             capabable tracer to keep track </param>
        public static void decorateTransactionsWithError(InvocationData data, String errMsg)
        {
            Exception error = data.getInvocationThrownException();

            // Nothing is recorded unless the transaction-trace structure traces this invocation.
            if (MelsabexTransactionStructure.getInstance().shouldTraceTransactionInstances(data))
            {
                if (error != null)
                {
                    bool fIsAggregateErrorMessage = false;
                    Dictionary<String, String> parameters = new Dictionary<String, String>();
                    String errorMessage = VirtualStackFeatureHelper.GetExceptionMessage(error, ref fIsAggregateErrorMessage, ref parameters, false);
                    // Only the "Exception" entry is stored here; aggregate parameters and the
                    // computed message are discarded.
                    data.put("Exception", InvocationData.limitSize(parameters["Exception"]));
                }
                String fullErrorMessage = InvocationData.limitSize(errMsg);
                data.put("Error Message", fullErrorMessage);
                com.melsabex.introscope.agent.transactiontrace.TransactionCollectStatus tcs = data.getTransactionCollectionStatus();
                if (tcs != null)
                {
                    // The limited message is stored, so deduplication in the transaction's error
                    // set compares truncated text.
                    tcs.getErrorsSeenInThisTxn().add(fullErrorMessage);
                }
                else
                {
                    IModuleFeedbackChannel feedback = sAgent.IAgent_getModuleFeedback();
                    feedback.warn(kModule, "decorateTransactionsWithError fails with null tcs. need to configure a tracer that creates tcs");
                }
            }
        }

        /// <summary> Appends the exception details and the message to the top
        /// stack element and to the list of errors in its transaction
        /// collection status </summary>
        /// <param name="data"> Invocation Data object whose thrown exception
        ///             is reported </param>
        /// <param name="errorMessage"> Error message to be appended to the
        ///               swctivtiy trace per thread for a transaction </param>
        /// <param name="topElement"> The stack element that receives the error </param>
        public static void decorateTransactionsWithErrorOnOtherStackElement(InvocationData data, String errorMessage, IStackElement topElement)
        {
            Exception error = data.getInvocationThrownException();
            if (MelsabexTransactionStructure.getInstance().shouldTraceTransactionInstances(data))
            {
                if (error != null)
                {
                    bool fIsAggregateErrorMessage = false;
                    Dictionary<String, String> parameters = new Dictionary<String, String>();
                    String fullErrorMessage = VirtualStackFeatureHelper.GetExceptionMessage(error, ref fIsAggregateErrorMessage, ref parameters, false);
                    // An aggregate exception marks the element as an autotrace trigger and
                    // attaches the correlation ID, when there is one, so the trace can be linked
                    // across processes.
                    if (fIsAggregateErrorMessage)
                    {
                        topElement.put("Autotrace Trigger Criteria", "AggregationException Error Reporting");
                        SharedCrossProcessData cpd = AgentShim.getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
                        String cid = cpd.getCorrelationID();
                        if (!string.IsNullOrEmpty(cid))
                        {
                            topElement.put("CorCrossProcessData", cid);
                        }
                        foreach (KeyValuePair<String, String> kvp in parameters)
                        {
                            String aggregateExceptionValue = InvocationData.limitSize(kvp.Value);
                            topElement.put(kvp.Key, aggregateExceptionValue);
                        }
                    }
                    else
                    {
                        topElement.put("Exception", InvocationData.limitSize(fullErrorMessage));
                    }
                }
                // An empty message skips both the element decoration and the transaction's error
                // list.
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    String fullErrorMessage = InvocationData.limitSize(errorMessage);
                    topElement.put("Error Message", fullErrorMessage);
                    com.melsabex.introscope.agent.transactiontrace.TransactionCollectStatus tcs = topElement.getTransactionCollectionStatus();
                    if (tcs != null)
                    {
                        tcs.getErrorsSeenInThisTxn().add(fullErrorMessage);
                    }
                    else
                    {
                        IModuleFeedbackChannel feedback = sAgent.IAgent_getModuleFeedback();
                        feedback.warn(kModule, "decorateTransactionsWithErrorOnOtherStackElement fails with null tcs. need to configure a tracer that creates tcs");
                    }
                }
            }
        }

        public static void incrementErrorMetric(IStackElement stackData)
        {
            if (stackData != null)
            {
                incrementSelfErrorMetric(stackData);
                incrementUpstreamErrorMetric(stackData);
            }
        }

        public static bool incrementSelfErrorMetric(IStackElement stackData)
        {
            bool incrementdMetric = false;
            // Every start cursor with a local error repository is updated, so one error may count
            // in several repositories. The return value reports whether any update happened.
            for (int i = 0; i < stackData.getStartCursorsCount(); i++)
            {
                ITransactionElement cursorITE = stackData.getStartCursorAt(i);
                if (cursorITE != null)
                {
                    com.melsabex.introscope.agent.trace.cas.IErrorSubscriber cursor = cursorITE.getErrorSubscriber();
                    if (cursor != null)
                    {
                        IRepository repo = cursor.getLocalErrorRepository();
                        if (repo != null)
                        {
                            // The element's hash code is passed as the last update argument, so
                            // updates from the same stack element can be told apart by the
                            // repository.
                            int hackHashCode = stackData.GetHashCode();
                            repo.update(BlamePointTracer.getIncreaser(), 0, stackData.getWallClockFinishTime(), hackHashCode);
                            incrementdMetric = true;
                        }
                    }
                }
            }
            return incrementdMetric;
        }

        public static void incrementUpstreamErrorMetric(IStackElement stackData)
        {
            // The walk starts at the parent; the element's own metric is handled by
            // incrementSelfErrorMetric.
            IStackElement currStackElement = stackData.getParent();
            int maxSize = 0;
            while (currStackElement != null)
            {
                // Wrapped invocations are skipped without counting toward the depth limit.
                if (currStackElement is WrappedInvocationData)
                {
                    currStackElement = currStackElement.getParent();
                    continue;
                }
                IteratorGlue cursorIterator = currStackElement.getStartCursorsIterator();
                while (cursorIterator.hasNext())
                {
                    ITransactionElement cursorITE = (ITransactionElement)cursorIterator.next();
                    if (cursorITE != null)
                    {
                        com.melsabex.introscope.agent.trace.cas.IErrorSubscriber cursor = cursorITE.getErrorSubscriber();
                        if (cursor != null)
                        {
                            // Upstream repositories are updated only when their subscriber opted
                            // in to downstream errors.
                            if (cursor.subscribeToDownstreamErrors())
                            {
                                IRepository repo = cursor.getLocalErrorRepository();
                                if (repo != null)
                                {
                                    int hackHashCode = stackData.GetHashCode();
                                    repo.update(BlamePointTracer.getIncreaser(), 0, stackData.getWallClockFinishTime(), hackHashCode);
                                }
                            }
                        }
                    }
                }
                // This post-increment check throws on the pass after kMaxRecursive, so a parent
                // cycle ends in an exception instead of an endless loop. Metrics already updated
                // on that walk stay updated.
                if (maxSize++ > StackRecursionHelper.kMaxRecursive)
                {
                    throw new com.melsabex.introscope.agent.trace.cas.TransactionTransitionException("Exceeded depth of stack, most likely because the stack is corrupted.");
                }
                currStackElement = currStackElement.getParent();
            }
        }
        public static void incrementErrorMetric(MelsabexTransactionElement frontendNode, IStackElement stackData)
        {
            IRepository errors = frontendNode.getErrorsRepository();
            int hackHashCode = stackData.GetHashCode();
            errors.update(BlamePointTracer.getIncreaser(), 0, stackData.getWallClockFinishTime(), hackHashCode);
        }

        /// <summary> Sets the throttle for the error snapshots by adding a property
        /// to the configuration manager </summary>
        private static void initializeThrottle(IAgent agent, IModuleFeedbackChannel feedback)
        {
            sThrottle = new Throttle(agent.IAgent_getCommonHeartbeat(), agent.IAgent_getModuleFeedback(), DefaultThrottle);
            IStringLocalizer localizer = agent.IAgent_getStringLocalizer();
            cm = agent.IAgent_getConfigurationManager();
            // The property defaults to DefaultThrottle, the value the Throttle is given before
            // the property is read.
            throttleValue = new PositiveIntegerConfigurationProperty(kThrottleKey, new IntegerGlue(DefaultThrottle), "Hot_Property_Configuration_Property", null, true, true, feedback, kModule, localizer);
            cm.add(throttleValue);
            throttleInitialized = true;
        }

        public static void createAndUpdateErrorRepository(String metricName, DataAccumulatorFactory dataAccumulatorFactory, IStackElement stackData, IAgent agent)
        {
            AgentMetric errorsMetric = RepositoryFactory.unSafeGetMetricOfType(agent, metricName, MetricTypes.kLongIntervalCounter, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
            AAgentMetricArray aamArray = AAgentMetricArray.getInstance(errorsMetric);
            IRepository repo = new SharedDataStructure2(CountMetricGathererWrapper.getFactory(true));
            MelsabexTransactionStructure wts = MelsabexTransactionStructure.getInstance(); // for now we are assuming that it is a singleton.  We would need to pass this down otherwise to the backends
            // When another repository is already registered for this metric, it is used and the
            // new one is discarded, so concurrent callers share one counter.
            IRepository newRepo = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(aamArray, repo);
            if (newRepo != null)
            {
                repo = newRepo;
            }
            repo.update(BlamePointTracer.getIncreaser(), 0, stackData.getWallClockStartTime(), stackData.getWallClockFinishTime());
        }

        public static bool evalErrorQualificationForCurrTxn(IAgent agent, Exception error, String errMsg)
        {

            // The cache belongs to the current transaction, so deduplication resets per
            // transaction.
            HashSetGlue errorAndMsgSeenInCurrTxn = VirtualStack.getTransactionCache().getErrorsSeenInThisTxn();

            if (!bIsMaxUniqueErrCountInitialized)
            {
                initializeErrorCount(agent);
            }

            if (ErrorReportingService.shouldIgnore(errMsg))
            {
                return false;
            }

            if (ErrorReportingService.shouldIgnoreWCFServcieSoapFault() && ErrorReportingService.shouldIgnoreWCFFault(errMsg))
            {
                return false;
            }

            // Both the exception object and its message are recorded, so a different exception
            // with the same message, or the same exception with a new message, is still rejected
            // as a duplicate.
            if (error != null && errMsg != null)
            {
                if (errorAndMsgSeenInCurrTxn.contains(error) || errorAndMsgSeenInCurrTxn.contains(errMsg))
                {
                    return false;
                }

                errorAndMsgSeenInCurrTxn.add(error);
                errorAndMsgSeenInCurrTxn.add(errMsg);

                return true;
            }
            else if (errMsg != null)
            {
                if (errorAndMsgSeenInCurrTxn.contains(errMsg))
                {
                    return false;
                }
                // The result of add is returned, so a set that refuses the entry, for example at
                // capacity, makes the error unqualified.
                return errorAndMsgSeenInCurrTxn.add(errMsg);
            }
            // With no message at all the error always qualifies and nothing is recorded.
            return true;
        }

        /// <summary> Reads the maximum number of unique errors per transaction by adding a property
        /// to the configuration manager </summary>
        private static void initializeErrorCount(IAgent agent)
        {
            ConfigurationManager cm = agent.IAgent_getConfigurationManager();
            sMaxUniqueErrCountInTxnProperty = new PositiveIntegerConfigurationProperty(kMaxUniqueErrorInTxnKey, new IntegerGlue(sDefaultUniqueMaxErrCount), "Hot_Property_Configuration_Property", null, true, true, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer());
            cm.add(sMaxUniqueErrCountInTxnProperty);
            // The size is read once at initialisation, so later changes to the hot property are
            // not reflected here.
            sMaxErrorCacheSize = ((IntegerGlue)sMaxUniqueErrCountInTxnProperty.getValue()).intValue();
            bIsMaxUniqueErrCountInitialized = true;
        }

        /// <summary> Appends the message to the list of errors
        /// in the transcation collection status of the top
        /// stack element </summary>
        /// <param name="errMsg"> Error message to be appended to the
        ///               swctivtiy trace per thread for a transaction </param>
        private void decorateTransactionsWithErrorOnOtherStackElement(String errMsg, IStackElement topElement)
        {
            // topElement is passed to shouldTraceTransactionInstances before the null test runs.
            if (MelsabexTransactionStructure.getInstance().shouldTraceTransactionInstances(topElement) && topElement != null)
            {
                String fullErrorMessage = InvocationData.limitSize(errMsg);
                topElement.put("Error Message", fullErrorMessage);
                com.melsabex.introscope.agent.transactiontrace.TransactionCollectStatus tcs = topElement.getTransactionCollectionStatus();
                if (tcs != null)
                {
                    tcs.getErrorsSeenInThisTxn().add(fullErrorMessage);
                }
                else
                {
                    IModuleFeedbackChannel feedback = sAgent.IAgent_getModuleFeedback();
                    feedback.warn(kModule, "decorateTransactionsWithErrorOnOtherStackElement fails with null tcs. need to configure a tracer that creates tcs");
                }
            }
        }

        private void constructAndSendErrorSnapshotToServerWithOtherStackElementOnTop(String errorMessage, IAgent agent, IStackElement topElement)
        {
            if (shouldPassThisErrorForSnapshot(errorMessage, agent))
            {
                bool debug = agent.IAgent_getModuleFeedback().isDebugEnabled();
                IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
                TransactionComponentData errorSnapshot = null;
                // No exception is available, so the snapshot is built from the stack with a null
                // error.
                errorSnapshot = VirtualStackFeatureHelper.getTransactionSnapshotFromStack(topElement, ThreadGlue.currentThread(), null, errorMessage);

                if (errorSnapshot != null)
                {
                    // A snapshot is submitted only when the top element is InvocationData;
                    // otherwise it is built and dropped without a debug message.
                    InvocationData idata = topElement as InvocationData;
                    if (idata != null)
                    {
                        VirtualStackFeatureHelper.SubmitTransactionComponentData(agent, errorSnapshot, idata, idata.getInvocationThrownException());
                    }
                }
                else
                {
                    if (debug)
                    {
                        feedback.debug(kModule, "constructAndSendErrorSnapshotToServer failed since the error snapshot was null");
                    }
                }
            }
        }

        /// <summary>
        /// flagErrors flags a transaction with the errorMessage passed. This method needs to be called from within a tracer.
        /// 1. This method would first evaluate if the error should qualify, i.e. it is not ignored and has not yet been
        /// seen within the current transaction.
        /// 2. For qualified errors with an element on the stack, the error message is appended to the top element and to
        /// the errors of its transaction collection status.
        /// 3. An error snapshot is then constructed and sent, subject to the snapshot throttle.
        /// 4. The error metrics of the upstream elements are incremented.
        /// </summary>
        /// <param name="errorMessage">The error message seen during this transaction </param>
        /// <returns>Whether the error qualified for the current transaction</returns>
        public virtual Boolean flagErrorInManagedApplication(String errorMessage)
        {
            // We have no Throwable, so we add the self metric here via the transaction trace activity trackers... this gets done for us in a different way
            bool wasQualified = false;
            if (evalErrorQualificationForCurrTxn(sAgent, null, errorMessage))
            {
                IStackElement topElement = VirtualStack.peek();
                // The ignore filter was already applied during qualification, so this second check
                // only repeats it. When the stack is empty, the error still counts as qualified
                // but is not reported.
                if (topElement != null && !ErrorReportingService.shouldIgnore(errorMessage))
                {
                    decorateTransactionsWithErrorOnOtherStackElement(errorMessage, topElement);
                    constructAndSendErrorSnapshotToServerWithOtherStackElementOnTop(errorMessage, sAgent, topElement);
                    incrementUpstreamErrorMetric(topElement);
                    wasQualified = true;
                }
                else
                {
                    wasQualified = true;
                }
            }
            return wasQualified;
        }

        /// <summary> Fetches the maximum number of errors which can be stored in execution trace. </summary>
        public static int getMaxErrorCacheSize(IAgent agent)
        {
            if (!bIsMaxUniqueErrCountInitialized)
            {
                initializeErrorCount(agent);
            }
            return sMaxErrorCacheSize;
        }

        public static void startErrorFeature(IAgent agent)
        {
            sAgent = agent;
            ErrorSnapshotFeatureFactory.setAgent(agent);
            CommonFeatureHelper.registerFeature(new ErrorFeature());
        }

        public virtual String getFeatureKey()
        {
            return "ErrorFeature";
        }

        static ErrorFeature()
        {
            try
            {
                // The switch is read once when the type is first used. If the agent is not
                // available yet, it stays false for the life of the process.
                fIntelligentInstrumentationEnabled = AgentShim.getAgent().IAgent_getIndexedProperties().getBooleanProperty("introscope.agent.deep.instrumentation.enabled");
            }
            catch (AgentNotAvailableException) { }
        }
    }
}
