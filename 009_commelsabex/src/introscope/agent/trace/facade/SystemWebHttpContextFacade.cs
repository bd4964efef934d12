using System.Web;

namespace com.melsabex.introscope.agent.trace.facade
{
    /// <summary>
    /// Introscope facade for system.web.HttpContext supporting both .Net Framework
    /// and .Net Core versions.
    /// </summary>
    public class SystemWebHttpContextFacade : IHttpContextFacade
    {
        private HttpContext fContext;
        private IHttpRequestFacade fRequest;

        /// <summary>
        /// Facade for the current HttpContext
        /// </summary>
        public SystemWebHttpContextFacade() : this(HttpContext.Current)
        {
        }

        /// <summary>
        /// Facade for an explicitly-named HttpContext
        /// </summary>
        /// <param name="context">A system.web.HttpContext object.</param>
        public SystemWebHttpContextFacade(HttpContext context)
        {
            fContext = context;
        }

        #region IFrameworkFacade implementation
        /// <summary>
        /// A native HttpContext object compatible with the
        /// target agent-instrumented architecture.
        /// </summary>
        public object FrameworkObject
        {
            get
            {
                return fContext;
            }
        }
        #endregion

        #region IHttpContextFacade implementation
        public IHttpRequestFacade Request {
            get {
                // Stays null when there is no context or request, and is retried on each access
                // until both exist.
                if (fRequest == null && fContext != null && fContext.Request != null)
                {
                    fRequest = new SystemWebHttpRequestFacade(fContext.Request);
                }
                return fRequest;
            }
        }

        public string MachineName {
            get {
                // Throws NullReferenceException when fContext is null, as with the parameterless
                // constructor outside a request.
                return (fContext.Server != null) ? fContext.Server.MachineName : fContext.Request.Url.Host;
            }
        }
        #endregion
    }
}
