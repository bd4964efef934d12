/*
 * Records the wall-clock response time of SharePoint page invocations into per-component average
 * metrics, together with a blame stack snapshot. ITracer_startTrace checks the formatted component
 * name, stores it at tracerIndex and stores the start time. ITracer_finishTrace reads the name
 * back and records the elapsed time unless the invocation was marked invalid or the name contains
 * kLayoutPages. Accumulators under the default metric name are cached per thread by component,
 * while a renamed metric, set through the responsetimemetric parameter, gets its accumulator from
 * the factory on each call.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer {
	public class SPReportARTTracer : ASingleInstanceTracerFactory {
        
		const string kForceControlledBlameMetricsKey = "forceblamemetrics";
		
	    static readonly String kFrontendsCategoryPrefix = "Frontends|";
		static readonly String kResponseTimeAttr = "Average Response Time (ms)";
    	private String renamedResponseTimeAttrSuffix;
	    private String responseTimeAttrSuffix;
		private ReentrancyLevel fReentrancyLevel;

		public SPReportARTTracer (IAgent agent , AttributeListing parameters , ProbeIdentification probe , System.Object sampleTracedObject) : base ( agent, parameters , probe , sampleTracedObject) {
		
			renamedResponseTimeAttrSuffix = null;
			fReentrancyLevel = calculateReentrancyLevel (ReentrancyLevel.kNone);

			// The default suffix gives metric names such as "X:Average Response Time (ms)" for a
			// component X.
			responseTimeAttrSuffix = ":" + kResponseTimeAttr;
			// When responsetimemetric is set, for example to Resp, the renamed suffix becomes
			// ":Resp" and component X reports to "X:Resp"; when the parameter is absent, the
			// renamed suffix stays null.
			String renamedResponseTimeAttr = getParameter("responsetimemetric");
			if (!( renamedResponseTimeAttr == null)) {
				renamedResponseTimeAttrSuffix = ":" + renamedResponseTimeAttr;
			}
		}
		
		protected internal virtual void addComponentToBlameStack(String component, InvocationData data) {
			// The invocation data is cast to IComponentParameterCallback; a data object that does
			// not implement it makes this cast throw.
			getComponentTracer().addComponent(component,(IComponentParameterCallback)data);						
		}	

		protected internal IIntegerAggregatingDataAccumulator createTimerDataAccumulator(String formattedMetricName) {
		    return getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(formattedMetricName);
		}	

		protected internal virtual String getComponentName(InvocationData data) {
            return string.Intern(formatParameterizedName(data));
		}	

		protected internal virtual String getFrontendNameForComponent(String rootName) {
		    // Example: the root name Root gives "Frontends|Root".
		    return (kFrontendsCategoryPrefix + rootName);
		}

		protected internal IIntegerAggregatingDataAccumulator getTimerDataAccumulator(String component) {

			// Each thread gets its own HashMapGlue from timerCaches, so this lookup and the put
			// below need no locking, and an accumulator is created at most once per component per
			// thread.
			MapGlue timerCache = (MapGlue) timerCaches.getValue();
		    IIntegerAggregatingDataAccumulator timer = (IIntegerAggregatingDataAccumulator) timerCache.getValue(component);
		    
		    if (timer == null) {
		        timer = createTimerDataAccumulator(component+responseTimeAttrSuffix);
		        timerCache.put(component, timer);
		    }
		    return timer;
		}	

		/// <summary>
		/// Thread-local cache whose initialValue gives each thread a new empty HashMapGlue.
		/// </summary>
		private static readonly ThreadLocalGlue timerCaches = new AnonymousClassThreadLocal();
		
		class AnonymousClassThreadLocal : ThreadLocalGlue {
		    override protected object initialValue() {
		      return new HashMapGlue();
		    }
		}

		protected internal IIntegerAggregatingDataAccumulator getTimerDataAccumulator(String component,String suffix) {
			// A null suffix means no renamed metric was configured, so the cached default-suffix
			// accumulator is used; otherwise the factory is asked again, with the renamed suffix,
			// on every call.
			if (suffix == null) {
				return getTimerDataAccumulator(component);
			}
			else {
		        return createTimerDataAccumulator(component+suffix);
			}
		}

        public override void ITracer_finishTrace(Int32 tracerIndex, InvocationData data) {
            bool invalidForceTracer = (((bool)(data.get(Kconstants_Feilds.kTracerInvalidFlag))));
            if(invalidForceTracer) {
                if (SPLogger.Logger.isDebugEnabled()) {
                    SPLogger.Logger.debug(SPLogger.Module, "SPReportARTTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }
	    	String component = data.getComponentNameAt(tracerIndex);
	    	// Components whose name contains kLayoutPages have their start time stored, but no
	    	// data point is recorded for them.
	    	if (!component.Contains(Kconstants_Feilds.kLayoutPages)) {
				doFinishBlamePointTrace(tracerIndex, data, component);
            	}
		}	

		protected internal virtual void doFinishBlamePointTrace(Int32 tracerIndex, InvocationData data, String component) {        
		    BlameStackSnapshot blameStackSnapshot = getComponentTracer().getSnapshot(component);
		    // Records the wall-clock elapsed time as an integer, with the component's blame stack
		    // snapshot, into the accumulator chosen by the renamed suffix.
		    getTimerDataAccumulator(component,renamedResponseTimeAttrSuffix).IIntegerAggregatingDataAccumulator_recordDataPoint(data.getWallClockElapsedTimeAsInt(),blameStackSnapshot);
		}	

        public override void ITracer_startTrace(Int32 tracerIndex, InvocationData data) {
            // Reset to false before any early return, so ITracer_finishTrace finds a flag for
            // every invocation that went through this method.
            data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);            
	    	String component = getComponentName(data);        
            // An empty name, or one holding any of four marker substrings, marks the invocation
            // invalid; no start time is stored and nothing is recorded at finish.
            if (String.IsNullOrEmpty(component) || component.Contains(Kconstants_Feilds.kDoublePipe) || component.Contains(Kconstants_Feilds.kFOpenBrace) || component.Contains(Kconstants_Feilds.kColon) || component.Contains(Kconstants_Feilds.kPipeColon)){            
                data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
                return;               
            }                    
            data.setComponentNameAt(component, tracerIndex);
            doStartBlamePointTrace(tracerIndex, data, component);
		}	

		protected internal virtual void doStartBlamePointTrace(int tracerIndex, InvocationData data, String component) {
		    // Only the start time is stored here; this method pushes no component onto the blame
		    // stack.
		    data.storeWallClockStartTime();
		}	

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel () {
            return fReentrancyLevel;
		}	

		public override bool ITracerFactory_isShutoff () {
            return false;
		}	

		protected internal virtual void removeComponentFromBlameStack(String component, InvocationData data) {
		    getComponentTracer().removeComponent(component);
			
		}	

	}
}
