namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// A stack element that takes no part in stall reporting: the stall checker neither counts it
	/// in the stall repositories (as it does an IOldModeStallSubscriber) nor marks it stalled.
	/// </summary>
	public interface INotAnOldModeStallSubscriber
	{
	}
}
