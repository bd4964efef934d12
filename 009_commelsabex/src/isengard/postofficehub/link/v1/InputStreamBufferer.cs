namespace com.melsabex.isengard.postofficehub.link.v1
{
    using com.melsabex.util.io;
    using com.melsabex.util.properties;
    using System.IO;

    /// <summary>Provide a convenience method to allow clients to buffer small, expensive reads from kSocket.  This has performance benefits when writing a
    /// protocol with lots of small reads/writes and where we know we must buffer the incoming stream</summary>
    public abstract class InputStreamBufferer
    {
        /// <summary>
        /// The constructor is protected on an abstract class, so only the static helper is called.
        /// </summary>
        protected InputStreamBufferer()
        {
        }
        /// <summary>Wrap the given input stream in a buffer stream.  Return this buffered stream.  This simply makes it easier to
        /// do the same operation over and over</summary>
        public static Stream bufferStream(Stream input)
        {
            // The default BufferedStream buffer size applies. Disposing the returned stream also
            // disposes the input.
            return new BufferedStream(input);
        }
    }
}
