using com.melsabex.util;
using System;

namespace com.melsabex.introscope.agent.trace.facade
{
    /// <summary>
    /// Introscope facade for asp.net core HttpContext using reflection to access the context 
    /// contained in a framework-specific <c>context</c> object. 
    /// </summary>
    public class DefaultAspNetCoreHttpContextFacade : IHttpContextFacade
    {
        /// <summary>
        /// Asp.net core's HttpContext object
        /// </summary>
        private object fHttpContext;

        /// <summary>
        /// IHttpRequestFacade for the asp.net core's request.
        /// </summary>
        private IHttpRequestFacade fRequest;

        /// <summary>
        /// host of the request.
        /// </summary>
        private string fMachineName;

        /// <summary>
        /// A null context falls back to a static HttpContext.Current looked up by name. When the
        /// type or property is missing, fHttpContext stays null.
        /// </summary>
        public DefaultAspNetCoreHttpContextFacade(object context)
        {
            // handle the null case by using the current HttpContext
            if (context == null)
            {
                Type t = Type.GetType(
                DefaultAspNetCoreHttpContextFacadeFactory.kAspNetCoreHttpContextClassName, false);
                if (t != null)
                {
                    context = ReflectionUtil.GetStaticProperty(t, "Current");
                }
            }

            fHttpContext = context;
        }
        #region IFrameworkFacade implementation

        /// <summary>
        /// Gets the HttpContext object.
        /// </summary>
        public object FrameworkObject
        {
            get
            {
                return fHttpContext;
            }
        }
        #endregion

        /// <summary>
        /// The request facade is created lazily once and cached. It wraps a null request if the
        /// "Request" lookup fails.
        /// </summary>
        public IHttpRequestFacade Request {
            get
            {
                if (fRequest == null)
                {
                    object rawRequest = GetProperty("Request");
                    fRequest = new RequestFacade(rawRequest);
                }

                return fRequest;
            }
        }
        public string MachineName {
            get
            {
                if (fMachineName == null)
                {
                    // Request.Host is a HostString whose own Host holds the name without the port.
                    // A null result is looked up again on every access.
                    fMachineName = GetProperty("Request", "Host", "Host") as string;
                }
                return fMachineName;
            }
        }

        /// <summary>
        /// Reads a chain of properties from the HttpContext object.
        /// </summary>
        /// <param name="propertyNames">property names, outermost first</param>
        /// <returns>the value of the last property in the chain</returns>
        private object GetProperty(params string[] propertyNames)
        {
            return ReflectionUtil.GetProperty(fHttpContext, propertyNames);
        }

        /// <summary>
        /// asp.net core http request facade.
        /// </summary>
        public class RequestFacade : IHttpRequestFacade
        {
            /// <summary>
            /// asp.net core http request.
            /// </summary>
            private object fRequest;

            /// <summary>
            /// <constructor> - request object </constructor>
            /// </summary>
            /// <param name="request">asp.net core http request</param>
            public RequestFacade(object request)
            {
                fRequest = request;
            }

            #region IFrameworkFacade implementation
            public object FrameworkObject
            {
                get
                {
                    return fRequest;
                }
            }
            #endregion

            public string Protocol {
                get { return GetProperty("Protocol") as string; }
            }

            public string Host {
                get { return GetProperty("Host", "Host") as string; }
            }

            /// <summary>
            /// A missing port yields 80 even for HTTPS requests. The cast assumes the property is
            /// an int? .
            /// </summary>
            public int Port {
                get {
                    object port = GetProperty("Host","Port");
                    if (port != null)
                    {
                        // The int? cast unboxes the boxed int that reflection returns for
                        // HostString.Port.
                        return ((int?)port).Value;
                    }
                    else
                    {
                        return 80;
                    }
                } 
            }

            public string Path {
                get { return GetProperty("Path", "Value") as string; }
            }

            public string ApplicationPath {
                get { return GetProperty("PathBase", "Value") as string; }
            }

            public string PhysicalApplicationPath {
                // ASP.NET Core has no physical application path here, so PathBase serves for both
                // application paths.
                get { return GetProperty("PathBase", "Value") as string; }
            }

            public string Query {
                // QueryString.Value includes the leading "?" when a query is present.
                get { return GetProperty("QueryString", "Value") as string; }
            }

            /// <summary>
            /// Reads a chain of properties from the request object.
            /// </summary>
            /// <param name="propertyNames">property names, outermost first</param>
            /// <returns>the value of the last property in the chain</returns>
            private object GetProperty(params string[] propertyNames)
            {
                return ReflectionUtil.GetProperty(fRequest, propertyNames);
            }
        }
    }
}
