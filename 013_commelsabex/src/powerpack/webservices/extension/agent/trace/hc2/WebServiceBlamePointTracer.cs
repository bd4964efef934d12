/*
 * Blame-point tracer for web service and WCF probes. On start it registers itself as the
 * invocation data's parameter callback, so that the namespace, service and operation names that
 * the name formatters cached in the invocation data can be copied into transaction trace
 * parameters. When a transaction element is built, it creates the concurrent, timer and
 * per-interval metrics, and optionally the stall, error and SOAP fault counters, for one metric
 * name. It registers them with the agent as one metric group and passes their repositories to the
 * fault feature's element factory. Downstream errors and faults are bubbled up only when the
 * tracer has a "service" parameter, while downstream stalls are bubbled up in every context.
 */
using System;
using System.Web;
using System.Diagnostics;
using System.Web.Services.Protocols;

using com.melsabex.util.feedback;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.errors;
using com.melsabex.powerpack.webservices.extension.agent.trace.hc2;

using com.melsabex.introscope.agent.util;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue;

using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.introscope.agent.feature;


namespace com.melsabex.powerpack.webservices.extension.agent.trace.hc2
{
	public class WebServiceBlamePointTracer : BlamePointTracer, IInvocationDataParameterCallback
	{
		/// <summary>
		/// Name of the tracer parameter whose presence marks the probe as running in a service
		/// context; see isServiceContext.
		/// </summary>
		private const String kServiceTag = "service";
		/// <summary>
		/// Taken from the agent in the constructor; every use checks it for null and for debug
		/// level before logging.
		/// </summary>
		private IModuleFeedbackChannel logger;
        /// <summary>
        /// Appended to a metric name to name the SOAP fault counter, giving ":SOAP Faults Per
        /// Interval".
        /// </summary>
        private static readonly string faultsAttrSuffix = ":" + KConstants.kSoapFaultMetricDefault;

		/// <summary>
		/// Errors from nested elements are bubbled up to this element only in a service context;
		/// for any probe without the "service" parameter this returns false.
		/// </summary>
		protected override Boolean subscribeToDownstreamErrors()
		{
            if (isServiceContext())
            {
                // Add error bubble up only to if context is service, WCF and Web service posses special case
                return true;
            }

			return false;
		}

		/// <summary>
		/// Unlike errors and faults, stalls are subscribed to whatever the context.
		/// </summary>
		protected override Boolean subscribeToDownstreamStalls()
		{
			return true;
		}

        /// <summary>
        /// True only when the "service" parameter is set, the same rule as for errors; the value
        /// goes to the faulted element factory at the end of constructTransactionElement.
        /// </summary>
        protected internal virtual bool subscribeToDownstreamFaults()
		{
            if (isServiceContext())
            {
                return true;
            }
			return false;
		}

		/// <summary>
		/// The feedback channel is fetched once here and kept for the debug logging in
		/// addParameters.
		/// </summary>
		public WebServiceBlamePointTracer( IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, System.Object sample):base(agent, attributeListing, probeIdentification, sample)
		{
			logger = agent.IAgent_getModuleFeedback();
		}

		public override void ITracer_startTrace(Int32 tracerIndex, InvocationData data)
		{
			// The callback is set before doStartBlamePointTrace opens the trace, so the parameter
			// hook is in place for the whole trace.
			data.setParameterCallback(this);
			this.doStartBlamePointTrace(tracerIndex, data);
		}

		/// <summary>
		/// Any non-null value for the "service" tracer parameter counts as a service context,
		/// whatever its content.
		/// </summary>
		protected internal virtual Boolean isServiceContext()
		{
			return (getParameter(kServiceTag) != null) ? true : false;
		}

		//--------------------------------------------------------------------
		//IInvocationDataParameterCallback ( To add parameters to transaction traces)
		//--------------------------------------------------------------------
		public virtual void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
		{
			// All three values are read from keys that the name formatters write while resolving
			// placeholders; a value is null when no placeholder needed it.
			String nSpace = (String) data.get_Renamed(KConstants.kNamespaceKey);
			String serviceName = (String) data.get_Renamed(KConstants.kServiceNameKey);
			String operationName = (String) data.get_Renamed(KConstants.kOperationNameKey);

			// A missing or empty operation name falls back to the probe's method name. For
			// example, if {operationname} was never resolved and the probe sits on method
			// GetQuote, the trace gets "GetQuote".
			if (operationName == null || operationName.Length == 0)
			{
				if (this.logger != null && logger.isDebugEnabled())
				{
					this.logger.debug("WebServiceBlamePointTracer:ITracer_startTrace : operationname is null, using method name");
				}
				//[WebServices] Trace associated to processes says '{operationname};
                // It seems that post processing hook have not subtituted the actual operation name, 
                // so reading the probe method name as fallback option. 
				operationName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
			}

			if (this.logger != null && logger.isDebugEnabled())
			{
				this.logger.debug("WebServiceBlamePointTracer : namespace" + nSpace);
				this.logger.debug("WebServiceBlamePointTracer : serviceName" + serviceName);
				this.logger.debug("WebServiceBlamePointTracer : operationName" + operationName);
			}

            //Do the mapping for the DM. Currently not showing up in transaction summary.

            if (serviceName != null && serviceName.Length > 0)
            {
                // The service name and the namespace share the "namespace" key. The namespace is
                // put second, so it wins when both are non-empty, and the service name shows only
                // when there is no namespace.
                parameters.put(KConstants.kTTParamNameSpace, serviceName);
            }

            if (nSpace != null && nSpace.Length > 0)
            {
                parameters.put(KConstants.kTTParamNameSpace, nSpace);
            }

            if (operationName != null && operationName.Length > 0)
            {
                parameters.put(KConstants.kTTParamOperation, operationName);
            }
		}

        #region Faulted transaction implementations

        /*
        Create SOAP metric
        1) "Web Service" | Services | <service> | Operations | <operation> | SOAP faults Per Interval
        2) "Web Service" | Clients  | <client>  | Operations | <operation> | SOAP faults Per Interval
        3) "WCF Service" | Services | <host>    | <contract>:<operation>     | SOAP faults Per Interval
        */

        protected internal virtual AgentMetric[] createFaultsMetric(String formattedMetricName)
        {
            // The counter is requested from the accumulator factory as a long interval counter,
            // together with that type's placeholder name.
            int metricType = MetricTypes.kLongIntervalCounter;
            AgentMetric faultsMetric = this.getDataAccumulatorFactory().safeGetMetricOfType(formattedMetricName, metricType, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);

            // Returned as a one-element array like the other create*Metric helpers, whose callers
            // read element [0].
            AgentMetric[] faultMetrics = new AgentMetric[1];
            faultMetrics[0] = faultsMetric;
            return faultMetrics;
        }

        protected internal virtual string getFormattedMetricName(string componentName)
        {
            // A null component name gives null; otherwise, for example, "WebServices|Svc|Op"
            // becomes "WebServices|Svc|Op:SOAP Faults Per Interval".
            string formattedMetricName = null;
            if (componentName != null)
            {
                formattedMetricName = componentName + faultsAttrSuffix;
            }

            return formattedMetricName;
        }

        protected override MelsabexTransactionElement constructTransactionElement(System.Object key, String metricName, int blameStatus,
                  bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation info)
        {
            // Maps each shared repository to the metric array it feeds. The concurrent invocation
            // repository is kept out of this map and passed to the factory separately.
            MapGlue map = new HashMapGlue(5);

            IRepository concurrentInvocationRepository = null;
            IRepository timerSharedRepository = null;
            IRepository perIntervalRepository = null;
            IRepository errorCollectionRepository = null;
            IRepository stallCountCollectionRepository = null;

            // Every metric created below is also collected here, so that all of them can be
            // registered as one group under metricName.
            ListGlue metrics = new ArrayListGlue(6);

            //concurrent invocation metrics
            AgentMetric[] metricArr = createConcurrentInvocationMetric(getConcurrentInvocationMetricName(metricName));
            concurrentInvocationRepository = getSharedRepositoryNoSharedStructure(false);

            //strangely enough java requires a local variable with methodcalls. Doesnt like [0]
            IRepository temp = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(metricArr), concurrentInvocationRepository);
            // putIntoGlobalGathererIfAbsent can return a different repository; when it does, that
            // one replaces the freshly made repository for the concurrent metric.
            if (temp != null)
            {
                concurrentInvocationRepository = temp;
            }
            metrics.add(metricArr[0]);

            //timer metric
            AgentMetric[] metricArr1 = createTimerMetric(getTimerMetricName(metricName));
            // The timer feeds an averaging gatherer, while the per-interval count uses a count
            // gatherer built with shouldBeConsumedOnRead set to true.
            AverageMetricGathererWrapper wrapper = AverageMetricGathererWrapper.getFactory(true);
            timerSharedRepository = getSharedRepository(wrapper);
            map.put(timerSharedRepository, metricArr1);
            metrics.add(metricArr1[0]);

            //per interval count
            AgentMetric[] metricArr2 = createPerIntervalMetric(getPerIntervalMetricName(metricName));
            perIntervalRepository = this.getSharedRepository(true);
            map.put(perIntervalRepository, metricArr2);
            metrics.add(metricArr2[0]);

            // Stall and error counters are created only when shouldForceStandardBlameMetrics is
            // true; otherwise their repositories are passed to the element factory as null.
            if (this.shouldForceStandardBlameMetrics())
            {
                //stall count
                AgentMetric[] metricArr3 = createStallsMetric(this.getStallsMetricName(metricName));
                stallCountCollectionRepository = getSharedRepositoryNoSharedStructure(false);
                map.put(stallCountCollectionRepository, metricArr3);
                metrics.add(metricArr3[0]);
                //error count
                AgentMetric[] metricArr4 = createErrorsMetric(getErrorsMetricName(metricName));
                errorCollectionRepository = this.getSharedRepository(true);
                map.put(errorCollectionRepository, metricArr4);
                metrics.add(metricArr4[0]);
            }

            // Stays null unless a SOAP fault counter is created below, and is passed to the
            // factory either way.
            AgentMetric[] faultMetrics = null;
            // Suppresses counting of ws:soaperrors when Http status code = 500 for
            // WCF or WebService, as these metric are counted in WCF and WebService extensions
            bool shouldCountOnError = false; // Web Service and WCF agent does ignore of  Soap faults

            // The checks form one chain: a loaded WCF service DLL decides first, then a loaded web
            // service DLL. The fault counter is created only if shouldCountOnError ends false. For
            // example, with the WCF DLL loaded and shouldIgnoreWCFServcieSoapFault returning
            // false, the flag stays false and the counter is added.
            if (ProcessLoadingDllCheck.IsWcfServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWCFServcieSoapFault())
                {
                    shouldCountOnError = true;
                }
            }
            else if (ProcessLoadingDllCheck.IsWebServiceDllLoaded)
            {
                if (ErrorReportingService.shouldIgnoreWebServiceSoapFault())
                {
                    shouldCountOnError = true;
                }
            }
            else if (!ErrorReportingService.shouldIgnoreSoapFault()) // For Web Service and WCF agent
            {
                // Reached only when neither DLL is loaded; the flag is then set, and no fault
                // counter is made, when shouldIgnoreSoapFault returns false.
                shouldCountOnError = true;
            }

            if (!shouldCountOnError) // Web Service and WCF agent does ignore of  Soap faults
            {
                faultMetrics = createFaultsMetric(getFormattedMetricName(metricName));
                metrics.add(faultMetrics[0]);
            }

            // The group holds 3 to 6 metrics: concurrent, timer and per-interval always, plus
            // stalls and errors when forced, plus the fault counter when created.
            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metrics);
           
            /*
             * Using the new implementation of FaultFeature.FaultedBlameTransactionSpanElement()
             * Extra flagged parameter is added to ITransactionElement spec to control the nesting of soap fault counting
             * in faulted set of implementations.
             */
            return FaultFeature.createFaultedBlameTransactionElement(key, metricName, blameStatus,
                isStartTrace, parent, previous, start, map, 
                timerSharedRepository, perIntervalRepository, concurrentInvocationRepository, errorCollectionRepository, stallCountCollectionRepository,
                info,faultMetrics, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), subscribeToDownstreamFaults(), 8L);
        }
        #endregion

        /// <summary>
        /// Builds a count-based repository; the flag tells whether reading the gathered count also
        /// consumes it, as the per-interval and error counters request.
        /// </summary>
        private IRepository getSharedRepository(bool shouldBeConsumedOnRead)
        {
            CountMetricGathererWrapper wrapper = CountMetricGathererWrapper.getFactory(shouldBeConsumedOnRead);
            return new SharedDataStructure2(wrapper);
        }

        /// <summary>
        /// Wraps an already built gatherer; used for the timer's averaging gatherer.
        /// </summary>
        private IRepository getSharedRepository(ISharedElement wrapper)
        {
            return new SharedDataStructure2(wrapper);
        }
    }
}
