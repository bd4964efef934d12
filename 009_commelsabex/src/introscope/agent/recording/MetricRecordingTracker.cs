using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.recording
{
	/// <summary>MetricRecordingTracker is used to track whether or not a metric should be recording.
	/// The MetricRecordingTracker takes two actions that result in its managed metric being turned off, 
	/// shut off and the globalShutOff variable. The MetricRecordingTracker is notified of changes with the 
	/// two methods turnOn and shutOff. Each method takes an argument to tell us which of the shut off 
	/// variables need to turned on or off.<p>
	/// 
	/// Listeners can also be registered interested in what's going on.<p>
	/// 
	/// </summary>
	public sealed class MetricRecordingTracker
	{
		/// <summary>
		/// Named constants for the shut-off flags, so each notify call reads as the state it
		/// reports rather than a bare true or false.
		/// </summary>
		private const bool kShutOff = true, kNotShutOff = false;

		/// <summary>The Administrator that created this MetricRecordingTracker.</summary>
		private MetricRecordingAdministrator fAdministrator;

		/// <summary>The metric that is managed by this MetricRecordingTracker.</summary>
		private AgentMetric fMetric;

		/// <summary>The data accumulator to manage with respect to this metric.</summary>
		private IDataAccumulator fDataAccumulator;

		/// <summary>IMetricRecordingListeners from interested parties.</summary>
		private VectorGlue fMetricRecordingListeners;

		/// <summary>true if all metrics, globally, should not be recorded regardless of anything else.</summary>
		private bool fGlobalShutOff;

		/// <summary>true if we should not be recording.</summary>
		private bool fMetricShutOff;

		private bool fIsBasedOnSharedElement;

		/// <summary>
		/// This listener keeps the data accumulator's shut-off flag in step with the tracker's
		/// state. It ignores the metric argument because each tracker owns exactly one accumulator.
		/// </summary>
		private sealed class AccumulatorStateUpdater : IMetricRecordingListener
		{
			private MetricRecordingTracker enclosingInstance;

			public AccumulatorStateUpdater(MetricRecordingTracker enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}

			private void InitBlock(MetricRecordingTracker enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			public MetricRecordingTracker Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}

			public void IMetricRecordingListener_metricIsShutOff(AgentMetric metric)
			{
				Enclosing_Instance.getDataAccumulator().IDataAccumulator_setShutOff(true);
			}

			public void IMetricRecordingListener_metricIsTurnedOn(AgentMetric metric)
			{
				Enclosing_Instance.getDataAccumulator().IDataAccumulator_setShutOff(false);
			}
		}

		/// <summary> Constructor for MetricRecordingTracker</summary>
		/// <param name="administrator">The invoking administrator</param>
		/// <param name="metric">The metric in question</param>
		/// <param name="globalShutOff">true if it should start at being turned off</param>
		/// <param name="metricShutOff">true if the metric itself should start shut off</param>
		/// <param name="dataAccumulator">The data accumulator to update as a result/</param>
		internal MetricRecordingTracker(MetricRecordingAdministrator administrator, AgentMetric metric, bool globalShutOff, bool metricShutOff, IDataAccumulator dataAccumulator)
		{
			fAdministrator = administrator;
			fMetric = metric;
			fGlobalShutOff = globalShutOff;
			fDataAccumulator = dataAccumulator;
			// The list starts with room for one listener, the accumulator updater added below.
			fMetricRecordingListeners = new VectorGlue(1);
			fMetricShutOff = metricShutOff;

			// The tracker registers its own accumulator updater through the rewind path, so the
			// accumulator's shut-off state matches the starting flags before the constructor
			// returns.
			addMetricRecordingListenerWithRewind(new AccumulatorStateUpdater(this));
		}

		/// <summary>Turns the global toggle on.</summary>
		/// <returns> True if changing state, false otherwise
		/// </returns>
		internal bool turnGlobalToggleOn()
		{
			lock (this)
			{
				bool changedState = false;
				// If the metric is already recording, both flags are already false and there is
				// nothing to clear or report.
				if (isMetricShutOff())
				{
					fGlobalShutOff = kNotShutOff;
					// Clearing the global flag does not turn the metric on while its own flag is
					// still set. In that case listeners hear nothing and the method returns false.
					if (!isMetricShutOff())
					{
						notifyListeners(kNotShutOff);
						changedState = true;
					}
				}
				return changedState;
			}
		}

		/// <summary>Shuts the global toggle off.</summary>
		/// <returns> True if changing state, false otherwise
		/// </returns>
		internal bool shutGlobalToggleOff()
		{
			lock (this)
			{
				bool changedState = false;
				// Listeners are notified only on a real transition to off. They are told before
				// the flag is set, but the lock keeps other toggles from seeing the state in
				// between.
				if (!isMetricShutOff())
				{
					notifyListeners(kShutOff);
					changedState = true;
				}
				fGlobalShutOff = kShutOff;
				return changedState;
			}
		}

		/// <summary>Turns the shutoff toggle on.<p>
		/// 
		/// Note: semantic difference between this method and the previous. This *overrides* any globally 
		/// shutoff flag.
		/// 
		/// </summary>
		/// <returns> True if changed state, false otherwise
		/// </returns>
		internal bool turnMetricOn()
		{
			lock (this)
			{
				bool changedState = false;
				// This mirrors turnGlobalToggleOn. The metric resumes only if the global flag is
				// also clear, so a global shut-off still holds after this call.
				if (isMetricShutOff())
				{
					fMetricShutOff = kNotShutOff;
					if (!isMetricShutOff())
					{
						notifyListeners(kNotShutOff);
						changedState = true;
					}
				}
				return changedState;
			}
		}

		/// <summary>Shuts the metric toggle off.</summary>
		/// <returns> True if changed state, false otherwise
		/// </returns>
		internal bool shutMetricOff()
		{
			lock (this)
			{
				bool changedState = false;
				// The flag is set even when the metric was already off, so the metric stays off
				// after the global flag is later cleared.
				if (!isMetricShutOff())
				{
					notifyListeners(kShutOff);
					changedState = true;
				}
				fMetricShutOff = kShutOff;
				return changedState;
			}
		}

		/// <summary>Notify all listeners of everything.</summary>
		/// <param name="shutoffState">the state to be notified of</param>
		private void notifyListeners(bool shutoffState)
		{
			for (int i = 0; (i) < fMetricRecordingListeners.size(); i++)
			{
				IMetricRecordingListener listener = (IMetricRecordingListener) fMetricRecordingListeners.elementAt(i);
				if (shutoffState == kShutOff)
				{
					fAdministrator.notifyListenerOfShutOffMetric(listener, fMetric);
				}
				else
				{
					fAdministrator.notifyListenerOfTurnedOnMetric(listener, fMetric);
				}
			}
		}

		/// <summary>Notify any IMetricAgedListener that the metric has aged.</summary>
		internal void notifyListenersOfAgedMetric()
		{
			for (int i = 0; (i) < fMetricRecordingListeners.size(); i++)
			{
				object listener = fMetricRecordingListeners.elementAt(i);
				if (listener is IMetricAgedListener)
				{
					((IMetricAgedListener) listener).IMetricAgedListener_metricIsAged(fMetric);
				}
			}
		}

		/// <summary>If any one wants to know if we're shut off.</summary>
		/// <returns> True if either of the two booleans are true, false otherwise
		/// </returns>
		internal bool isMetricShutOff()
		{
            // The metric records only when both flags are false, so either flag alone is enough to
            // shut it off.
            return fGlobalShutOff || fMetricShutOff;
		}

		internal IDataAccumulator getDataAccumulator()
		{
			return fDataAccumulator;
		}

		/// <summary>Obviously, add a listener.</summary>
		/// <param name="listener">The thang tp add.</param>
		internal void addMetricRecordingListenerWithRewind(IMetricRecordingListener listener)
		{
			// Adding the listener and replaying the current state under one lock means no toggle
			// can fall between the two steps. The new listener therefore never misses a transition
			// or sees a stale one.
			lock (this)
			{
				fMetricRecordingListeners.add(listener);
				rewindStateForListener(listener);
			}
		}

		/// <summary>
		/// The new listener is sent the current state as if it had just changed, so it needs no
		/// separate query of the initial state.
		/// </summary>
		private void rewindStateForListener(IMetricRecordingListener listener)
		{
			if (isMetricShutOff())
			{
				fAdministrator.notifyListenerOfShutOffMetric(listener, fMetric);
			}
			else
			{
				fAdministrator.notifyListenerOfTurnedOnMetric(listener, fMetric);
			}
		}

		/// <summary>Remove the listener.</summary>
		/// <param name="listener">The thang to remove</param>
		internal void removeMetricRecordingListener(IMetricRecordingListener listener)
		{
			lock (this)
			{
				fMetricRecordingListeners.removeElement(listener);
			}
		}

		/// <summary>Remove all metric recording listeners.</summary>
		internal void removeAllListeners()
		{
			lock (this)
			{
				fMetricRecordingListeners.removeAllElements();
			}
		}

		public void setBasedOnSharedElement(bool fIsBasedOnSharedElement)
		{
			this.fIsBasedOnSharedElement = fIsBasedOnSharedElement;
		}

		public bool isBasedOnSharedElement()
		{
			return fIsBasedOnSharedElement;
		}
	}
}
