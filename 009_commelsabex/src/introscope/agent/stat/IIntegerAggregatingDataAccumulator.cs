using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Integer accumulator that records samples for aggregation.
    /// </summary>
    public interface IIntegerAggregatingDataAccumulator : IDataAccumulator
	{
		/// <summary> Submit a data point to the accumulator with current BlameStack state.
		/// 
		/// </summary>
		/// <param name="dataPoint">Integer containing the sample data value.
		/// </param>
		void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint);

		/// <summary> Submit a data point to the accumulator with specified BlameStackSnapshot.
		/// 
		/// </summary>
		/// <param name="dataPoint">Integer containing the sample data value.
		/// </param>
		/// <param name="blameStack">BlameStack that existed when sample was taken.
		/// </param>
		void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint, BlameStackSnapshot blameStack);
	}
}
