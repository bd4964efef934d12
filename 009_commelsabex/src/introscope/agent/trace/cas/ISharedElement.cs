/*
 * A gatherer element that can create a shared instance and says whether reading it consumes it.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface ISharedElement : IGathererElement
    {
        ISharedElement getSharedElementInstance();
    	
        bool shouldBeConsumendOnRead();
    }
}
