/*
 * Holds the stall state for one frame of a blame stack and is reused across frames through init
 * and push. checkIfStalled compares the frame's start time with the threshold and, on the first
 * crossing, counts the stall and sends an error snapshot through the stack. forceStallWithoutEvent
 * counts without sending anything. Each count keeps its snapshot so that pop can decrement once
 * per recorded snapshot.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blamestackfeature;
namespace com.melsabex.introscope.agent.stalls
{
	using com.melsabex.dotnetglue.java.util;
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;



	public class StallFeatureStackEntry
	{
		private const string STALLED_TRANSACTION = "Stalled Transaction";

		private string COMPONENT_NAME;
		private bool fHaveReportedStall;
		private bool fPropagateStallMetric;
		private BlameStackFeatureStackEntry fEntry;
		private long fThresholdInMillis;
		private readonly static string kMetricNameSuffix = ":Stall Count";
		private BlameStackFeatureBlameStack fStack;
		/// <summary>
		/// Holds the snapshots passed to forceStallWithoutEvent since the last init; pop replays
		/// them to undo the counts.
		/// </summary>
		private ArrayListGlue snapshots = new ArrayListGlue(2);
		private com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator fStallAccumulator;
		private com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator fOriginalComponentStallAccumulator;

		/// <summary>
		/// These are positions within the array returned by getDefaultBackendData, read in
		/// forceStallWithoutEvent.
		/// </summary>
		private int kOriginalComponentNameIndex = com.melsabex.introscope.agent.blame.IBlameStack_Fields.kDefaultBackendComponentNameIndex;
		private int kDefaultBackendNameIndex = com.melsabex.introscope.agent.blame.IBlameStack_Fields.kDefaultBackendNameIndex;

		public StallFeatureStackEntry(BlameStackFeatureBlameStack stack, BlameStackFeatureStackEntry entry, long threshold)
		{
			this.fStack = stack;
			this.fEntry = entry;
			this.fThresholdInMillis = threshold;
		}

		public StallFeatureStackEntry(BlameStackFeatureBlameStack stack, long thresholdInMillis) : this(stack, null, thresholdInMillis)
		{
		}

		public virtual bool checkIfStalled(long now)
		{
			// With a start time of 1000 and a threshold of 30000, a now of 31000 is not stalled
			// but 31001 is.
			bool stalled = now > fEntry.getStartTime() + fThresholdInMillis;
			// fHaveReportedStall limits reporting to once per frame; later checks still return
			// true but send nothing.
			if (stalled && !fHaveReportedStall)
			{
				BlameStackSnapshot snapshot = fStack.IBlameStack_getSnapshot(COMPONENT_NAME);
				forceStallWithoutEvent(snapshot);
				fStack.IBlameStack_addExtraParameter("Error Message", STALLED_TRANSACTION);
				HashMapGlue extraParams = new HashMapGlue();
				extraParams.put("Trace Type", "ErrorSnapshot");
				extraParams.put("Error Message", STALLED_TRANSACTION);
				fStack.makeAndSendSnapshot(null, extraParams);
			}
			return stalled;
		}

		public virtual void forceStallWithoutEvent(BlameStackSnapshot snapshot)
		{
			snapshots.add(snapshot);
			string[] backendData = fStack.getDefaultBackendData();

			// When the stack's default back-end data names this entry's component, the count goes
			// to the back-end accumulator, and the original component named in that data is also
			// counted, without a snapshot. Otherwise only this component's accumulator is used.
			// Names gain the suffix, so "Orders" becomes "Orders:Stall Count".
			if (backendData != null && COMPONENT_NAME.Equals(backendData[kDefaultBackendNameIndex]))
			{
				fStallAccumulator = StallFeature.getDefaultBackendAccumulator(COMPONENT_NAME + kMetricNameSuffix);
				fStallAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment(snapshot);

				string originalComponentName = backendData[kOriginalComponentNameIndex];
				fOriginalComponentStallAccumulator = StallFeature.getAccumulator(originalComponentName + kMetricNameSuffix);
				fOriginalComponentStallAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment();
			}
			else
			{
				fStallAccumulator = StallFeature.getAccumulator(COMPONENT_NAME + kMetricNameSuffix);
				fStallAccumulator.IIntegerFluctuatingCounterDataAccumulator_increment(snapshot);
			}

			fHaveReportedStall = true;
		}

		public virtual void push(string component)
		{
			COMPONENT_NAME = component;
			fHaveReportedStall = false;
		}

		public virtual void pop()
		{
			//if we decided to declare stall metric here, decide to remove it now
			if (fHaveReportedStall && fStallAccumulator != null)
			{
				// Counts exist only if forceStallWithoutEvent ran since init. Each saved snapshot
				// takes one decrement from the stall accumulator and, when present, one from the
				// original component's accumulator.
				IteratorGlue it = snapshots.iterator();
				while (it.hasNext())
				{
					BlameStackSnapshot snapshot = (BlameStackSnapshot)it.next();
					fStallAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement(snapshot);

					if (fOriginalComponentStallAccumulator != null)
					{
						fOriginalComponentStallAccumulator.IIntegerFluctuatingCounterDataAccumulator_decrement();
					}
				}
			}
			fHaveReportedStall = false;
		}

		public override string ToString()
		{
			return "Entry for: " + COMPONENT_NAME;
		}

		public virtual void init(BlameStackFeatureStackEntry entry)
		{
			fEntry = entry;
			fHaveReportedStall = false;
			fPropagateStallMetric = false;
			fStallAccumulator = null;
			fOriginalComponentStallAccumulator = null;
			snapshots.clear();
		}

		public virtual void setPropagateStallMetric(bool propagate)
		{
			fPropagateStallMetric = propagate;
		}

		public virtual bool shouldPropagateStallMetric()
		{
			return fPropagateStallMetric;
		}

		/// <summary>
		/// Replaces the component name set by push, so later counts and snapshots for this entry
		/// use the back-end name.
		/// </summary>
		public virtual void setBackend(string component)
		{
			COMPONENT_NAME = component;
		}

		public virtual string getComponent()
		{
			return COMPONENT_NAME;
		}
	}

}
