namespace com.melsabex.util.heartbeat
{
	/// <summary>
	/// A behavior that an IntervalHeartbeat runs on its period. It is told the time of the
	/// heartbeat tick that runs it.
	/// </summary>
	public interface ITimestampedRunnable
	{
		/// <summary>
		/// Runs the behavior once, on the heartbeat thread.
		/// </summary>
		/// <param name="nowInMillis">the time of this tick, in milliseconds since the epoch</param>
		void ITimestampedRunnable_execute(long nowInMillis);
	}
}
