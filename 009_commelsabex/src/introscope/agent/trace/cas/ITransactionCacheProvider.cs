namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
    /// Looks up the cache and the stack top for the current call.
    /// </summary>
    public interface ITransactionCacheProvider
    {
        /**
        * Provides the current transaction cache for this call.
        * @return the transaction cache for this tracer, or null if no cache is available.
        */
        ITransactionCache getCurrentCache();


        /**
        * Provides the current stack element which allows for forwarding parameter capturing and custom data.
        * @return the element that gets invoked right before the tracer, so it is the method from which the tracer was invoked.
        */
        IStackElement getTopOfStack();
    }
}
