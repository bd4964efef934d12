using System;

namespace com.melsabex.wilyassert
{
    /// <summary>
    /// A case where we have an incomplete feature - something unexpected
    /// still has to be coded.
    /// </summary>
    public class UnimplementedException : SystemException
    {
        // Constant serial version ID for serializable classes.
        private const long serialVersionUID = 9082095749260152460L;

        /// <summary>
        /// Instantiates a Unimplemented Exception with no detail message.
        /// </summary>
        public UnimplementedException() : base()
        {
        }

        /// <summary>
        /// Instantiates a Unimplemented Exception with the given detail
        /// message.
        /// </summary>
        /// <param name="message"> A message describing the problem </param>
        public UnimplementedException(string message) : base(message)
        {
        }
    }
}
