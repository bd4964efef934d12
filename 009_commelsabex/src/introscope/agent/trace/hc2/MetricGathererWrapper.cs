/*
 * Base for mergeable per-metric gatherers that also track the earliest start timestamp seen.
 * Subclasses supply the value, count, min/max, reset and the two combine strategies. merge picks
 * one of those strategies from the consumed-on-read flag fixed at construction, then folds in the
 * other wrapper's start time. Every increase, decrease and combineTime overload can only lower
 * startTimestamp. Only setStartTimestamp can overwrite it with any value.
 */
using IGathererElement = com.melsabex.introscope.agent.trace.cas.IGathererElement;
using ISharedElement = com.melsabex.introscope.agent.trace.cas.ISharedElement;

namespace com.melsabex.introscope.agent.trace.hc2
{

    public abstract class MetricGathererWrapper : ISharedElement, IGathererElement
    {
        protected internal MetricGathererWrapper(bool shouldBeConsumedOnRead)
        {
            fShouldBeConsumedOnRead = shouldBeConsumedOnRead;
        }

        public virtual void merge(IGathererElement offered)
        {
            // offered must be a MetricGathererWrapper; any other IGathererElement throws
            // InvalidCastException.
            MetricGathererWrapper cast = (MetricGathererWrapper)offered;

            // Wrappers that are not consumed on read use the forced combine, and consumed-on-read
            // wrappers use specificCombine.
            if (!fShouldBeConsumedOnRead)
                forceSpecificCombine(cast);
            else
                specificCombine(cast);

            // For example, if this wrapper holds 1000 and the offered one holds 800,
            // startTimestamp is 800 after the merge; with 1200 offered it stays 1000.
            combineTime(cast.startTimestamp);
        }
        protected internal abstract void specificCombine(ISharedElement offered);
        protected internal abstract void forceSpecificCombine(ISharedElement offered);

        /* Returns the current metric value.
        * 
        * @return the metric value.
        */
        public abstract long getValue();
        public abstract long getMaximum();
        public abstract long getMinimum();
        public abstract long getCount();
        public abstract void reset();
        public abstract void combineValue(long l);

        /// <summary>
        /// These are integer state codes: standby 0, dirty 1, read 2.
        /// </summary>
        public static int kRead = 2;
        public static int kDirty = 1;
        public static int kStandBy = 0;
        
        private volatile bool fIsRead = false;
        private bool fShouldBeConsumedOnRead;
        protected internal abstract void increase();
        protected internal abstract void decrease();

        public abstract ISharedElement getSharedElementInstance();
        public abstract void setValue(long param1);
        public abstract void resetMinMax();

        /// <summary>
        /// Starts at Int64.MaxValue, so the first start time passed to any combine, increase or
        /// decrease overload replaces it; until then getStartTimestamp returns MaxValue.
        /// </summary>
        private long startTimestamp = 0x7fffffffffffffffL;

        public void combineTime(long wallClockStartTime)
        {
            if (wallClockStartTime < startTimestamp)
                startTimestamp = wallClockStartTime;
        }

        /// <summary>
        /// Only startTime is compared here; endTime has no effect on state.
        /// </summary>
        public void combineTime(long endTime, long startTime)
        {
            if (startTime < startTimestamp)
                startTimestamp = startTime;
        }

        public void combineTime(MetricGathererWrapper offered)
        {
            if (offered.startTimestamp < startTimestamp)
                startTimestamp = offered.startTimestamp;
        }

        public virtual void setStartTimestamp(long startTimestamp)
        {
            (this.startTimestamp) = startTimestamp;
        }

        public virtual long getStartTimestamp()
        {
            return startTimestamp;
        }

        /// <summary>
        /// No end time is kept, so this returns 0.
        /// </summary>
        public virtual long getEndTimestamp()
        {
            return 0;
        }

        public abstract IGathererElement getInstance();


        public virtual ISharedElement getThreadSafeBookmark()
        {
            return getSharedElementInstance();
        }

        public virtual bool shouldBeConsumendOnRead()
        {
            return fShouldBeConsumedOnRead;
        }

        /// <summary>
        /// The subclass decrement runs first, then the earlier of the current and the given start
        /// time is kept; the increase overloads follow the same order.
        /// </summary>
        public void decrease(long startTime)
        {
            decrease();
            if (startTime < startTimestamp)
                startTimestamp = startTime;
        }

        public void increase(long startTime)
        {
            increase();
            if (startTime < startTimestamp)
                startTimestamp = startTime;
        }

        public void increase(long endTime, long startTime)
        {
            increase();
            if (startTime < startTimestamp)
                startTimestamp = startTime;
        }

        public void decrease(long endTime, long startTime)
        {
            decrease();
            if (startTime < startTimestamp)
                startTimestamp = startTime;

        }
    }
}
