/*
 * Declares a provider of the concurrent map health status.
 */
namespace com.melsabex.util.adt
{
    public interface IConcurrentMapHealthStatusProvider
    {
        IConcurrentMapHealthStatus getConcurrentMapHealthStatus();
    }
}
