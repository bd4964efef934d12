/*
 * Pairs an integer fluctuating counter accumulator with a blame stack snapshot, so that callers
 * can read both from one object.
 */
using IntegerFluctuatingCounterDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator;
using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;

namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IIntegerFluctuatingCounterDataAccumulatorWrapper
	{
		 IntegerFluctuatingCounterDataAccumulator getAccumulator();

        BlameStackSnapshot getSnapshot();
	}
}
