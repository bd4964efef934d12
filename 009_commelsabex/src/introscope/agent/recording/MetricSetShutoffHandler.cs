using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.spec.metric;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.recording
{
	/// <summary> The utility MetricSetShutoffHandler allows other modules to easily shut off a set
	/// of metrics and subscribe to changes in the shutoff state of the set.  As soon
	/// as the first non-shutoff metric is notified, the set is non-shutoff, and subscribers
	/// are notified. As soon as the last non-shutoff metric is notified, the set is
	/// shutoff and subscribers are notified.
	/// 
	/// The rewind behavior notifies each subscriber of the state of the set when
	/// they are added.  If anything changes the state of the set between enumerating
	/// the metrics and notifying this subscriber, a transition may be skipped.
	/// (Adding the subscriber before enumeration and rewind would avoid that issue,
	/// but would cause redundant notifications.)
	/// 
	/// Users of this module are expected to call teardown when they are done to
	/// de-register as a listener for all of the enumerated metrics.
	/// 
	/// </summary>
	public sealed class MetricSetShutoffHandler : IMetricRecordingListener
	{
        private IAgent fAgent;
		private AgentMetric[] fMetrics;
		private bool[] fIsRecording;
		private int fRecordingCount;

		/// <summary>Constructor for this utility object.</summary>
		/// <param name="agent">Foreign reference to the agent (needed for MetricRecordingAdministrator)</param>
		/// <param name="metrics">The set of metrics to track </param>
		public MetricSetShutoffHandler(IAgent agent, AgentMetric[] metrics)
		{
            fAgent = agent;
			fMetrics = metrics;

			// Every metric is assumed to be recording at first. The rewind in
			// addRecordingListeners then reports the actual state of each metric and lowers the
			// count where needed.
			fIsRecording = new bool[fMetrics.Length];
			for (int i = 0; i < fIsRecording.Length; i++)
			{
				fIsRecording[i] = true;
			}
			// This counts the metrics currently recording. The set is shut off when it reaches
			// zero, and an empty array is shut off from the start.
			fRecordingCount = fIsRecording.Length;

			addRecordingListeners();
		}

		/// <summary>Dismantles the listeners and tables associated with this instance. Should be called
		/// when we are finished, in order to allow garbage collection to proceed in a timely fashion.
		/// </summary>
		public void teardown()
		{
			removeRecordingListeners();
		}

		/// <summary>Add recording listeners to each metric, rewinding their current state to this handler.</summary>
		private void addRecordingListeners()
		{
			MetricRecordingAdministrator admin = fAgent.IAgent_getMetricRecordingAdministrator();
			for (int i = 0; i < (fMetrics.Length); i++)
			{
				admin.addMetricRecordingListenerWithRewind(fMetrics[i], this);
			}
		}

		/// <summary>Remove this handler as a metric recording listener for all of our metrics.</summary>
		private void removeRecordingListeners()
		{
			MetricRecordingAdministrator admin = fAgent.IAgent_getMetricRecordingAdministrator();
			for (int i = 0; i < (fMetrics.Length); i++)
			{
				admin.removeMetricRecordingListener(fMetrics[i], this);
			}
		}

		/// <summary>Find a metric in our enumeration and return its index, or -1 if not found.</summary>
		/// <param name="metric">The metric to find in our enumeration.</param>
		/// <returns> The index of the metric in the tables, or -1 if not found.
		/// </returns>
		private int getMetricIndex(AgentMetric metric)
		{
			for (int i = 0; i < (fMetrics.Length); i++)
			{
				// Metrics are matched by reference, not equality, so only the exact instances
				// passed to the constructor are found.
				if (Object.ReferenceEquals(metric, fMetrics[i]))
				{
					return i;
				}
			}
			// A metric that is not in the set trips the assertion. The -1 return makes the callers
			// ignore it.
			Assertion.melsabexAssert(false);
			return - 1;
		}

		/// <summary>Update state when a metric is shut off.</summary>
		/// <param name="metric">The metric that was shut off.</param>
		public void IMetricRecordingListener_metricIsShutOff(AgentMetric metric)
		{
			int metricIndex = getMetricIndex(metric);
			if (metricIndex >= 0)
			{
				// These guards make repeated notices for the same state harmless, so the count
				// never drops below zero or double-counts a metric.
				if (fIsRecording[metricIndex])
				{
					fIsRecording[metricIndex] = false;
					fRecordingCount--;
				}
			}
		}

		/// <summary>Update state when a metric is turned on.</summary>
		/// <param name="metric">The metric that was turned on.</param>
		public void IMetricRecordingListener_metricIsTurnedOn(AgentMetric metric)
		{
			int metricIndex = getMetricIndex(metric);
			if (metricIndex >= 0)
			{
				// Only a real off-to-on change raises the count, so it never exceeds the array
				// length.
				if (!fIsRecording[metricIndex])
				{
					fIsRecording[metricIndex] = true;
					fRecordingCount++;
				}
			}
		}

		/// <summary>Returns true if all metrics in the enumeration are currently shut off,
		/// false otherwise.
		/// </summary>
		public bool isShutoff()
		{
			return (fRecordingCount == 0);
		}
	}
}
