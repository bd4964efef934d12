/*
 * Counts SOAP faults by examining each SoapMessage at both trace start and finish. A server fault
 * shows up as an exception on a server message in the BeforeSerialize stage, and a client fault as
 * an exception on a client message in AfterDeserialize. In the matching stage, start pushes onto
 * the blame stack, while finish records the fault and pops the stack. Messages without an
 * exception, and other stages, only log.
 */
using System;
using System.Web.Services.Protocols;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.powerpack.webservices.dotnet;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet
{
	public class SOAPFaultTracer : ASingleMetricTracerFactory
	{
		/// <summary>
		/// Token whose presence in the formatted resource decides whether sendFault flags an error
		/// snapshot.
		/// </summary>
		private const string kOperationNamePlaceholder = "{operationname}";

		public SOAPFaultTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			base.getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: StartTrace");
			SoapMessage msg = (SoapMessage) data.getInvocationObject();
			ProcessMessage(msg, data, tracerIndex, true);
		}

		protected override IDataAccumulator createDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			base.getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: FinishTrace");
			SoapMessage msg = (SoapMessage) data.getInvocationObject();
			ProcessMessage(msg, data, tracerIndex, false);
		}
		
		/// <summary>
		/// isStartTrace selects one half of the pair: true pushes blame, false reports and pops.
		/// Both halves test the same stage and exception, so a push is matched by a pop only when
		/// finish sees the same message state.
		/// </summary>
		private void ProcessMessage(SoapMessage message, InvocationData data, int tracerIndex, bool isStartTrace)
		{
			try
			{
				switch (message.Stage)
				{
					case SoapMessageStage.BeforeSerialize: 
						if (message.Exception != null)
						{
							// Only server messages are handled here; a client message with an
							// exception is handled in AfterDeserialize instead.
							if ( (message is SoapServerMessage) )
							{
								if (isStartTrace)
								{
									//send the message for blame; done only once; not once again in afterSerialize stage
									addToBlameStackIfEnabled(data);
								}
								else
								{
									sendFault(message.Exception, "Server", message, data, tracerIndex);
									removeFromBlameStackIfEnabled(data);
								}
							}
						}
						base.getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: BeforeSerialize");
						break;
					case SoapMessageStage.AfterSerialize: 
						base.getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: AfterSerialize");
						break;
					case SoapMessageStage.BeforeDeserialize: 
						base.getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: BeforeDeserialize");
						break;
					case SoapMessageStage.AfterDeserialize: 
						base.getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: AfterDeserialize");
						if (message.Exception != null && (message is SoapClientMessage))
						{
							if (isStartTrace)
							{
								//send the message for blame; done only once; not once again in afterDeserialize stage
								addToBlameStackIfEnabled(data);
							}
							else
							{
								sendFault(message.Exception, "Client", message, data, tracerIndex);
								removeFromBlameStackIfEnabled(data);
							}
						}
						break;
				}
			}
			catch (Exception e)
			{
				// Failures are logged and not rethrown, so the SOAP pipeline is not interrupted by
				// the tracer.
				base.getAgent().IAgent_getModuleFeedback().error("SOAPFaultTracer: Exception Thrown while processing the message. "+e.Message);
				base.getAgent().IAgent_getModuleFeedback().debug(e);
			}
		}

		/// <summary>
		/// Flags an error snapshot only when the formatted resource still contains the
		/// operation-name placeholder. It then notes a boundary error and adds one incident to the
		/// long-interval counter, logging any failure.
		/// </summary>
		private void sendFault(SoapException error, string obsType, SoapMessage msg, InvocationData data, int tracerIndex)
		{
			try 
			{
				string metricName = getFormattedResource();
				int idx = metricName.IndexOf(kOperationNamePlaceholder);
				base.getAgent().IAgent_getModuleFeedback().debug("reportFaultIfExists " + error.ToString());
				string errMsg;
				errMsg = "SOAP Fault: " + formatParameterizedResource(data) + ": " + error.GetType().FullName + ": " + error.Message;
				if (idx != -1)
				{
					ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(errMsg);
				}
				// The counter is incremented regardless of the placeholder test above.
				base.getAgent().IAgent_getComponentTracer().noteBoundaryError();
				((ILongIntervalCounterDataAccumulator) getDataAccumulator(data)).ILongIntervalCounterDataAccumulator_addSingleIncident();
			}
			catch (Exception e)
			{
				base.getAgent().IAgent_getModuleFeedback().error("SOAPFaultTracer: Exception Thrown while sending SOAP Fault. "+e.Message);
				base.getAgent().IAgent_getModuleFeedback().debug(e);
			}
		}
	}
}
