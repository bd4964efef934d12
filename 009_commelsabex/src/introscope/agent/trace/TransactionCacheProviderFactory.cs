/*
 * Hands every caller one shared TransactionCacheProvider, created once at class initialization;
 * per-thread state lives inside that provider.
 */
using com.melsabex.introscope.agent.trace.cas;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace
{
	public class TransactionCacheProviderFactory:ITransactionCacheProviderFactory
	{
		private static readonly ITransactionCacheProvider kTransactionCacheProvider = new TransactionCacheProvider();

		public virtual ITransactionCacheProvider getProvider()
		{
			return kTransactionCacheProvider ;
		}
	}
}
