using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Long accumulator that records samples for aggregation.
    /// </summary>
    public interface ILongAggregatingDataAccumulator : IDataAccumulator
	{
		/// <summary> Submit a data point to the accumulator with current BlameStack state.
		/// 
		/// </summary>
		/// <param name="dataPoint">Long containing the sample data value.
		/// </param>
		void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint);

		/// <summary> Submit a data point to the accumulator with specified BlameStackSnapshot.
		/// 
		/// </summary>
		/// <param name="dataPoint">Long containing the sample data value.
		/// </param>
		/// <param name="blameStack">BlameStack that existed when sample was taken.
		/// </param>
		void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint, BlameStackSnapshot blameStack);
	}
}
