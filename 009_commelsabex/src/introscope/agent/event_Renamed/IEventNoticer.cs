namespace com.melsabex.introscope.agent.event_Renamed
{
    /// <summary>
    /// Receives probe events such as method entry and exit and updates statistics from them.
    /// </summary>
    public interface IEventNoticer
    {
		/// <summary> Updates the statistics derived from the event.  Called when various interesting
		/// events happen (method entered and exited, etc).
		/// 
		/// </summary>
		/// <param name="probeClassName">name of the class from which this event was noticed
		/// </param>
		/// <param name="probeMethodName">name of the method from which this event was noticed
		/// </param>
		/// <param name="probeMethodDescriptor">the method descriptor
		/// </param>
		/// <param name="eventType">the type of event that occurred--see constants defined by the MutableEvent interface
		/// </param>
		/// <param name="eventSpecificReference">some reference to the object that describes the details of the particular event, e.g. the socket on which data was read
		/// </param>
		/// <param name="eventSpecificData">general purpose data for the event, e.g. the number of bytes written
		/// </param>
		/// <param name="eventSpecificData2">the suffix of the probe identification, e.g. for JDBC probes, the specific vendor id
		/// </param>
		void IEventNoticer_noticeEvent(string probeClassName, string probeMethodName, string probeMethodDescriptor, string eventType, object eventSpecificReference, string eventSpecificData, string eventSpecificData2);
    }
}
