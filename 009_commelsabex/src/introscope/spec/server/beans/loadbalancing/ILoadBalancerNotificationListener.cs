/*
 * Callback pipe interface that receives AdvancedReconnectInfo through noticeLoadBalancerUpdated.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;

namespace com.melsabex.introscope.spec.server.beans.loadbalancing
{
	public interface ILoadBalancerNotificationListener : ICallback, IMessagePipeData
	{
		void noticeLoadBalancerUpdated(AdvancedReconnectInfo info);
	}
}
