using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Long incident counter for interval metrics.
    /// </summary>
    public interface ILongIntervalCounterDataAccumulator : ILongAggregatingDataAccumulator, IDataAccumulator
	{
		/// <summary> Increment the counter by one.
		/// 
		/// 
		/// </summary>
		void ILongIntervalCounterDataAccumulator_addSingleIncident();

		/// <summary>Add a value to the counter. The incident argument has to be positive.
		/// 
		/// </summary>
		/// <param name="incidentCount">The incident value to add to the counter
		/// </param>
		void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount);
		
		/// <summary> Increment the counter by one.
		/// </summary>
		void ILongIntervalCounterDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack);

		/// <summary>Add a value to the counter. The incident argument has to be positive.
		/// 
		/// </summary>
		/// <param name="incidentCount">The incident value to add to the counter
		/// </param>
		void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount, BlameStackSnapshot blameStack);
	}
}
