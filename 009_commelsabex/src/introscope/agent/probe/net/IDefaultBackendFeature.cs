/*
 * Extends IBlameStackFeature with a default backend set from a metric name, host and int port,
 * read back through getHost and getPort.
 */
using com.melsabex.introscope.agent.blamestackfeature;

namespace com.melsabex.introscope.agent.probe.net
{
    public interface IDefaultBackendFeature : IBlameStackFeature
	{
		void setDefaultBackend(string defaultBackendMetricName, string hostName, int port);

		bool backendWasTouchedInMostRecentBlameFrame();

		string getHost();

		int getPort();
	}
}
