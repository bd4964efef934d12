/*
 * Blame point tracer for the hc2 layer. Besides the usual concurrent-invocation, response-time and
 * per-interval metrics, it builds a SOAP fault counter per component and hands all storages to
 * FaultFeature to create the transaction element. ITracer_startTrace registers this object as the
 * parameter callback, and IInvocationDataParameterCallback_addParameters later supplies namespace,
 * service and operation names from the invocation data. Whether the tracer is service-side,
 * decided by its "service" parameter, controls subscription to downstream errors and faults, while
 * stalls are always subscribed. The fault metric name is the component metric name plus a suffix
 * fixed once in the static constructor.
 */
using System;
using System.ServiceModel.Channels;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.hc2
{
	///<summary>
	/// This class defines the blamepoint tracer to be used with WCF Services
	///</summary>
	public class WebServiceBlamePointTracer : com.melsabex.introscope.agent.trace.hc2.BlamePointTracer, IInvocationDataParameterCallback
	{
	    /// <summary>
	    /// Set only by the static constructor, to ":" followed by the default SOAP fault metric
	    /// name. For a metric name "Svc|Op", the fault metric becomes "Svc|Op:SOAP Faults Per
	    /// Interval".
	    /// </summary>
	    private static readonly string faultsAttrSuffix ;

		private const string kServiceTag = "service";


        /// <summary>
        /// No other place has been IlDASMd so far to find the private field "logger" in BlamePointTracer so 
        /// declaring the logger at the class level again here.
        /// </summary>
        private IModuleFeedbackChannel logger;

        #region Fault Feature

        /// <summary>
        /// Only service-side tracers subscribe to downstream errors. The result is passed to
        /// FaultFeature when the transaction element is built.
        /// </summary>
        protected override bool subscribeToDownstreamErrors()
        {
            if (this.isServiceContext())
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Stalls are subscribed for every tracer, whether on the service or the client side.
        /// </summary>
        protected override bool subscribeToDownstreamStalls()
        {
            return true;
        }

        /// <summary>
        /// Follows the same service-side rule as errors and supplies the fault subscription flag
        /// given to FaultFeature.
        /// </summary>
        protected internal virtual bool subscribeToDownstreamFaults()
        {
            if (this.isServiceContext())
            {
                return true;
            }
            
            return false;
        }

        #endregion Fault Feature

        #region Blamepoint Tracer methods

		///<summary>
		/// Creates a new WebServiceBlamePointTracer object.
		///</summary>
		public WebServiceBlamePointTracer(IAgent agent, AttributeListing attributeListing,
            ProbeIdentification probeIdentification, System.Object sample)
			: base(agent, attributeListing, probeIdentification, sample)
		{
            // to log stuffs
            logger = agent.IAgent_getModuleFeedback();
        }
        
		/// <summary> We could have overriden the start transaction methods introduced in 6.1, but when the WebServiceDataModel is
		/// initialized, it would use default start transaction method names and we would lose this functionality.
		/// </summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{

			// Sets the callback unconditionally, replacing any callback already on the invocation
			// data, and passes no component name to doStartBlamePointTrace.
			data.setParameterCallback(this);
			doStartBlamePointTrace(tracerIndex, data);
		}
		#endregion Blamepoint Tracer methods

		/// <summary>
		/// All web services
		/// </summary>
		protected internal virtual bool isServiceContext()
		{
			// Any non-null value of the "service" parameter counts, including an empty string.
			if (this.getParameter(kServiceTag) != null)
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Null or empty values are skipped, and the operation name falls back to the probed method
        /// name. Service name and namespace are put under the same key, with namespace put second.
        /// </summary>
        public virtual void IInvocationDataParameterCallback_addParameters(InvocationData data, com.melsabex.dotnetglue.java.util.MapGlue parameters)
        {
            String namespace_Renamed = (String)data.get_Renamed(com.melsabex.powerpack.webservices.dotnet.KConstants.kNamespaceKey);
			String serviceName = (String)data.get_Renamed(com.melsabex.powerpack.webservices.dotnet.KConstants.kServiceNameKey);
			String operationName = (String)data.get_Renamed(com.melsabex.powerpack.webservices.dotnet.KConstants.kOperationNameKey);
			if (operationName == null || operationName.Length == 0)
			{
                if (logger != null && logger.isDebugEnabled())
                {
                    logger.debug("WebServiceBlamePointTracer:ITracer_startTrace : operationname is null, using method name");
                }
				operationName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
			}
			
            if (logger != null && logger.isDebugEnabled())
            {
				logger.debug("WebServiceBlamePointTracer : namespace" + namespace_Renamed);
				logger.debug("WebServiceBlamePointTracer : serviceName" + serviceName);
				logger.debug("WebServiceBlamePointTracer : operationName" + operationName);
			}
			
			if (serviceName != null && serviceName.Length > 0)
				parameters.put(com.melsabex.powerpack.webservices.dotnet.KConstants.kTTParamNameSpace, serviceName);
			
			if (namespace_Renamed != null && namespace_Renamed.Length > 0)
				parameters.put(com.melsabex.powerpack.webservices.dotnet.KConstants.kTTParamNameSpace, namespace_Renamed);
			
			if (operationName != null && operationName.Length > 0)
				parameters.put(com.melsabex.powerpack.webservices.dotnet.KConstants.kTTParamOperation, operationName);
		}
        
        #region Fault feature related methods

		/// <summary>
		/// Returns a one-element array, the same shape the other create*Metric calls give, so
		/// callers read element 0.
		/// </summary>
		protected internal virtual AgentMetric[] createFaultsMetric(String formattedMetricName)
		{
			int metricType = MetricTypes.kLongIntervalCounter;
			AgentMetric metric = getDataAccumulatorFactory().safeGetMetricOfType(formattedMetricName, metricType,
			    KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
			AgentMetric[] metricArray = new AgentMetric[1];
			metricArray[0] = metric;
			return metricArray;
		}

        #endregion Fault feature related methods


        #region Overriding BlamePointTracer methods
		/// <summary>
		/// Returns null for a null componentName; otherwise it appends the fault suffix, so "Svc"
		/// gives "Svc:SOAP Faults Per Interval".
		/// </summary>
		protected internal virtual String getFormattedMetricName(String componentName)
		{
				String metricName = null;
				if (componentName != null)
				{
					metricName = componentName + faultsAttrSuffix;
				}

            return metricName;
		}
        
        /// <summary>
        /// Setups the transaction element like a normal blamepoint tracer does.
        /// However, it also attaches a "fault" metric group, so a fault_feature
        /// can access the metricsGroup and utilize the metrics for consuming
        /// any faults related to outbound webservice operation.
        /// </summary>
        protected override MelsabexTransactionElement constructTransactionElement(System.Object key, String metricName, int blameStatus,
            bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation info)
        {
            // Maps each repository to the metrics it feeds. The concurrent invocation metric is
            // not added here; it goes to the global gatherer instead.
            MapGlue metricMap = new com.melsabex.dotnetglue.java.util.HashMapGlue(5);

            IRepository concurrentInvocationStorage = null, concurrentInvocationStorage_Shared = null;
            IRepository timerMetricStorage = null, invocationCountStorage = null;
            IRepository errorStorage = null; 
			IRepository stallStorage = null;

			// Collects every metric created below, at most six (concurrent, timer, per-interval,
			// stall, error and fault), so they can be registered as one group under metricName.
			ListGlue metricsList = new com.melsabex.dotnetglue.java.util.ArrayListGlue(6);  // added fault metric
            
			//concurent invocation
			AgentMetric[] cm = createConcurrentInvocationMetric(this.getConcurrentInvocationMetricName(metricName));
             
            concurrentInvocationStorage_Shared = getSharedRepositoryNoSharedStructure(false);
            // Registers the concurrent metric with a global gatherer if none is there yet. A null
            // result means the shared repository created just above is used.
            concurrentInvocationStorage = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(cm), concurrentInvocationStorage_Shared);
			if (concurrentInvocationStorage == null)
			{
				concurrentInvocationStorage = concurrentInvocationStorage_Shared;
			}
			metricsList.add(cm[0]);
             
			//response time
			AgentMetric[] tm = createTimerMetric(this.getTimerMetricName(metricName));
			// Response time is kept in an averaging repository, unlike the counting repositories
			// used for the other metrics.
			AverageMetricGathererWrapper averageWrapper = AverageMetricGathererWrapper.getFactory(true);
			timerMetricStorage = getSharedRepository(averageWrapper);
			metricMap.put(timerMetricStorage, tm);
			metricsList.add(tm[0]);

			//invocation counter
			AgentMetric[] im = createPerIntervalMetric(this.getPerIntervalMetricName(metricName));
			invocationCountStorage = getSharedRepository(true);
			metricMap.put(invocationCountStorage, im);
			metricsList.add(im[0]);


			AgentMetric[] em, sm;
            // Stall and error metrics are created only when standard blame metrics are forced.
            // Otherwise stallStorage and errorStorage stay null and are passed to FaultFeature as
            // null.
            if (this.shouldForceStandardBlameMetrics())
            {
				//stall
                sm = createStallsMetric(this.getStallsMetricName(metricName));
				stallStorage = getSharedRepositoryNoSharedStructure(false);
				metricMap.put(stallStorage, sm);
				metricsList.add(sm[0]);

			//error - for webservices
			em = createErrorsMetric(this.getErrorsMetricName(metricName));
			errorStorage = getSharedRepository(true);
			metricMap.put(errorStorage, em);
			metricsList.add(em[0]);
            }

            // fm stays null when SOAP faults are ignored, and that null is passed on to
            // FaultFeature.
            AgentMetric[] fm = null;
            bool shouldIgnoreSoapFault = false;
            // The ignore setting depends on which stack is loaded. The WCF setting applies if the
            // WCF service assembly is loaded, otherwise the web service setting if that assembly
            // is loaded, and only when neither is loaded the general SOAP fault setting.
            if (ProcessLoadingDllCheck.IsWcfServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWCFServcieSoapFault())
                {
                    shouldIgnoreSoapFault = true;
                }
            }
            else if (ProcessLoadingDllCheck.IsWebServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWebServiceSoapFault())
                {
                    shouldIgnoreSoapFault = true;
                }
            }
            else if (ErrorReportingService.shouldIgnoreSoapFault())
            {
                shouldIgnoreSoapFault = true;   
            }
            if (!shouldIgnoreSoapFault)
            {
                fm = createFaultsMetric(this.getFormattedMetricName(metricName));
                metricsList.add(fm[0]);
            }
			// The group is registered before the element is created, and it includes the fault
			// metric only when one was built.
			getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metricsList);

			//construct a fault feature object to keep track
			return FaultFeature.createFaultedBlameTransactionElement(key, metricName, blameStatus, isStartTrace, parent, previous, start, metricMap,
				timerMetricStorage, invocationCountStorage, concurrentInvocationStorage, errorStorage, stallStorage, info, fm, this.subscribeToDownstreamErrors(), 
				this.subscribeToDownstreamStalls(), this.subscribeToDownstreamFaults(),
				8L);
        }
        #endregion Overriding BlamePointTracer methods

        //       Helper methods
        private IRepository getSharedRepository(bool shouldBeConsumedOnRead)
		{
			// Each call builds a new SharedDataStructure2, so every metric gets its own
			// repository.
			CountMetricGathererWrapper countMGW = CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead);
			return new SharedDataStructure2(countMGW);
		}
		
		private IRepository getSharedRepository(ISharedElement wrapper)
		{
			return new SharedDataStructure2(wrapper);
		}

        /// <summary>
        /// Runs once before the type is first used and fixes faultsAttrSuffix for all instances.
        /// </summary>
        static WebServiceBlamePointTracer()
		{
			faultsAttrSuffix = ":" + KConstants.kSoapFaultMetricDefault;
		}
	}
}
