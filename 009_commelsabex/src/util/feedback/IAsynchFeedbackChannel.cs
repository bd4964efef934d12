using com.melsabex.util.heartbeat;
using com.melsabex.util.resource;

namespace com.melsabex.util.feedback
{
	/// <summary>
	/// An application feedback channel that writes its messages on a heartbeat rather than on
	/// the caller's thread, and follows changes of its configuration file.
	/// </summary>
	public interface IAsynchFeedbackChannel : IApplicationFeedbackChannel
	{
		/// <summary>Lets the heartbeat write the queued messages from now on.</summary>
		void addAsyncLoggingToHeartbeat(IntervalHeartbeat commonHeartbeat);

		/// <summary>Configures logging from the resource now and each time the watcher sees it change.</summary>
		void setConfiguration(ConfigurationWatcher configurationWatcher, IResource profileResource);

		/// <summary>As above, with the listener that applies each configuration.</summary>
		void setConfiguration(ConfigurationWatcher watcher, IResource configurationResource, IConfigurationListener listener);
	}
}
