namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Long accumulator whose timeslice reports the average, minimum, maximum and count of the points recorded in it.
    /// </summary>
    public interface ILongAverageDataAccumulator : ILongAggregatingDataAccumulator, IDataAccumulator
    {
    }
}
