/*
 * Supplies the transaction instance list, decides from stack data whether instances are traced,
 * and validates an ending instance.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface ITransactionInstanceListProvider
	{
        com.melsabex.dotnetglue.java.util.ListGlue getTransactionInstanceList();

        bool shouldTraceTransactionInstances(IStackElement data);

        bool validateTransaction(ITransactionInstance tEnd);
	}
}
