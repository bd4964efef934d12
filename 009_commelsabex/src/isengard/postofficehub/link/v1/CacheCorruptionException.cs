using System;
using System.IO;

namespace com.melsabex.isengard.postofficehub.link.v1
{

    /// <summary>Thrown when the hub receives an inconsistent message, and its respective input buffer must be cleared.</summary>
    public class CacheCorruptionException : IOException
    {
        /// <summary>
        /// This extends IOException, so catch blocks for IOException also catch it.
        /// </summary>
        public CacheCorruptionException()
        {
        }
        
        public CacheCorruptionException(String message)
            : base(message)
        {
        }


        private const long serialVersionUID = 1L;
    }
}
