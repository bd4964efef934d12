using com.melsabex.introscope.stat.blame;
 
 namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Counts incidents for rate metrics.
    /// </summary>
    public interface IIntegerRateDataAccumulator : IIntegerAggregatingDataAccumulator, IDataAccumulator
	{
		/// <summary> Increment the counter by one.
		/// 
		/// 
		/// </summary>
		void IIntegerRateDataAccumulator_addSingleIncident();

		/// <summary>Add a value to the counter. The incident argument has to be positive.
		/// 
		/// </summary>
		/// <param name="incidentCount">The incident value to add to the counter
		/// </param>
		void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount);
		
		/// <summary> Increment the counter by one.
		/// </summary>
		void IIntegerRateDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack);

		/// <summary>Add a value to the counter. The incident argument has to be positive.
		/// 
		/// </summary>
		/// <param name="incidentCount">The incident value to add to the counter
		/// </param>
		void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount, BlameStackSnapshot blameStack);

	}
}
