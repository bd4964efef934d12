/*
 * Sends an HttpRequest synchronously and exposes the resulting status, headers, cookies and body
 * stream. Close disposes the request's client, its request message and the response.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace com.melsabex.isengard.postofficehub.link.http.client
{
    class HttpResponse
    {
        private HttpResponseMessage response;
        private HttpRequest request;
        private HttpHeaders headers;

        public HttpResponse()
        {
            response = null;
            request = null;
            headers = null;
        }

        public HttpResponse(HttpRequest request)
        {
            this.request = request;            
            // Blocks on SendAsync through Result, so the constructor returns only once the
            // response is received. A failed send surfaces here as an AggregateException.
            response = request.httpClient.SendAsync(request.httpRequest).Result;
            headers = new HttpHeaders(response.Headers);
        }

        public HttpHeaders Headers
        {
            get
            {
                return headers;
            }
        }

        public CookieCollection Cookies
        {
            get
            {               
                // Cookies come from the request's container for the request URI, not from this
                // response's headers.
                return request.CookieContainer.GetCookies(request.httpRequest.RequestUri);
            }
        }

        public HttpStatusCode StatusCode
        {
            get
            {
                return response.StatusCode;
            }
        }

        public string StatusDescription
        {
            get
            {
                return response.ReasonPhrase;
            }
        }

        public Stream GetResponseStream()
        {
            // With the parameterless constructor the response is null, and null is returned
            // instead of a stream.
            if(response != null)
            {
                Task<Stream> task = response.Content.ReadAsStreamAsync();
                return task.ConfigureAwait(false).GetAwaiter().GetResult();
            }
            return null;
        }

        public void Close()
        {
            // Disposes the HttpClient as well, so that client cannot send again after Close.
            request.httpClient.Dispose();
            request.httpRequest.Dispose();
            if(response != null)
            {
                response.Dispose();
            }
        }
    }
}
