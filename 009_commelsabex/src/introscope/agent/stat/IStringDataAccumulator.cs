namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Accumulator of string values.
    /// </summary>
    public interface IStringDataAccumulator : IDataAccumulator
    {
    }
}
