/*
 * Gives access to the boundary blame stack helper that belongs to the calling thread.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IBoundaryBlameStackHelperProvider
    {
          IBoundaryBlameStackHelper getCurrentThreadHelper();
    }
}
