/*
 * Holds the HTTP header name shared by the correlation tracers.
 */
namespace com.melsabex.introscope.agent
{
    internal static class SharedResources
    {
        internal static readonly string CorrelationHeaderName = "CorID";
    }
}
