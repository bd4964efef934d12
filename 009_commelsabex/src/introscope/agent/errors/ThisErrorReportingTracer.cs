using System;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.blame;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.errors
{
	
	/// <summary> Represents the calling of a method on which setThisEE is true in its descriptor.
	/// Counts the number of errors that happen when invoking. Filter should be set to the
	/// exact name of an exception that will get counted as well as any subclasses of
	/// this exception.  This tracer is usually used on the send method of HTTPURLConnection.
	/// It will count those exceptions that occur because the servlet that was being invoked
	/// was not found, there was a bad ending to the transaction, or the servlet itself threw
	/// an exception.
	/// 
	/// Metric name pattern is Errors|<i>probetype</i>|Component|<i>component_name</i>.
	/// 
	/// </summary>
	public class ThisErrorReportingTracer : ASingleMetricTracerFactory
	{
		public ThisErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		/// <summary> No op.</summary>
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}
		
		protected internal override IDataAccumulator createDataAccumulator(System.String formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
		}
		
		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// swallowing the event at the agent side
			System.Object invocationObject = data.getInvocationObject();
			// An instance call uses the target's ToString, so two targets with different text
			// produce different messages and are not deduplicated against each other.
			System.String errorString = getFormattedResource() + ": " + ((invocationObject == null)?"static method call" : invocationObject.ToString());
			
			// This class goes through ErrorReportingService, while the other tracers go through
			// ErrorSnapshotFeatureFactory.
			if (ErrorReportingService.flagErrorInManagedApplication(errorString))
			{
				((ILongIntervalCounterDataAccumulator) getDataAccumulator(data)).ILongIntervalCounterDataAccumulator_addSingleIncident();
				getAgent().IAgent_getComponentTracer().noteBoundaryError();
			}
		}
	}
}
