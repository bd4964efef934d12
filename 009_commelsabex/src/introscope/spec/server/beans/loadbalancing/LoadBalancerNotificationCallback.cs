/*
 * Wraps an ILoadBalancerNotificationListener in a post-office Callback registered under that
 * interface. The listener is cast to ICallback, so a listener that does not implement ICallback
 * throws InvalidCastException when the callback is built.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.introscope.spec.server.beans.loadbalancing
{
    ///
	/// <seealso cref= ILoadBalancerNotificationListener
	/// @since 3.0 </seealso>
    public class LoadBalancerNotificationCallback : Callback
	{
		private const long serialVersionUID = 4236193784396880590L;

		public LoadBalancerNotificationCallback()
		{
		}

		public LoadBalancerNotificationCallback(PostOffice po, ILoadBalancerNotificationListener notification) : base(po, typeof(ILoadBalancerNotificationListener), (ICallback) notification)
		{
		}
	}
}
