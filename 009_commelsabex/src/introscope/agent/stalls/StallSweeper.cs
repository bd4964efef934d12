/*
 * A single static instance is registered once as a common heartbeat behaviour and, on each beat,
 * checks every registered StallFeature. Features are spread over 30 sets by a round-robin slot
 * assigned when each feature is built. register and deregister lock only the feature's set. The
 * sweep copies one set at a time under its lock and checks the copy outside that lock.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.heartbeat;
namespace com.melsabex.introscope.agent.stalls
{
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.util.heartbeat;

	/// <summary>
	/// Single heartbeat callback which examines all registered StallFeatures
	/// to see which are stalled. The features are spread over a fixed number of
	/// slot sets so that they can be mass-examined by walking the list of sets.
	/// 
	/// This cuts the number of timer callbacks from O(n) to O(1)
	/// </summary>
	public class StallSweeper : ITimestampedRunnable
	{

		private bool initialized;
		private int nextSlotValue;
		private static StallSweeper sInstance = new StallSweeper();
		internal const int kNumSets = 30;
		private static IRegisteredBehavior fRegisteredBehavior;
		private ListGlue stallFeatureSets = new ArrayListGlue();

		private StallSweeper()
		{
			initialized = false;
			nextSlotValue = 0;
			for (int i = 0; i < kNumSets; ++i)
			{
				stallFeatureSets.add(i, new HashSetGlue());
			}
		}

		internal virtual bool isInitialized()
		{
			return initialized;
		}

		internal virtual void setInitialized()
		{
			initialized = true;
		}

		public static void initializeInstance(IAgent agent, long stallResolutionInMillis)
		{
			if (!sInstance.isInitialized())
			{
				// The resolution in milliseconds becomes the heartbeat period. The returned
				// behaviour is kept so that reInitializeInstance can change that period later.
				fRegisteredBehavior = agent.IAgent_getCommonHeartbeat().addBehavior( sInstance, "StallSweeper", true, stallResolutionInMillis, true);
				sInstance.setInitialized();
			}
			else
			{
				agent.IAgent_getModuleFeedback().error("StallSweeper already initialized");
			}
		}

		public static void reInitializeInstance(IAgent agent, long stallResolutionInMillis)
		{
			// Does nothing until initializeInstance has registered the behaviour.
			if (fRegisteredBehavior != null)
			{
				fRegisteredBehavior.IRegisteredBehavior_setPeriod(stallResolutionInMillis);
			}
		}

		public static StallSweeper getInstance()
		{
			return sInstance;
		}

		public virtual void ITimestampedRunnable_execute(long nowInMillis)
		{
			// Beats that arrive before initialisation are ignored.
			if (initialized)
			{
				sweepStacks(nowInMillis);
			}
		}

		public virtual void register(StallFeature stallFeature)
		{
			int setIndex = stallFeature.getSweeperSlotValue();
			SetGlue set = (SetGlue)stallFeatureSets.getValue(setIndex);
			lock (set)
			{
				set.add(stallFeature);
			}
		}

		public virtual void sweepStacks(long nowInMillis)
		{
			SetGlue copy = new HashSetGlue();
			for (int i = 0; i < kNumSets; ++i)
			{
				copy.clear();
				SetGlue backingSet = (SetGlue) stallFeatureSets.getValue(i);
				lock (backingSet)
				{
					// Copying lets checkIfStalled run, taking each stack's lock, without holding
					// the set lock, so registration on that set is not blocked during the checks.
					copy.addAll(backingSet);
				}

				IteratorGlue it = copy.iterator();
				while (it.hasNext())
				{
					StallFeature stallFeature = (StallFeature)it.next();
					stallFeature.checkIfStalled(nowInMillis);
				}
			}
			copy = null;
		}

		public virtual void deregister(StallFeature feature)
		{
			int setIndex = feature.getSweeperSlotValue();
			SetGlue set = (SetGlue)this.stallFeatureSets.getValue(setIndex);
			lock (set)
			{
				set.remove(feature);
			}
		}

		public static int getNewSlotValue()
		{
			int returnValue;
			lock (sInstance)
			{
				returnValue = sInstance.nextSlotValue;
				sInstance.nextSlotValue++;
				// Slots cycle from 0 to 29: the 30th caller gets 29 and the 31st gets 0 again.
				if (sInstance.nextSlotValue >= kNumSets)
				{
					sInstance.nextSlotValue = 0;
				}
			}
			return returnValue;
		}
	}

}
