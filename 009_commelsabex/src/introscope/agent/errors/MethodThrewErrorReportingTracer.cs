using System;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.errors
{
	
	/// <summary> Represents exceptions being thrown out of an intercepted method.  Counts the number of exceptions
	/// and what they are.  When creating it, the setClassToCount filter should be the exact name of the exception
	/// to count.  It will actually count subtypes of that exception, however.
	/// 
	/// Metric name pattern is Errors|<i>probetype</i>|Component|<i>component_name</i>|<i>method_being_traced</i>.
	/// 
	/// </summary>
	public class MethodThrewErrorReportingTracer : ASingleMetricTracerFactory
	{
		public MethodThrewErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		/// <summary> No op.</summary>
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}
		
		protected internal override IDataAccumulator createDataAccumulator(System.String formattedMetricName)
		{
			// Returns null because finishTrace looks up its accumulator by the name formatted for
			// each call.
			return null;
		}
		
		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// nothing to do if no throwable passed through
			if (data.hasInvocationThrownException())
			{
				// The check keeps the debug message from being built on every exception when debug
				// logging is off.
				if (Log.out_Renamed.isDebugEnabled())
				{
					ProbeIdentification probeIdentification = data.getProbeInformation().getProbeIdentification();
					Log.out_Renamed.debug("ExceptionErrorReporter: " + probeIdentification.getRuntimeFullClassName() + "." + probeIdentification.getProbeMethodName() + " threw an exception");
				}
				
				System.Exception thrown = data.getInvocationThrownException();
				
				System.String formattedResource = formatParameterizedResource(data);
				// Example: "Resource: System.IO.IOException: disk full"; resource, type and
				// message together decide whether a repeat is treated as a duplicate.
				System.String traceString = formattedResource + ": " + thrown.GetType().FullName + ": " + thrown.Message;
				// The error is counted only when the snapshot feature accepts it, so a duplicate
				// or a second error in the same frame adds nothing to the metric.
				if (ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(traceString))
				{
					try
					{
						System.String formattedName = formatParameterizedName(data);
						// Without a formatted name there is no metric to increment, so the error
						// is only logged.
						if (formattedName != null)
						{
							// The blame stack counts the error on its boundary; when that is the blame
							// point of this call and the metric is its own errors metric, that one
							// count stands.
							if (!getAgent().IAgent_getComponentTracer().noteBoundaryError() || !isBlamePointErrorsMetric(data, formattedName))
							{
								getDataAccumulatorFactory().getLongIntervalCounterDataAccumulator(formattedName).ILongIntervalCounterDataAccumulator_addSingleIncident();
							}
						}
						else
						{
							ProbeIdentification probeIdentification = data.getProbeInformation().getProbeIdentification();
							Log.out_Renamed.debug("ExceptionErrorReporter: " + probeIdentification.getRuntimeFullClassName() + "." + probeIdentification.getProbeMethodName() + " failed to format metric name.");
						}
					}
					catch (ESEException)
					{
						// Reached when the metric name already belongs to a metric of another
						// type.
						Assertion.melsabexFail("Metric type conflict");
					}
				}
			}
		}

		/// <returns>true when the name is the errors metric of a blame point tracing the same call</returns>
		private static bool isBlamePointErrorsMetric(InvocationData data, System.String name)
		{
			ITracer[] tracers = data.getTracersByType(typeof(BlamePointTracer));
			for (int i = 0; i < tracers.Length; i++)
			{
				if (tracers[i] != null && name.Equals(data.getComponentNameAt(i) + ":Errors Per Interval"))
				{
					return true;
				}
			}
			return false;
		}
	}
}
