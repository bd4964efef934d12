namespace com.melsabex.introscope.agent.stat.cache
{
	/// <summary>
	/// Marks the tracers that identify a business transaction.
	/// </summary>
	public interface IBizTrxTracer
	{
	}
}
