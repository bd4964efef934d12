/*
 * Switches a data poller's heartbeat behavior on and off to follow the recording state of the
 * metrics the poller reports. It registers itself as a recording listener for each of those
 * metrics and counts how many are recording. It resets the poller and enables the behavior when
 * the count rises from 0 to 1, and disables it when the count falls back to 0. Teardown removes
 * the listeners and then the behavior, and after that the flag set there keeps enable and disable
 * from touching it.
 */
using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
using IMetricRecordingAwareDataPoller = com.melsabex.introscope.agent.poll.IMetricRecordingAwareDataPoller;
using IRegisteredBehavior = com.melsabex.util.heartbeat.IRegisteredBehavior;
using ITimestampedRunnable = com.melsabex.util.heartbeat.ITimestampedRunnable;
using Assertion = com.melsabex.wilyassert.Assertion;
using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
using KIntroscopeConstants_Fields = com.melsabex.introscope.spec.server.KIntroscopeConstants_Fields;

namespace com.melsabex.introscope.agent.recording
{

	/// <summary>
	/// This class attaches to a data poller that uses passed in metrics. It disables the poller for metrics
	/// that are shut off. The poller passes in new metrics to this class when it is notified of new metrics.
	/// (It is not done automatically because the metrics that the poller uses can change) 
	/// </summary>
	public sealed class MetricRecordingPollerHandler : IMetricRecordingListener
	{
	    private IAgent fAgent;
        private IMetricRecordingAwareDataPoller fPoller;
        /// <summary>
        /// Read once from the poller at construction, so metrics the poller uses later are not
        /// listened to.
        /// </summary>
        private AgentMetric[] fMetrics;
        /// <summary>
        /// Parallel to fMetrics. fRecordingCount always equals the number of true entries here.
        /// </summary>
        private bool[] fIsRecording;
        private int fRecordingCount;
        private IRegisteredBehavior fBehavior;
        private bool fTornDown;

        private const long kInitialPollingDelay = 1000L;

        /// <summary>
        /// The behavior is added to the common heartbeat with the agent's default polling period,
        /// first due initialPollingDelay milliseconds from now. Listeners are added last, so
        /// fBehavior is already set when any turned-on notification arrives.
        /// </summary>
        internal MetricRecordingPollerHandler(IAgent agent, IMetricRecordingAwareDataPoller poller, long initialPollingDelay)
        {
            fAgent = agent;
            fPoller = poller;
            fMetrics = fPoller.IMetricRecordingAwareDataPoller_getMetrics();
            fIsRecording = new bool[fMetrics.Length];
            fRecordingCount = 0;
            fTornDown = false;
            fBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(fPoller, "Data Poller", false, KIntroscopeConstants_Fields.kAgentDefaultPollingPeriodInMillis, SystemGlue.currentTimeMillis() + initialPollingDelay);
            addRecordingListeners();
        }

        /// <summary>
        /// Uses the default first-poll delay of 1000 milliseconds.
        /// </summary>
        public MetricRecordingPollerHandler(IAgent agent, IMetricRecordingAwareDataPoller poller)
            : this(agent, poller, kInitialPollingDelay)
        {
        }

        /// <summary>
        /// Listeners are removed before the behavior, so notifications still queued find the
        /// torn-down flag set.
        /// </summary>
        public void teardown()
        {
            removeRecordingListeners();
            tearDownPoller();
        }

        private void addRecordingListeners()
        {
            MetricRecordingAdministrator recordingAdmin = fAgent.IAgent_getMetricRecordingAdministrator();
            for (int i = 0; i < fMetrics.Length; ++i)
            {
                recordingAdmin.addMetricRecordingListenerWithRewind(fMetrics[i], this);
            }
        }

        private void removeRecordingListeners()
        {
            MetricRecordingAdministrator recordingAdmin = fAgent.IAgent_getMetricRecordingAdministrator();
            for (int i = 0; i < fMetrics.Length; ++i)
            {
                recordingAdmin.removeMetricRecordingListener(fMetrics[i], this);
            }
        }

        /// <summary>
        /// Return the index of the metric. If not found, return -1.
        /// </summary>
        private int getMetricIndex(AgentMetric metric)
        {
            // Matches by reference, not by Equals.
            for (int i = 0; i < fMetrics.Length; ++i)
            {
                if (metric == fMetrics[i])
                {
                    return i;
                }
            }
            Assertion.melsabexAssert(false);
            return -1;
        }

        /// <summary>
        /// Only a change from recording to off counts, so a repeated shut-off is ignored. Example:
        /// three recording metrics give a count of 3. Shutting them off brings it to 2, 1 and then
        /// 0, and the poller is disabled at 0.
        /// </summary>
        public void IMetricRecordingListener_metricIsShutOff(AgentMetric metric)
        {
            int index = getMetricIndex(metric);
            if ((index >= 0) && fIsRecording[index])
            {
                fIsRecording[index] = false;
                if (--fRecordingCount == 0)
                {
                    disableDataPoller();
                }
            }
        }

        /// <summary>
        /// Only a change from off to recording counts. The first metric to start recording enables
        /// the poller.
        /// </summary>
        public void IMetricRecordingListener_metricIsTurnedOn(AgentMetric metric)
        {
            int index = getMetricIndex(metric);
            if ((index >= 0) && !fIsRecording[index])
            {
                fIsRecording[index] = true;
                if (++fRecordingCount == 1)
                {
                    enableDataPoller();
                }
            }
        }

        /// <summary>
        /// The poller is reset before its behavior is enabled. The lock and the torn-down check
        /// keep this from running after tearDownPoller.
        /// </summary>
        private void enableDataPoller()
        {
            lock (this)
            {
                if (!fTornDown)
                {
                    fPoller.IMetricRecordingAwareDataPoller_resetPoller();
                    fBehavior.IRegisteredBehavior_setEnableState(true);
                }
            }
        }

        private void disableDataPoller()
        {
            lock (this)
            {
                if (!fTornDown)
                {
                    fBehavior.IRegisteredBehavior_setEnableState(false);
                }
            }
        }

		/// <summary>
		/// Sets the torn-down flag under the same lock as enable and disable, then removes the
		/// behavior and asserts that the heartbeat held it.
		/// </summary>
		private void tearDownPoller()
        {
            lock (this)
            {
                fTornDown = true;
                bool result = fAgent.IAgent_getCommonHeartbeat().removeBehavior(fBehavior);
                Assertion.melsabexAssert(result);
            }
        }
	}

}
