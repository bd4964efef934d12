/*
 * Declares a source of a nanosecond time reading as a long.
 */
namespace com.melsabex.util.adt
{
    public interface INanoTimeProvider 
    {
        long getNanoTime();
    }
}
