using System;

using IAgent = com.melsabex.introscope.agent.IAgent;

using ErrorReportingService = com.melsabex.introscope.agent.errors.ErrorReportingService;
using ErrorFeature = com.melsabex.introscope.agent.feature.ErrorFeature;
using IStackElement = com.melsabex.introscope.agent.trace.IStackElement;

namespace com.melsabex.introscope.agent.trace.hc2
{
	using AttributeListing = com.melsabex.util.properties.AttributeListing;
	using MelsabexAssert = com.melsabex.wilyassert.Assertion;

    /// <summary>
    /// Reports a thrown exception, or an HTTP error status turned into one, as an error metric and
    /// an error snapshot when the invocation finishes; nothing happens at start.
    /// </summary>
    public class MethodThrewErrorReportingTracer : ASingleInstanceTracerFactory, ICacheableInvocationDataTracerFactory, ITracerFactory
	{
		private ReentrancyLevel fReentrancyLevel;

        protected internal virtual bool qualifyingExceptionWasThrown(InvocationData data)
		{
			return data.hasInvocationThrownException();
		}

        public MethodThrewErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
		}
		
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			doFinishTrace(tracerIndex, data);
		}
		
		protected internal virtual void  doFinishTrace(int tracerIndex, InvocationData data)
		{            
            // This must run before the message is built, because it may set a thrown exception
            // from an HTTP status code, and without it a failing result that threw nothing would
            // never qualify as an error below.
            convertStatusCodeResult(data);

            //Check for thrown exceptions on every EE tracer during endtrace (metric, string, page, error, etc)
            String errMsg = constructErrorMessage(data);

            //Append VirtualStack Http Error Code to error message for decorate transaaction trace and error event
            if (!String.IsNullOrEmpty(errMsg)) 
            {
                // The HTTP error text is appended only when it is not already the tail of the
                // message, so it is not added twice when the message already came from that same
                // text.
                String httpErrEvent = com.melsabex.introscope.agent.feature.VirtualStackFeatureHelper.GetHttpErrorCodeErrorMessage(data);
                //check not null, not empty and not a duplicate message appended
                if (!String.IsNullOrEmpty(httpErrEvent) && !(errMsg.EndsWith(httpErrEvent)))
                    errMsg = String.Format("{0};{1}", errMsg, httpErrEvent);
            }    
                    
            // Both checks must pass: an exception must be set on the invocation, and the error
            // must qualify for the current transaction given its message.
            if (qualifyingExceptionWasThrown(data) && ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), data.getInvocationThrownException(), errMsg))
			{
				decorateTransactionTraceWithErrorData(data, errMsg);

				//change to check and get the the topofstack virtualstackframe / cursor need top of stack to check for the thrown exception
							
				IStackElement topOfStackElement = data.getVirtualCursor().getTopOfStack();
                // The top-of-stack element gets the metric and snapshot only when it is a
                // different element from this invocation and this invocation has no parent;
                // otherwise this invocation itself is used.
                if (((object)topOfStackElement != (object)data) && topOfStackElement != null && data.getParent() == null)
				{
					//if virtual stack / cursor is not null
					//and not at top of stack (SF)
					//and has only has 1 StackElement then no SF on the callstack (IStackElement)

					System.Exception thrown = data.getInvocationThrownException();
					
					//metric increment
					incrementErrorMetric(topOfStackElement);

                    // An ignored message still counts in the error metric; only the snapshot is
                    // skipped.
                    if (!ErrorReportingService.shouldIgnore(errMsg))
						//snapshot reporting
						constructAndSendErrorSnapshot(topOfStackElement, thrown, errMsg);
				}
				else
				{
					//metric increment
					incrementErrorMetric(data);

                    if (!ErrorReportingService.shouldIgnore(errMsg))
						//snapshot reporting
						constructAndSendErrorSnapshot(data, errMsg);
				}
				
				// We only want to incriment the error count on the currently executing transactions InvocationData
				//As we dont always propagate down to the transction, we need to get it from this Thread.
				data.incrementErrorMetric();
			}
		}
		
		/// <summary>
		/// With the own-metric parameter set, this tracer always writes its own counter; otherwise
		/// it writes its own counter only when the self metric could not be incremented. The
		/// upstream metric is incremented in both cases.
		/// </summary>
		protected internal virtual void incrementErrorMetric(InvocationData data)
		{
			if (calculateBooleanParameter(ITracerFactory_Fields.kOwnMetricKey, false))
				createOwnErrorMetric(data);
			else if (!ErrorFeature.incrementSelfErrorMetric(data))
				createOwnErrorMetric(data);
			ErrorFeature.incrementUpstreamErrorMetric(data);
		}
		
		protected internal virtual void createOwnErrorMetric(InvocationData data)
		{
            System.Exception thrown = data.getInvocationThrownException();
			// With no thrown exception, no metric is written.
			if (thrown != null)
			{
				string errorName = formatParameterizedResource(data);
                // For example, a resource "Foo" and an InvalidOperationException with message
                // "bad" give "Foo: System.InvalidOperationException: bad".
                string errDesc = errorName + ": " + thrown.GetType().FullName + ": " + thrown.Message;
                if (ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), null, errDesc))
				{
					string errMetricName = formatParameterizedName(data);
					
					try
					{
						// Counts one incident per qualifying error in the interval counter named
						// after this tracer.
						getDataAccumulatorFactory().getLongIntervalCounterDataAccumulator(errMetricName).ILongIntervalCounterDataAccumulator_addSingleIncident();
					}
                    catch (com.melsabex.introscope.spec.metric.ESEException)
					{
						// This is raised when a metric of another type already exists under the
						// same name; the error is then not counted.
						MelsabexAssert.melsabexFail("Metric type conflict");
					}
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
	
        /// <summary>
        /// Method constructs an error message. The resulting error message may be appended to a higher layer's error message in some cases, e.g., for JDBC.
        /// </summary>
        /// <param name="data">invocation data</param>
        protected internal virtual String constructErrorMessage(InvocationData data) {
            // Returns null when no error message is found, and no blame-point prefix is added in
            // that case.
            String errMsg = ErrorFeature.fetchErrorMessage(data);
            if (errMsg != null) {
                String lastBlamePointName = getComponentNameOfLastBlamePoint(data);
                if (lastBlamePointName != null)
                    return lastBlamePointName + ": " + errMsg;
                return errMsg;
            }
            return null;
        }

        protected internal virtual void constructAndSendErrorSnapshot(InvocationData data, String errMsg)
        {
            ErrorFeature.constructAndSendErrorSnapshotToServer(data, errMsg, getAgent());
        }

        protected internal virtual void constructAndSendErrorSnapshot(IStackElement topElement, System.Exception error, string errMsg)
        {
            ErrorFeature.constructAndSendErrorSnapshotToServer(topElement, error, errMsg, getAgent());
        }

        /// <summary>
        /// Scans the tracers from the last one back to the first and returns the component name of
        /// the nearest blame-point tracer that has a name; returns null when there is none.
        /// </summary>
        public virtual String getComponentNameOfLastBlamePoint(InvocationData data) {
            String lastBlamePointName = null;

            ITracer[] tracers = data.getTracersByType(null);
            for (int i = tracers.Length - 1; i >= 0; i--)
                if (tracers[i] != null && (tracers[i] is BlamePointTracer || tracers[i] is com.melsabex.introscope.agent.trace.BlamePointTracer)) {
                    // A blame-point tracer with no component name does not stop the search, so
                    // earlier tracers are still checked.
                    lastBlamePointName = data.getComponentNameAt(i);
                    
                    if (lastBlamePointName != null) {
                        break;
                    }
                }

            return lastBlamePointName;
        }

        /// <summary>
        /// Turns a failing HTTP result into a thrown exception so that the normal error path
        /// reports it. It does nothing when an exception is already set.
        /// </summary>
        private void convertStatusCodeResult(InvocationData data)
        {
            // We don't want to overwrite an exception already set on InvocationData
            if (data.getInvocationThrownException() != null) return;

            // Try checking if we are a valid VirtualStack entry
            string errorMessage = com.melsabex.introscope.agent.feature.VirtualStackFeatureHelper.GetHttpErrorCodeErrorMessage(data);

            // The virtual-stack HTTP error message takes precedence over looking at the result
            // parameter.
            if (errorMessage != null)
            {
                System.Exception convertedException = new System.Exception(errorMessage);
                data.IMethodTracer_setThrownException(convertedException);
                return;
            }

            // We can fail silently from here on, returning if:
            //  there are no parameters
            //  the parameter is null
            //  the parameter does not have a Result object masked with the StatusCode

            if (data.getInvocationParameterCount() < 1) return;

            // Only the first invocation parameter is checked for a Result.StatusCode property.
            object maybeResult = data.getInvocationParameterAsObject(0);
            if (maybeResult == null) return;

            object maybeStatusCode = com.melsabex.util.ReflectionUtil.GetProperty(maybeResult, new string[] { "Result", "StatusCode" });
            if (maybeStatusCode == null) return;

            // This assumes the property is a boxed int; a value of any other type throws here.
            int statusCode = (int)maybeStatusCode;

            // 2xx and 3xx status codes don't represent errors
            if (statusCode < 400) return;

            // We should now be an Http result with a non-success status code

            string exceptionMessage = "HTTP Error Code " + statusCode.ToString();

            // If we have a problem, we at least have the status code
            object maybeProblem = com.melsabex.util.ReflectionUtil.GetProperty(maybeResult, new string[] { "Result", "Value" });
            // A string Result.Value is added as detail, for example "HTTP Error Code 404: not
            // found"; a value that is not a string is left out.
            if (maybeProblem != null && maybeProblem is string)
            {
                exceptionMessage = exceptionMessage + ": " + maybeProblem.ToString();
            }

            System.Exception wrappedException = new System.Exception(exceptionMessage);
            data.IMethodTracer_setThrownException(wrappedException);

            return;
        }

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}
		
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return fReentrancyLevel;
		}

        public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

        /// <summary>
        /// Invocation data, tracer instances and component names may all be cached for this tracer.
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
	}
}
