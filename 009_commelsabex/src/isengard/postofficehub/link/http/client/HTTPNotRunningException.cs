namespace com.melsabex.isengard.postofficehub.link.http.client
{
    using System.IO;

    /// <summary>
    /// Implies that the URL the HTTPClient is trying to talk to returned an unexpected error code
    /// Usually this points to HTTP (or something in between) not running or the URL not being correct.
    /// </summary>
    public class HTTPNotRunningException : IOException
    {
        private const long serialVersionUID = 1942733250296796046L;

        /// <summary>
        /// It derives from IOException, so code that catches IOException also catches this
        /// exception.
        /// </summary>
        public HTTPNotRunningException(string message) : base(message)
        {

        }
    }
}
