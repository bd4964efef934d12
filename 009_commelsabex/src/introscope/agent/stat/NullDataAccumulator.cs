/*
 * A do-nothing accumulator that implements every listed integer, long, string and constant
 * accumulator interface, so one instance can stand in wherever any of them is expected. Writes of
 * every kind are discarded, and getters return null, 0 or false. The status methods report it as
 * shut off and constant. Snapshot overloads ignore the snapshot just as the plain forms ignore
 * their arguments.
 */
namespace com.melsabex.introscope.agent.stat
{
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
	using IGatherer = com.melsabex.introscope.stat.gatherer.IGatherer;

	public sealed class NullDataAccumulator : IDataAccumulator, IConstantDataAccumulator, IIntegerAggregatingDataAccumulator, IIntegerAverageDataAccumulator, IIntegerConstantDataAccumulator, IIntegerCounterDataAccumulator, IIntegerFluctuatingCounterDataAccumulator, IIntegerMonotonicallyIncreasingCounterDataAccumulator, IIntegerRateDataAccumulator, IIntegerSaturationDataAccumulator, ILongAggregatingDataAccumulator, ILongAverageDataAccumulator, ILongConstantDataAccumulator, ILongCounterDataAccumulator, ILongFluctuatingCounterDataAccumulator, ILongIntervalCounterDataAccumulator, ILongMonotonicallyIncreasingCounterDataAccumulator, IStringConstantDataAccumulator, IStringDataAccumulator, IStringEveryEventDataAccumulator
	{
		public bool IDataAccumulator_isShutOff()
		{
			return true;
		}

		/// <summary>
		/// Always returns null
		/// </summary>
		/// <returns> null </returns>
		public AgentMetric IDataAccumulator_getMetric()
		{
			return null;
		}

		/// <summary>
		/// Always returns null
		/// </summary>
		/// <returns> null </returns>
		public IGatherer IDataAccumulator_getGatherer()
		{
			return null;
		}

		/// <summary>
		/// Always returns true
		/// </summary>
		/// <returns> true </returns>
		public bool IDataAccumulator_isConstant()
		{
			return true;
		}

		/// <summary>
		/// The argument is ignored, so IDataAccumulator_isShutOff stays true even after
		/// setShutOff(false).
		/// </summary>
		public void IDataAccumulator_setShutOff(bool isShutOff)
		{
		}

		public bool IDataAccumulator_checkForNewData()
		{
			// Returns true even though hasNewData returns false.
			return true;
		}

		public bool IDataAccumulator_hasNewData(int timeslices)
		{
			// The timeslices argument is not read, so every count gives the same answer.
			return false;
		}

		/// <summary>
		/// Always returns false.
		/// </summary>
		/// <returns> false </returns>
		public bool isRemoved()
		{
			return false;
		}

		/// <summary>
		/// Ignored, so isRemoved keeps returning false after this call.
		/// </summary>
		public void setRemoval()
		{
		}

		/// <summary>
		/// No metric is created or recorded; getMetric keeps returning null.
		/// </summary>
		public void forceMetricToExist(BlameStackSnapshot snapshot)
		{
		}

		public object IConstantDataAccumulator_getValue()
		{
			// The constant value is null, while IDataAccumulator_isConstant still reports true.
			return null;
		}

		/// <summary>
		/// Data points are dropped and no aggregate is kept.
		/// </summary>
		public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint)
		{
		}

		public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint, BlameStackSnapshot blameStack)
		{
		}

		public int IIntegerConstantDataAccumulator_getIntegerValue()
		{
			return 0;
		}

		/// <summary>
		/// Counter values are not stored, with or without a snapshot.
		/// </summary>
		public void IIntegerCounterDataAccumulator_setValue(int value)
		{
		}

		public void IIntegerCounterDataAccumulator_setValue(int value, BlameStackSnapshot blameStack)
		{
		}

		/// <summary>
		/// Increments and decrements change nothing, so getIntValue reads 0 after any sequence,
		/// such as three increments and one decrement.
		/// </summary>
		public void IIntegerFluctuatingCounterDataAccumulator_increment()
		{
		}

		public void IIntegerFluctuatingCounterDataAccumulator_decrement()
		{
		}

		public void IIntegerFluctuatingCounterDataAccumulator_add(int delta)
		{
		}

		public void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta)
		{
		}

		public int IIntegerFluctuatingCounterDataAccumulator_getIntValue()
		{
			return 0;
		}

		/// <summary>
		/// The snapshot is not read, so null and non-null snapshots behave the same.
		/// </summary>
		public void IIntegerFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
		}

		public void IIntegerFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot blameStack)
		{
		}

		public void IIntegerFluctuatingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
		{
		}

		public void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta, BlameStackSnapshot blameStack)
		{
		}

		/// <summary>
		/// Returns 0 for any snapshot.
		/// </summary>
		public int IIntegerFluctuatingCounterDataAccumulator_getIntValue(BlameStackSnapshot blameStack)
		{
			return 0;
		}

		/// <summary>
		/// Monotonic increments and adds are discarded.
		/// </summary>
		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment()
		{
		}

		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta)
		{
		}

		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
		}

		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
		{
		}

		/// <summary>
		/// Rate incidents, single or batched, are not counted.
		/// </summary>
		public void IIntegerRateDataAccumulator_addSingleIncident()
		{
		}

		public void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount)
		{
		}

		public void IIntegerRateDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack)
		{
		}

		public void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount, BlameStackSnapshot blameStack)
		{
		}

		/// <summary>
		/// Long data points are dropped just like the integer ones.
		/// </summary>
		public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint)
		{
		}

		public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint, BlameStackSnapshot blameStack)
		{
		}

		public long ILongConstantDataAccumulator_getLongValue()
		{
			return 0;
		}

		/// <summary>
		/// The value is not stored; ILongCounterDataAccumulator_getLongValue returns 0 afterwards.
		/// </summary>
		public void ILongCounterDataAccumulator_setValue(long value)
		{
		}

		public long ILongCounterDataAccumulator_getLongValue()
		{
			return 0;
		}

		public void ILongCounterDataAccumulator_setValue(long value, BlameStackSnapshot blameStack)
		{
		}

		public long ILongCounterDataAccumulator_getLongValue(BlameStackSnapshot blameStack)
		{
			return 0;
		}

		public void ILongFluctuatingCounterDataAccumulator_increment()
		{
		}

		public void ILongFluctuatingCounterDataAccumulator_decrement()
		{
		}

		public void ILongFluctuatingCounterDataAccumulator_add(long delta)
		{
		}

		public void ILongFluctuatingCounterDataAccumulator_subtract(long delta)
		{
		}

		public void ILongFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
		}

		public void ILongFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot blameStack)
		{
		}

		public void ILongFluctuatingCounterDataAccumulator_add(long delta, BlameStackSnapshot blameStack)
		{
		}

		public void ILongFluctuatingCounterDataAccumulator_subtract(long delta, BlameStackSnapshot blameStack)
		{
		}

		/// <summary>
		/// Interval incidents are not counted, whatever incidentCount is, including negative
		/// values.
		/// </summary>
		public void ILongIntervalCounterDataAccumulator_addSingleIncident()
		{
		}

		public void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount)
		{
		}

		public void ILongIntervalCounterDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack)
		{
		}

		public void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount, BlameStackSnapshot blameStack)
		{
		}

		public void ILongMonotonicallyIncreasingCounterDataAccumulator_increment()
		{
		}

		/// <summary>
		/// The delta here is an int, unlike the long deltas of the fluctuating counter; it is
		/// ignored either way.
		/// </summary>
		public void ILongMonotonicallyIncreasingCounterDataAccumulator_add(int delta)
		{
		}

		public void ILongMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
		}

		public void ILongMonotonicallyIncreasingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
		{
		}

		public string IStringConstantDataAccumulator_getStringValue()
		{
			// Returns a null string value, in line with IConstantDataAccumulator_getValue.
			return null;
		}

		/// <summary>
		/// Strings passed for each event are discarded.
		/// </summary>
		public void IStringEveryEventDataAccumulator_addString(string value)
		{
		}
	}

}
