/*
 * Declares a gathered metric with a value, a count, a minimum, a maximum and start and end
 * timestamps. It is changed by increase, decrease and combine calls that take either one time or
 * an end and a start time, and merge folds another element into it.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IGathererElement
    {
        void reset();
		
		long getCount();
		
		long getMinimum();
		long getMaximum();
		
		long getValue();
		void setValue(long value_Renamed);
		
		IGathererElement getInstance();

        void increase(long startTime);
		void increase(long endTime, long startTime);

        void decrease(long startTime);
		void decrease(long endTime, long startTime);

        void combineValue(long value_Renamed);
		void combineTime(long endTime, long startTime);
		void combineTime(long startTime);
		
		void merge(IGathererElement other);

		void resetMinMax();

        long getStartTimestamp();
        long getEndTimestamp();
	}
}
