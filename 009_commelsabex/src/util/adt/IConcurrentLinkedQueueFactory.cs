/*
 * Declares a factory with one method that returns an IConcurrentQueue.
 */
namespace com.melsabex.util.adt
{
    public interface IConcurrentLinkedQueueFactory 
    {
        IConcurrentQueue getConcurrentQueue();
    }
}
