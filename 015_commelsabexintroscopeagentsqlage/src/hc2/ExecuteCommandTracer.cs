/*
 * Times SQL command execution as a blame point and reports it as metrics and, unless traces are
 * turned off, as transaction trace elements. constructTransactionElement creates metric gatherers
 * for a metric name according to the SQL agent settings and registers the resulting metric group
 * with the agent. On start the tracer installs itself as the invocation's parameter callback.
 * IInvocationDataParameterCallback_addParameters later merges the SQL parameter map stashed by
 * ExecuteCommandDecorateTracer, or computes one through ExecuteCommandUtils. Through the common
 * tracer interfaces the same instance fills a trace message with host, database, command type and
 * normalized SQL taken from the command and its connection string.
 */
using System;
using System.Data;

using com.melsabex.introscope.agent.sqlagent;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.common;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;

using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class ExecuteCommandTracer : BlamePointTracer, IInvocationDataParameterCallback, ICommonTracer, ICommonTracerFactory
	{
		public const String kSQLAgentRawSQL = "SQL:";

		/// <summary>
		/// Name of agent property controlling turning off transaction tracing (OOTB metrics are unaffected).
		/// </summary>
		public const String kSQLAgentTraceOff = "com.melsabex.introscope.agent.sqlagent.ttoff";
		
		/// <summary>
		/// getBlameComponent returns this shared immutable component, named "Null", whenever
		/// fShouldUseComputedBlameKey is set, so all such calls use one component.
		/// </summary>
		private static readonly ABlameComponent kNullKey = AImmutableBlameComponent.getImmutableInstance("Null");

		private readonly SQLAgentConfiguration fConfiguration;
		/// <summary>
		/// Read once in the constructor. It is stamped on each element built by
		/// constructTransactionElement and stamped again at end trace when it equals 1.
		/// </summary>
		internal int fSQLAgentComponent;

		public ExecuteCommandTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent,parameters,probe,sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
			ExecuteCommandUtils.InitConfig(agent);
			fSQLAgentComponent = getAgentComponent();
		}


		private bool isDoingTransactionTraces()
		{
			return (! fConfiguration.isTracesTurnedOff());
		}
	
		#region ICommonTracerFactory Members

		public void ICommonTracer_startTrace(ICallData callData, ITraceMessage m)
		{
		
			// ttIDStr is the command's label from ExecuteCommandUtils, such as "Dynamic SQL", or
			// "SQL" for command types not in its lookup.
			IDbCommand traceObject = callData.InvocationObject as IDbCommand;
			String ttIDStr = ExecuteCommandUtils.getTTKey(traceObject);
			String sql = DatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), traceObject, fConfiguration.getNormalizedMaxSQLLength());

			//get the database and server from the connectionString
			String connectionString = traceObject.Connection.ConnectionString;
			// The address comes from the first of the connection string keys Server, Data Source
			// and Address that is present.
			String urlStr = SQLTracerUtil.getConnectionStringProperty(connectionString,"Server");

			if(urlStr == null)
			{
				urlStr = SQLTracerUtil.getConnectionStringProperty(connectionString, "Data Source");
			}

			if(urlStr == null)
			{
				urlStr = SQLTracerUtil.getConnectionStringProperty(connectionString, "Address");
			}


			// These defaults are reported when no address key is found, and the url parameter is
			// then left unset.
			String db = "";
			String dbHost = "unknown";
			if(urlStr != null)
			{
				// A backslash after the first character splits host from instance:
				// "dbsrv\SQLEXPRESS" gives host "dbsrv" and database "SQLEXPRESS". With no
				// backslash, or one at index 0, the whole string becomes the host.
				int idx = urlStr.IndexOf(@"\");
				if(idx > 0)
				{
					dbHost = urlStr.Substring(0, idx);
					db = urlStr.Substring(idx+1, urlStr.Length - idx - 1);
				}
				else
				{
					dbHost = urlStr;
				}
				m.SetParam("url", urlStr);
			}
			
			m.SetParam("database", db);
			// dbname comes from the connection's Database property, separately from the database
			// part parsed from the address.
			m.SetParam("dbname", traceObject.Connection.Database);
			m.SetParam("host", dbHost);
			m.SetParam("commandtype", ttIDStr);
			m.SetParam("sql", sql);
		}

		public void ICommonTracer_finishTrace(ICallData tracer, ITraceMessage m)
		{
			//do nothing here
		}

		public ICommonTracer ICommonTracerFactory_allocateTracer(int tracerIndex, ITraceMessage message)
		{
			//return a singleton since we don't change state
			return this;
		}
		
		public void ICommonTracerFactory_releaseTracer(int tracerIndex, ICommonTracer tracer)
		{
			//do nothing
		}
		
		public AttributeListing ICommonTracerFactory_Parameters
		{
			get;
			set;
		}	

		#endregion

        /// <summary>
        /// The callback is installed only if none is set yet, so a callback already installed for
        /// this invocation is kept.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        	base.ITracer_startTrace(tracerIndex, data);
        	if( ! data.isParameterCallbackInitialized())
        	{
        		data.setParameterCallback(this);
        	}
        }
        	
		protected override IBlameComponent getBlameComponent(int tracerIndex, InvocationData data)
		{
			if(fShouldUseComputedBlameKey)
			{
				return kNullKey;
			}
			else
			{
				return base.getBlameComponent(tracerIndex,data);
			}
		}
		
		/// <summary>
		/// When metrics are turned off, every gatherer and the metric map stay null and no group is
		/// registered, but an element is still built and returned.
		/// </summary>
		protected override MelsabexTransactionElement constructTransactionElement(Object key, String metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, com.melsabex.introscope.agent.trace.ProbeInformation probeInformation)
		{
		    IRepository countGatherer = null;
		    IRepository errorsGatherer = null;
			IRepository stallCountGatherer = null;
			IRepository invocationTimeGatherer = null;
			IRepository timeGatherer = null;
			
			MapGlue gathererToMetricMap = null;
			
			if(! fConfiguration.isMetricsTurnedOff())
			{
			
			
    			MelsabexTransactionStructure melsabexStructure = MelsabexTransactionStructure.getInstance();
    
    			bool hasContextualMetrics = computeHasContextualMetrics();
    		
    			// With contextual metrics, each gatherer is recorded in gathererToMetricMap
    			// against its metrics. Otherwise it is registered globally, and the gatherer
    			// handed back by putIntoGlobalGathererIfAbsent takes its place.
    			if(hasContextualMetrics)
    			{
    				//this HashMap will point from gathererRepository to AgentMetricArray
    				gathererToMetricMap = new HashMapGlue(4);
    			}
    			
    			ListGlue metricList = new ArrayListGlue(4);
    		
    		
    			AgentMetric[] timerMetric = createTimerMetric(getTimerMetricName(metricName));
    			AverageMetricGathererWrapper sharedAverageWrapper = AverageMetricGathererWrapper.getFactory(true);
    			timeGatherer = getSharedRepository(sharedAverageWrapper, fNumberOfStripes);
    			if(hasContextualMetrics)
    			{
    				gathererToMetricMap.put(timeGatherer, timerMetric);
    			}	
    			else
    			{
    				timeGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetric), timeGatherer);
    			}
    			
    			metricList.add(timerMetric[0]);
    		
    			// When only the average response time metric is reported, the timer is the only
    			// gatherer created; the count, concurrency, stall and error gatherers stay null.
    			if(! fConfiguration.shouldReportOnlyARTMetric())
    			{
    				//create the not enum count metric group
    				AgentMetric[] concurrentInvocationsMetric = createConcurrentInvocationMetric(getConcurrentInvocationMetricName(metricName));
    				// The concurrent invocations gatherer is registered globally in both modes and
    				// never goes into gathererToMetricMap.
    				invocationTimeGatherer = getSharedRepositoryNoSharedStructure(false);
    				invocationTimeGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(concurrentInvocationsMetric), invocationTimeGatherer);
    				
    				
    				metricList.add(concurrentInvocationsMetric[0]);
    		
    		
    			
    				AgentMetric[] perIntervalMetric = createPerIntervalMetric(getPerIntervalMetricName(metricName));
    				countGatherer = getSharedRepository(true, fNumberOfStripes);
    	
    				if(hasContextualMetrics)
    				{
    					gathererToMetricMap.put(countGatherer, perIntervalMetric);
    				}	
    				else
    				{
    					countGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(perIntervalMetric), countGatherer);
    				}
    		
    				metricList.add(perIntervalMetric[0]);
    	
    				// Registering blame metrics:
    				if(shouldForceStandardBlameMetrics())
    				{
    					// Stall and error gatherers are created only when standard blame metrics
    					// are forced; otherwise both are passed to the element as null.
    					AgentMetric[] stallCountMetric = createStallsMetric(getStallsMetricName(metricName));
    					stallCountGatherer = getSharedRepositoryNoSharedStructure(false);
    					if(hasContextualMetrics)
    					{
    						gathererToMetricMap.put(stallCountGatherer, stallCountMetric);
    					}	
    					else
    					{
    						stallCountGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(stallCountMetric), stallCountGatherer);
    					}
    	
    					metricList.add(stallCountMetric[0]);
    	
    	
    					AgentMetric[] errorsMetric = createErrorsMetric(getErrorsMetricName(metricName));
    	
    					errorsGatherer = getSharedRepository(true, fNumberOfStripes);
    					if(hasContextualMetrics)
    					{
    						gathererToMetricMap.put(errorsGatherer, errorsMetric);
    					}	
    					else
    					{
    						errorsGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(errorsMetric), errorsGatherer);
    					}
    	
    					metricList.add(errorsMetric[0]);
    				}
    				else
    				{
    					stallCountGatherer = null;
    					errorsGatherer = null;
    				}
    		
    		
    			}
    			// metricList holds the first metric of each group created. That is 5 entries with
    			// every option on (timer, concurrent invocations, per interval, stalls, errors),
    			// and 1 when only the average response time is reported.
    			getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metricList);
			}
			MelsabexTransactionElement ret = new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace, parent, previous, start, gathererToMetricMap, timeGatherer, countGatherer, invocationTimeGatherer, errorsGatherer, stallCountGatherer, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());
			// Stamped here for every new element; getElementOnEndTrace stamps it again only for
			// the value 1.
			ret.setAgentFeatureIndicant(fSQLAgentComponent);
			return ret;
			
		}

		public override ITransactionElement getElementOnEndTrace(Object key, int tracerIndex, IStackElement dataElement, ITransactionElement parent)
		{
			MelsabexTransactionElement ret = (MelsabexTransactionElement) base.getElementOnEndTrace(key,tracerIndex,dataElement,parent);
			if(fSQLAgentComponent == 1)
			{
				//override the agentFeature set in constructTransactionElement
				ret.setAgentFeatureIndicant(fSQLAgentComponent);
			}
			return ret;
		}

		#region IInvocationDataParameterCallback Members

		/// <summary>
		/// The decorate tracer stores its map only when it is non-empty, so an empty result there
		/// is recomputed here. An empty map adds nothing to paramsMap.
		/// </summary>
		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue paramsMap)
		{
			MapGlue sqlParamsMap = null;
			if(data.get("additionParams") != null)
			{
				sqlParamsMap = (MapGlue)data.get("additionParams");
			}
			else
			{
				sqlParamsMap = ExecuteCommandUtils.GetSQLParameters(data);
			}
			
			if(sqlParamsMap != null && sqlParamsMap.size() > 0)
			{
				paramsMap.putAll(sqlParamsMap);
			}
		}

		#endregion

		/// <summary>
		/// With transaction traces turned off, the element is not passed to the base class; the
		/// end-trace override applies the same check.
		/// </summary>
		public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			if(isDoingTransactionTraces())
			{
				base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
			}
		}
		
		public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			if(isDoingTransactionTraces())
			{
				base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
			}
		}
	}
}
