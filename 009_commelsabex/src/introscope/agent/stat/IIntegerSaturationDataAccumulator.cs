namespace com.melsabex.introscope.agent.stat
{
    /// <summary>
    /// Integer counter of how full a resource is (saturation); set to its current value.
    /// </summary>
    public interface IIntegerSaturationDataAccumulator : IIntegerCounterDataAccumulator, IDataAccumulator
    {
    }
}
