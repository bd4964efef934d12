/*
 * Reports errors from methods that return an asynchronous task. Starting a trace does nothing. On
 * finish, a synchronous throw with no return value is reported at once; otherwise a continuation
 * is attached to the returned task to read its Exception property and report it. Reporting turns a
 * detected HTTP error status into an exception, increments the upstream and self error metrics,
 * prefixes the message with a status code and sends an error snapshot unless the message is
 * ignored.
 */
using System;
using System.Reflection;
using com.melsabex.compat;
using com.melsabex.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
    public class AsyncTaskErrorReportingTracer : ASingleInstanceTracerFactoryHC
    {

        /// <summary>
        /// Name of the task property read by reflection when the task completes.
        /// </summary>
        private const String kASyncTaskException = "Exception";

        private IModuleFeedbackChannel fLogger;
        private ReentrancyLevel fReentrancyLevel;

        public AsyncTaskErrorReportingTracer(IAgent agent,
                         AttributeListing parameters,
                         ProbeIdentification probe,
                         System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fLogger = agent.IAgent_getModuleFeedback();
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return fReentrancyLevel;
        }

        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // do nothing on the client thread
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            object returnValue = data.getInvocationReturnValueAsObject();
            // A null return with a thrown exception means there is no task to wait for, so the
            // error is handled immediately.
            if (returnValue == null && data.getInvocationThrownException() != null)
            {
                handleException(data);
                return;
            }

            // The closure captures the invocation data because the continuation may run after this
            // method has returned.
            Action<object> finishAsyncTransaction = (asyncTask) =>
             {
                 doFinishTask(data, asyncTask);
             };
            AsyncUtils.TaskContinueWith(returnValue, finishAsyncTransaction);
        }

        private void doFinishTask(InvocationData data, object task)
        {
            // The property may be null if the task did not fault; handleException then falls back
            // to checking for an HTTP error status.
            var exception = ReflectionUtil.GetProperty(task, kASyncTaskException);
            fLogger.debug($"AsyncTaskError exception: {exception}");
            data.IMethodTracer_setThrownException(exception);
            handleException(data);
        }

        private void handleException(InvocationData data)
        {
            // Runs first, so an HTTP error status with no exception is reported like a thrown
            // exception.
            convertStatusCodeResult(data);
            bool hasException = data.getInvocationThrownException() != null;
            if (!hasException)
            {
                return;
            }
            ErrorFeature.incrementUpstreamErrorMetric(data);
            ErrorFeature.incrementSelfErrorMetric(data);
            var fullMessage = ErrorFeature.fetchErrorMessage(data);
            if (!string.IsNullOrEmpty(fullMessage))
            {
                var statusCodeResult = VirtualStackFeatureHelper.GetHttpErrorCodeErrorMessage(data);
                // hasException is always true here because of the early return. Without a status
                // message the default is used; for example, a message "Timeout" becomes "HTTP
                // Error Code: 500;Timeout".
                if (statusCodeResult == null && hasException)
                {
                    statusCodeResult = "HTTP Error Code: 500";
                }
                // The prefix is skipped when the message already mentions "HTTP Error Code", so
                // the code never appears twice.
                if (!string.IsNullOrEmpty(statusCodeResult) && !fullMessage.Contains("HTTP Error Code"))
                {
                    fullMessage = $"{statusCodeResult};{fullMessage}";
                }
            }
            if (!ErrorReportingService.shouldIgnore(fullMessage))
            {
                ErrorFeature.constructAndSendErrorSnapshotToServer(data, fullMessage, getAgent());
            }
        }

        /// <summary>
        /// Acts only when no exception is set; an existing exception is never replaced by the
        /// status message.
        /// </summary>
        private void convertStatusCodeResult(InvocationData data)
        {
            if (data.getInvocationThrownException() != null)
            {
                return;
            }
            var statusCode = VirtualStackFeatureHelper.GetHttpErrorCodeErrorMessage(data);
            if (statusCode != null)
            {
                var exception = new Exception(statusCode);
                data.IMethodTracer_setThrownException(exception);
            }
        }

        /// <summary>
        /// The transaction-structure hooks are empty because all the work happens in finishTrace
        /// and its continuation.
        /// </summary>
        protected internal override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement data)
        {
        }

        public override void doOnEndTrace(int param1, IStackElement param2, ITransactionElement param3)
        {
        }

        public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
        }

    }
}
