/*
 * Turns external business transaction headers into business transaction definitions, one per
 * distinct header. A request goes through getEbtTrxDef: checkEbtHeader validates the parsed header
 * and calls getEbtBTname, which builds and caches the transaction name. createEbtTrxDef then
 * returns the cached definition or makes one whose id is sExternalBizDefIdBase plus the next
 * counter value. getBRTMTrxDef can split a transaction per page under the same cap. Hot
 * configuration properties registered by the constructor change the limits at runtime, and
 * toggling the feature clears every definition through resetEBT and starts or stops two heartbeat
 * behaviors. Rejected headers are counted, and their warnings are throttled through static
 * counters.
 */
using System;
using System.Text;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.bizdef.definition;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.util.adt;


namespace com.melsabex.introscope.agent.external.biz.def {
	internal class ExternalBizDefAdministrator
	{
	 private static com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("ExternalBizDef");
	 /// <summary>
	 /// Cap on definitions, compared with sExternalBizDefCounter.peek() in getEbtBTname,
	 /// createEbtTrxDef and getBRTMTrxDef; MaxEbtSizeParamProperty replaces it and clears all
	 /// definitions.
	 /// </summary>
	 private static int fMaxEbtLimit = 1000;
	 /// <summary>
	 /// Component name given to every header-made definition, and the last segment of the metric
	 /// path whose length checkEbtHeader limits.
	 /// </summary>
	 private static string sBTCName = "Health";
	 /// <summary>
	 /// Definition ids are this base plus the counter index, so a header assigned index 3 gets id
	 /// base + 3.
	 /// </summary>
	 public static  long sExternalBizDefIdBase = 14988542509842432L;
	 /// <summary>
	 /// Written only by EbtFeatureOnProperty.set and read through isExternalbtFeatureOn; volatile
	 /// so other threads see the new value without locking.
	 /// </summary>
	 private static  volatile bool fEbtFeatureOn = false;
	 private static  volatile bool fBRTMFeatureOn = true;
       private class EbtFeatureOnProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
       {
                 private ExternalBizDefAdministrator enclosing;
                 public EbtFeatureOnProperty(IAgent agent, ExternalBizDefAdministrator enclosing):
             
		  	base("introscope.agent.external.biz.enabled", BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator.kModule, agent.IAgent_getStringLocalizer()) {
					this.enclosing = enclosing;}
			/// <summary>
			/// resetEBT runs before either branch, so turning the feature on or off always starts
			/// from empty maps and zeroed counters; enabling then registers the metrics and
			/// error-reset heartbeat behaviors, and disabling removes them.
			/// </summary>
			public void set(System.Object newValue)
			{
				 fEbtFeatureOn = (bool) newValue;
				 enclosing.resetEBT();
				 if(fEbtFeatureOn) {
					 enclosing.startMetricsReporting();
                                         enclosing.startResetErrorMessageCounter();
				 }
				 else {
					 enclosing.stopMetricsReporting();
                                         enclosing.stopResetErrorMessageCounter();
				 } }
		}
       private class BRTMFeatureOnProperty : com.melsabex.util.properties.hot.BooleanConfigurationProperty
       {
                 public BRTMFeatureOnProperty(IAgent agent):
             
		  	base("introscope.agent.browseragent.enabled", BooleanGlue.kFalse, agent.IAgent_getModuleFeedback(), com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator.kModule, agent.IAgent_getStringLocalizer()) {
					}
			public void set(System.Object newValue)
			{
				 fBRTMFeatureOn = (bool) newValue; 
		                 }
                }
       private class MaxEbtHeaderSizeParamProperty : com.melsabex.util.properties.hot.IntegerConfigurationProperty
       {
		 private ExternalBizDefAdministrator enclosing;
                 public MaxEbtHeaderSizeParamProperty(IAgent agent, ExternalBizDefAdministrator enclosing):
                  
		  	base("introscope.agent.external.biz.header.size.max", new IntegerGlue(10), agent.IAgent_getModuleFeedback(), com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator.kModule, agent.IAgent_getStringLocalizer()) {
					this.enclosing = enclosing;}
	 	/// <summary>
	 	/// The value is in kilobytes; checkEbtHeader rejects a header map whose string form exceeds
	 	/// this times 1024 characters, which is 10240 at the default of 10.
	 	/// </summary>
	 	public void set(object newValue)  {
				ExternalBizDefAdministrator.fMaxEbtHeaderSize = 
				   ((IntegerGlue) newValue).intValue(); } 

	}
       private class MaxEbtSizeParamProperty : com.melsabex.util.properties.hot.IntegerConfigurationProperty
       {
		 private ExternalBizDefAdministrator enclosing;
                 public MaxEbtSizeParamProperty(IAgent agent, ExternalBizDefAdministrator enclosing):
                  
		  	base("introscope.agent.external.biz.bt.count.max", new IntegerGlue(1000), agent.IAgent_getModuleFeedback(), com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator.kModule, agent.IAgent_getStringLocalizer()) {
					this.enclosing = enclosing;}
	 	public void set(object newValue)  {
				ExternalBizDefAdministrator.fMaxEbtLimit = 
				   ((com.melsabex.dotnetglue.java.lang.IntegerGlue) newValue).intValue();
                 // Clearing after a cap change lets counting restart from zero against the new
                 // limit, and ages the data of definitions made under the old one.
                 enclosing.resetEBT();
            } 

	}
       private class MaxEbtErrorMessageParamProperty : com.melsabex.util.properties.hot.IntegerConfigurationProperty
       {
                 private ExternalBizDefAdministrator enclosing;
                 public MaxEbtErrorMessageParamProperty(IAgent agent, ExternalBizDefAdministrator enclosing):
                  
		  	base(ExternalBizDefAdministrator.kErrorMessageCountPerDurationTimeProp, new IntegerGlue(20), agent.IAgent_getModuleFeedback(), com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator.kModule, agent.IAgent_getStringLocalizer()) {
					this.enclosing = enclosing;}
	 	public void set(object newValue)  {
				ExternalBizDefAdministrator.fMaxErrorMessageCountPerDurationTime =
				   ((com.melsabex.dotnetglue.java.lang.IntegerGlue) newValue).intValue(); 
                                // Zeroing the counter lets warnings be written again at once under
                                // the new limit, and re-arms the single summary warning in
                                // checkEbtHeader.
                                ExternalBizDefAdministrator.sErrorMessageCounter = 0; 
            } 

	}
       private class ResetErrorMessageParamProperty : com.melsabex.util.properties.hot.IntegerConfigurationProperty
       {
                 private ExternalBizDefAdministrator enclosing;
                 public ResetErrorMessageParamProperty(IAgent agent, ExternalBizDefAdministrator enclosing):
                  
		  	base(ExternalBizDefAdministrator.kErrorMessageResetTimeInSecondsProp, new IntegerGlue(3600), agent.IAgent_getModuleFeedback(), com.melsabex.introscope.agent.external.biz.def.ExternalBizDefAdministrator.kModule, agent.IAgent_getStringLocalizer()) {
					this.enclosing = enclosing;}
	 	public void set(object newValue)  {
	            fErrorMessageResetTimeInSeconds = 
				((com.melsabex.dotnetglue.java.lang.IntegerGlue) newValue).intValue();
                ExternalBizDefAdministrator.sErrorMessageCounter = 0;
                 // Stopping and starting re-registers the heartbeat behavior, so the new period,
                 // given in seconds, is passed to it in milliseconds.
                 enclosing.stopResetErrorMessageCounter();  
                 enclosing.startResetErrorMessageCounter(); 
            } 

	}
		 
	 //static values props
	 private static int fMaxEbtMetricPathSize = 200;
	 private static int fMaxEbtHeaderSize = 10; //KB
	 public static string sSustainabilityBaseMetricName = "Agent Stats|Sustainability|External Business Transaction";
	 /// <summary>
	 /// Delay in milliseconds passed when the metrics behavior is added to the common heartbeat.
	 /// </summary>
	 private static int metricPollingDelay = 15000;

	 //instance variables
	 private IAgent fAgent;
	 private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
	 private static  IGuaranteedCounter sExternalBizDefCounter;
	        /// <summary>
	        /// Maps a metric header string, or an "id via page" key from getBRTMTrxDef, to its
	        /// IBizTrx definition; its size is reported as the number of external transactions.
	        /// </summary>
	        private com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap fEbtsMap;
                private static  IGuaranteedCounter sExternalBizDefKeyCounter;
	 /// <summary>
	 /// Maps a header to a key-counter value; the putIfAbsent on it in createEbtTrxDef lets one
	 /// thread per header allocate the definition id.
	 /// </summary>
	 private com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap fEbtsKeyMap;
	 /// <summary>
	 /// Caches the built transaction name per header; getEbtBTname and resetEBT lock on the map
	 /// itself before using it.
	 /// </summary>
	 private MapGlue fBTMetricHeaderMap;
	 /// <summary>
	 /// Counts headers rejected through logHeaderWarning since the last reset; it is reported as
	 /// the ignored metric.
	 /// </summary>
	 private static int sExternalIgnoredBizRequestCounter = 0;
	 /// <summary>
	 /// Warnings written in the current period; once it reaches
	 /// fMaxErrorMessageCountPerDurationTime, header warnings go to debug output only.
	 /// </summary>
	 private static int sErrorMessageCounter = 0;
	 /// <summary>
	 /// Makes the cap warning in getEbtBTname appear once, until resetEBT re-arms it.
	 /// </summary>
	 private static bool fMaxEbtErrorNoticed = false;
	 //heartbeat
	 private	com.melsabex.util.heartbeat.IRegisteredBehavior fEBTSupportMetricBehavior;
   	 private	com.melsabex.util.heartbeat.IRegisteredBehavior fEBTResetErrorMessageCounterBehavior;
   	 public class ITimestampedRunnableImp2: com.melsabex.util.heartbeat.ITimestampedRunnable { 
        		 private IAgent fAgent;
                 private ExternalBizDefAdministrator enclosing;
        		 public ITimestampedRunnableImp2(IAgent agent, ExternalBizDefAdministrator enclosing)
		 {fAgent = agent;
                 this.enclosing = enclosing; }
			/// <summary>
			/// On each heartbeat run, publishes the current definition count and the
			/// ignored-request count as fluctuating counter values under the sustainability metric
			/// prefix.
			/// </summary>
			public void ITimestampedRunnable_execute(long nowInMillis)
			{ 
					com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator handle = (
							(com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator)(
							fAgent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(ExternalBizDefAdministrator.sSustainabilityBaseMetricName + ":Number of External Business Transactions")));
					handle.IIntegerCounterDataAccumulator_setValue(enclosing.fEbtsMap.size());

					com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator handle2 = (
							(com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator)(
							fAgent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(ExternalBizDefAdministrator.sSustainabilityBaseMetricName + ":Number of Ignored External Business Transactions")));
					handle2.IIntegerCounterDataAccumulator_setValue(ExternalBizDefAdministrator.sExternalIgnoredBizRequestCounter);

		}
 
	}
         public class ITimestampedRunnableImp1: com.melsabex.util.heartbeat.ITimestampedRunnable{
                 public void ITimestampedRunnable_execute(long nowInMillis)
                 {

                 }
         }

	 //configurable props 
	 public static string kErrorMessageCountPerDurationTimeProp = "introscope.agent.external.biz.bt.errormessage.count.max";
	 public static string kErrorMessageResetTimeInSecondsProp = "introscope.agent.external.biz.bt.errormessage.resettime.inseconds";
	 public static int fMaxErrorMessageCountPerDurationTime = 20;
	 private static int fErrorMessageResetTimeInSeconds = 3600;
	
	 public  ExternalBizDefAdministrator( IAgent agent)
        {
           fAgent = agent;
           fFeedback = fAgent.IAgent_getModuleFeedback();
           fAgent.IAgent_getStringLocalizer();
           fEbtsMap = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();
           fEbtsKeyMap = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap();
           fBTMetricHeaderMap = new HashMapGlue();
	   // Both counters are static but reassigned by each new instance, as are the zeroed static
	   // counters below.
	   sExternalBizDefCounter = agent.IAgent_getGuaranteedCounter();
	   sExternalBizDefKeyCounter = agent.IAgent_getGuaranteedCounter();
           sExternalIgnoredBizRequestCounter = 0; 
           sErrorMessageCounter = 0; 

           // In old mode no property is registered, so every limit keeps its static default, and
           // nothing here sets the feature flag or starts heartbeat behaviors.
           if(!agent.IAgent_getComponentTracer().isAgentOldMode()) {           
           fAgent.IAgent_getConfigurationManager().add(new EbtFeatureOnProperty(fAgent, this), true);
           fAgent.IAgent_getConfigurationManager().add(new MaxEbtHeaderSizeParamProperty(fAgent, this), true); 
           fAgent.IAgent_getConfigurationManager().add(new MaxEbtSizeParamProperty(fAgent,this), true); 
            fAgent.IAgent_getConfigurationManager().add(new MaxEbtErrorMessageParamProperty(fAgent, this) , true);
            fAgent.IAgent_getConfigurationManager().add(new ResetErrorMessageParamProperty(fAgent, this) , true); 
           }
           	 
        }

        /// <summary>
        /// Returns null when checkEbtHeader rejects the header or createEbtTrxDef hits the cap;
        /// passing true makes checkEbtHeader run its checks.
        /// </summary>
        public com.melsabex.introscope.spec.agent.bizdef.IBizTrx getEbtTrxDef(MapGlue valueMap)	        {

	    bool processEbtFlag = true;
	    processEbtFlag = checkEbtHeader(valueMap, processEbtFlag);
	    com.melsabex.introscope.spec.agent.bizdef.IBizTrx currentTx = null;
	    if(processEbtFlag){
	    	currentTx = createEbtTrxDef(valueMap);
            }
	    return currentTx; 
	}

	/// <summary>
	/// Keeps the part before the first dot: "10.3" gives "10", ".5" gives "" and "7" gives "7". The
	/// argument must not be null, since Trim runs first.
	/// </summary>
	public string concatVersion(string version)
	{
		string trimedVersion = version.Trim();
		if (!"".Equals(version))
		{
			if (version.Contains(".") && version.IndexOf(".") > 0)
			{
				trimedVersion = version.Substring(0, version.IndexOf("."));
			}
			else if (version.Contains(".") && version.IndexOf(".") == 0)
			{
				trimedVersion = "";
			}
		}
		return trimedVersion;
	}

	public MapGlue extractCookieFields(MapGlue cookieMap)
	{
		MapGlue map = new HashMapGlue(2);
		// The page value is added only when it is present and is not "-1" after trimming.
		string rtm_p = cookieMap.getValue("x-apm-brtm-bt-p") == null ? null : cookieMap.getValue("x-apm-brtm-bt-p").ToString();
		if ((rtm_p == null) || (!rtm_p.Trim().Equals("-1"))) {
			if (rtm_p != null)
				map.put("x-apm-brtm-bt-p", rtm_p);
		}
		string rtm_pv = cookieMap.getValue("x-apm-brtm-bt-pv") == null ? null : cookieMap.getValue("x-apm-brtm-bt-pv").ToString();
		// Unlike the page value, the page-view entry is also put when absent, with a null value.
		if ((rtm_pv == null) || (!rtm_pv.Trim().Equals("-1")))
			map.put("x-apm-brtm-bt-pv", rtm_pv);
		string url = cookieMap.getValue("url") == null ? null : cookieMap.getValue("url").ToString();
		if (url != null)
			BTThreadLocalAdministrator.getInstance().insert("url", url.Trim());
		else
			BTThreadLocalAdministrator.getInstance().insert("url", "\\");
		return map;
	}

	public com.melsabex.introscope.spec.agent.bizdef.IBizTrx getBRTMTrxDef(com.melsabex.introscope.spec.agent.bizdef.IBizTrx bizTrx, MapGlue valueMap) {
		// A null transaction passes through unchanged. Any transaction also passes through when
		// the page value is missing or "-1", or when skipDecoratingBT returns true.
		if (bizTrx == null) return null;
		LongGlue id = new LongGlue(bizTrx.getId());
		string bpName = bizTrx.getBizProcessName();
		string bt = bizTrx.getBizTrxName();
		string otherBtName = bizTrx.getBizTrxComponentName();
		string tb = (string) valueMap.getValue("p");
		// Decoration makes one definition per transaction and page, kept with the external
		// transactions: its id comes from their counter, and at their cap the transaction stays
		// undecorated.
		if (tb != null && !tb.Equals("-1") && !skipDecoratingBT())
		{
			// Example: transaction id 42 named Buy with page checkout gives the key "42 via
			// checkout" and a new definition named "Buy via checkout" with id
			// sExternalBizDefIdBase plus the next counter value.
			string key = bizTrx.getId() + " via " + tb;
			if (!this.fEbtsMap.containsKey(key)) {
				if (sExternalBizDefCounter.peek() >= fMaxEbtLimit)
					return bizTrx;
				bt = bt + " via " + tb;
				int index = sExternalBizDefCounter.next();
				id = new LongGlue(sExternalBizDefIdBase + index);
				// If another thread stored the key first, putIfAbsent keeps that definition and
				// the lookup below returns it.
				this.fEbtsMap.putIfAbsent(key, new BizTrxDef(id.longValue(), bpName, bt, otherBtName, true, false));
			}
			return (com.melsabex.introscope.spec.agent.bizdef.IBizTrx) this.fEbtsMap.getValue(key);
		}
		return bizTrx;
	}

	public bool checkExternalEnabled(MapGlue valueMap)
	{
		// Both name keys must be present, because their values are converted to strings without a
		// null check; a "-1" in either marks the transaction as not external.
		if ((valueMap != null) && !((object) valueMap.getValue(KExternalBizConstants.kBusinessServiceNameKey)).ToString().Trim().Equals("-1") && !((object) valueMap.getValue(KExternalBizConstants.kBusinessTransactionNameKey)).ToString().Trim().Equals("-1")) {
			return true;
		}
		return false;
	}

	public bool checkEbtHeader(MapGlue valueMap, bool processEbtFlag)
	{
		if (!processEbtFlag)
			return processEbtFlag;
		// Equality holds once logHeaderWarning has written the last allowed warning. This writes
		// one summary and moves the counter past the limit, so it is not repeated until the
		// counter is zeroed. Example with limit 20: the 20th warning sets the counter to 20, and
		// the next call writes the summary and sets it to 21.
		if (fMaxErrorMessageCountPerDurationTime == sErrorMessageCounter) {
			fFeedback.warn(kModule, "External Business Transaction header errors are no longer being written into the log file. Too many errors have been caught in a certain period of time. See more details in debug mode.");
			sErrorMessageCounter += 1;
		}
		// The checks run in this order, and the first failure rejects the header, logs through
		// logHeaderWarning and counts it as ignored.
		if (!valueMap.containsKey(KExternalBizConstants.kMetricHeaderKey)) {
			logHeaderWarning(new StringBuilder("Ignoring External Business Transaction because the format of the header is incorrect. [ header = ").Append(valueMap).Append("]").ToString());
			return false;
		}
		// The length of the whole map's string form is measured, not the raw header; at the
		// default of 10 KB, anything over 10240 characters fails.
		if (((object) valueMap).ToString().Length > fMaxEbtHeaderSize * 1024) {
			logHeaderWarning(new StringBuilder("Ignoring External Business Transaction because the size of the header parameter x-apm-bt is too big. [ header size = ").Append(((object) valueMap).ToString().Length).Append(" B ] where the maximum limitation is ").Append(fMaxEbtHeaderSize).Append(" KB, see the agent property '").Append("introscope.agent.external.biz.header.size.max").Append("'.").ToString());
			return false;
		}
		// A pipe in either name would add a metric path segment, so such names are rejected.
		if ((valueMap.getValue(KExternalBizConstants.kBusinessServiceNameKey) == null) || (((object) valueMap.getValue(KExternalBizConstants.kBusinessServiceNameKey)).ToString().IndexOf("|") >= 0)) {
			logHeaderWarning(new StringBuilder("Ignoring External Business Transaction because the header does not contain a business service name or its format is incorrect. [ header = ").Append(valueMap).Append("]").ToString());
			return false;
		}
		if ((valueMap.getValue(KExternalBizConstants.kBusinessTransactionNameKey) == null) || (((object) valueMap.getValue(KExternalBizConstants.kBusinessTransactionNameKey)).ToString().IndexOf("|") >= 0)) {
			logHeaderWarning(new StringBuilder("Ignoring External Business Transaction because the header does not contain a business transaction name or its format is incorrect. [ header = ").Append(valueMap).Append("]").ToString());
			return false;
		}
		// Null here means the cap is reached; that rejection is neither logged per header nor
		// counted as ignored. On success the name is cached, so createEbtTrxDef reuses it.
		string ebtBTname = getEbtBTname(valueMap);
		if (ebtBTname == null) {
			return false;
		}
		// Example: service Shop and name "Login via Android 4" give "Shop|Login via Android
		// 4|Health", which is 31 characters and within the default 200.
		string metricPath = new StringBuilder(((object) valueMap.getValue(KExternalBizConstants.kBusinessServiceNameKey)).ToString()).Append("|").Append(ebtBTname).Append("|").Append(sBTCName).ToString();
		if (metricPath.Length > fMaxEbtMetricPathSize) {
			logHeaderWarning(new StringBuilder("Ignoring External Business Transaction because the business identifying segment is too long. [ header = ").Append(valueMap).Append("]").ToString());
			return false;
		}

		return true;
	}

	/// <summary>
	/// Warnings go to the log until the period's count reaches the limit, and after that only to
	/// debug output; the ignored count grows in either case.
	/// </summary>
	private void logHeaderWarning(string message) {
		if (sErrorMessageCounter < fMaxErrorMessageCountPerDurationTime) {
			fFeedback.warn(message);
			sErrorMessageCounter += 1;
		} else if (fFeedback.isDebugEnabled()) {
			fFeedback.debug(message);
		}
		sExternalIgnoredBizRequestCounter += 1;
	}

	/// <summary>
	/// Reuses the definition already stored for the header; otherwise it returns null at the cap or
	/// builds a new one. The name comes from getEbtBTname, normally already cached by
	/// checkEbtHeader.
	/// </summary>
	private com.melsabex.introscope.spec.agent.bizdef.IBizTrx createEbtTrxDef(MapGlue valueMap) {
		string ebtHeader = (string) valueMap.getValue(KExternalBizConstants.kMetricHeaderKey);
		com.melsabex.introscope.spec.agent.bizdef.IBizTrx returnValue = null;
		if (this.fEbtsMap != null) {
			if (this.fEbtsMap.containsKey(ebtHeader)) {
				returnValue = (com.melsabex.introscope.spec.agent.bizdef.IBizTrx) this.fEbtsMap.getValue(ebtHeader);
				return returnValue;
			}
			if (sExternalBizDefCounter.peek() >= fMaxEbtLimit) 
				return null;
			int tmpCounter = sExternalBizDefKeyCounter.next();
			// Only the thread that first puts the header here allocates an id; the others skip to
			// the lookup below, which yields null until that thread has stored its definition.
			if (this.fEbtsKeyMap.putIfAbsent(ebtHeader, (tmpCounter)) == null) {
				int tmpID = sExternalBizDefCounter.next();  
				// Checking the allocated index again keeps the cap when several threads passed the
				// peek together. If the check fails, the header stays in fEbtsKeyMap without a
				// definition and resolves to null until resetEBT.
				if(tmpID <= fMaxEbtLimit) {
					LongGlue bizTrxDefID = new LongGlue(sExternalBizDefIdBase + tmpID);
					string ebtBTname = getEbtBTname(valueMap);
					string bizSvcName = (string) valueMap.getValue(KExternalBizConstants.kBusinessServiceNameKey);
					com.melsabex.introscope.spec.agent.bizdef.IBizTrx tmpBTDef = new BizTrxDef(bizTrxDefID.longValue(), bizSvcName, ebtBTname, sBTCName, true, false);
					returnValue = (com.melsabex.introscope.spec.agent.bizdef.IBizTrx) this.fEbtsMap.putIfAbsent(ebtHeader, tmpBTDef);
				}
			}
			returnValue = (com.melsabex.introscope.spec.agent.bizdef.IBizTrx) this.fEbtsMap.getValue(ebtHeader);
		}
		return returnValue;
	}
	
	/// <summary>
	/// Returns the cached name for the header, returns null at the cap, or builds the name, caches
	/// it and returns it; the whole lookup and build runs under the lock on fBTMetricHeaderMap.
	/// </summary>
	public string getEbtBTname(MapGlue valueMap) {
        string bt = null;
        StringBuilder sbBtName = new StringBuilder();
        
        string ebtHeader = (string) valueMap.getValue(KExternalBizConstants.kMetricHeaderKey);
        lock (fBTMetricHeaderMap) {
        if (fBTMetricHeaderMap.containsKey(ebtHeader)) {
        	bt = (string) fBTMetricHeaderMap.getValue(ebtHeader);
        } else {
        	
        	// A null result is not cached, so the header is tried again once resetEBT resets the
        	// counter.
        	if (sExternalBizDefCounter.peek() >= fMaxEbtLimit) {
        		if(!fMaxEbtErrorNoticed) { 
        			fFeedback.warn(kModule, new StringBuilder("Hit the maximum number of External Business Transactions, unable to create a new External Business Transaction, the maximum number = [").Append(fMaxEbtLimit).Append("], see the agent property '").Append("introscope.agent.external.biz.bt.count.max").Append("'.").ToString());
        			fMaxEbtErrorNoticed = true; 
			}
			return null;
		} 
		// Example: name Login, OS Android and version 4.4.2 give "Login via Android 4". A blank OS
		// leaves just "Login", and a version starting with a dot adds nothing.
		sbBtName = sbBtName.Append(valueMap.getValue(KExternalBizConstants.kBusinessTransactionNameKey));
		if (valueMap.getValue(KExternalBizConstants.kOSKey) != null) {
			string osName = ((string) valueMap.getValue(KExternalBizConstants.kOSKey)).Trim();
			if (!"".Equals(osName)) {
				sbBtName = sbBtName.Append(" via ").Append(osName);
				if (valueMap.getValue(KExternalBizConstants.kOSVersionKey) != null) {
					string osVersion = ((string) valueMap.getValue(KExternalBizConstants.kOSVersionKey)).Trim();
					if (!"".Equals(osVersion)) {
						if (osVersion.Contains(".") && osVersion.IndexOf(".") > 0) {
							sbBtName = sbBtName.Append(" ").Append(osVersion.Substring(0, osVersion.IndexOf(".")));
						} else if (osVersion.Contains(".") && osVersion.IndexOf(".") == 0) {
						} else{
							sbBtName = sbBtName.Append(" ").Append(osVersion);
						}
					}
				}
			}
		}

		bt = sbBtName.ToString();
		fBTMetricHeaderMap.put(ebtHeader, bt);
           }
        }
        return bt;
	}

	 /// <summary>
	 /// Ages the collected data of every stored definition at once, then empties all three maps,
	 /// restarts both id counters, zeroes the error and ignored counts, and re-arms the cap
	 /// warning.
	 /// </summary>
	 private void resetEBT(){
		 fMaxEbtErrorNoticed = false; 
		if (!fEbtsMap.isEmpty()) {
             com.melsabex.dotnetglue.java.util.CollectionGlue trxs = fEbtsMap.values();
             object [] ebts = trxs.toArray();
             for(int i = 0; i < trxs.size(); i++) {
                 com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionStructure.getInstance().ageBizTrxDataImmediately(((com.melsabex.introscope.spec.agent.bizdef.IBizTrx)ebts[i]).getId()); 
	     }

		}
		fEbtsMap.clear();
		fEbtsKeyMap.clear();
		lock (fBTMetricHeaderMap) { fBTMetricHeaderMap.clear(); }
		sExternalBizDefCounter.reset();
		sExternalBizDefKeyCounter.reset(); 
		sExternalIgnoredBizRequestCounter = 0;
		sErrorMessageCounter = 0;
	}

	public bool isExternalbtFeatureOn() {
		return fEbtFeatureOn;
	}

	public bool isBRTMFeatureOn() {
		return BTThreadLocalAdministrator.getInstance().isBRTMEnabled();
	}

	/// <summary>
	/// Returns the thread-local BrowserAgentExcludeURL flag when it is a boolean and false
	/// otherwise; the value must be set, since GetType is called on it.
	/// </summary>
	public bool skipDecoratingBT() {
		object value = BTThreadLocalAdministrator.getInstance().get("BrowserAgentExcludeURL");
        if(typeof(bool).IsAssignableFrom(value.GetType()))
            return (bool) value;
		return false;
	}

	/// <summary>
	/// Copies each optional header field that is present into the invocation data under an x-apm-bt
	/// name.
	/// </summary>
	public void addEbtProperties(MapGlue valueMap, com.melsabex.introscope.agent.trace.InvocationData data)
	{
		if (valueMap.getValue(KExternalBizConstants.kWireleseProviderCarrierKey) != null) {
			data.put("x-apm-bt.Carrier", ((object) valueMap.getValue(KExternalBizConstants.kWireleseProviderCarrierKey)).ToString());
		}
		if (valueMap.getValue(KExternalBizConstants.kLocationKey) != null) {
			data.put("x-apm-bt.Location", ((object) valueMap.getValue(KExternalBizConstants.kLocationKey)).ToString());
		}
		if (valueMap.getValue(KExternalBizConstants.kDeviceKey) != null) {
			data.put("x-apm-bt.Device", ((object) valueMap.getValue(KExternalBizConstants.kDeviceKey)).ToString());
		}
		if (valueMap.getValue(KExternalBizConstants.kWireleseConnectionTypeKey) != null) {
			data.put("x-apm-bt.Connection", ((object) valueMap.getValue(KExternalBizConstants.kWireleseConnectionTypeKey)).ToString());
		}
		if (valueMap.getValue(KExternalBizConstants.kSDKVersionKey) != null) {
			data.put("x-apm-bt.Identifier Version", ((object) valueMap.getValue(KExternalBizConstants.kSDKVersionKey)).ToString());
		}
		if (valueMap.getValue(KExternalBizConstants.kTenantKey) != null) {
			data.put("x-apm-bt.Tenant", ((object) valueMap.getValue(KExternalBizConstants.kTenantKey)).ToString());
		}
		if (valueMap.getValue(KExternalBizConstants.kAppnameKey) != null) {
			data.put("x-apm-bt.Application Name", ((object) valueMap.getValue(KExternalBizConstants.kAppnameKey)).ToString());
		}
		// The OS version entry joins OS and version with a slash, such as "Android/4.4.2"; a
		// version without an OS is not copied.
		if (valueMap.getValue(KExternalBizConstants.kOSKey) != null) {
			if (valueMap.getValue(KExternalBizConstants.kOSVersionKey) != null) {
				data.put("x-apm-bt.OS Version", ((object) valueMap.getValue(KExternalBizConstants.kOSKey)).ToString() + "/" + ((object) valueMap.getValue(KExternalBizConstants.kOSVersionKey)).ToString());
			}
			else {
				data.put("x-apm-bt.OS Version", ((object) valueMap.getValue(KExternalBizConstants.kOSKey)).ToString());
			}
		}
	}
	public void startMetricsReporting() {

        	// Keeps the registration handle so stopMetricsReporting can remove it;
        	// metricPollingDelay is passed as the delay argument.
        	fEBTSupportMetricBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(new ITimestampedRunnableImp2(fAgent, this), "ExternalBizDefBT", true, (long)metricPollingDelay, false);
	 
	}

	public void stopMetricsReporting() {

            if(fEBTSupportMetricBehavior != null){
			
			// Publishes the counts once more before removing the behavior; when called from
			// EbtFeatureOnProperty.set, resetEBT has already run, so both values are zero.
			com.melsabex.introscope.agent.stat.DataAccumulatorFactory dataAccumulatorFactory = fAgent.IAgent_getDataAccumulatorFactory();
			com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator  handle = ((com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator)(dataAccumulatorFactory.safeGetIntegerFluctuatingCounterDataAccumulator(sSustainabilityBaseMetricName + ":Number of External Business Transactions")));
			handle.IIntegerCounterDataAccumulator_setValue(fEbtsMap.size());

			com.melsabex.introscope.agent.stat.DataAccumulatorFactory dataAccumulatorFactory2 = fAgent.IAgent_getDataAccumulatorFactory();
			com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator  handle2 = ((com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator)(dataAccumulatorFactory2.safeGetIntegerFluctuatingCounterDataAccumulator(sSustainabilityBaseMetricName + ":Number of Ignored External Business Transactions")));
			handle2.IIntegerCounterDataAccumulator_setValue(sExternalIgnoredBizRequestCounter);
            		fAgent.IAgent_getCommonHeartbeat().removeBehavior(fEBTSupportMetricBehavior);

       		 }
	}
	public void startResetErrorMessageCounter() {
		// The reset period in seconds is passed in milliseconds, which is 3600000 at the default
		// of 3600.
		fEBTResetErrorMessageCounterBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(new ITimestampedRunnableImp1(), "ExternalBizErrorMessageReset", true, fErrorMessageResetTimeInSeconds * 1000, false);
	}

	public void stopResetErrorMessageCounter() {
            if(fEBTResetErrorMessageCounterBehavior != null)
                fAgent.IAgent_getCommonHeartbeat().removeBehavior(fEBTResetErrorMessageCounterBehavior);
	}
        public static MapGlue metricsExtractor(MapGlue postParamMap)
        {
        	MapGlue extractedValues = new HashMapGlue();
        	string metricPath = null;
        	if (postParamMap != null) {
        		// The count entry must parse as an integer, and every indexed entry below it must
        		// be present; a null map yields an empty result.
        		int postParamCount = IntegerGlue.parseInt((string) postParamMap.getValue(KExternalBizConstants.POST_PARAMETER_COUNT_KEY));
        		for (int i=0; i<postParamCount; i++) {
        			string value = (string) postParamMap.getValue(KExternalBizConstants.POST_PARAMETER_KEY_STARTS_WITH+i);
        			// Entries without the segment separator contribute nothing; for the rest, only
        			// the text after the first separator is split.
        			int index = value.IndexOf(KExternalBizConstants.kSegmentSeparator);
        			if (index >= 0) {
                        //ignore "|"
        				metricPath = value.Substring(index+1);
        				string[] nameValuePair = metricPath.Split(';');

        				foreach (string str in nameValuePair) {
        					int tmp = str.IndexOf("=");
        					// A pair needs a non-empty name: "a=1;b=2" after the separator gives
        					// a→1 and b→2, while "=x" or "c" are skipped.
        					if (tmp > 0) {
        						extractedValues.put(str.Substring(0,tmp), str.Substring(tmp+1));
                                		}
                       			 }
                   		}
			}
        	}
    
            return extractedValues;
        }


	}
}
