namespace com.melsabex.util.task
{
    /// <summary>
    /// A simple implementation of IExecutableItem that is to be inherited -
    /// it provides a default implementation of the interface, and requires
    /// that derived classes provide actual execute() method.
    /// </summary>
    public abstract class ASimpleExecutableItem : IExecutableItem
    {
        /// <summary>
        /// Derived classes supply the work.
        /// </summary>
        public abstract void IExecutableItem_execute();

        /// <summary>
        /// Determines whether execute should still be called
        /// </summary>
        /// <returns> true if execute should be called
        /// </returns>
        public virtual bool IExecutableItem_shouldStillExecute()
        {
            // By default an item always runs.
            return true;
        }

        /// <summary>
        /// Executes an operation that cleans up an aborted execution.
        /// </summary>
        public virtual void IExecutableItem_executionAborted()
        {
                //empty
        }
    }
}
