/*
 * Reports an error when a traced method exits, and does nothing when it starts. On finish it
 * builds a message from the traced object, prefixed with the component name of the latest blame
 * point, and asks ErrorFeature whether the error qualifies for the current transaction. A
 * qualifying error decorates the trace, increments the error metrics and sends a snapshot. The
 * error is charged to the top of the virtual cursor stack when that is a different element, and to
 * the invocation itself otherwise.
 */
using System;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
	public class ThisErrorReportingTracer : ASingleInstanceTracerFactory, ICacheableInvocationDataTracerFactory, ITracerFactory
	{
		private readonly ReentrancyLevel fReentrancyLevel;

		public ThisErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// The reentrancy level is computed once from the tracer parameters, with kNone as the
			// default, and is then returned unchanged by ITracerFactory_getReentrancyLevel.
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);			
		}

		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			doFinishTrace(tracerIndex, data);
		}

		protected internal virtual void  doFinishTrace(int tracerIndex, InvocationData data)
		{
			System.String errorMessage = constructErrorMessage(data);
			bool isErrorQualifiedForCurrTxn = ErrorFeature.evalErrorQualificationForCurrTxn (this.getAgent(), null, errorMessage); 
			if (isErrorQualifiedForCurrTxn)
			{
                decorateTransactionTraceWithErrorData(data, errorMessage);
			    // A distinct top-of-stack element receives the metric and the three-argument
			    // snapshot with a null exception. Otherwise the invocation gets both itself.
			    IStackElement errSrcElement = data.getVirtualCursor().getTopOfStack();
                if (errSrcElement != null && errSrcElement != data)
                {
                    incrementErrorMetric(errSrcElement);
                    constructAndSendErrorSnapshot(errSrcElement, null, errorMessage);
                }
                else
                {
                    incrementErrorMetric(data);
                    constructAndSendErrorSnapshot(data, errorMessage);
                }
			}
		}

        private void createOwnErrorMetric(IStackElement data)
        {
            ErrorFeature.createAndUpdateErrorRepository(this.getFormattedName(), this.getDataAccumulatorFactory(), data, this.getAgent());
        }

		protected internal virtual void  decorateTransactionTraceWithErrorData(InvocationData data, System.String errMsg)
		{
			ErrorFeature.decorateTransactionsWithError(data, errMsg);
		}

		/// <summary>
		/// When the own-metric parameter is true, the tracer always creates its own metric.
		/// Otherwise it creates one only if incrementing the self error metric returns false. The
		/// upstream error metric is incremented in every case.
		/// </summary>
		protected internal virtual void  incrementErrorMetric(IStackElement data)
		{
		    if (this.calculateBooleanParameter(ITracerFactory_Fields.kOwnMetricKey, false))
		    {
		        createOwnErrorMetric(data);
		    }else if (!ErrorFeature.incrementSelfErrorMetric(data))
            { // fallback to create own metric
                createOwnErrorMetric(data);
            }

		    ErrorFeature.incrementUpstreamErrorMetric(data);
		}

		/// <summary>
		/// For example, a blame point named Comp produces "Comp: " followed by the resource name,
		/// ": " and the traced object's text.
		/// </summary>
		protected internal virtual System.String constructErrorMessage(InvocationData data)
		{
			System.String messageFromObject = constructErrorMessageFromTracedObject(data);
			System.String componentNameFromBlamePoint = getComponentNameOfLastBlamePoint(data);
			if ((componentNameFromBlamePoint != null))
			{
				return componentNameFromBlamePoint + ": " + messageFromObject;
			}
			else
			{
				return messageFromObject;
			}
		}

		private System.String constructErrorMessageFromTracedObject(InvocationData data)
		{
			System.Object tracedObject = data.getInvocationObject();
			// A null invocation object means a static call, so a fixed phrase replaces the
			// object's text.
			System.String msg = getFormattedResource() + ": " + (tracedObject == null ? "static method call" : tracedObject.ToString());
			return msg;
		}

		protected internal virtual void  constructAndSendErrorSnapshot(InvocationData data, System.String errMsg)
		{
			ErrorFeature.constructAndSendErrorSnapshotToServer(data, errMsg, this.getAgent());
		}
		protected internal virtual void  constructAndSendErrorSnapshot(IStackElement topElement, System.Exception error, System.String errMsg)
		{
			ErrorFeature.constructAndSendErrorSnapshotToServer(topElement, error, errMsg, this.getAgent());
		}

		/// <summary>
		/// Scans the tracers from last to first, so the most recent blame point with a non-null
		/// component name wins. Null slots are skipped, and the method returns null when no blame
		/// point has a name.
		/// </summary>
		public virtual System.String getComponentNameOfLastBlamePoint(InvocationData data)
		{
			System.String result = null;
			ITracer[] tracers = data.getTracersByType(null);
			for (int i = tracers.Length - 1; i >= 0; i--)
			{
				if (tracers[i] != null)
				{
					if ((tracers[i] is BlamePointTracer || tracers[i] is com.melsabex.introscope.agent.trace.BlamePointTracer))
					{
						result = data.getComponentNameAt(i);
						if (result != null)
							break;
					}
				}
			}
			
			return result;
		}

		/// <summary> we do not really start a trace. A tracer can be used as a "startTracer" within a mapping but that would be a mandatory 
		/// tracer...and one would loose error reports on calls that do not fit the safety harness. We don't want that to happen.
		/// </summary>
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{

		}

		/// <summary>
		/// This tracer never reports itself as shut off.
		/// </summary>
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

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
