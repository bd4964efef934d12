/*
 * Times each frame of one blame stack and counts stalls for frames that run past a threshold. Push
 * and pop callbacks keep a parallel array of reusable entries in step with the stack depth through
 * nextIndex. The stall sweeper calls checkIfStalled on its own heartbeat. Front and back boundary
 * indexes mark frames that are also counted as stalled when a deeper frame stalls, and each forced
 * flag limits that to once. State changes lock the stack's own lock, which serialises them with
 * the stack and the sweeper thread.
 */
using System;
using com.melsabex.introscope.agent.blamestackfeature;
namespace com.melsabex.introscope.agent.stalls
{
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;



	public class StallFeature : IBoundaryBlameStackFeature
	{
		private int nextIndex = 0;
		private BlameStackFeatureBlameStack fStack;
		private long stallThresholdInMillis;
		private StallFeatureStackEntry[] stackEntries;
		/// <summary>
		/// A value of -1 means no boundary is recorded; otherwise this is the index of the entry
		/// that was on top when the boundary was set.
		/// </summary>
		private int frontEndIndex = -1;
		private int backEndIndex = -1;
		private bool haveForcedStallInFrontEnd = false;
		private int sweeperSlotValue;
		private bool haveForcedStallInBackEnd = false;

		public StallFeature(long stallThreshold, BlameStackFeatureBlameStack stallStack)
		{
			stallThresholdInMillis = stallThreshold;
			fStack = stallStack;
			stackEntries = new StallFeatureStackEntry[10];
			for (int i = 0; i < stackEntries.Length; ++i)
			{
				stackEntries[i] = new StallFeatureStackEntry(fStack, stallThreshold);
			}
			nextIndex = 0;
			// This is a round-robin slot from the sweeper, fixed for the feature's life so that
			// register and deregister find the same set.
			sweeperSlotValue = StallSweeper.getNewSlotValue();
		}

		/// <summary>
		/// Reuses the entry at nextIndex and doubles the array when it is full. With 10 entries and
		/// nextIndex 10, a 20-slot array is made, slots 10 to 19 get fresh entries, and slot 10 is
		/// initialised for the new frame; the caller advances nextIndex.
		/// </summary>
		private StallFeatureStackEntry newStackEntryResizingIfNecessary(BlameStackFeatureStackEntry entry)
		{
			StallFeatureStackEntry stackEntry;
			if (this.nextIndex == stackEntries.Length)
			{
				StallFeatureStackEntry[] newEntries = new StallFeatureStackEntry[stackEntries.Length * 2];
				Array.Copy(stackEntries, 0, newEntries, 0, stackEntries.Length);
				for (int i = nextIndex; i < newEntries.Length; ++i)
				{
					newEntries[i] = new StallFeatureStackEntry(fStack, stallThresholdInMillis);
				}
				stackEntries = newEntries;
			}
			stackEntry = stackEntries[nextIndex];
			stackEntry.init(entry);
			return stackEntry;
		}

		public static com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator getAccumulator(string name)
		{
			try
			{
				// When the agent is not available, the error is passed to AgentShim and null is
				// returned.
				com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator accumulator = AgentShim.getAgent().IAgent_getDataAccumulatorFactory().safeGetIntegerAggregatingFluctuatingCounterDataAccumulator(name);
				return accumulator;
			}
			catch (com.melsabex.introscope.agent.AgentNotAvailableException e)
			{
				AgentShim.handleError("please, someone, tell me what this means", e);
			}
			return null;
		}

		public static com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator getDefaultBackendAccumulator(string name)
		{
			try
			{
				com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator accumulator = AgentShim.getAgent().IAgent_getDataAccumulatorFactory().safeGetBackendIntegerAggregatingFluctuatingCounterDataAccumulator(name);
				return accumulator;
			}
			catch (com.melsabex.introscope.agent.AgentNotAvailableException e)
			{
				AgentShim.handleError("please, someone, tell me what this means", e);
			}
			return null;
		}

		public virtual void onBeforePush(BlameStackFeatureStackEntry entry)
		{
			lock (Lock)
			{
				// init runs first because it clears the previous frame's snapshots and flags; push
				// then sets the component name and clears the reported flag.
				newStackEntryResizingIfNecessary(entry).push(entry.getComponent());
				this.nextIndex++;
			}
		}

		private object Lock
		{
			get
			{
				return fStack.getLock();
			}
		}

		public virtual void onAfterPop(BlameStackFeatureStackEntry poppedEntry, BlameStackFeatureStackEntry newTopEntry)
		{
			lock (Lock)
			{
				// The popped frame's entry sits at nextIndex - 1, and pop takes back any stall
				// counts it added. The boundary checks also run before the decrement, so a forced
				// flag is cleared only when the popped frame is that boundary itself.
				stackEntries[this.nextIndex - 1].pop();

				if (stackLocationIsBackEnd())
				{
					haveForcedStallInBackEnd = false;
				}
				if (stackLocationIsFrontEnd())
				{
					haveForcedStallInFrontEnd = false;
				}
				this.nextIndex--;
			}
		}

		public virtual void checkIfStalled(long now)
		{
			lock (Lock)
			{
				if (fStack.IBlameStack_isEmpty())
				{
					return;
				}

				StallFeatureStackEntry entry = stackEntries[nextIndex - 1];
				// Only the top entry is timed first; on its first crossing of the threshold, its
				// own checkIfStalled counts the stall and sends an error snapshot.
				bool stalled = entry.checkIfStalled(now);
				if (stalled)
				{
					//we've stalled at an arbitrary level of the stack, but our front and/or back might not have stalled
					if (stackLocationIsFrontEnd())
					{
						haveForcedStallInFrontEnd = true;
					}
						//if we're deeper than the front end, and we didn't force a stall in the front end yet, do so
					else if (stackLocationIsDeeperThanFrontEnd() && !haveForcedStallInFrontEnd)
					{
						//propagate stall snapshot to all stacks upward if needed
						for (int i = 0; i < nextIndex; i++)
						{
							// Each entry from the bottom up to the top that is flagged to
							// propagate, such as the front boundary, is counted as stalled with an
							// empty snapshot and no event.
							if (stackEntries[i] != null && stackEntries[i].shouldPropagateStallMetric())
							{
								stackEntries[i].forceStallWithoutEvent(BlameStackSnapshot.kEmptyBlameStackSnapshot);
							}
						}
						haveForcedStallInFrontEnd = true;
					}
					if (stackLocationIsBackEnd())
					{
						haveForcedStallInBackEnd = true;
					}
					else if (stackLocationIsDeeperThanBackEnd() && !haveForcedStallInBackEnd)
					{
						// The back-end entry is counted with a snapshot taken for its own
						// component. The flag keeps this to once until the back-end frame is
						// popped or the feature is torn down.
						StallFeatureStackEntry backEndEntry = stackEntries[backEndIndex];
						backEndEntry.forceStallWithoutEvent(fStack.IBlameStack_getSnapshot(backEndEntry.getComponent()));
						haveForcedStallInBackEnd = true;
					}
				}
				//try and see if our back or front stacks are in a state of stall
				else
				{
					// When the top frame has not stalled, a boundary frame below it may still
					// have, so each boundary entry is timed on its own. A true result sets that
					// boundary's flag, which blocks later forced counting for it.
					if (stackLocationIsDeeperThanBackEnd() && stackEntries[backEndIndex].checkIfStalled(now))
					{
						haveForcedStallInBackEnd = true;
					}
					if (stackLocationIsDeeperThanFrontEnd() && stackEntries[frontEndIndex].checkIfStalled(now))
					{
						haveForcedStallInFrontEnd = true;
					}
				}
			}
		}

		private bool stackLocationIsFrontEnd()
		{
			return hasFrontEndBeenSet() && (this.nextIndex - 1 == frontEndIndex);
		}

		private bool stackLocationIsDeeperThanBackEnd()
		{
			return hasBackendBeentSet() && this.nextIndex - 1 > backEndIndex;
		}

		private bool stackLocationIsBackEnd()
		{
			return hasBackendBeentSet() && (this.nextIndex - 1 == backEndIndex);
		}

		private bool hasBackendBeentSet()
		{
			return !(backEndIndex == -1);
		}

		private bool stackLocationIsDeeperThanFrontEnd()
		{
			return hasFrontEndBeenSet() && (this.nextIndex - 1 > frontEndIndex);
		}

		private bool hasFrontEndBeenSet()
		{
			return !(frontEndIndex == -1);
		}

		public virtual void tearDown()
		{
			lock (Lock)
			{
				haveForcedStallInFrontEnd = false;
				haveForcedStallInBackEnd = false;

				// Rewinding nextIndex to 0 lets the entry objects be reused for the next
				// transaction. Deregistering stops the sweeper from checking this feature.
				this.nextIndex = 0;
				frontEndIndex = -1;
				backEndIndex = -1;
			}
			StallSweeper.getInstance().deregister(this);
		}

		public virtual void setFrontBoundary(string component)
		{
			lock (Lock)
			{
				frontEndIndex = this.nextIndex - 1;
				if (stackEntries[frontEndIndex] != null)
				{
					stackEntries[frontEndIndex].setPropagateStallMetric(true);
				}
			}
		}

		public virtual void setEndBoundary(string component)
		{
			lock (Lock)
			{
				backEndIndex = this.nextIndex - 1;
				stackEntries[this.nextIndex - 1].setBackend(component);
			}
		}

		public virtual void reset()
		{
			StallSweeper.getInstance().register(this);
		}

		internal virtual int getSweeperSlotValue()
		{
			return sweeperSlotValue;
		}

		/// <summary>
		/// Only the kMetricPropagateStall bit of flag is read; the top entry's propagate flag is
		/// set or cleared to match it.
		/// </summary>
		public virtual void setComponentMetricPropagateFlag(string component, int flag)
		{
			if ((flag & com.melsabex.introscope.agent.blame.IBoundaryBlameStack_Fields.kMetricPropagateStall) != 0)
			{
				stackEntries[this.nextIndex - 1].setPropagateStallMetric(true);
			}
			else
			{
				stackEntries[this.nextIndex - 1].setPropagateStallMetric(false);
			}
		}
	}

}
