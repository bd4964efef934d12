/*
 * Gates tracing of ASMX web service calls on a per-thread flag and records SOAP faults. The two
 * ASMX tracers read the flag from WSMThreadLocal when a trace starts: if it is set, they mark the
 * invocation data with SHOULD_TRACE, run the base start and then write false back to the thread.
 * Otherwise they start only if that data object already carries the mark, and finish runs the base
 * only for marked data. SOAPFaultTracer takes the SoapMessage from the invocation and passes start
 * and finish to the blame tracer only at stages where a fault exception is present. It then builds
 * a faulted transaction element and sends a fault snapshot.
 */
namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet.hc2 { 
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.util;
using System.Web.Services.Protocols;
using com.melsabex.powerpack.webservices.dotnet;

public class ASMXErrorReportingTracer : ErrorReportingTracer 
{
	private IModuleFeedbackChannel logger;
	/// <summary>
	/// Key under which start records in the invocation data that this call is traced; finish reads
	/// the same key back, so both sides must use this exact string.
	/// </summary>
	private String kShouldTrace = "SHOULD_TRACE";
	
    public ASMXErrorReportingTracer (IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
     : base(agent, parameters, probe, sampleTracedObject) 
    {
		logger = agent.IAgent_getModuleFeedback();
    }
    
    public override void ITracer_startTrace(int tracerIndex, InvocationData data) 
    {
      if(logger!=null && logger.isDebugEnabled())
      {
      	logger.debug("ASMXErrorReportingTracer:ITracer_startTrace");
      }
      
      bool isWebSer = WSMThreadLocal.getIsWebServiceFromCurrentThreadContext();
      if(isWebSer)
      {
      	// Stores true; a missing entry reads as null and is treated as "do not trace".
      	data.put(kShouldTrace,isWebSer);
      
        base.ITracer_startTrace(tracerIndex,data);
      	
      	// isWebSer is true here, so this writes false; later start calls on this thread take the
      	// else branch unless the flag is set again.
      	WSMThreadLocal.insertIsWebServiceIntoThreadContext(!isWebSer);
      }
      else
      {
      	// The flag is off, but the base start still runs if this same data object was marked
      	// earlier; the cast expects the boolean stored above.
      	if(data.get_Renamed(kShouldTrace)!=null && (bool)data.get_Renamed(kShouldTrace))
      	{
      		base.ITracer_startTrace(tracerIndex,data);
      	}
      }
    }
    

    /// <summary>
    /// Delegates unchanged to the base accumulator.
    /// </summary>
    protected override IDataAccumulator createDataAccumulator(String formattedMetricName) 
    {
        return base.createDataAccumulator(formattedMetricName);
    }

    public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
		if(logger!=null && logger.isDebugEnabled())
		{
			logger.debug("ASMXErrorReportingTracer:ITracer_finishTrace");
		}
		
    	// Finish is skipped unless start marked the data, so only traces that were started get
    	// finished.
    	if(data.get_Renamed(kShouldTrace)!=null && (bool)data.get_Renamed(kShouldTrace))
    	{
        	base.ITracer_finishTrace(tracerIndex,data);
    	}
    }
    
}

public class SOAPFaultTracer : BlamePointTracer 
{
	/// <summary>
	/// Used both in the fault metric name and in the blame key; it is a non-readonly static, so
	/// changing it changes both.
	/// </summary>
	public static String SOAP_FAULT_PER_INTERVAL = "SOAP Faults Per Interval";
		
	
	public SOAPFaultTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject) 
    {
    }
    
    public override void ITracer_startTrace(int tracerIndex, InvocationData data)
    {
    	if(getAgent().IAgent_getModuleFeedback().isDebugEnabled())
    	{
	    	getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: StartTrace");
    	}
		
		// The traced object must be a SoapMessage; any other type throws here, before
		// ProcessMessage's try block.
		SoapMessage message = (SoapMessage) data.getInvocationObject();
		ProcessMessage(message, data, tracerIndex, true );
    }
    
    public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
    {
    	if(getAgent().IAgent_getModuleFeedback().isDebugEnabled())
    	{
	    	getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: FinishTrace");
    	}
    	
    	SoapMessage message = (SoapMessage) data.getInvocationObject();
		ProcessMessage(message, data, tracerIndex, false);
    }
    
    
	protected override MelsabexTransactionElement constructTransactionElement(Object key, String componentName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation info) 
	{
		// When web service SOAP faults are set to be ignored, an ordinary blame element is built
		// with no fault metric.
		if(ErrorReportingService.shouldIgnoreWebServiceSoapFault())
		{
				return base.constructTransactionElement(key, componentName, blameStatus, isStartTrace, parent, previous, start, info);
		}
		//simulating parameters
		MapGlue parameters=new HashMapGlue();
		// For component "Calc" this gives the metric name "Calc:SOAP Faults Per Interval".
		AgentMetric[] metrics=createErrorsMetric(componentName+":"+SOAP_FAULT_PER_INTERVAL);
		// An empty parameter map and nulls stand in for the other fault details; only key, blame
		// data, info and the metric carry values.
		return FaultFeature.createFaultedBlameTransactionElement(key, componentName, blameStatus, isStartTrace, parent, previous, 
		start, parameters, null, null, null, null, null, info, metrics);
	}
	
	
	protected override IBlameComponent getBlameComponent(int tracerIndex, InvocationData data) {
	 
	   // The component is looked up by the blame key, so calls with the same component name share
	   // one instance.
	   IBlameComponent component = ABlameComponent.getInstance(getBlameKey(data));
	   return component;
	}
	
    protected override Object getBlameKey(InvocationData data) {
        // For component "Calc" the key is "Calc|SOAP Faults Per Interval".
        return (getComponentName(data) + "|" + SOAP_FAULT_PER_INTERVAL);
    }

	private void ProcessMessage(SoapMessage message, InvocationData data, int tracerIndex, bool isStartTrace)
	{
		// Exceptions from stage handling or base tracing are logged and not rethrown.
		try
		{
			// SOAP Fault occurs in the Server SOAPMessage Service Method  
			switch (message.Stage) 
			{
		        case SoapMessageStage.BeforeSerialize:
					// Server side: only a SoapServerMessage that already has an exception
					// attached, seen before the response is serialized, starts or finishes a fault
					// trace.
					if(message.Exception !=null && (message is SoapServerMessage))
					{
						if (isStartTrace)//Since the fault is generated in the invoked method, start trace is called here
						{
							base.ITracer_startTrace(tracerIndex, data);		        			
						}
						else
						{
							base.ITracer_finishTrace(tracerIndex, data);
						}
						
					}
					
		          	if(getAgent().IAgent_getModuleFeedback().isDebugEnabled())
		          	{
		        	  	getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: BeforeSerialize");
					}
		          
		          break;
		        
		        // AfterSerialize and BeforeDeserialize only log; they never start or finish a
		        // trace.
		        case SoapMessageStage.AfterSerialize:
					if(getAgent().IAgent_getModuleFeedback().isDebugEnabled())
		          	{
		          		getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: AfterSerialize");
					}
		          
		          break;
		        
		        case SoapMessageStage.BeforeDeserialize:
					if(getAgent().IAgent_getModuleFeedback().isDebugEnabled())
					{
						getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: BeforeDeserialize");
					}
		          break;
		          
		        case SoapMessageStage.AfterDeserialize:
					if(getAgent().IAgent_getModuleFeedback().isDebugEnabled())
		          	{
	        	  		getAgent().IAgent_getModuleFeedback().debug("SOAP Fault Tracer: AfterDeserialize");
		          	}
		          	// SOAP Fault occurs in the Client SOAPMessage Service Method
		          	if(message.Exception !=null && (message is SoapClientMessage))
					{
						if (isStartTrace) {
							
							base.ITracer_startTrace(tracerIndex, data);
		        			
						} else {
							
							base.ITracer_finishTrace(tracerIndex, data);
							
						}
						
					}
					
					break;
		        
		        default:
		          break;
			}			
		}
		catch(Exception e)
		{
			getAgent().IAgent_getModuleFeedback().error("WebServicesCorIdTracer: Exception Thrown while processing the message. " + e.Message);
			getAgent().IAgent_getModuleFeedback().debug(e);
		}

	}

	protected override void updateCustomMetricsIfAny(MelsabexTransactionElement start, InvocationData data)
	{
			SoapMessage message = (SoapMessage) data.getInvocationObject(); 
			Exception exception = message.Exception;
			String name = getFormattedName();
			// The placeholder position comes from the formatted name before name is replaced by
			// the component name; it only decides whether fault details are recorded.
			int operationNamePlaceholderIndex = name.IndexOf(com.melsabex.powerpack.webservices.dotnet.KConstants.kOperationNamePlaceholder);
			name = ((BlameTransactionElement)start).getComponentName() ; 
			if(operationNamePlaceholderIndex != -1)
			{
				// Put metric for various fault exception details
				String transactionName = "SOAP Fault: "+name+": "+exception.GetType().FullName+": "+exception.Message; 
				// Transaction names that the error reporting service ignores get no snapshot,
				// metric or decoration.
				if(!ErrorReportingService.shouldIgnore(transactionName))
				{
					FaultFeature.constructAndSendFaultSnapshotToServer(data, transactionName, getAgent());
					
					// Snapshot and decoration still happen when SOAP faults are ignored; only the
					// fault metric count is skipped.
					if(!ErrorReportingService.shouldIgnoreWebServiceSoapFault())
					{
						FaultFeature.incrementFaultMetric(data);
					}
	
					FaultFeature.decorateTransactionsWithFault(data, transactionName);
				}
			}

	}
}
}


namespace com.melsabex.powerpack.webservices.@extension.agent.trace.hc2 {
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.spec.metric;
using com.melsabex.powerpack.webservices.dotnet;


/// <summary>
/// Uses the same thread-flag and SHOULD_TRACE gating as ASMXErrorReportingTracer, applied to the
/// web service blame point tracer.
/// </summary>
public class ASMXWebServiceBlamePointTracer : WebServiceBlamePointTracer {
	private IModuleFeedbackChannel logger;
	private String kShouldTrace = "SHOULD_TRACE";
	
  public ASMXWebServiceBlamePointTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, Object sample) : base(agent, attributeListing, probeIdentification, sample) 
  {
  	logger = agent.IAgent_getModuleFeedback();
  }
  
  public override void ITracer_startTrace(int tracerIndex, InvocationData data) 
  {
  	if(logger!=null && logger.isDebugEnabled())
  	{
  		logger.debug("ASMXWebServiceBlamePointTracer:ITracer_startTrace");
  	}
  	
  	bool isWebSer = WSMThreadLocal.getIsWebServiceFromCurrentThreadContext();
  	if(isWebSer)
  	{
  		data.put(kShouldTrace,isWebSer);
  		
    	base.ITracer_startTrace(tracerIndex,data);
    	
    	// Writes false, so the flag lets through only the start that first sees it set on this
    	// thread.
    	WSMThreadLocal.insertIsWebServiceIntoThreadContext(!isWebSer);
  	}
  	else
  	{
  		if(data.get_Renamed(kShouldTrace)!=null && (bool)data.get_Renamed(kShouldTrace))
  		{
  			base.ITracer_startTrace(tracerIndex,data);
  		}
  	}
  }
  
 
  public override void ITracer_finishTrace(int tracerIndex, InvocationData data) 
  {
	if(logger!=null && logger.isDebugEnabled())
	{
		logger.debug("ASMXWebServiceBlamePointTracer:ITracer_finishTrace");
	}
  	// Finishes only invocations whose start stored the mark.
  	if(data.get_Renamed(kShouldTrace)!=null && (bool)data.get_Renamed(kShouldTrace))
  	{
    	base.ITracer_finishTrace(tracerIndex,data);
    }
  }
}
}
