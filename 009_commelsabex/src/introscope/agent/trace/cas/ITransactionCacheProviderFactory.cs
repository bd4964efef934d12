/*
 * Hands out the transaction cache provider that callers then query.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface ITransactionCacheProviderFactory
    {
        ITransactionCacheProvider getProvider();
    }
}
