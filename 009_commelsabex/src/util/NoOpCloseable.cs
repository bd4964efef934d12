namespace com.melsabex.util
{
    /// <summary>
    /// A closeable that does nothing.
    /// </summary>
    public sealed class NoOpCloseable : ICloseable
    {

        /// <summary>
        /// Repeated calls are allowed and have no effect.
        /// </summary>
        public void close()
        {
            // no-op
        }
    }
}
