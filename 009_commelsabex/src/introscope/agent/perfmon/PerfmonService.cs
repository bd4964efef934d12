/*
 * Agent service that holds the PerfMon settings. On start it wraps the agent feedback in a channel
 * named after the service and reads the polling, metric limit, category browse and agent matching
 * properties, clamping those out of range. Interval properties are multiplied by 1000 and kept as
 * milliseconds. The getters then expose these values.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.thread;
using com.melsabex.introscope.agent.service;

namespace com.melsabex.introscope.agent.perfmon
{
	public class PerfMonService : ASimpleService
	{
		private IModuleFeedbackChannel fFeedback;
		private IAgent fAgent;
		private readonly IThreadFactory fAgentThreadFactory;
		/// <summary>
		/// These defaults are overwritten by readProps when the service starts, so they only apply
		/// before that.
		/// </summary>
		private long fBehaviorInterval = 15000L;
		private long fPerfMonMetricLimit = KPerfMonConstants.kDefaultMetricLimitSentinel;
		private long fCategoryPollIntervalInMs = KPerfMonConstants.kDefaultCategoryPollInterval * 1000;
		private bool fCategoryPollEnabled = true;
		private bool fIsEnglishCultureEnabled = false;
		private IntervalHeartbeat fHeartBeat;
		private string fAgentMatcher;

		public PerfMonService(IThreadFactory agentThreadFactory)
			:
			base(KPerfMonConstants.kPerfMonServiceName)
		{
			fAgentThreadFactory = agentThreadFactory;
		}

		protected internal override void doStartService(IAgent agent, MapGlue parameters)
		{
			fAgent = agent;
			// The feedback channel must exist before readProps, which logs each setting through
			// it.
			fFeedback = new SimpleModuleFeedbackChannel(fAgent.IAgent_getModuleFeedback(), KPerfMonConstants.kPerfMonServiceName);
			readProps(agent, parameters);
		}

		private void readProps(IAgent agent, MapGlue parameters)
		{
			fIsEnglishCultureEnabled = agent.IAgent_getIndexedProperties().getBooleanProperty(KPerfMonConstants.kPerfMonEnglishCultureEnabledKey, false);
			// Example: a configured value of 30 becomes 30000 ms; anything below the default times
			// 1000 is raised to that value with a warning.
			fBehaviorInterval = agent.IAgent_getIndexedProperties().getLongProperty(KPerfMonConstants.kPerfMonPollingInterval, KPerfMonConstants.kDefaultPollingInterval) * 1000;
			if (fBehaviorInterval < KPerfMonConstants.kDefaultPollingInterval * 1000)
			{
				fFeedback.warn("Specified PerfMon metric polling period " + fBehaviorInterval + "ms is less than minimum allowed of " + KPerfMonConstants.kDefaultPollingInterval * 1000);
				fBehaviorInterval = KPerfMonConstants.kDefaultPollingInterval * 1000;
			}
			fFeedback.info("PerfMon metric polling period is now " + fBehaviorInterval + "ms");

			fPerfMonMetricLimit = agent.IAgent_getIndexedProperties().getLongProperty(KPerfMonConstants.kPerfMonMetricLimitKey, KPerfMonConstants.kDefaultMetricLimitSentinel);
			// Zero or negative limits fall back to the sentinel default.
			if (fPerfMonMetricLimit <= 0)
			{
				fFeedback.warn("PerfMon metric limit " + fPerfMonMetricLimit + " is invalid");
				fPerfMonMetricLimit = KPerfMonConstants.kDefaultMetricLimitSentinel;
			}
			fFeedback.info("PerfMon metric limit is " + fPerfMonMetricLimit);

			fCategoryPollEnabled = agent.IAgent_getIndexedProperties().getBooleanProperty(KPerfMonConstants.kPerfMonCategoryBrowseEnabled, true);
			fFeedback.info("Perfmon category browse is " + (fCategoryPollEnabled ? "" : "not ") + "enabled");

			// Read after the polling interval because it is clamped against it: a browse period
			// shorter than fBehaviorInterval is raised to equal it.
			fCategoryPollIntervalInMs = agent.IAgent_getIndexedProperties().getLongProperty(KPerfMonConstants.kPerfMonCategoryBrowseIntervalKey, KPerfMonConstants.kDefaultCategoryPollInterval) * 1000;
			if (fCategoryPollIntervalInMs < fBehaviorInterval)
			{
				fFeedback.warn("PerfMon category browse period " + fCategoryPollIntervalInMs + "ms is lower than current polling interval of " + fBehaviorInterval);
				fCategoryPollIntervalInMs = fBehaviorInterval;
			}
			fFeedback.info("PerfMon category browse period is " + fCategoryPollIntervalInMs + "ms");

			fAgentMatcher = agent.IAgent_getIndexedProperties().getProperty(KPerfMonConstants.kPerfMonAgentExpression, KPerfMonConstants.kDefaultAgentExpression);
			fFeedback.info("PerfMon agent matching expression is " + fAgentMatcher);
		}

		/// <returns>the metric threshold limit</returns>
		public long getMetricThresholdLimit()
		{
			// Never zero or negative after start, since readProps replaces such values.
			return fPerfMonMetricLimit;
		}

		public IAgent getAgent()
		{
			return fAgent;
		}

		public IModuleFeedbackChannel getFeedback()
		{
			return fFeedback;
		}

		public string getAgentMatcher()
		{
			return fAgentMatcher;
		}

		/// <returns>in milliseconds</returns>
		public long getCategoryPollTimeInterval()
		{
			// At least the polling interval once the service has started.
			return fCategoryPollIntervalInMs;
		}

		/// <returns>true if category browse is enabled otherwise false</returns>
		public bool getCategoryPollEnabled()
		{
			return fCategoryPollEnabled;
		}
		
		public bool IsEnglishCultureEnabled()
		{
			// Read from its property, with false as the default.
			return fIsEnglishCultureEnabled;
		}
	}
}
