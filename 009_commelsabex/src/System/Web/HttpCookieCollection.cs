/*
 * Behaves as a cookie collection that is always empty. Count is 0, and the index, AllKeys and Get
 * lookups log through CompatLog.Log and return null.
 */
using com.melsabex.dotnetglue;

namespace System.Web
{
    public class HttpCookieCollection
    {
        public int Count
        {
            get { return 0; }
        }
        public HttpCookie this[int index] { get { CompatLog.Log("."); return null; } }
        public string[] AllKeys { get { CompatLog.Log("."); return null; } }
        public HttpCookie Get(string key)
        {
            CompatLog.Log(".");
            return null;
        }
        /// <summary>
        /// The cookie is dropped, so Count stays 0 and later lookups still return null.
        /// </summary>
        public void Add(HttpCookie cookie)
        {
        }
    }
}
