/*
 * Load balancer service returning a collector to reconnect to, or a reconnect list that also
 * weighs host IP and fallback, and registering per-agent update callbacks.
 */
using com.melsabex.isengard.messageprimitives.service;


namespace com.melsabex.introscope.spec.server.beans.loadbalancing
{
	public interface ILoadBalancer : IMessageService
	{
		ReconnectInfo getCollectorToReconnectTo(string host, string process, string name, int metricCount, string socketType);
		AdvancedReconnectInfo getCollectorReconnectList(string host, string hostIP, string process, string name, int metricCount, string socketType, bool hasFallback);
		void registerLoadBalancerNotification(LoadBalancerNotificationCallback callback, string agentQualifiedName);
	}
}
