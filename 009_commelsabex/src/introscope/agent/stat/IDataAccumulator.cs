using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.util.heartbeat;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Contract shared by all accumulators: metric, gatherer, shutoff state and removal.
    /// </summary>
    public interface IDataAccumulator
	{

		/// <summary>  Get the AgentMetric  associated with this accumulator.
		/// <p/>
		/// It's impossible just to use the name of the data accumulator, because it's up to the implementations
		/// how they want to actually interpret Gatherer functions. IntegerMonotonicallyIncreasingCounterDataAccumulator,
		/// for example, uses the GET_DELTA function to record a time integral.
		/// <p/>
		/// </summary>
		/// <returns> the AgentMetric for this data accumulator. A single <i>data accumulator</i>
		/// may produce more than one <i>agent metric</i>.
		/// </returns>
		AgentMetric IDataAccumulator_getMetric();

		/// <summary>  Get the Gatherer associated with this accumulator.
		/// <p/>
		/// The <code>Gatherer</code> is the sink for data recorded by the accumulator. Every accumulator
		/// has one gatherer, regardless of whether or not the accumulator is constant. For constant accumulators,
		/// this value will always be the Null Gatherer.
		/// 
		/// <p/>
		/// </summary>
		/// <returns> the gatherer for this data accumulator
		/// </returns>
		IGatherer IDataAccumulator_getGatherer();

		/// <summary>  Check whether or not this a constant accumulator.
		/// <p/>
		/// A constant accumulator is one that represents a data point that never changes during the life of the process.
		/// For example, the vmName attribute of VMStatisticsMonitor is constant. A constant accumulator always produces
		/// a metric with only cur defined. max and min are always null, and the gatherer is always the Null Gatherer.
		/// Switching from shut off to turn on state would only reset the cur value.
		/// <p/>
		/// </summary>
		/// <returns> whether this accumulator is constant
		/// </returns>
		bool IDataAccumulator_isConstant();

        /// <summary>  Check the if this accumulator has been shut off.
        /// <p/>
        /// A shut off accumulator is one that doesn't carry any data. Triggering data accumulation of constant accumulator
        /// would change its shutoff state to false.
        /// </summary>
        /// <returns> whether this accumulator is shut off
        /// </returns>
        bool IDataAccumulator_isShutOff();

        /// <summary>  Set the shutoff state of this accumulator
        /// <p/>
        /// </summary>
        void IDataAccumulator_setShutOff(bool isShutOff);

        /// <summary> Does this accumulator have new data to report in the chunk.
        /// (has constant accumulator
        /// reported new data, counting accumulator with value prior
        /// </summary>
        bool IDataAccumulator_hasNewData(int timeslices);

        /// <summary>
        /// Makes the metric exist in the snapshot even when no data has been recorded.
        /// </summary>
        void forceMetricToExist(BlameStackSnapshot snapshot);

        /// <summary> Does this accumulator have been flagged as "removed recently
        /// </summary>
        /// <returns> boolean indicating if this accumulator is marked for removal.
        /// </returns>
        bool isRemoved();

        /// <summary> 
        /// Set flag on this accumulator to mark it as "removed". Subsequent calls to recordData are basically ignored.
        /// After this flag is set, it is generally intended that this accumulator will be removed from the
        /// forward collection in which it is stored and will not be added back, so it should not standby to record
        /// any more data. Can be called more than once.
        /// </summary>
        void setRemoval();
    }
}
