/*
 * Declares a queue of object items with offer, poll and peek.
 */
namespace com.melsabex.util.adt
{
    public interface IConcurrentQueue 
    {
        void offer(object o);

        object poll();

        object peek();
    }
}
