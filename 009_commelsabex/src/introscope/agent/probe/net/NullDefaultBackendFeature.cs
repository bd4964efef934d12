/*
 * Implements the default backend feature as a no-op. It reports that no backend was touched,
 * ignores setDefaultBackend, and treats getHost and getPort as assertion failures, returning an
 * empty string or zero if the assertion returns. INSTANCE is a single shared instance.
 */
using com.melsabex.introscope.agent.blamestackfeature;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.probe.net
{
    public sealed class NullDefaultBackendFeature : NullBlameStackFeature, IDefaultBackendFeature
    {
        public static readonly IDefaultBackendFeature INSTANCE = new NullDefaultBackendFeature();

        public bool backendWasTouchedInMostRecentBlameFrame()
        {
            return false;
        }

        public void setDefaultBackend(string defaultBackendMetricName, string hostName, int port)
        {
        }

        public string getHost()
        {
            Assertion.melsabexFail("No backend was touched in this blame frame");
            return "";
        }

        public int getPort()
        {
            Assertion.melsabexFail("No backend was touched in this blame frame");
            return 0;
        }
    }
}
