/*
 * Holds an HTTP response's status code, reason phrase, body bytes and header map as a serializable
 * value. The two constructors differ only in the body's form: a string body is stored as its UTF-8
 * bytes, and a byte array is stored as given.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.appmap.remotehttp
{
    public class RemoteHttpResponse : SerializableGlue
    {

        private int httpCode;
        private string reasonPhrase;
        private byte[] responseBody;
        private MapGlue headers;

        public RemoteHttpResponse(int httpCode, string reasonPhrase
            , string responseBody, MapGlue headers)
        {
            this.httpCode = httpCode;
            // A string such as "é" becomes the two bytes 0xC3 0xA9, and a null string makes
            // GetBytes throw ArgumentNullException.
            this.responseBody = System.Text.Encoding.UTF8.GetBytes(responseBody);
            this.reasonPhrase = reasonPhrase;
            this.headers = headers;
        }

        public RemoteHttpResponse(int httpCode, string reasonPhrase
            , byte[] responseBody,MapGlue headers)
        {
            this.httpCode = httpCode;
            // The caller's array is stored without a copy, so later changes to it show through
            // getResponseBody.
            this.responseBody = responseBody;
            this.reasonPhrase = reasonPhrase;
            this.headers = headers;
        }

        public string getReasonPhrase()
        {
            return reasonPhrase;
        }

        public int getHttpCode()
        {
            return httpCode;
        }

        public byte[] getResponseBody()
        {
            return responseBody;
        }
        public MapGlue getHeaders()
        {
            // Returns the same map object the constructor received.
            return headers;
        }
        private static readonly long serialVersionUID = 2425474662267613444L;
    }
}
