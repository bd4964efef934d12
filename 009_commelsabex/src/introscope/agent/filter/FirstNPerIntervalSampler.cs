/*
 * Static entry points for first-N-per-interval sampling that forward each call to SamplingHelper:
 * whether sampling is on, the interval length, how many samples each interval allows, and whether
 * another sample may be taken now.
 */
using System.Net.Sockets;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;


namespace com.melsabex.introscope.agent.filter
{
	public class FirstNPerIntervalSampler
	{
		private static long		fSamplingIntervalInSeconds			= 0;
		private static int		fSamplesPerInterval					= 0;
		private static IntervalHeartbeat	fHeartbeat				= null;
		private static IRegisteredBehavior	fSamplingBehaviorNode	= null;

		public static bool isSamplingEnabled()
		{
			return SamplingHelper.isSamplingEnabled();	
		}

		public static void updateSamplingDuration(long samplingInterval)
		{
			SamplingHelper.updateSamplingDuration(samplingInterval);
		}

		public static void updateSamplesPerInterval(int samplesPerInterval)
		{
			SamplingHelper.updateSamplesPerInterval(samplesPerInterval);
		}

		/// <summary>
		/// Returns true while SamplingHelper reports that the current interval's sample countdown
		/// has not run out.
		/// </summary>
		public static bool  shouldSample()
		{
			return SamplingHelper.samplingCountdownNotExpired();
		}
	}
}
