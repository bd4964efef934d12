namespace com.melsabex.util.heartbeat
{
	/// <summary>
	/// The handle of a behavior registered with an IntervalHeartbeat. Closing it removes the
	/// behavior from the heartbeat.
	/// </summary>
	public interface IRegisteredBehavior : ICloseable
	{
		/// <summary>
		/// Changes the period of the behavior; the next run is one new period from now.
		/// </summary>
		void IRegisteredBehavior_setPeriod(long periodInMillis);

		/// <summary>
		/// A disabled behavior stays registered but is not run; enabling it runs it again one
		/// period later.
		/// </summary>
		void IRegisteredBehavior_setEnableState(bool enabled);

		/// <summary>
		/// True while the behavior is registered and enabled.
		/// </summary>
		bool IRegisteredBehavior_isActive();
	}
}
