namespace com.melsabex.introscope.spec.server
{
	/// <summary>Timing constants shared by the agent and the server.</summary>
	public struct KIntroscopeConstants_Fields
	{
		/// <summary>How often the agent harvests its metrics: two harvests to the 15 s timeslice.</summary>
		public const long kAgentDefaultHarvestingPeriodInMillis = 7500L;

		/// <summary>How often the agent polls the values of its polled metrics.</summary>
		public const long kAgentDefaultPollingPeriodInMillis = 7500L;
	}
}
