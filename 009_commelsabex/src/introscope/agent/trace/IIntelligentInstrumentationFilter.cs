using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace
{
/// <summary>
/// Throttle limits for transaction traces and error snapshots.
/// </summary>
public interface IIntelligentInstrumentationFilter: IEventListener 
{
	/// <summary> Returns the current throttle state. The state can be Normal, Throttled or Exceeded </summary>
	/// <returns> the current Filter Status
	/// </returns>
	int getTransactionTraceThrottleState();

	/// <summary> Returns the allowed number transaction components to be collected in single trace. If this value is exceeded, then collection will abort</summary>
	/// <returns> returns the value for th maximum number components that can be collected
	/// </returns>
	int getSingleTransactionTraceComponentsMax();

	/// <summary> The number that is multiplied to the percentile based threshold to yield a value to which the  transaction response time
	/// will be compared with in order to determine whether to set collection status as aborted
	/// </summary>
	/// <returns> Returns the multiplication factor that is to be applied to the response time based threshold
	/// </returns>
	int getTransactionResponseThresholdFactor();

	/// <summary> Returns the current error snapshot throttle</summary>
	/// <returns> gets the error snapshot throttle state
	/// </returns>
	int getErrorSnapshotThrottleState();

	/// <summary> Allowed number of components to record in a single error snapshot</summary>
	/// <returns> the int value for number of components
	/// </returns>
	int getSingleErrorSnapshotComponentsMax();
}
}
