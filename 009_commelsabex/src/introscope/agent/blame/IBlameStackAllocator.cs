using com.melsabex.introscope.stat.blame;

namespace com.melsabex.introscope.agent.blame
{
    public interface IBlameStackAllocator
    {
        /**
         * Create a new blame stack.
         *
         * @param policy the blame stack snapshot policy for this stack
         * @return a new blame stack
         */
        IBlameStack allocateBlameStack(BlameStackSnapshotPolicy policy);

        /// <summary>
        /// Listeners are notified through IAllocatorChangeListener.
        /// </summary>
        void addAllocatorChangeListener(IAllocatorChangeListener listener);
    }
}
