namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Integer accumulator whose timeslice reports the average, minimum, maximum and count of the points recorded in it (durations, percentages).
    /// </summary>
    public interface IIntegerAverageDataAccumulator : IIntegerAggregatingDataAccumulator, IDataAccumulator
    {
    }
}
