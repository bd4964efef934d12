/*
 * Wraps a System.Net.Http headers collection so headers can be added by name and copied into a
 * WebHeaderCollection.
 */
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace com.melsabex.isengard.postofficehub.link.http.client
{
    class HttpHeaders
    {
        private System.Net.Http.Headers.HttpHeaders headers;

        public HttpHeaders(System.Net.Http.Headers.HttpHeaders headers)
        {
            this.headers = headers;
        }

        public string this[string name]
        {
            set
            {
                // Add appends rather than replaces, so setting the same name twice gives that
                // header two values.
                headers.Add(name, value);
            }
        }

        public void CopyTo(WebHeaderCollection webHeaders)
        {
            foreach(KeyValuePair<string, IEnumerable<string>> header in headers)
            {
                foreach(string value in header.Value)
                {
                    // Each assignment replaces the earlier value, so only the last value of a
                    // multi-valued header ends up in webHeaders.
                    webHeaders[header.Key] = value;
                }
            }
        }
    }
}
