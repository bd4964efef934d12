/*
 * Holds one object's summed elapsed time and the time it was last updated.
 */
namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer.hc2
{
	internal sealed class TotalElapsedDurationTimestampObject
	{
		internal int totalElapsedTime;
		internal long lastTimestampInMilliseconds;
	}
}
