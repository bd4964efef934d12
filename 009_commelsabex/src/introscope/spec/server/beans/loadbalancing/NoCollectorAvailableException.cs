namespace com.melsabex.introscope.spec.server.beans.loadbalancing
{
	///
	/// <summary> * This exception is thrown when no connection to any Collector is available. * Queueing all traffic and attempting to reconnect is recommended. * </summary>
	/// <seealso cref= ILoadBalancer
	/// @since 3.0 </seealso>
	public class NoCollectorAvailableException : com.melsabex.isengard.IsengardException
	{

		/// <summary>
		/// Signals that no collector connection exists. Callers are expected to queue traffic and
		/// retry.
		/// </summary>
		private const long serialVersionUID = -8875079896733205339L;

		public NoCollectorAvailableException() : base()
		{
		}

		public NoCollectorAvailableException(string message) : base(message)
		{
		}

	}

}
