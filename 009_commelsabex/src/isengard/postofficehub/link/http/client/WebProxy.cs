/*
 * IWebProxy that sends every destination through one HTTP proxy built from a host and port, and
 * never bypasses it.
 */
using System;
using System.Net;

namespace com.melsabex.isengard.postofficehub.link.http.client
{
    class WebProxy : IWebProxy
    {
        public WebProxy(string host, int port)
        {
            // Always uses the http scheme, whatever the port.
            Address = new Uri("http://" + host + ":" + port);
        }

        public Uri Address
        {
            get;
            set;
        }

        /// <summary>
        /// Null until a caller sets credentials.
        /// </summary>
        ICredentials IWebProxy.Credentials
        {
            get;
            set;
        }

        Uri IWebProxy.GetProxy(Uri destination)
        {
            return Address;
        }

        bool IWebProxy.IsBypassed(Uri host)
        {
            return false;
        }
    }
}
