using System;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.stat;
using HttpContext = System.Web.HttpContext;
using com.melsabex.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.errors
{
	/// <summary> 
	/// Agent-side error counter - counts HTTP response error codes.
	/// Expects an HttpContext as the first method parameter in its instrumentation.
	/// Creates an error name based on the response code of the first parameter.
	/// 
	/// Metric name pattern is Errors|<i>probetype</i>|Component|<i>component_name</i>.
	/// 
	/// </summary>
	public class HTTPErrorCodeReporter : ASingleMetricTracerFactory
	{
		/// <summary>
		/// Status codes of 400 and above count as errors; redirects and successful responses are
		/// ignored.
		/// </summary>
		public const int FirstRealHttpError = 400;
		
		public HTTPErrorCodeReporter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		/// <summary> No op.</summary>
		public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}
		
		protected internal override IDataAccumulator createDataAccumulator(System.String formattedMetricName)
		{
			// No default
			return null;
		}
		
		private System.String buildErrorMessage(InvocationData data)
		{
			System.String errorString = null;
			
			if (data.hasInvocationParametersAvailable() && (data.getInvocationParameterCount() > 0))
			{
				System.Object invocationParameter0 = data.getInvocationParameterAsObject(0);
				
				if (invocationParameter0 != null)
				{
					// The probe must be placed on a method whose first parameter is an
					// HttpContext; any other type throws InvalidCastException here.
					HttpContext ctx = (HttpContext)invocationParameter0;
					if (ctx != null)
					{
						System.Web.HttpResponse response = ctx.Response;
						if (response != null)
						{
							// try to get the error code from the response 
							int errorCode = response.StatusCode;
							// test if this is an error response ( >= 400)
							if (errorCode < FirstRealHttpError)
							{
								return null;
							}
							
							// Build an interesting error message - append the second argument of the instrumented method
							// to the error code if there is one.
							MelsabexStringBuilder errString = new MelsabexStringBuilder("HTTP Error Code: ");
							errString.append(errorCode);
	                        				
							//add error message (usually the HttpServletResponse.sendError arg) if it exists
							if( data.getInvocationParameterCount() >= 2 && data.getInvocationParameterAsObject(1) != null )
							{
								errString.append(": ");
								errString.append( data.getInvocationParameterAsObject(1).ToString() );
							}
						
							// Capped to the invocation data size limit, so a very long message is
							// cut before it is compared for duplicates or attached.
							return InvocationData.limitSize(errString.ToString());
						}
						else
						{
							// The app didn't give us a response, so we don't create an error message.
							return null;
						}
					}
					else
					{
						return null;
					}
				}
			}
			return errorString;
		}
		
		public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			System.String errorString = buildErrorMessage(data);
			
			if (errorString != null)
			{
				if (ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(errorString))
				{
					try
					{
						getAgent().IAgent_getComponentTracer().noteBoundaryError();
						// One metric per probe under getFormattedName, whatever the status code;
						// the code itself appears only in the message.
						getDataAccumulatorFactory().getLongIntervalCounterDataAccumulator(getFormattedName()).ILongIntervalCounterDataAccumulator_addSingleIncident();
					}
					catch (ESEException)
					{
						Assertion.melsabexFail("Metric type conflict");
					}
				}
			}
			else
			{
				// We didn't find an error
			}
		}
	}
}
