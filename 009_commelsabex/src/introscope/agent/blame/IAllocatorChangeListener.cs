namespace com.melsabex.introscope.agent.blame
{
    /// <summary>
    /// Registered through IBlameStackAllocator.addAllocatorChangeListener.
    /// </summary>
    public interface IAllocatorChangeListener
    {
        /**
         * A new blameStackAllocator has been chosen.
         *
         * @param allocator the new allocator
         */
        void allocatorChanged(IBlameStackAllocator allocator);
    }
}
