/*
 * Exposes a System.Web HttpRequest through IHttpRequestFacade by reading its properties directly,
 * without reflection. Protocol, Host, Port and Query are taken from the request's parsed Url.
 */
using System.Web;

namespace com.melsabex.introscope.agent.trace.facade
{
    internal class SystemWebHttpRequestFacade : IHttpRequestFacade
    {
        private HttpRequest fRequest;

        public SystemWebHttpRequestFacade (HttpRequest request)
        {
            fRequest = request;
        }

        #region IFrameworkFacade implementation
        /// <summary>
        /// A native HttpRequest object compatible with the
        /// target agent-instrumented architecture.
        /// </summary>
        public object FrameworkObject
        {
            get
            {
                return fRequest;
            }
        }
        #endregion

        #region IHttpRequestFacade implementation
        public string Path {
            get { return fRequest.Path; }
        }

        public string ApplicationPath {
            get { return fRequest.ApplicationPath; }
        }

        public string PhysicalApplicationPath {
            get { return fRequest.PhysicalApplicationPath; }
        }

        public string Protocol {
            get { return fRequest.Url.Scheme; }
        }

        public string Host {
            get { return fRequest.Url.Host; }
        }

        public int Port {
            get { return fRequest.Url.Port; }
        }

        public string Query {
            get { return fRequest.Url.Query; }
        }
        #endregion
    }
}
