using com.melsabex.introscope.agent.trace.hc2;
using System;
using System.Data;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.wilyassert;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.bizmap;



namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    /// <summary>
    /// This is the tracer that will trace ADO.NET DataProvider calls
    /// 
    /// From a configuration perspective, this tracer is fairly complicated
    /// as it lets you configure different pieces depending on the type of SQL
    /// being executed and also different things depending on if you are in a 
    /// param agent or a webapp  (mostly due to the desire to not have an error rate
    /// metric and a stall rate metric in param agents)
    /// </summary>
    public sealed class ExecuteCommandTracer : BlamePointTracer, IInvocationDataParameterCallback, ICommonTracer, ITracerFactory, ICommonTracerFactory
    {
        /// <summary>
        /// Blame key returned by getBlameComponent when fShouldUseComputedBlameKey is set, so every
        /// call shares one "Null" component instead of a per-call one.
        /// </summary>
        static private readonly ABlameComponent kNullKey = AImmutableBlameComponent.getImmutableInstance("Null");

        private readonly SQLAgentConfiguration fConfiguration;

        // the real implementation can be found in the server package, but we need
        // to put the constant here so that we don't make the server api depend on newer
        // agent api, but instead support older agent apis.
        public const string kSQLAgentRawSQL = "SQL:";

        // Constant to turn off traces but keep metrics and other functionality
        public const string kSQLAgentTraceOff = "com.melsabex.introscope.agent.sqlagent.ttoff";

        /// <summary>
        /// The agent component that this tracer is measuring.  It can be SQLAgent or NonWebSQL
        /// </summary>
        internal int fSQLAgentComponent;

        /// <summary>
        /// Configuration is fetched per agent, but ExecuteCommandUtils is static and only the first
        /// agent passed to InitConfig fixes its configuration and logger.
        /// </summary>
        public ExecuteCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fConfiguration = SQLAgentConfiguration.getInstance(agent);
            ExecuteCommandUtils.InitConfig(agent);
            fSQLAgentComponent = this.getAgentComponent();
        }
        
        private bool isDoingTransactionTraces()
        {
            return !fConfiguration.isTracesTurnedOff();
        }

        /// <summary>
        /// Fills the common trace message with connection and statement details. Assumes the
        /// invocation object is an IDbCommand with a Connection; a null command or connection
        /// throws here.
        /// </summary>
        public void ICommonTracer_startTrace(ICallData callData, ITraceMessage m)
        {
            IDbCommand command = callData.InvocationObject as IDbCommand;

            string ttKey = ExecuteCommandUtils.getTTKey(command);

            string sql = DatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), command, fConfiguration.getNormalizedMaxSQLLength());
            string connectionString = command.Connection.ConnectionString;

            // Tries "Server", then "Data Source", then "Address". The lookup is a case-insensitive
            // substring match, so a key that also appears inside another key or value can match
            // first.
            string server = SQLTracerUtil.getConnectionStringProperty(connectionString, "Server");
            if (server == null)
            {
                server = SQLTracerUtil.getConnectionStringProperty(connectionString, "Data Source");
            }

            if (server == null)
            {
                server = SQLTracerUtil.getConnectionStringProperty(connectionString, "Address");
            }

            string database = "";
            string host = "unknown";
            if (server != null)
            {
                // "HOST\INSTANCE" splits into host "HOST" and database "INSTANCE". A leading
                // backslash (index 0) leaves the whole string as the host.
                int separatorIndex = server.IndexOf("\\");
                if (separatorIndex > 0)
                {
                    host = server.Substring(0, separatorIndex);
                    database = server.Substring(separatorIndex + 1);
                }
                else
                {
                    host = server;
                }

                // The url parameter is only set when a server key was found; host stays "unknown"
                // and database stays empty otherwise.
                m.SetParam("url", server);
            }

            m.SetParam("database", database);
            // dbname comes from the connection itself, unlike database, which is parsed from the
            // connection string.
            m.SetParam("dbname", command.Connection.Database);
            m.SetParam("host", host);
            m.SetParam("commandtype", ttKey);
            m.SetParam("sql", sql);
        }

        public void ICommonTracer_finishTrace(ICallData tracer, ITraceMessage m)
        {
        }

        /// <summary>
        /// The same tracer instance serves every index; it keeps no per-call state in fields, so
        /// nothing needs releasing.
        /// </summary>
        public ICommonTracer ICommonTracerFactory_allocateTracer(int tracerIndex, ITraceMessage message)
        {
            return this;
        }

        public void ICommonTracerFactory_releaseTracer(int tracerIndex, ICommonTracer tracer)
        {
        }

        public AttributeListing ICommonTracerFactory_Parameters
        {
            set;
            get;
        }

        override public void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            base.ITracer_startTrace(tracerIndex, data);

            // The callback is installed only once per invocation, so a callback already set by
            // another tracer is left in place.
            if (!data.isParameterCallbackInitialized())
            {
                data.setParameterCallback(this);
            }
        }

        /// <summary>
        /// With a computed blame key every element shares kNullKey; otherwise the base class picks
        /// the component.
        /// </summary>
        override protected IBlameComponent getBlameComponent(int tracerIndex, InvocationData data)
        {
            if (fShouldUseComputedBlameKey)
            {
                return kNullKey;
            }

            return base.getBlameComponent(tracerIndex, data);
        }

        /// <summary>
        /// Builds the element with up to five metric repositories. With metrics turned off all of
        /// them stay null and only the trace element is created.
        /// </summary>
        override protected MelsabexTransactionElement constructTransactionElement(object key, string metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            IRepository itemMetricRepository = null;
            IRepository countRepository = null;
            IRepository stallRepository = null;
            IRepository errorsRepository = null;
            IRepository perIntervalRepository = null;

            MapGlue contextualMap = null;

            if (!fConfiguration.isMetricsTurnedOff())
            {
                // Build up the repositories in the correct way taking into account that
                // we have lots of extra metrics.
                MelsabexTransactionStructure structure = MelsabexTransactionStructure.getInstance();

                // In contextual mode repositories go into contextualMap keyed by repository;
                // otherwise each is registered in the global gatherer, which may hand back an
                // existing repository for the same metrics.
                bool computeContextualMetrics = computeHasContextualMetrics();
                if (computeContextualMetrics)
                {
                    contextualMap = new HashMapGlue(4);
                }

                ListGlue collectedMetrics = new ArrayListGlue(4);

                // Always need a performance metric for each BE instrumented.
                AgentMetric[] timerMetrics = createTimerMetric(getTimerMetricName(metricName));
                AverageMetricGathererWrapper sharedAverageWrapper = AverageMetricGathererWrapper.getFactory(true);

                itemMetricRepository = getSharedRepository(sharedAverageWrapper, fNumberOfStripes);
                if (computeContextualMetrics)
                {
                    contextualMap.put(itemMetricRepository, timerMetrics);
                }
                else
                {
                    itemMetricRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetrics), itemMetricRepository);
                }

                // Only the first metric of each array is announced to the recording administrator
                // below.
                collectedMetrics.add(timerMetrics[0]);

                // Report-only-ART mode leaves count, per-interval, stall and error repositories
                // null, so the element carries just the response-time metric.
                if (!fConfiguration.shouldReportOnlyARTMetric())
                {
                    // Add an additional per interval metric
                    AgentMetric[] countMetrics = createConcurrentInvocationMetric(this.getConcurrentInvocationMetricName(metricName));

                    // These things are incremented and decremented so in sharedRepository instead of NonSharedRepository
                    // (Although I have not verified that it is not just an instantaneous count).
                    countRepository = getSharedRepositoryNoSharedStructure(false);
                    // The concurrency repository is always registered globally, even in contextual
                    // mode, because it is never put into contextualMap.
                    countRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(countMetrics), countRepository);

                    collectedMetrics.add(countMetrics[0]);

                    // Put a per interval metric in for each BE instrumented.
                    AgentMetric[] perIntervalMetrics = createPerIntervalMetric(this.getPerIntervalMetricName(metricName));

                    // Calls per interval are a sum type of thing, so we need a "real" repository
                    perIntervalRepository = getSharedRepository(true, fNumberOfStripes);

                    if (computeContextualMetrics)
                    {
                        contextualMap.put(perIntervalRepository, perIntervalMetrics);
                    }
                    else
                    {
                        perIntervalRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(perIntervalMetrics), perIntervalRepository);
                    }

                    collectedMetrics.add(perIntervalMetrics[0]);

                    // Stall and error metrics are added only when standard blame metrics are
                    // forced, which keeps them out of agents that should not show error or stall
                    // rates.
                    if (shouldForceStandardBlameMetrics())
                    {
                        AgentMetric[] stallMetrics = createStallsMetric(this.getStallsMetricName(metricName));
                        stallRepository = getSharedRepositoryNoSharedStructure(false);
                        if (computeContextualMetrics)
                        {
                            contextualMap.put(stallRepository, stallMetrics);
                        }
                        else
                        {
                            stallRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(stallMetrics), stallRepository);
                        }

                        collectedMetrics.add(stallMetrics[0]);

                        AgentMetric[] errorsMetrics = createErrorsMetric(this.getErrorsMetricName(metricName));

                        errorsRepository = getSharedRepository(true, fNumberOfStripes);
                        if (computeContextualMetrics)
                        {
                            contextualMap.put(errorsRepository, errorsMetrics);
                        }
                        else
                        {
                            errorsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(errorsMetrics), errorsRepository);
                        }

                        collectedMetrics.add(errorsMetrics[0]);
                    }
                    else
                    {
                        stallRepository = null;
                        errorsRepository = null;
                    }
                }

                // we need to notify metric record administrator that some new group of metrics will appear.
                getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, collectedMetrics);
            }

            // The blame status comes from getBlameStatus(); the blameStatus argument is not used
            // here.
            MelsabexTransactionElement returnMe = new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace, parent, previous, start, contextualMap, itemMetricRepository, perIntervalRepository, countRepository, errorsRepository, stallRepository, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());

            // apply our feature indicator 
            returnMe.setAgentFeatureIndicant(fSQLAgentComponent);

            return returnMe;
        }

        override public ITransactionElement getElementOnEndTrace(object key, int tracerIndex, IStackElement dataElement, ITransactionElement parent)
        {
            MelsabexTransactionElement returnMe = (MelsabexTransactionElement)base.getElementOnEndTrace(key, tracerIndex, dataElement, parent);

            // apply our feature indicator 
            if (fSQLAgentComponent == 1)
            {
                returnMe.setAgentFeatureIndicant(fSQLAgentComponent);
            }

            return returnMe;
        }

        //========================================================================
        // Handle additional Data - for Database Transactions
        //========================================================================
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue paramsMap)
        {
            MapGlue sqlParams = null;

            // Parameters precomputed under "additionParams" take precedence over recomputing them
            // from the command.
            if (data.get("additionParams") != null)
            {
                sqlParams = ((MapGlue)data.get("additionParams"));
            }
            else
            {
                sqlParams = ExecuteCommandUtils.GetSQLParameters(data); 
            }

            if ((sqlParams != null) && (sqlParams.size() > 0))
            {
                paramsMap.putAll(sqlParams);
            }
        }

        override public void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            // With traces turned off, elements are not offered to transaction traces, but metrics
            // are still built.
            if (isDoingTransactionTraces())
            {
                base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
            }
        }

        override public void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            if (isDoingTransactionTraces())
            {
                base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
            }
        }

    }
}
